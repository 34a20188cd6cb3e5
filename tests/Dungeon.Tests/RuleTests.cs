/*
 * Checks game rules by calling the parser, GameController and item methods directly, with typed
 * commands only where a rule needs a whole turn. The sampled tests (hit chance, torchlight hits)
 * use loose thresholds over many tries.
 */
using System;
using UnityEngine;
using Xunit;

public class RuleTests {
	/// <summary>
	/// Splits on single spaces and joins the names of the keywords found; "" means the parser
	/// rejected the line.
	/// </summary>
	static string parse(Game g, string line) {
		Keyword[] keywords = g.gc.keyboardController.parser.parseWordsIntoKeywords(line.Split(' '));
		return string.Join(" ", Array.ConvertAll(keywords, k => k.name));
	}

	[Fact]
	public void theParserTakesUniquePrefixesAndChecksAdjectives() {
		Game g = Game.newGame();
		Assert.Equal("LOOK", parse(g, "L"));
		Assert.Equal("TURN AROUND", parse(g, "T A"));
		Assert.Equal("MOVE", parse(g, "MOVE"));
		// Unknown words, extra words, a missing object and a wrong adjective all give "".
		Assert.Equal("", parse(g, "Z"));
		Assert.Equal("", parse(g, "LOOKS"));
		Assert.Equal("", parse(g, "MOVE UP"));
		Assert.Equal("", parse(g, "GET LEFT"));
		Assert.Equal("GET LEFT PINE TORCH", parse(g, "G L PI TO"));
		Assert.Equal("", parse(g, "GET LEFT IRON TORCH"));
		// Only the verb comes back for INCANT; the spell word is not a keyword.
		Assert.Equal("INCANT", parse(g, "INCANT JOU"));
		Assert.Equal("ZSAVE", parse(g, "ZS MINE"));
		// Parsing ZSAVE also stores the save name as a side effect.
		Assert.Equal("MINE", g.gc.saveGameName);
	}

	[Fact]
	public void aRingWithChargesAlwaysHitsSpendsOneAndTurnsGoldAtNone() {
		Game g = Game.newGame();
		Ring ring = PrefabFactory.gameObjectForPrefabName("ringJoule").GetComponent<Ring>();
		ring.charges = 2;
		g.player.putItemInHand(hand.kRight, ring);
		Creature creature = g.gc.mazeManager.creatureManager.creatureLists[0].creatures.Find(c => c.name.StartsWith("viper"));
		// Even with power 100000 the viper is hit while the ring has charges.
		creature.powerLevel = 100000;
		creature.mapPosition = new IntVector2(g.player.mapPosition);
		g.command("ATTACK RIGHT");
		Assert.Same(ring, g.player.rightHand);
		Assert.Equal(1, ring.charges);
		Assert.True(creature.damage > 0);
		g.command("ATTACK RIGHT");
		// At no charges left the ring shows as GOLD RING in the hand and on the status screen.
		Assert.Equal("GOLD RING", g.player.rightHand.displayName());
		Assert.Equal("EMPTY                  GOLD RING", g.text(drawableScreenIndex.kStatusScreen, 0));
	}

	[Fact]
	public void hitsFavourTheStrongAndTheWoundedAndDamageWeighsTheMultipliers() {
		Game g = Game.newGame();
		// Counts hits in 200 tries of attackHit for the given power levels and defender damage.
		Func<int, int, int, int> hits = (attacker, defender, damage) => {
			int count = 0;
			for (int i = 0; i < 200; i++) {
				count += g.gc.attackHit(attacker, defender, damage) ? 1 : 0;
			}
			return count;
		};
		Assert.True(hits(400, 32, 0) > 180);
		Assert.True(hits(32, 400, 0) < 60);
		// A defender with 900 damage out of 1000 power is hit at least 50 times more than an
		// unwounded one.
		Assert.True(hits(400, 1000, 900) > hits(400, 1000, 0) + 50);

		Assert.Equal(125, g.gc.attackDamage(400, new IntVector2(0, 40), new IntVector2(128, 128)));
		// Halving the second vector's Y halves the damage with integer rounding down: 125 becomes
		// 62.
		Assert.Equal(62, g.gc.attackDamage(400, new IntVector2(0, 40), new IntVector2(128, 64)));
		Assert.Equal(62 + 125, g.gc.attackDamage(1000, new IntVector2(32, 16), new IntVector2(32, 128)));
	}

