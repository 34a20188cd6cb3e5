/*
 * Test harness around the scene that Program builds. The constructor gives each game its own prefs
 * file, seeds Random with 7 so random outcomes repeat, and loads the scene. Time moves only
 * through run and runUntil in fixed 0.02 s steps, keys only through the console player's key
 * method, so menu and game routing match the console. text, screenText and whitePixels read
 * results back from the screen textures. Tests run one at a time because EngineLoop keeps its
 * state in static fields.
 */
using System;
using System.IO;
using System.Text;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

// Drives the scene that Program builds through the stand-in's clock and the console player's key path.
public class Game {
	public Scene scene;
	public string prefsPath;

	public GameController gc { get { return scene.gameController; } }
	public Player player { get { return gc.player; } }

	public Game(string prefsPath = null) {
		// A fresh temp file per game keeps one test's saves from reaching another; passing an
		// earlier game's prefsPath shares its saves.
		this.prefsPath = prefsPath ?? Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
		Environment.SetEnvironmentVariable("PLAYERPREFS_PATH", this.prefsPath);
		UnityEngine.Random.InitState(7);
		scene = Scene.load();
	}

	// a new game past its PREPARE! message, with the creatures held still unless a test wakes them
	public static Game newGame(bool calm = true, string prefsPath = null) {
		Game g = new Game(prefsPath);
		g.run(0.1f);
		g.type("x");
		// The result is ignored; a test that needs a live player fails later on its own asserts.
		g.runUntil(() => null != g.player && g.gc.keyboardController.active, 10);
		if (calm) {
			g.gc.mazeManager.creatureManager.activateCreaturesOnLevel(-1, true);
		}
		return g;
	}

	public void run(float seconds) {
		// Steps until t reaches seconds, e.g. run(3) is about 150 steps.
		for (float t = 0; t < seconds; t += 0.02f) {
			EngineLoop.step(0.02f);
		}
	}

	/// <summary>
	/// Tests the condition before each step and once after the last, so an already true condition
	/// costs no step; false means it still failed after about maxSeconds.
	/// </summary>
	public bool runUntil(Func<bool> condition, float maxSeconds) {
		for (float t = 0; t < maxSeconds; t += 0.02f) {
			if (condition()) {
				return true;
			}
			EngineLoop.step(0.02f);
		}
		return condition();
	}

	public void type(string keys) {
		foreach (char c in keys) {
			// keyCode picks Enter, Backspace and Escape by ConsoleKey and every other key by its
			// character lowercased, so ConsoleKey.A never reaches the game as itself.
			ConsoleKey k = '\n' == c ? ConsoleKey.Enter : '\b' == c ? ConsoleKey.Backspace : (char)27 == c ? ConsoleKey.Escape : ConsoleKey.A;
			scene.consolePlayer.key(new ConsoleKeyInfo(c, k, false, false, false));
		}
	}

	public void lightTorch() {
		command("PULL LEFT TORCH");
		command("USE LEFT");
	}

	// types a command line and lets it run
	public void command(string line, float seconds = 3) {
		type(line + "\n");
		run(seconds);
	}

	public Texture2D texture(drawableScreenIndex index) {
		// The screen's texture is the sprite texture of that screen's sprite renderer.
		return gc.screen.screenSpriteRenderers[(int)index].sprite.texture;
	}

	// reads a row of 8x8 characters off a screen by the font's glyphs, plain or inverse; '#' where none fits
	public string text(drawableScreenIndex index, int row) {
		Texture2D tex = texture(index);
		BitmapManager font = gc.bitmapManager;
		StringBuilder sb = new StringBuilder();
		for (int col = 0; col < tex.width / 8; col++) {
			char found = '#';
			// Stops at the first glyph that matches; the inverse test lets white-on-black and
			// black-on-white text both read.
			for (int i = 0; i < font.bitmaps.Length && '#' == found; i++) {
				bool plain = true, inverse = true;
				for (int y = 0; y < 8; y++) {
					for (int x = 0; x < 8; x++) {
						// Same red-channel threshold as the console player uses for a white dot.
						bool white = tex.GetPixel(col * 8 + x, row * 8 + y).r > 0.5f;
						plain &= white == font.bitmaps[i].boolLists[y].bools[x];
						inverse &= white != font.bitmaps[i].boolLists[y].bools[x];
					}
				}
				found = (plain || inverse) ? font.characters[i] : found;
			}
			sb.Append(found);
		}
		// Trailing spaces are cut, so an empty row reads as "".
		return sb.ToString().TrimEnd();
	}

	public string screenText(drawableScreenIndex index) {
		StringBuilder sb = new StringBuilder();
		// One line per 8-pixel row of the texture, each ending in '\n'.
		for (int row = 0; row < texture(index).height / 8; row++) {
			sb.Append(text(index, row)).Append('\n');
		}
		return sb.ToString();
	}

	public int whitePixels(drawableScreenIndex index) {
		Texture2D tex = texture(index);
		int count = 0;
		foreach (Color c in tex.GetPixels(0, 0, tex.width, tex.height)) {
			count += c.r > 0.5f ? 1 : 0;
		}
		return count;
	}
}
