/*
 * xUnit tests that drive a whole game through the Game harness: each starts a game, sends typed
 * commands, advances simulated time with run or runUntil, and asserts on world, player and screen
 * state. runUntil returns whether its condition became true within the given number of seconds.
 * Small static helpers find a creature by name prefix, wake it, or put a prefab's item in a hand.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

public class WorldTests {
	/// <summary>
	/// Returns the first creature on that level whose name starts with the prefix, or null when
	/// none matches.
	/// </summary>
	static Creature creature(Game g, int level, string name) {
		return g.gc.mazeManager.creatureManager.creatureLists[level].creatures.Find(c => c.name.StartsWith(name));
	}

	/// <summary>
	/// Clearing inactive and starting the actionTimer coroutine by its string name lets the
	/// creature act at once, without a level activation.
	/// </summary>
	static void wake(Creature c) {
		c.inactive = false;
		c.StartCoroutine("actionTimer");
	}

	[Fact]
	public void aCreatureComesForThePlayerPicksUpItemsAndFights() {
		Game g = Game.newGame();
		g.command("PULL RIGHT SWORD");
		g.command("DROP RIGHT");
		Creature spider = creature(g, 0, "spider");
		spider.mapPosition = new IntVector2(17, 17);
		wake(spider);
		Assert.True(g.runUntil(() => spider.mapPosition == g.player.mapPosition, 10));
		// The spider should end up facing down once it reaches the player's square.
		Assert.Equal(mazeDirectionIndex.kDown, spider.facingDirection);
		Assert.True(g.runUntil(() => spider.items.Exists(i => i.name.StartsWith("swordWooden")), 5));
		Assert.Empty(g.gc.currentMaze.itemsOnFloor);
		// Damage above 20 within 60 seconds shows the spider has fought the player.
		Assert.True(g.runUntil(() => g.player.damage > 20, 60));
	}

	[Fact]
	public void aNewCreatureJoinsAfterFiveMinutesAndActsAfterTheNextClimb() {
		Game g = Game.newGame();
		int count = g.gc.mazeManager.creatureManager.creatureLists[0].creatures.Count;
		// 301 seconds is just past the five minutes after which a creature is added to level 0.
		g.run(301);
		Assert.Equal(count + 1, g.gc.mazeManager.creatureManager.creatureLists[0].creatures.Count);
		// The newcomer is appended, so it sits at the old count as index.
		Creature newcomer = g.gc.mazeManager.creatureManager.creatureLists[0].creatures[count];
		Assert.True(newcomer.inactive);
		g.player.mapPosition = new IntVector2(17, 17);
		g.command("CLIMB DOWN", 5);
		g.gc.mazeManager.creatureManager.activateCreaturesOnLevel(-1, true);
		g.command("CLIMB UP", 5);
		Assert.False(newcomer.inactive);
		IntVector2 start = new IntVector2(newcomer.mapPosition);
		// Either movement or picking up an item counts as the newcomer acting.
		Assert.True(g.runUntil(() => start != newcomer.mapPosition || newcomer.items.Count > 0, 30));
		g.gc.mazeManager.creatureManager.activateCreaturesOnLevel(-1, true);
		g.run(301);
		Assert.Equal(count + 2, g.gc.mazeManager.creatureManager.creatureLists[0].creatures.Count);
	}

	[Fact]
	public void theHeartBeatsFasterWithDamageTheDamageHealsAndThePlayerFaintsAndComesRound() {
		Game g = Game.newGame();
		int beats = 0;
		bool large = g.gc.heartsLarge[0].activeSelf;
		// Counts toggles of the first large heart over a span; the predicate always returns false,
		// so runUntil runs the full time.
		Func<float, int> count = seconds => {
			beats = 0;
			g.runUntil(() => { if (large != g.gc.heartsLarge[0].activeSelf) { large = !large; beats++; } return false; }, seconds);
			return beats;
		};
		int calm = count(5);
		g.player.damage = 300;
		// Damage is set directly, so the heart delay must be recomputed for the faster beat to
		// show.
		g.player.calcHeartDelay();
		Assert.True(count(5) > calm);
		// Some of the 300 damage heals during those five seconds.
		Assert.True(g.player.damage < 300);

		g.player.damage = 385;
		// A move is needed for the new damage to take effect; the keyboard stays off while the
		// player is fainted.
		g.command("MOVE", 1);
		Assert.True(g.player.fainted);
		Assert.False(g.gc.keyboardController.active);
		Assert.True(g.runUntil(() => !g.player.fainted, 60));
		Assert.True(g.gc.keyboardController.active);
	}

	[Fact]
	public void damagePastThePowerEndsTheGameAndAKeyStartsAgain() {
		Game g = Game.newGame();
		// Damage equal to the power level is enough to end the game.
		g.player.damage = g.player.powerLevel;
		g.command("MOVE", 1);
		Assert.True(g.runUntil(() => g.screenText(drawableScreenIndex.kBottomScreen).Contains("YET ANOTHER DOES NOT RETURN..."), 30));
		Assert.False(g.gc.playingGame);
		g.type("x");
		// Any key starts a fresh game with a new player and zero damage.
		Assert.True(g.runUntil(() => null != g.player && g.gc.keyboardController.active && 0 == g.player.damage, 5));
	}

	[Fact]
	public void aLitTorchBurnsDownAndGoesDead() {
		Game g = Game.newGame();
		g.lightTorch();
		Torch torch = g.player.litTorch;
		int lit = g.whitePixels(drawableScreenIndex.kTopScreen);
		// Up to 700 seconds are allowed for the torch to burn out.
		Assert.True(g.runUntil(() => "DEAD" == torch.adjective.name, 700));
		Assert.Equal(5, torch.lightPhysical);
		// Fewer white pixels on the top screen shows the view has dimmed.
		Assert.True(g.whitePixels(drawableScreenIndex.kTopScreen) < lit);
		Assert.Equal("DEAD TORCH", torch.displayName());
	}

	[Fact]
	public void killingTheImageLeadsToLevelThreeAndKillingTheWizardLeavesTheSupremeRing() {
		Game g = Game.newGame();
		g.command("PULL RIGHT SWORD");
		g.lightTorch();
		g.player.mapPosition = new IntVector2(17, 17);
		g.command("CLIMB DOWN", 5);
		g.player.mapPosition = new IntVector2(12, 12);
		g.command("CLIMB DOWN", 5);
		Assert.Equal(2, g.player.mazeLevel);
		g.gc.mazeManager.creatureManager.activateCreaturesOnLevel(-1, true);
		give(g, "flaskHale", hand.kLeft);

		g.player.powerLevel = 40000;
		Creature image = creature(g, 2, "wizardsImage");
		// The image is put on the player's own square so the attack can reach it.
		image.mapPosition = new IntVector2(g.player.mapPosition);
		g.command("ATTACK RIGHT", 1);
		Assert.True(g.runUntil(() => g.screenText(drawableScreenIndex.kBottomScreen).Contains("YET I SHALL BE THERE..."), 10));
		Assert.True(g.runUntil(() => 3 == g.player.mazeLevel && g.gc.keyboardController.active, 20));
		// After the move to level three, only the lit torch is left in the backpack.
		Assert.Single(g.player.backpack);
		Assert.Same(g.player.litTorch, g.player.backpack[0]);

		g.gc.mazeManager.creatureManager.activateCreaturesOnLevel(-1, true);
		g.player.mapPosition = new IntVector2(16, 13);
		g.command("CLIMB DOWN", 5);
		g.gc.mazeManager.creatureManager.activateCreaturesOnLevel(-1, true);
		Creature wizard = creature(g, 4, "wizard");
		wizard.mapPosition = new IntVector2(g.player.mapPosition);
		g.player.powerLevel = 400000;
		g.command("ATTACK RIGHT", 3);
		// Killing the wizard swaps the torch, empties the backpack and right hand, and leaves one
		// supreme ring on the floor.
		Assert.True(g.gc.wizardDead);
		Assert.StartsWith("torchWizardDead", g.player.litTorch.name);
		Assert.Empty(g.player.backpack);
		Assert.Null(g.player.rightHand);
		Item ring = Assert.Single(g.gc.currentMaze.itemsAtPosition(g.player.mapPosition));
		Assert.StartsWith("ringSupreme", ring.name);
	}

	static void give(Game g, string prefabName, hand h) {
		// Builds the item from its prefab through the factory and puts its Item component in the
		// chosen hand.
		g.player.putItemInHand(h, PrefabFactory.gameObjectForPrefabName(prefabName).GetComponent<Item>());
	}

	[Fact]
	public void theDemoEndsByStartingTheIntroAgain() {
		// The plain constructor starts at the intro, whose demo adds a player and later removes
		// it.
		Game g = new Game();
		Assert.True(g.runUntil(() => null != g.player, 20));
		Assert.True(g.runUntil(() => null == g.player, 120));
		Assert.False(g.gc.playingGame);
		Assert.True(g.runUntil(() => g.screenText(drawableScreenIndex.kBottomScreen).Contains("I DARE YE TO ENTER"), 10));
	}

	[Fact]
	public void theMenuPausesSetsAndKeepsItsSlidersAndQuits() {
		Game g = Game.newGame();
		g.type("\u001b");
		Assert.True(g.gc.menu.activeSelf);
		// Opening the menu sets the time scale to zero, so the heart must not toggle.
		Assert.Equal(0, Time.timeScale);
		bool large = g.gc.heartsLarge[0].activeSelf;
		Assert.False(g.runUntil(() => large != g.gc.heartsLarge[0].activeSelf, 3));
		// These keys set the volume to 0.6 and the creature speed to 12, as checked below.
		g.type("+]]L\n");
		Assert.Equal(0.6f, AudioListener.volume, 3);
		Assert.Equal(12, g.gc.creatureSpeed);
		Assert.Equal("", g.text(drawableScreenIndex.kBottomScreen, 1).Substring(3));
		bool quit = false;
		Action onQuit = () => quit = true;
		Application.quitting += onQuit;
		// Console output is captured so the URL written on quit can be checked; the quitting
		// handler and console are restored afterwards.
		TextWriter console = Console.Out;
		StringWriter output = new StringWriter();
		Console.SetOut(output);
		g.type("wq");
		Console.SetOut(console);
		Application.quitting -= onQuit;
		Assert.True(quit);
		Assert.Contains(g.gc.nonWebGLButtons[0].GetComponent<OpenURL>().url, output.ToString());
		g.type("\u001b");
		Assert.False(g.gc.menu.activeSelf);
		Assert.Equal(1, Time.timeScale);

		// A second game reading the same prefs path shows that the slider settings were saved.
		Game restarted = new Game(g.prefsPath);
		restarted.run(0.1f);
		Assert.Equal(0.6f, restarted.gc.volumeSlider.value, 3);
		Assert.Equal(12, restarted.gc.creatureSpeed);
	}
}