	[Fact]
	public void withoutABurningTorchThePlayerHitsOnlyByChance() {
		Game g = Game.newGame();
		g.command("PULL RIGHT SWORD");
		Creature creature = g.gc.mazeManager.creatureManager.creatureLists[0].creatures[0];
		creature.powerLevel = g.player.powerLevel;
		creature.mapPosition = new IntVector2(g.player.mapPosition);
		// Each of 40 attacks starts from zero damage on both sides and counts it a hit if the
		// creature took any.
		Func<int> hits = () => {
			int count = 0;
			for (int i = 0; i < 40; i++) {
				creature.damage = g.player.damage = 0;
				g.command("ATTACK RIGHT", 1.5f);
				count += creature.damage > 0 ? 1 : 0;
			}
			return count;
		};
		int dark = hits();
		g.lightTorch();
		Assert.True(hits() > 2 * dark + 10);
	}

	[Fact]
	public void theHeartDelayFallsWithDamageToTheFaintingLine() {
		Game g = Game.newGame();
		Player p = g.player;
		// Pairs of damage and expected heartDelay; from 381 to 382 damage the delay drops from 4
		// to 3.
		int[,] cases = { { 0, 46 }, { 200, 14 }, { 381, 4 }, { 382, 3 } };
		for (int i = 0; i < cases.GetLength(0); i++) {
			p.damage = cases[i, 0];
			p.calcHeartDelay();
			Assert.Equal(cases[i, 1], p.heartDelay);
		}
	}

	[Fact]
	public void aTorchLosesLightInStepsAndDiesAtFive() {
		Game g = Game.newGame();
		Torch torch = PrefabFactory.gameObjectForPrefabName("torchPine").GetComponent<Torch>();
		int redraws = 0;
		// Each pop lowers burnTime every sixth time, 15 - pop / 6: pop 6 gives 14, pop 60 gives 5
		// and the name DEAD. lightPhysical is capped at 7, and a redraw is reported once per drop,
		// 10 in all.
		for (int pop = 1; pop <= 60; pop++) {
			torch.torchBurnTimerPopped = true;
			redraws += torch.checkTorchTime() ? 1 : 0;
			Assert.Equal(15 - pop / 6, torch.burnTime);
			Assert.Equal(Math.Min(7, 15 - pop / 6), torch.lightPhysical);
			Assert.Equal(pop < 60 ? "PINE" : "DEAD", torch.adjective.name);
		}
		Assert.Equal(10, redraws);
		// A dead torch no longer asks for a redraw.
		Assert.False(torch.checkTorchTime());

		Torch lunar = PrefabFactory.gameObjectForPrefabName("torchLunar").GetComponent<Torch>();
		Assert.Equal(new IntVector2(0, 7), lunar.calcTorchlight());
		lunar.torchRevealed();
		// Revealing the lunar torch lifts its torchlight from (0, 7) to (4, 9).
		Assert.Equal(new IntVector2(4, 9), lunar.calcTorchlight());
	}

	[Fact]
	public void aLevelsMazeComesFromItsSeedWithWallsTowardTheRock() {
		Game g = Game.newGame();
		Maze maze = g.gc.mazeManager.mazeList[1];
		// A fresh maze built from level 1's stored seed must match the live level 1 cell for cell
		// across the 32 x 32 grid.
		Maze again = UnityEngine.Object.Instantiate(g.gc.mazeManager.mazePrefab).GetComponent<Maze>();
		again.mazeManager = g.gc.mazeManager;
		again.initMazeWithScreen(g.gc.screen, 1);
		again.generateWithSeed(g.gc.mazeManager.origMazeInfoArray[1].mazeSeed);
		int rooms = 0, differing = 0;
		for (int x = 0; x < 32; x++) {
			for (int y = 0; y < 32; y++) {
				IntVector2 pos = new IntVector2(x, y);
				Assert.Equal(maze.getPositionValue(pos), again.getPositionValue(pos));
				differing += g.gc.mazeManager.mazeList[0].getPositionValue(pos) != maze.getPositionValue(pos) ? 1 : 0;
				if (Maze.kWallValue == maze.getPositionValue(pos)) {
					continue;
				}
				rooms++;
				for (mazeDirectionIndex d = mazeDirectionIndex.kUp; d <= mazeDirectionIndex.kLeft; d++) {
					bool rock = Maze.kWallValue == maze.getValueInDirection(pos, d);
					// From an open cell a move is allowed exactly when the neighbouring cell is
					// not wall.
					Assert.Equal(!rock, maze.canMoveInDirection(pos, d));
				}
			}
		}
		// Level 1 has 500 open cells and differs from level 0 in more than 100 cells.
		Assert.Equal(500, rooms);
		Assert.True(differing > 100);
	}
}
