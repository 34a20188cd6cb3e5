using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GameController : MonoBehaviour {
	public static GameController sharedController;

	public const float kJiffy = 0.017f; // seconds
	const float kMoveDelay = 0.25f; // seconds
	const string kEmptyString = "EMPTY";

	public Screen screen;
	public KeyboardController keyboardController;
	public BitmapManager bitmapManager;
	public MazeManager mazeManager;
	public VerticalFeatureManager vfManager;
	public GraphicsManager graphicsManager;

	public GameObject menuButton;
	public GameObject menu;
	public GameObject[] webGLButtons;
	public GameObject[] nonWebGLButtons;
	public Slider volumeSlider;
	public Slider creatureSpeedSlider;

	public int creatureSpeed;

	public GameObject[] playerPrefabs;
	public GameObject heartBase;
	public GameObject[] heartGroups; // 0 = left, 1 = right
	public GameObject[] heartsLarge; // 0 = left, 1 = right
	public AudioSource[] heartSounds; // 0 = left, 1 = right

	public AudioSource creatureHitPlayerSound;
	public AudioSource playerHitCreatureSound;
	public AudioSource playerKilledCreatureSound;
	public AudioSource playerHitWallSound;

	public GameObject emptyFlaskPrefab; // to generate empty flasks after use
	public GameObject goldRingPrefab; // generated after charging out
	public GameObject wizardDeadTorchPrefab; // generated after player defeats wizards image

	public Item emptyHandItem; // used for punching when a status screen item is attacked

	public int statusScreenMaxChars;

	public float moveDelay; // time between partial step to full step when player moves, seconds

	public bool playingGame;
	public bool gamePaused;
	public bool examineMode;
	public bool wizardDead; // Yes if player defeated wizards image on level 32

	int heartIndex; // index to heartGroups and heartLarge for display on right vs left

	public Player player;

	public Maze currentMaze;

	public string saveGameName; //for local testing

	bool climbing; // Yes if player is in the process of climbing up or down
	screenTypeIndex currentScreenType; // gameplay screen style, determines where status and bottom screens are displayed
	int currentMazeLevel; // 0-33 (32-33 are land of wizard where player may attack the wizards image)

	bool generateCreaturePopped; // Yes if 300 second elapsed without player climbing

	Coroutine currentSchedulerTask;
	public Coroutine currentSoundTask;

	Coroutine executePlayerCommandTask;
	Coroutine playerCommandTask;

	public DemoCommand[] demoCommands;

	int demoCommandIndex;

	// Used to create delegates for commands that do not place animated goodies on the gameplay screen
	delegate bool instantCommandWithResults (Keyword[] kWords);

	public bool webGL;

	void Start () {
		webGL = false;

		IntRect bigScreenFrame;

		for (int i = 0; i < webGLButtons.Length; i++) {
			webGLButtons [i].SetActive (webGL);
			nonWebGLButtons [i].SetActive (!webGL);
		}

		setSliderValues();

		sharedController = this;
		bigScreenFrame = screen.screenFrame (drawableScreenIndex.kStatusScreen);
		statusScreenMaxChars = bigScreenFrame.width / KeyboardController.kCharWidth ;

		vfManager.createFromOrigGameInfo();

		startNewGame (true); // start new game but skip demo after intro
	}

	public void quitGame() {
		#if UNITY_EDITOR
		UnityEditor.EditorApplication.isPlaying = false;
		#else
		Application.Quit();
		#endif
	}

	void setSliderValues() {
		// Set volume slider from PlayerPrefs, set sound volume to match
		float vol = PlayerPrefs.GetFloat ("volume", 0.5f);
		volumeSlider.value = vol;
		AudioListener.volume = vol;

		// Set creature speed slider from PlayerPrefs, set load into variable
		creatureSpeed = PlayerPrefs.GetInt ("creatureSpeed", 10);
		creatureSpeedSlider.value = creatureSpeed;
	}

	public void creatureSpeedChanged() {
		creatureSpeed = Mathf.RoundToInt (creatureSpeedSlider.value);
		PlayerPrefs.SetInt ("creatureSpeed", creatureSpeed);
	}

	public void volumeChanged() {
		// Update volume setting
		float vol = volumeSlider.value;
		PlayerPrefs.SetFloat ("volume", vol);
		AudioListener.volume = vol;
	}

	public void togglePause() {
		pauseGame (!gamePaused);
	}

	public void pauseGame(bool pause) {
		gamePaused = pause;
		Time.timeScale = pause ? 0 : 1;
		keyboardController.active = !pause && playingGame && null != player && !player.fainted && !screen.showingMap;
		menu.SetActive (pause);

	}

	public void startNewGame(bool restartIntro) {
		StopAllCoroutines ();
		graphicsManager.StopAllCoroutines ();
		graphicsManager.destroyFaintTorch ();

		if (null != player) {
			showMap (false, false);
			Destroy (player.gameObject);
			player = null;
		}

		examineMode = false;
		wizardDead = false;
		climbing = false;
		pauseGame (false);
		keyboardController.clearBuffer ();
		generateCreaturePopped = false;
		heartBase.SetActive (false);

		currentScreenType = screenTypeIndex.kBlackScreenWithStripe;
		screen.changeToScreen (currentScreenType);

		if (restartIntro) {
			playingGame = false;
			keyboardController.active = false;
			StartCoroutine (graphicsManager.fadeWizard (wizardFadeType.kBeforeGame));
		} else {
			playingGame = true;
			keyboardController.active = true;
			graphicsManager.StartCoroutine ("displayPrepareMessage");
		}

		mazeManager.generateOriginalMazes (true);
	}
		
	public void prepareMessageComplete(){
		examineMode = false;

		if (climbing) {
			// load new level, continue from there

			climbing = false;
			currentScreenType = screenTypeIndex.kBlackScreenWithStripe == currentScreenType ? screenTypeIndex.kWhiteScreenWithStripe : screenTypeIndex.kBlackScreenWithStripe;
			screen.changeToScreen (currentScreenType);
			startHeart (0 == heartIndex ? 1 : 0);
			refreshStatusScreen ();
			currentMaze.drawPlayersView (player, false, false, false, null);
			keyboardController.createPrompt (true);
			mazeManager.creatureManager.randomizeCreaturePositions (currentMaze);
			mazeManager.creatureManager.activateCreaturesOnLevel (wizardDead ? -1 : currentMazeLevel, true);
			StartCoroutine ("generateCreatureTimer");
			StartCoroutine ("scheduler");
		} else if (playingGame) {
			startGame ();
		} else {
			StartCoroutine ("startDemo");
		}
	}

	void startGame() {
		currentMazeLevel = 0;
		currentMaze = mazeManager.mazeList [currentMazeLevel];
		GameObject p = Instantiate (playerPrefabs [0]);
		player = p.GetComponent<Player> ();
		player.gameController = this;

		startHeart (0);
		player.StartCoroutine ("heartSlowTimer");
		refreshStatusScreen ();
		currentMaze.drawPlayersView (player, false, false, false, null);
		keyboardController.createPrompt (true);
		mazeManager.creatureManager.activateCreaturesOnLevel (0, true); // an imp on level zero looks for gold rings to steel and stake out on level 2
		StartCoroutine ("generateCreatureTimer");
		StartCoroutine ("scheduler");
	}

	IEnumerator startDemo() {
		currentMazeLevel = 2;
		currentMaze = mazeManager.mazeList [currentMazeLevel];
		GameObject p = Instantiate (playerPrefabs [1]);
		player = p.GetComponent<Player> ();
		player.gameController = this;

		yield return StartCoroutine ("showMapForDemo");
		startHeart (0);
		player.StartCoroutine ("heartSlowTimer");
		refreshStatusScreen ();
		currentMaze.drawPlayersView (player, false, false, false, null);
		mazeManager.creatureManager.activateCreaturesOnLevel (2, true);
		demoCommandIndex = -1;
		keyboardController.createPrompt (true);
		StartCoroutine ("scheduler");
	}

	IEnumerator showMapForDemo() {
		showMap (true, true);
		yield return new WaitForSeconds (3.0f);
		showMap (false, false);
	}

	IEnumerator addDemoKeywordsToBuffer() {
		if (-1 == demoCommandIndex) {
			yield return new WaitForSeconds (1.5f);
			demoCommandIndex ++;
		}
		if (2 == demoCommandIndex || 7 == demoCommandIndex || 8 == demoCommandIndex) {
			yield return new WaitForSeconds (1.35f);
			demoCommandIndex *= -1;
		} else if (demoCommandIndex < demoCommands.Length) {
			Keyword[] keywords;
			int keywordIndex;
			demoCommandIndex *= demoCommandIndex < -1 ? -1 : 1;
			keywordIndex = 0;
			keywords = demoCommands[demoCommandIndex++].keywords;
			foreach (Keyword kw in keywords) {
				keyboardController.addStringToBuffer (kw.name + " ");
				keyboardController.processbuffer ();
				keywordIndex++;
				yield return new WaitForSeconds (keywordIndex == keywords.Length ? 0.0f  : 1.75f);
			}
			keyboardController.addStringToBuffer ("v"); // strange delay to develop "thinking..." pattern in text response
		} else {
			yield return new WaitForSeconds (3.0f);
			startNewGame(true);
		}
	}
		
	public void toggleMap(){
		if (null != player) {
			showMap (!screen.showingMap, true);
		}
	}

	public void showMap(bool show, bool seerScroll){
		keyboardController.active = !show && playingGame;
		if (show) {
			mazeManager.drawMaze (currentMazeLevel);
		}
		screen.showMapScreen (show);
		mazeManager.creatureManager.showCreaturesOnMap (currentMazeLevel, show & seerScroll);
		mazeManager.showItemsOnFloor (currentMazeLevel, show & seerScroll);
		vfManager.showVerticalFeaturesOnMap (currentMazeLevel, show);
	}

	void startHeart(int hIndex) {
		StopCoroutine ("heartbeat");
		heartIndex = hIndex;
		heartGroups [1 - hIndex].SetActive (false);
		heartGroups [hIndex].SetActive (true);
		heartsLarge [hIndex].SetActive (true);
		heartBase.SetActive (true);
		player.calcHeartDelay ();
		StartCoroutine ("heartbeat");
	}

	IEnumerator heartbeat() {
		yield return new WaitForSeconds (player.heartDelay * kJiffy);
		bool large = false == heartsLarge [heartIndex].activeSelf;
		heartsLarge [heartIndex].SetActive (large);
		heartSounds [large ? 1 : 0].Play ();
		StartCoroutine ("heartbeat");
	}

	void refreshStatusScreen(){
		screen.clearScreen (drawableScreenIndex.kStatusScreen);
		string rightString = kEmptyString;
		if (null != player.leftHand) {
			rightString = player.leftHand.displayName ();
		}
			
		string leftString = kEmptyString;
		if (null != player.rightHand) {
			leftString =  player.rightHand.displayName();
		}

		screen.drawString (drawableScreenIndex.kStatusScreen, rightString, IntVector2.zero(), true);
		screen.drawString (drawableScreenIndex.kStatusScreen, leftString, new IntVector2(statusScreenMaxChars - leftString.Length, 0 ), true);

		screen.applyChanges(drawableScreenIndex.kStatusScreen);
	}

	public IEnumerator playSound(AudioSource audioPlayer) {
		audioPlayer.Play ();
		yield return new WaitForSeconds (audioPlayer.clip.length);
	}

	IEnumerator generateCreatureTimer() {
		generateCreaturePopped = false;
		yield return new WaitForSeconds (300.0f); // 300 seconds = 5 minutes
		generateCreaturePopped = true;
	}

	IEnumerator scheduler() {
		if (!playingGame) {
			yield return StartCoroutine ("addDemoKeywordsToBuffer"); // in demo mode, this may create an executeCommand() co-routine
		}

		currentSchedulerTask = StartCoroutine ("getPlayerCommands");
		yield return currentSchedulerTask;

		if (player.heartSlowTimerPopped) {
			yield return player.StartCoroutine ("dissipateDamage");
		}

		if (null != player.litTorch && player.litTorch.checkTorchTime() && ! player.fainted) {
			currentMaze.drawPlayersView (player, false, false, examineMode, null);
		}
				
		if (generateCreaturePopped) {
			mazeManager.creatureManager.createRandomCreature (currentMaze);
			StartCoroutine ("generateCreatureTimer");
		}

		foreach (Creature creature in mazeManager.creatureManager.creatureLists[currentMazeLevel].creatures) {
			if (creature.actionTimerPopped) {
				currentSchedulerTask = creature.StartCoroutine ("performAction");
				yield return currentSchedulerTask;
			}
		}
				
		StartCoroutine ("scheduler");
	}
		
	IEnumerator getPlayerCommands() {
		Keyword[] keywords;
		while (null != (keywords = keyboardController.processbuffer())) {
			executePlayerCommandTask = StartCoroutine (executeCommand (keywords));
			yield return executePlayerCommandTask;
		};
		yield return null;
	}
		
	IEnumerator executeCommand(Keyword[] keywords) {
		instantCommandWithResults execInstantCommandWithResults = null;
		playerCommandTask = null;

		switch (System.Array.IndexOf (keyboardController.parser.commands, keywords [0])) {
		case 0:
			playerCommandTask = StartCoroutine (commandAttack (keywords));
			break;
		case 1:
			commandClimb (keywords);
			break;
		case 2:
			execInstantCommandWithResults = commandDrop;
			break;
		case 3:
			commandExamine ();
			break;
		case 4:
			execInstantCommandWithResults = commandGet;
			break;
		case 5:
			playerCommandTask = StartCoroutine (commandIncant (keywords));
			break;
		case 6:
			commandLook ();
			break;
		case 7:
			playerCommandTask = StartCoroutine (commandMove (keywords));
			break;
		case 8:
			execInstantCommandWithResults = commandPull;
			break;
		case 9:
			commandReveal (keywords);
			break;
		case 10:
			execInstantCommandWithResults = commandStow;
			break;
		case 11:
			playerCommandTask = StartCoroutine (commandTurn (keywords));
			break;
		case 12:
			playerCommandTask = StartCoroutine (commandUse (keywords));
			break;
		case 13:
			commandZload ();
			break;
		case 14:
			commandZsave ();
			break;
		}

		if (null != execInstantCommandWithResults) {
			if (execInstantCommandWithResults (keywords)) {
				if (! player.fainted) {
					keyboardController.createPrompt (false);
				}
			} else {
				keyboardController.badCommand ();
			}
			yield return null;
		} else if (null != playerCommandTask) {
			yield return playerCommandTask;
			if (! player.fainted) {
				keyboardController.createPrompt (false);
			}
		}
	}

	/// <summary>
	/// Decrement number of charges for player's charging ring after each use
	/// </summary>
	/// <returns>The ring charge: returns Item instead of Ring to make it easier to handle no more rings condition</returns>
	/// <param name="h">Hand everring is held in</param>
	/// <param name="ring">Ring</param>
	Item useRingCharge(hand h, Ring ring) {
		if (0 == --ring.charges) {
			Destroy (ring.gameObject);
			Item goldRing = Instantiate (goldRingPrefab).GetComponent<Item> ();
			player.putItemInHand (h, goldRing);
			refreshStatusScreen ();
			return goldRing;
		} 
		return ring;
	}

	IEnumerator commandAttack(Keyword[] keywords){
		int handIndex = System.Array.IndexOf (keywords [0].directions, keywords [1]);

		Item item = player.getItemFromHand ((hand)handIndex);

		if (null == item) {
			item = emptyHandItem;
			currentSoundTask = StartCoroutine (playSound (item.audioPlayer));
		} else {
			currentSoundTask = StartCoroutine (playSound (item.audioPlayer));
			if (!item.revealed && null != item.unrevealedPrefab) {
				item = item.unrevealedPrefab;
			}
		}

		yield return currentSoundTask;

		IntVector2 iMultipliers = new IntVector2 (item.offenseMultiplierMagical, item.offenseMultiplierPhysical);

		if (item is Ring && 0 < ((Ring)item).charges) {
			item = useRingCharge ((hand)handIndex, (Ring)item);
		}

		int playerDamage = player.powerLevel * (iMultipliers.x + iMultipliers.y) / 1024;

		Creature creature = mazeManager.creatureManager.creatureAtPosition (player.mapPosition, currentMazeLevel);
		if (null != creature) {
			yield return StartCoroutine (attackedCreature (creature, item, iMultipliers, playerDamage));
		}

		yield return StartCoroutine (player.takeDamage (playerDamage));
	}
		
	IEnumerator attackedCreature(Creature creature, Item item, IntVector2 offenseMultipliers, int playerDamage){
		bool hits = attackHit (player.powerLevel, creature.powerLevel, creature.damage);
		if (hits) {
			// Without a burning torch the player only hits by chance
			if (null == player.litTorch || "DEAD" == player.litTorch.adjective.name) {
				hits = (currentMaze.randomizer.random () & 3) == 0; // 25% chance
			}
		}

		bool charging = item is Ring;

		if (hits || charging) {
			currentSoundTask = StartCoroutine (playSound (playerHitCreatureSound));
			yield return currentSoundTask;
			keyboardController.displayHit ();
			// Reduce creature powerLevel by attack results
			creature.damage += attackDamage (player.powerLevel, offenseMultipliers, creature.defenseMultipliers);
			if (dropCreatureItemsIfDead (creature)) {

				int nameLength = creature.name.IndexOf ('(');
				string creatureName = -1 == nameLength ? creature.name : creature.name.Substring (0, nameLength);
				bool killedImage = "wizardsImage" == creatureName;
				bool killedWiz = "wizard" == creatureName;

				player.powerLevel += creature.powerLevel / 8;
				mazeManager.creatureManager.removeCreature (creature, currentMazeLevel);
				currentMaze.drawPlayersView (player, false, false, examineMode, null);
				currentSoundTask = StartCoroutine (playSound (playerKilledCreatureSound));
				yield return currentSoundTask;
				if (killedImage) {
					yield return StartCoroutine (player.takeDamage (playerDamage));
					yield return StartCoroutine ("killedWizardsImage");
				} else if (killedWiz) {
					killedWizard ();
				}
			}
		}
	}
		
	IEnumerator killedWizardsImage() {
		yield return new WaitForSeconds (0.5f);
		StopCoroutine ("heartbeat");
		graphicsManager.StopAllCoroutines ();
		graphicsManager.clearStatusAndBottomScreens (true);
		graphicsManager.destroyFaintTorch ();
		player.StopAllCoroutines ();

		mazeManager.creatureManager.activateCreaturesOnLevel (-1, true);
		heartBase.SetActive (false);
		examineMode = false; 
		yield return StartCoroutine (graphicsManager.fadeWizard (wizardFadeType.kAfterWizardsImageDefeated)); // shows WIN message centered on status screen
		player.totalWeight = 200;
		currentMaze = mazeManager.mazeList [++currentMazeLevel];
		player.mazeLevel = currentMazeLevel;
		currentMaze.randomizer.spin (-1); // randomize position by spinning randomizer with random value (-2 to 181)

		do{
			player.mapPosition = currentMaze.randomizer.randomMazePosition (32, 32); // must find open space
		} while (Maze.kWallValue == currentMaze.getPositionValue(player.mapPosition));

		// Remove all items in backpack except for " a glowing torch"
		Item[] items = player.backpack.ToArray ();
		for (int i = 0; i < items.Length; i++) {
			Item item = items [i];
			if (item != player.litTorch) {
				player.backpack.Remove (item);
				Destroy (item.gameObject);
			}
		}

		player.StartCoroutine ("heartSlowTimer");
		climbing = true;
		StopAllCoroutines ();
		// don't restart new level until player presses spacebar;
	}

	/// <summary>
	/// Enables user to play after wizard is killed.
	/// </summary>
	void killedWizard() {
		mazeManager.creatureManager.makeAllCreaturesDropAllItems();
		mazeManager.destroyItemsOnFloor(true);
		foreach (Item item in player.backpack) {
			Destroy (item.gameObject);
		}
		player.backpack.Clear ();

		if (null != player.leftHand) {
			Destroy (player.leftHand.gameObject);
			player.leftHand = null;
		}
		if (null != player.rightHand) {
			Destroy (player.rightHand.gameObject);
			player.rightHand = null;
		}
		refreshStatusScreen ();
		mazeManager.creatureManager.activateCreaturesOnLevel (-1, true);
		wizardDead = true;

		GameObject g = Instantiate (wizardDeadTorchPrefab, player.transform);
		player.litTorch = g.GetComponent<Torch> ();

		currentMaze.drawPlayersView (player, false, false, false, null);

	}

	public bool attackHit(int attackerPower, int defenderPower, int defenderDamage) {
		int defenderEffectivePower = defenderPower - defenderDamage;
		int score = 15 - ((4 * defenderEffectivePower) / attackerPower);
		score = score <= 0 ? -3 : score - 3;
		score *= score < 0 ? 25 : 10;
		return currentMaze.randomizer.random () + score - 127 >= 0; 
	}

	// Higher nonneutral damage multipliers increase damage. Does NOT deal damage.
	public int attackDamage(int attackerPower, IntVector2 attackMultipliers, IntVector2 defenseMultipliers) {
		int damageMagical = attackerPower * attackMultipliers.x / 128 * defenseMultipliers.x / 128;
		int damagePhysical = attackerPower * attackMultipliers.y / 128 * defenseMultipliers.y / 128;
		return damageMagical + damagePhysical;
	}

	/// <summary>
	/// Dropes items lugged by creature only if creature has 0 power.
	/// </summary>
	/// <returns><c>true</c>, creature has 0 power, dropping all items lugged by creature <c>false</c> otherwise.</returns>
	/// <param name="creature">Creature.</param>
	bool dropCreatureItemsIfDead(Creature creature) {
		if (creature.damage >= creature.powerLevel) {
			foreach (Item item in creature.items) {
				item.mapPosition = new IntVector2 (creature.mapPosition);
				item.updatePosition ();
				currentMaze.itemsOnFloor.Insert(0, item);
				item.transform.parent = currentMaze.transform;
			}
			return true;
		}
		return false;
	}


	void commandClimb(Keyword[] keywords) {
		bool validMove = false;
		int upOrDown = System.Array.IndexOf (keywords [0].directions, keywords [1]);
		if (0 == upOrDown) {
			// climbing up
			if (vfManager.canClimbUp(currentMazeLevel, player.mapPosition)) {
				currentMaze = mazeManager.mazeList[--currentMazeLevel];
				validMove = true;
			}
		}else{
			if (vfManager.canClimbDown(currentMazeLevel, player.mapPosition)) {
				currentMaze = mazeManager.mazeList[++currentMazeLevel];
				validMove = true;
			}
		}

		if (validMove) {
			StopAllCoroutines ();
			StartCoroutine ("heartbeat");
			examineMode = false;
			mazeManager.creatureManager.activateCreaturesOnLevel (-1, true);
			graphicsManager.StartCoroutine ("displayPrepareMessage"); // continue climb after
			player.mazeLevel = currentMazeLevel;
			climbing = true;
		} else {
			keyboardController.badCommand ();
		}
	}

	bool commandDrop(Keyword[] keywords){
		int rightOrLeft = System.Array.IndexOf (keywords [0].directions, keywords [1]);
		Item item = player.getItemFromHand ((hand)rightOrLeft);
		if (null == item) {
			return false;
		}
		player.putItemInHand ((hand)rightOrLeft, null);
		item.mapPosition = new IntVector2 (player.mapPosition);
		item.updatePosition ();
		currentMaze.itemsOnFloor.Insert(0, item);
		item.transform.parent = currentMaze.transform;
		player.totalWeight -= item.weight;
		refreshStatusScreen ();
		currentMaze.drawPlayersView (player, false, false, examineMode, null);
		return true;
	}
		
	void commandExamine(){
		examineMode = true;
		currentMaze.drawPlayersView (player, false, false, true, null);
		keyboardController.createPrompt (false);
	}

	bool commandGet(Keyword[] keywords) {
		int rightOrLeft = System.Array.IndexOf (keywords [0].directions, keywords [1]);
		List<Item> items = currentMaze.itemsAtPosition (player.mapPosition);

		if ((0 == rightOrLeft && null != player.leftHand) || (1 == rightOrLeft && null != player.rightHand) || 0 == items.Count) {
			return false;
		}

		Keyword keyword = keywords [keywords.Length - 1];
		Keyword adjective = keywords.Length > 3 ? keywords [2] : null;

		foreach (Item item in items) {
			if (null == adjective ? item.itemType == keyword : adjective == item.adjective) {
				item.showMapIcon (false);
				player.putItemInHand ((hand)rightOrLeft, item);
				currentMaze.itemsOnFloor.Remove (item);
				player.totalWeight += item.weight;
				refreshStatusScreen ();
				currentMaze.drawPlayersView (player, false, false, examineMode, null);
				return true;
			}
		}

		return false;
	}

	IEnumerator commandIncant(Keyword[] keywords){
		if (1 < keywords.Length) {
			hand h = hand.kLeft;
			Item item = player.getItemFromHand (hand.kLeft);
			if (null == item || null == item as Ring || keywords [1] != ((Ring)item).incantation) {
				item = player.getItemFromHand (hand.kRight);
				if (null != item && null != item as Ring && keywords [1] == ((Ring)item).incantation) {
					h = hand.kRight;
				} else {
					item = null;
				}
			}

			if (null != item) {
				currentSoundTask = StartCoroutine (playSound (item.audioPlayer));
				yield return currentSoundTask;
				GameObject gObj = Instantiate (((Ring)item).incantedPrefab);
				Destroy (item.gameObject);
				Ring incantedRing = gObj.GetComponent<Ring> ();
				player.putItemInHand (h, incantedRing);
				refreshStatusScreen ();
				if ("FINAL" == incantedRing.adjective.name) {
					yield return new WaitForSeconds (0.5f);
					gameOver (true, true);
				}
			} else {
				yield return null;
			}
		} else {
			yield return null;
		}
	}

	void commandLook(){
		examineMode = false;
		currentMaze.drawPlayersView (player, false, false, false, null);
		keyboardController.createPrompt (false);
	}

	IEnumerator commandMove(Keyword[] keywords){
		int forwardRightLeftBack;
		turnDirection turn = turnDirection.kLeft;
		mazeDirectionIndex mazeDir;

		if (1 == keywords.Length) {
			mazeDir = player.facingDirection;
			forwardRightLeftBack = 3;
		} else {
			forwardRightLeftBack = System.Array.IndexOf (keywords [0].directions, keywords [1]);
			turn = forwardRightLeftBack == 0 ? turnDirection.kTurnNone : forwardRightLeftBack == 1 ? turnDirection.kRight : forwardRightLeftBack == 2 ? turnDirection.kAround : turnDirection.kLeft;
			mazeDir = currentMaze.directionAfterTurn (player.facingDirection, turn);
		}

		bool canMove = currentMaze.canMoveInDirection (player.mapPosition, mazeDir);

		if (forwardRightLeftBack > 1) {
			// Move back or left three quarters
			currentMaze.drawPlayersView (player, true, 2 == forwardRightLeftBack, examineMode, null);
			yield return new WaitForSeconds (moveDelay);
			if (canMove) {
				player.mapPosition = currentMaze.stepPositionInDirection (player.mapPosition, mazeDir);
				player.updatePosition ();
			} else {
				// Make a thump sound
				currentSoundTask = StartCoroutine (playSound (playerHitWallSound));
			}
			currentMaze.drawPlayersView (player, false, false, examineMode, null);
			yield return new WaitForSeconds (moveDelay);
			yield return player.StartCoroutine ("takeMoveDamage");

		} else if (canMove) {
			player.mapPosition = currentMaze.stepPositionInDirection (player.mapPosition, mazeDir);
			player.updatePosition ();

			if (examineMode) {
				currentMaze.drawPlayersView (player, false, false, true, null);	
				yield return null;	
			} else {
				yield return StartCoroutine (graphicsManager.turn(turn));
				currentMaze.drawPlayersView (player, false, false, false, null);					
				yield return player.StartCoroutine ("takeMoveDamage");	
			}
		} else {

			// Make a thump sound
			currentSoundTask = StartCoroutine (playSound(playerHitWallSound));
			yield return currentSoundTask;
			yield return player.StartCoroutine ("takeMoveDamage");	
		}
	}

	bool commandPull(Keyword[] keywords){
		int rightOrLeft = System.Array.IndexOf (keywords [0].directions, keywords [1]);
		if ((0 == rightOrLeft && null != player.leftHand) || (1 == rightOrLeft && null != player.rightHand) || 0 == player.backpack.Count) {
			return false;
		}

		Keyword keyword = keywords [keywords.Length - 1];
		Keyword adjective = keywords.Length > 3 ? keywords [2] : null;

		foreach (Item item in player.backpack) {
			if (null == adjective ? item.itemType == keyword : adjective == item.adjective) {
				player.putItemInHand ((hand)rightOrLeft, item);
				player.backpack.Remove (item);
				refreshStatusScreen ();
				if (player.litTorch == item) {
					player.litTorch.StopAllCoroutines ();
					player.litTorch.torchBurnTimerPopped = false;
					player.litTorch = null;
				}
				currentMaze.drawPlayersView (player, false, false, examineMode, null);
				return true;
			}
		}

		return false;
	}

	void commandReveal(Keyword[] keywords) {
		int handIndex = System.Array.IndexOf (keywords [0].directions, keywords [1]);
		Item item = player.getItemFromHand ((hand)handIndex);
		if (null != item && item.revealStregthRequired * 25 <= player.powerLevel ) {
			item.revealed = true;
			if (item is Torch) {
				((Torch)item).torchRevealed ();
			}
			refreshStatusScreen ();
		}	
		keyboardController.createPrompt (false);
	}

	bool commandStow(Keyword[] keywords){
		int rightOrLeft = System.Array.IndexOf (keywords [0].directions, keywords [1]);
		Item item = player.getItemFromHand ((hand)rightOrLeft);
		if (null == item) {
			return false;
		}
		player.putItemInHand ((hand)rightOrLeft, null);
		player.backpack.Insert (0, item);
		item.transform.parent = player.backpackChild.transform;
		refreshStatusScreen ();
		currentMaze.drawPlayersView (player, false, false, examineMode, null);
		return true;
	}
		
	IEnumerator commandTurn(Keyword[] keywords){
		turnDirection turnDir = (turnDirection)System.Array.IndexOf (keywords [0].directions, keywords [1]);
		player.facingDirection = currentMaze.directionAfterTurn (player.facingDirection, turnDir);
		if (examineMode) {
			yield return null;	
		} else {
			yield return StartCoroutine (graphicsManager.turn(turnDir));
			currentMaze.drawPlayersView (player, false, false, false, null);		
			yield return new WaitForSeconds (0.5f);
		}
	}

	void useTorch(hand h, Torch torch){
		if (null != player.litTorch) {
			player.litTorch.StopAllCoroutines ();
			player.litTorch.torchBurnTimerPopped = false;
		}
		player.litTorch = torch;
		player.litTorch.StartCoroutine ("torchBurnTimer");
		player.putItemInHand (h, null);
		player.backpack.Add (torch);
		torch.transform.parent = player.backpackChild.transform;
		refreshStatusScreen ();
		currentMaze.drawPlayersView (player, false, false, examineMode, null);
	}

	IEnumerator useFlask(hand h, Item flask){
		string flaskAdjective = flask.adjective.name;
		Destroy (flask.gameObject);
		GameObject gObj = Instantiate (emptyFlaskPrefab);
		flask = gObj.GetComponent<Item> ();
		player.putItemInHand (h, flask);
		refreshStatusScreen ();

		switch (flaskAdjective) {
		case "ABYE" :
			int maxDamage = (int)(player.powerLevel * 0.8f); // based on original game: 208 of 256
			yield return StartCoroutine (player.takeDamage (maxDamage));
			break;
		case "HALE" : 
			yield return StartCoroutine (player.takeDamage (-player.damage));
			break;
		case "THEWS" : 
			// Based on original game: powerlevel is increased by 1000 points
			player.powerLevel += 1000;// converted to damage every move by drinker, so don't put into effect directly.
			yield return null;
			break;
		}
	}


	IEnumerator commandUse(Keyword[] keywords){
		int handIndex = System.Array.IndexOf (keywords [0].directions, keywords [1]);
		Item item = player.getItemFromHand ((hand)handIndex);
		if (null != item) {
			switch (item.itemType.name) {
			case "TORCH":
				useTorch ((hand)handIndex, (Torch)item);
				currentSoundTask = StartCoroutine (playSound (item.audioPlayer));
				yield return currentSoundTask;
				break;
			case "FLASK":
				if (kEmptyString != item.adjective.name) {
					currentSoundTask = StartCoroutine (playSound (item.audioPlayer));
					yield return currentSoundTask;
					yield return useFlask ((hand)handIndex, item);
				}
				break;
			case "SCROLL": // kBlastScroll, kFreezeScroll, kLazeScroll, kMagicScroll, kScaremScroll, kSeerScroll :
				if (item.revealed) {
					currentSoundTask = StartCoroutine (playSound (item.audioPlayer));
					yield return currentSoundTask;
					showMap (true, "SEER" == item.adjective.name);
				}
				break;
			}
		}
		yield return null;
	}

	void commandZload(){
		string saveGame = PlayerPrefs.GetString ("saveGame" + saveGameName, "");
		if ("" == saveGame) {
			keyboardController.createPrompt (false);
			return;
		}
		gameOver (false, false);
		GameSaveData saveData = JsonUtility.FromJson<GameSaveData>(saveGame); 
		mazeManager.loadFromSaveData (saveData.mazeManager);
		mazeManager.creatureManager.loadFromSaveData (saveData.creatureManager, mazeManager.mazeList);
		loadFromSaveData (saveData.gameController);

	}

	void commandZsave(){
		GameSaveData gameSaveData = generateGameSaveData ();
		PlayerPrefs.SetString("saveGame" + saveGameName, JsonUtility.ToJson(gameSaveData));
		keyboardController.createPrompt (false);
	}

	public GameSaveData generateGameSaveData() {
		GameSaveData saveData = new GameSaveData ();
		saveData.mazeManager = mazeManager.generateSaveData ();
		saveData.creatureManager = mazeManager.creatureManager.generateSaveData ();
		saveData.gameController = generateSaveData ();
		return saveData;
	}

	public GameControllerSaveData generateSaveData(){
		GameControllerSaveData saveData = new GameControllerSaveData ();
		saveData.heartIndex = this.heartIndex;
		saveData.currentScreenType = currentScreenType;
		saveData.currentMazeLevel = currentMazeLevel;
		saveData.wizardDead = wizardDead;
		saveData.player = player.generateSaveData ();
		return saveData;
	}

	public void loadFromSaveData(GameControllerSaveData saveData){
		currentScreenType = saveData.currentScreenType;
		screen.changeToScreen (currentScreenType);

		currentMazeLevel = saveData.currentMazeLevel;
		currentMaze = mazeManager.mazeList [currentMazeLevel];
		wizardDead = saveData.wizardDead;

		Destroy (player.gameObject);
		GameObject p = Instantiate (playerPrefabs [2]); // loaded game has been already started
		player = p.GetComponent<Player> ();
		player.gameController = this;
		player.loadFromSaveData (saveData.player);

		if (wizardDead) {
			// wizard's deadows torch is unrevealed
			GameObject g = Instantiate (wizardDeadTorchPrefab, player.transform);
			player.litTorch = g.GetComponent<Torch> ();
		}

		startHeart (saveData.heartIndex);
		player.StartCoroutine ("heartSlowTimer");
		refreshStatusScreen ();
		currentMaze.drawPlayersView (player, false, false, false, null);
		keyboardController.createPrompt (true);
		keyboardController.active = true;
		mazeManager.creatureManager.activateCreaturesOnLevel (wizardDead ? -1 : currentMazeLevel, false);
		StartCoroutine ("generateCreatureTimer");
		StartCoroutine ("scheduler");
	}

	public void gameOver(bool won, bool runAnimation = true) {
		StopAllCoroutines ();
		graphicsManager.StopAllCoroutines ();
		player.StopAllCoroutines ();

		mazeManager.creatureManager.activateCreaturesOnLevel (-1, true);
		StopCoroutine ("generateCreatureTimer");
		heartBase.SetActive (false);
		keyboardController.active = false;
		graphicsManager.clearStatusAndBottomScreens (true);
		graphicsManager.destroyFaintTorch ();
		examineMode = false;
		if (runAnimation) {
			StartCoroutine (endGameAnimation (won));
		}
	}

	public IEnumerator endGameAnimation(bool won) {
		yield return StartCoroutine (graphicsManager.fadeWizard (won ? wizardFadeType.kAfterWinning : wizardFadeType.kOnPlayerDeath));
		playingGame = false;
	}

	private void Update(){
		// Menu Key code is not supported in WebGL, approximate by not showing the menu button when in fullsize browser mode
		// and menu is not already opened with the menu button
		menuButton.SetActive (webGL && UnityEngine.Screen.fullScreen && !menu.activeSelf);
	}
}
