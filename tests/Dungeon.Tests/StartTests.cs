/*
 * The first test lets the game run untouched through the intro, a demo on level 2 that shows the
 * map, types PULL LEFT TORCH and lights it, then presses a key to start a real game on level 0.
 * The second drives the typing line: echo, backspace, empty and unknown commands, examine mode and
 * scrolling.
 */
using UnityEngine;
using Xunit;

public class StartTests {
	[Fact]
	public void introDemoAndAKeyStartANewGame() {
		Game g = new Game();
		Assert.True(g.runUntil(() => g.text(drawableScreenIndex.kStatusScreen, 0).StartsWith("COPYRIGHT")
			&& g.screenText(drawableScreenIndex.kBottomScreen).Contains("I DARE YE TO ENTER"), 10));
		Assert.True(g.runUntil(() => g.screenText(drawableScreenIndex.kTopScreen).Contains("PREPARE!"), 10));
		GameObject map = g.gc.screen.screenSpriteRenderers[(int)drawableScreenIndex.kMazeScreen].gameObject;
		Assert.True(g.runUntil(() => map.activeSelf, 5));
		Assert.Equal(2, g.player.mazeLevel);
		// The map stays up less than 3.2 s.
		Assert.True(g.runUntil(() => !map.activeSelf, 3.2f));
		Assert.True(g.runUntil(() => g.screenText(drawableScreenIndex.kBottomScreen).Contains(". PULL LEFT TORCH"), 10));
		Assert.True(g.runUntil(() => null != g.player.litTorch, 10));

		g.type("x");
		Assert.True(g.runUntil(() => g.screenText(drawableScreenIndex.kTopScreen).Contains("PREPARE!"), 1));
		Assert.True(g.runUntil(() => null != g.player && 0 == g.player.mazeLevel, 5));
		Assert.Equal("EMPTY                      EMPTY", g.text(drawableScreenIndex.kStatusScreen, 0));
		Assert.Equal(". _", g.text(drawableScreenIndex.kBottomScreen, 1));
	}

	[Fact]
	public void typingEchoesTakesBackAndAnswersBadCommands() {
		Game g = Game.newGame();
		// The backspace removes the X, so the line reads LOOK with the cursor after it.
		g.type("LOX\bOK");
		g.run(0.1f);
		Assert.Equal(". LOOK_", g.text(drawableScreenIndex.kBottomScreen, 1));
		g.command("");
		Assert.Equal(". _", g.text(drawableScreenIndex.kBottomScreen, 2));
		g.command("XYZZY");
		Assert.Equal(". XYZZY ???", g.text(drawableScreenIndex.kBottomScreen, 2));
		Assert.Equal(". _", g.text(drawableScreenIndex.kBottomScreen, 3));
		g.command("E");
		// E toggles examine mode on; L turns it off and clears the top screen.
		Assert.True(g.gc.examineMode);
		Assert.StartsWith("          IN THIS ROOM", g.text(drawableScreenIndex.kTopScreen, 0));
		g.command("L");
		Assert.False(g.gc.examineMode);
		Assert.Equal("", g.text(drawableScreenIndex.kTopScreen, 0));
		string line = g.text(drawableScreenIndex.kBottomScreen, 1);
		// Scrolling by -8 moves the bottom screen down one text row: row 0 goes blank and row 1's
		// line lands on row 2.
		g.gc.screen.scrollScreenVertically(drawableScreenIndex.kBottomScreen, -8);
		Assert.Equal("", g.text(drawableScreenIndex.kBottomScreen, 0));
		Assert.Equal(line, g.text(drawableScreenIndex.kBottomScreen, 2));
	}
}
