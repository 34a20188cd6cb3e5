// A stand-in for Unity's player: runs a scene in a terminal in real time. Keys go in as key events,
// the screens are drawn in Braille characters (2 x 4 pixels a character, a dot for a white pixel).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Threading;

namespace UnityEngine {
	public class ConsolePlayer {
		class MenuKey {
			public char key;
			public string label;
			public Action action;
		}

		const int kWidth = 256;
		const int kHeight = 192;
		readonly Texture2D[] screens;
		readonly GameObject map;
		readonly Texture2D maze;
		readonly GameObject menu;
		readonly List<MenuKey> menuKeys = new List<MenuKey>();
		readonly List<Func<string>> menuValues = new List<Func<string>>();

		// screens are stacked from the top; while the map's object is active the maze texture fills the screen
		public ConsolePlayer(GameObject map, Texture2D maze, GameObject menu, params Texture2D[] screens) {
			this.map = map;
			this.maze = maze;
			this.menu = menu;
			this.screens = screens;
		}

		public void addMenuButton(char key, string label, Action clicked) {
			menuKeys.Add(new MenuKey { key = key, label = label, action = clicked });
			menuValues.Add(() => key + " " + label);
		}

		public void addMenuSlider(char down, char up, string label, UI.Slider slider, float step, Action changed) {
			menuKeys.Add(new MenuKey { key = down, action = () => { slider.value -= step; changed(); } });
			menuKeys.Add(new MenuKey { key = up, action = () => { slider.value += step; changed(); } });
			menuValues.Add(() => down + "/" + up + " " + label + " " + Math.Round(slider.value, 2));
		}

		// while the menu is open its keys work the menu; Escape and every other key go to the game
		public void key(ConsoleKeyInfo info) {
			if (menu.activeSelf && ConsoleKey.Escape != info.Key) {
				foreach (MenuKey mk in menuKeys) {
					if (char.ToUpperInvariant(info.KeyChar) == mk.key) {
						mk.action();
					}
				}
				return;
			}
			EngineLoop.sendKey(keyCode(info));
		}

		static KeyCode keyCode(ConsoleKeyInfo info) {
			switch (info.Key) {
				case ConsoleKey.Enter: return KeyCode.Return;
				case ConsoleKey.Backspace: return KeyCode.Backspace;
				case ConsoleKey.Escape: return KeyCode.Escape;
			}
			char c = char.ToLowerInvariant(info.KeyChar);
			return (c >= ' ' && c <= '~') ? (KeyCode)c : KeyCode.None;
		}

		bool white(int x, int y) {
			Color c;
			if (map.activeSelf) {
				c = maze.GetPixel(x * maze.width / kWidth, y * maze.height / kHeight);
			} else {
				int i = 0;
				while (y >= screens[i].height) {
					y -= screens[i++].height;
				}
				c = screens[i].GetPixel(x, y);
			}
			return c.r > 0.5f;
		}

		public string render() {
			int[] dotBits = { 0x01, 0x02, 0x04, 0x40, 0x08, 0x10, 0x20, 0x80 };
			StringBuilder sb = new StringBuilder();
			for (int row = 0; row < kHeight; row += 4) {
				for (int col = 0; col < kWidth; col += 2) {
					int bits = 0;
					for (int dot = 0; dot < 8; dot++) {
						if (white(col + dot / 4, row + dot % 4)) {
							bits |= dotBits[dot];
						}
					}
					sb.Append((char)(0x2800 + bits));
				}
				sb.Append('\n');
			}
			List<string> values = new List<string>();
			foreach (Func<string> value in menuValues) {
				values.Add(value());
			}
			string line = menu.activeSelf ? "MENU  " + string.Join("  ", values) + "  ESC RESUME" : "ESC MENU";
			return sb.Append(line.PadRight(kWidth / 2)).Append('\n').ToString();
		}

		// real time: every frame reads the keys, steps the scene and draws it, until Application.Quit
		public void run() {
			bool quit = false;
			Application.quitting += () => quit = true;
			Console.Clear();
			Console.CursorVisible = false;
			Stopwatch clock = Stopwatch.StartNew();
			double last = 0;
			string shown = null;
			while (!quit) {
				while (!quit && Console.KeyAvailable) {
					key(Console.ReadKey(true));
				}
				double now = clock.Elapsed.TotalSeconds;
				EngineLoop.step((float)(now - last));
				last = now;
				string frame = render();
				if (frame != shown) {
					Console.SetCursorPosition(0, 0);
					Console.Write(shown = frame);
				}
				Thread.Sleep(15);
			}
			Console.CursorVisible = true;
		}
	}
}
