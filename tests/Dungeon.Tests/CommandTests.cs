/*
 * Each test starts from Game.newGame, types commands through Game.command and then checks the
 * player, the maze's floor items and the text or pixels read back from the screen textures. The
 * helpers give and creatureInRoom set up items and a creature directly, without commands.
 * Positions assume the start square (17, 19) facing up, so MOVE FORWARD reaches (17, 18). A
 * rejected command is answered by echoing it with " ???" on the bottom screen.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class CommandTests {
	/// <summary>
	/// Builds the named prefab through PrefabFactory, puts its Item in hand h and returns it so the
	/// test can check it later.
	/// </summary>
	static Item give(Game g, string prefabName, hand h) {
		Item item = PrefabFactory.gameObjectForPrefabName(prefabName).GetComponent<Item>();
		g.player.putItemInHand(h, item);
		return item;
	}

	/// <summary>
	/// Takes the first creature of creatureLists[0], which must not be empty, and puts it on the
	/// player's square so room-based commands find it.
	/// </summary>
	static Creature creatureInRoom(Game g) {
		Creature creature = g.gc.mazeManager.creatureManager.creatureLists[0].creatures[0];
		creature.mapPosition = new IntVector2(g.player.mapPosition);
		return creature;
	}

	[Fact]
	public void attackKillsTheCreatureAndDropsWhatItCarried() {
		Game g = Game.newGame();
		g.command("PULL RIGHT SWORD");
		g.lightTorch();
		Creature creature = creatureInRoom(g);
		Item carried = creature.items[0];
		List<Creature> creatures = g.gc.mazeManager.creatureManager.creatureLists[0].creatures;
		// Attacks up to five times and stops once the creature has left the list, so a creature
		// that dies on the first blow takes no more attacks.
		for (int i = 0; i < 5 && creatures.Contains(creature); i++) {
			g.command("A R");
		}
		Assert.DoesNotContain(creature, creatures);
		Assert.Contains(" !!!", g.screenText(drawableScreenIndex.kBottomScreen));
		Assert.Contains(carried, g.gc.currentMaze.itemsAtPosition(g.player.mapPosition));
		// The player has taken damage, so the creature struck back before it died.
		Assert.True(g.player.damage > 0);
	}

	[Fact]
	public void climbGoesDownAHoleAndUpALadderOnly() {
		Game g = Game.newGame();
		g.command("CLIMB DOWN");
		// Nothing to climb on the starting square; after two moves north, at (17, 17), C D works.
		Assert.Contains(" ???", g.screenText(drawableScreenIndex.kBottomScreen));
		g.command("MOVE");
		g.command("MOVE");
		Assert.Equal(new IntVector2(17, 17), g.player.mapPosition);
		// Only 0.5 s of game time, so PREPARE! is still on the top screen; run(4) then lets the
		// climb finish.
		g.command("C D", 0.5f);
		Assert.Contains("PREPARE!", g.screenText(drawableScreenIndex.kTopScreen));
		g.run(4);
		Assert.Equal(1, g.player.mazeLevel);
		Assert.Same(g.gc.mazeManager.mazeList[1], g.gc.currentMaze);
		Assert.True(g.gc.heartGroups[1].activeSelf);
		// The top screen's corner pixel is white on level 1 and black again on level 0.
		Assert.Equal(Color.white, g.texture(drawableScreenIndex.kTopScreen).GetPixel(0, 0));
		g.command("CLIMB UP", 5);
		Assert.Equal(0, g.player.mazeLevel);
		Assert.True(g.gc.heartGroups[0].activeSelf);
		Assert.Equal(Color.black, g.texture(drawableScreenIndex.kTopScreen).GetPixel(0, 0));

		// a new game begun while the climb's PREPARE! shows starts on level 0
		g.command("CLIMB DOWN", 0.5f);
		// Starting a new game during the climb's PREPARE! must leave the player on level 0 at (17,
		// 19), not on level 1.
		g.gc.startNewGame(false);
		g.run(4);
		Assert.Equal(0, g.player.mazeLevel);
		Assert.Equal(new IntVector2(17, 19), g.player.mapPosition);
	}

	[Fact]
	public void dropLaysTheItemOnTheFloor() {
		Game g = Game.newGame();
		g.command("PULL RIGHT SWORD");
		// Status row 0 shows the left hand first and the right hand at the far end.
		Assert.Equal("EMPTY               WOODEN SWORD", g.text(drawableScreenIndex.kStatusScreen, 0));
		int weight = g.player.totalWeight;
		Item sword = g.player.rightHand;
		g.command("DROP RIGHT");
		Assert.Null(g.player.rightHand);
		Assert.Contains(sword, g.gc.currentMaze.itemsAtPosition(g.player.mapPosition));
		// Total weight falls by exactly the sword's weight.
		Assert.Equal(weight - sword.weight, g.player.totalWeight);
		Assert.Equal("EMPTY                      EMPTY", g.text(drawableScreenIndex.kStatusScreen, 0));
		g.command("DROP LEFT");
		// Row 2 of the bottom screen holds the last answered command; dropping from an empty left
		// hand is rejected.
		Assert.EndsWith("DROP LEFT ???", g.text(drawableScreenIndex.kBottomScreen, 2));
	}

	[Fact]
	public void examineListsTheRoomAndTheBackpack() {
		Game g = Game.newGame();
		g.command("PULL RIGHT SWORD");
		g.command("DROP RIGHT");
		g.lightTorch();
		give(g, "flaskHale", hand.kLeft);
		g.command("STOW LEFT");
		// The creature is put in the room so the listing shows the !CREATURE! line.
		creatureInRoom(g);
		g.command("EXAMINE");
		string[] lines = g.screenText(drawableScreenIndex.kTopScreen).Split('\n');
		Assert.Equal("          IN THIS ROOM", lines[0]);
		Assert.Equal("           !CREATURE!", lines[1]);
		Assert.Equal("WOODEN SWORD", lines[2]);
		// A row of 32 '!' characters fills the full 256-pixel width at 8 pixels a character.
		Assert.Equal("!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!", lines[3]);
		Assert.Equal("            BACKPACK", lines[4]);
		Assert.Equal("PINE TORCH      FLASK", lines[5]);
		// Pixel (0, 47) lies in the sixth text row, the backpack items.
		Assert.Equal(Color.white, g.texture(drawableScreenIndex.kTopScreen).GetPixel(0, 47));
	}

	[Fact]
	public void getTakesAFloorItemOfThatTypeOrAdjective() {
		Game g = Game.newGame();
		g.command("PULL RIGHT SWORD");
		g.command("DROP RIGHT");
		// No shield lies on the floor, so the right hand stays empty.
		g.command("GET RIGHT SHIELD");
		Assert.Null(g.player.rightHand);
		Assert.Contains(". GET RIGHT SHIELD ???", g.screenText(drawableScreenIndex.kBottomScreen));
		g.command("PULL LEFT TORCH");
		// The left hand already holds the torch, so this GET is rejected.
		g.command("GET LEFT SWORD");
		Assert.Equal("TORCH", g.player.leftHand.itemType.name);
		Assert.Contains(". GET LEFT SWORD ???", g.screenText(drawableScreenIndex.kBottomScreen));
		// Abbreviated verb and hand plus an adjective pick up the sword, which leaves the floor
		// empty.
		g.command("G R WOODEN SWORD");
		Assert.Equal("SWORD", g.player.rightHand.itemType.name);
		Assert.Empty(g.gc.currentMaze.itemsOnFloor);
	}

	[Fact]
	public void incantChargesARingAndTheFinalRingWins() {
		Game g = Game.newGame();
		give(g, "ringEnergy", hand.kRight);
		g.command("INCANT JOULE");
		Ring joule = (Ring)g.player.rightHand;
		Assert.Equal("JOULE", joule.adjective.name);
		// Incanting JOULE on the energy ring names it JOULE and gives it 3 charges.
		Assert.Equal(3, joule.charges);
		give(g, "ringSupreme", hand.kLeft);
		g.command("INCANT FINAL", 5);
		// During the win sequence the keyboard controller is switched off.
		Assert.False(g.gc.keyboardController.active);
		Assert.True(g.runUntil(() => g.screenText(drawableScreenIndex.kBottomScreen).Contains("THE DUNGEON IS YOURS!"), 5));
		g.run(0.5f);
		g.type("x");
		// After the key, a new game starts with the keyboard active and two items in the backpack.
		Assert.True(g.runUntil(() => null != g.player && g.gc.keyboardController.active && 0 == g.player.backpack.Count - 2, 5));
	}

	[Fact]
	public void lookDrawsTheViewOnlyByTorchlight() {
		Game g = Game.newGame();
		g.command("LOOK");
		// Without a lit torch LOOK draws nothing; the threshold of 100 white pixels below only
		// checks that a view appears.
		Assert.Equal(0, g.whitePixels(drawableScreenIndex.kTopScreen));
		g.lightTorch();
		g.command("LOOK");
		Assert.True(g.whitePixels(drawableScreenIndex.kTopScreen) > 100);
	}

	[Fact]
	public void moveStepsEachWayAndThumpsIntoWalls() {
		Game g = Game.newGame();
		Maze maze = g.gc.currentMaze;
		g.command("MOVE FORWARD");
		Assert.Equal(new IntVector2(17, 18), g.player.mapPosition);
		// Moving back returns to (17, 19) without turning: the facing stays up.
		g.command("M B");
		Assert.Equal(new IntVector2(17, 19), g.player.mapPosition);
		Assert.Equal(mazeDirectionIndex.kUp, g.player.facingDirection);
		g.command("MOVE LEFT");
		// Moving left only happens if the maze is open to the left.
		Assert.Equal(maze.canMoveInDirection(new IntVector2(17, 19), mazeDirectionIndex.kLeft) ? new IntVector2(16, 19) : new IntVector2(17, 19), g.player.mapPosition);
		// Faces the last blocked direction it finds, so the next MOVE runs into a wall; the test
		// assumes the square has at least one.
		for (mazeDirectionIndex d = mazeDirectionIndex.kUp; d <= mazeDirectionIndex.kLeft; d++) {
			if (!maze.canMoveInDirection(g.player.mapPosition, d)) {
				g.player.facingDirection = d;
			}
		}
		IntVector2 before = new IntVector2(g.player.mapPosition);
		int damage = g.player.damage;
		g.command("MOVE");
		Assert.Equal(before, g.player.mapPosition);
		// A thump costs totalWeight / 8 + 3 in integer division, e.g. weight 40 adds 8.
		Assert.Equal(damage + g.player.totalWeight / 8 + 3, g.player.damage);
	}

	[Fact]
	public void pullTakesFromTheBackpackAndPutsOutALitTorch() {
		Game g = Game.newGame();
		g.lightTorch();
		Assert.NotNull(g.player.litTorch);
		// Pulling the lit torch from the backpack into a hand puts it out.
		g.command("PULL RIGHT PINE TORCH");
		Assert.Equal("TORCH", g.player.rightHand.itemType.name);
		Assert.Null(g.player.litTorch);
		Assert.Single(g.player.backpack);
		g.command("PULL RIGHT SWORD");
		// The right hand already holds the torch, so the sword cannot be pulled.
		Assert.EndsWith("PULL RIGHT SWORD ???", g.text(drawableScreenIndex.kBottomScreen, 2));
	}

	[Fact]
	public void revealNamesAnItemOnlyForAStrongEnoughPlayer() {
		Game g = Game.newGame();
		Item hale = give(g, "flaskHale", hand.kLeft);
		Item abye = give(g, "flaskAbye", hand.kRight);
		// Power one short of 25 times revealStregthRequired fails, e.g. a requirement of 4 gives
		// 99; exactly 100 succeeds below.
		g.player.powerLevel = 25 * abye.revealStregthRequired - 1;
		g.command("REVEAL RIGHT");
		Assert.False(abye.revealed);
		g.player.powerLevel = 25 * hale.revealStregthRequired;
		g.command("REVEAL LEFT");
		Assert.True(hale.revealed);
		Assert.Equal("HALE FLASK                 FLASK", g.text(drawableScreenIndex.kStatusScreen, 0));
	}

	[Fact]
	public void stowPutsTheHandsItemInTheBackpack() {
		Game g = Game.newGame();
		g.command("PULL RIGHT SWORD");
		Item sword = g.player.rightHand;
		g.command("STOW RIGHT");
		Assert.Null(g.player.rightHand);
		Assert.Same(sword, g.player.backpack[0]);
		// Stowing also moves the item's transform under backpackChild.
		Assert.Same(g.player.backpackChild.transform, sword.transform.parent);
	}

	[Fact]
	public void turnChangesTheFacingAndSweepsTheView() {
		Game g = Game.newGame();
		g.lightTorch();
		g.type("TURN RIGHT\n");
		// Checks mid-sweep: after 0.1 s the turn's line at x 5 is drawn white; run(2) then lets
		// the sweep finish.
		g.run(0.1f);
		Assert.Equal(mazeDirectionIndex.kRight, g.player.facingDirection);
		Assert.Equal(Color.white, g.texture(drawableScreenIndex.kTopScreen).GetPixel(5, g.gc.graphicsManager.turnTopLineY));
		g.run(2);
		// TURN AROUND from right faces left; TURN LEFT from left then faces down.
		g.command("T A");
		Assert.Equal(mazeDirectionIndex.kLeft, g.player.facingDirection);
		g.command("TURN LEFT");
		Assert.Equal(mazeDirectionIndex.kDown, g.player.facingDirection);
		Assert.NotEqual(Color.white, g.texture(drawableScreenIndex.kTopScreen).GetPixel(5, g.gc.graphicsManager.turnTopLineY));
	}

	[Fact]
	public void useLightsTorchesDrinksFlasksAndReadsScrolls() {
		Game g = Game.newGame();
		g.lightTorch();
		Assert.Null(g.player.leftHand);
		// USE on the torch moves it lit into the backpack and empties the left hand.
		Assert.Contains(g.player.litTorch, g.player.backpack);

		g.player.damage = 100;
		give(g, "flaskHale", hand.kLeft);
		g.command("USE LEFT");
		// The HALE flask takes damage from 100 to 0 and is left as an EMPTY FLASK.
		Assert.Equal(0, g.player.damage);
		Assert.Equal("EMPTY FLASK", g.player.leftHand.displayName());
		give(g, "flaskAbye", hand.kLeft);
		g.command("USE LEFT", 0.3f);
		// The ABYE flask, drunk from 0 damage, sets it to 320.
		Assert.Equal(320, g.player.damage);
		give(g, "flaskThews", hand.kLeft);
		g.command("USE LEFT");
		Assert.Equal(1400, g.player.powerLevel);

		Item scroll = give(g, "scrollSeer", hand.kRight);
		g.command("USE RIGHT");
		// An unrevealed seer scroll shows no map.
		Assert.False(g.gc.screen.showingMap);
		scroll.revealed = true;
		Creature creature = g.gc.mazeManager.creatureManager.creatureLists[0].creatures[0];
		// The creature is woken so the map shows its sprite.
		creature.inactive = false;
		// Drops the empty flask so a floor item appears on the map too.
		g.command("DROP LEFT");
		Item flask = g.gc.currentMaze.itemsOnFloor[0];
		g.command("USE RIGHT");
		Assert.True(g.gc.screen.showingMap);
		Assert.True(creature.spriteRenderer.enabled);
		Assert.True(flask.spriteRenderer.enabled);
		// Any key closes the map and hides the sprites again.
		g.type("x");
		g.run(0.1f);
		Assert.False(g.gc.screen.showingMap);
		Assert.False(creature.spriteRenderer.enabled);
	}

	[Fact]
	public void zsaveAndZloadKeepTheGameAcrossARestart() {
		Game g = Game.newGame();
		g.lightTorch();
		g.command("PULL RIGHT SWORD");
		g.command("TURN RIGHT");
		give(g, "flaskHale", hand.kLeft);
		g.command("DROP LEFT");
		// Saves into the prefs file at g.prefsPath, which the restarted game reuses to find GAME1.
		g.command("ZSAVE GAME1");
		IntVector2 position = new IntVector2(g.player.mapPosition);
		int creatures = g.gc.mazeManager.creatureManager.creatureLists[0].creatures.Count;
		IntVector2 creaturePosition = g.gc.mazeManager.creatureManager.creatureLists[0].creatures[0].mapPosition;

		Game restarted = Game.newGame(true, g.prefsPath);
		// Loading a name never saved leaves the fresh game as it was, still facing up.
		restarted.command("ZLOAD NOSUCHGAME");
		Assert.Equal(mazeDirectionIndex.kUp, restarted.player.facingDirection);
		restarted.command("ZLOAD GAME1");
		Player p = restarted.player;
		Assert.Equal(position, p.mapPosition);
		Assert.Equal(mazeDirectionIndex.kRight, p.facingDirection);
		Assert.Null(p.leftHand);
		Assert.Equal("WOODEN SWORD", p.rightHand.displayName());
		Assert.Equal("PINE TORCH", p.litTorch.displayName());
		// The lit torch comes back as the first backpack item.
		Assert.Same(p.litTorch, p.backpack[0]);
		Assert.Equal(creatures, restarted.gc.mazeManager.creatureManager.creatureLists[0].creatures.Count);
		Assert.Equal(creaturePosition, restarted.gc.mazeManager.creatureManager.creatureLists[0].creatures[0].mapPosition);
		Assert.Equal("EMPTY               WOODEN SWORD", restarted.text(drawableScreenIndex.kStatusScreen, 0));
		Item floor = Assert.Single(restarted.gc.currentMaze.itemsAtPosition(position));
		// Floor items keep their prefab name as a prefix after loading.
		Assert.StartsWith("flaskHale", floor.name);

		// the loaded game gains a creature every five minutes too
		restarted.gc.mazeManager.creatureManager.activateCreaturesOnLevel(-1, true);
		// 301 s is just over the five minutes.
		restarted.run(301);
		Assert.Equal(creatures + 1, restarted.gc.mazeManager.creatureManager.creatureLists[0].creatures.Count);
	}
}
