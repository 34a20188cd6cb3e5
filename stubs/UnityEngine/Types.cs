// A stand-in for Unity: the value types, textures, sprites, sound, time, input events and maths that the game calls.
using System;

namespace UnityEngine {
	public struct Vector2 {
		public float x, y;

		public Vector2(float x, float y) {
			this.x = x;
			this.y = y;
		}
	}

	public struct Vector3 {
		public float x, y, z;
	}

	public struct Rect {
		public float x, y, width, height;

		public Rect(float x, float y, float width, float height) {
			this.x = x;
			this.y = y;
			this.width = width;
			this.height = height;
		}
	}

	public struct Color {
		public float r, g, b, a;

		public Color(float r, float g, float b, float a = 1) {
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}

		public static Color white { get { return new Color(1, 1, 1); } }
		public static Color black { get { return new Color(0, 0, 0); } }
	}

	public static class Mathf {
		public static int RoundToInt(float f) { return (int)Math.Round(f); }
		public static int Abs(int i) { return Math.Abs(i); }
		public static float Abs(float f) { return Math.Abs(f); }
		public static int Min(int a, int b) { return Math.Min(a, b); }
		public static int Max(int a, int b) { return Math.Max(a, b); }
	}

	public static class Random {
		static System.Random generator = new System.Random();

		public static void InitState(int seed) {
			generator = new System.Random(seed);
		}

		public static int Range(int minInclusive, int maxExclusive) {
			return generator.Next(minInclusive, maxExclusive);
		}
	}

	public static class Time {
		public static float timeScale = 1;
	}

	public static class Screen {
		/// <summary>
		/// Always false and read-only in this stub, unlike Unity, which reports the real window
		/// state and can be set.
		/// </summary>
		public static bool fullScreen { get { return false; } }
	}

	public class Texture2D : Object {
		readonly Color[] pixels;

		public Texture2D(int width, int height) {
			this.width = width;
			this.height = height;
			pixels = new Color[width * height];
		}

		public int width { get; }
		public int height { get; }

		public Color GetPixel(int x, int y) {
			// Coordinates outside the texture throw or land on another row here, unlike Unity,
			// which clamps or repeats them by wrap mode.
			return pixels[y * width + x];
		}

		public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight) {
			Color[] block = new Color[blockWidth * blockHeight];
			for (int j = 0; j < blockHeight; j++) {
				Array.Copy(pixels, (y + j) * width + x, block, j * blockWidth, blockWidth);
			}
			return block;
		}

		public void SetPixels(Color[] colors) {
			Array.Copy(colors, pixels, Math.Min(colors.Length, pixels.Length));
		}

		public void SetPixel(int x, int y, Color color) {
			if (x >= 0 && x < width && y >= 0 && y < height) {
				pixels[y * width + x] = color;
			}
		}

		public void Apply() {
		}
	}

	public class Sprite : Object {
		public Texture2D texture { get; private set; }

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) {
			// The rectangle and pivot are ignored in this stub, unlike Unity, which uses them to
			// shape the sprite.
			return new Sprite { texture = texture };
		}
	}

	public class SpriteRenderer : Component {
		public Sprite sprite;
		public bool enabled = true;
	}

	// no sound device here: clips have a length, sources keep their state and play nothing
	public class AudioClip : Object {
		public float length { get; private set; }

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) {
			return new AudioClip { name = name, length = (float)lengthSamples / frequency };
		}
	}

	public class AudioSource : Component {
		public AudioClip clip;
		public float volume = 1;

		public void Play() {
		}

		public void Stop() {
		}
	}

	public static class AudioListener {
		public static float volume = 1;
	}

	public enum EventType { KeyDown = 4, KeyUp = 5 }

	public enum KeyCode {
		None = 0, Backspace = 8, Return = 13, Escape = 27, Space = 32,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		KeypadEnter = 271
	}

	public class Event {
		public static Event current;

		public Event(EventType type, KeyCode keyCode) {
			this.type = type;
			this.keyCode = keyCode;
		}

		public EventType type { get; }
		public KeyCode keyCode { get; }
		public bool isKey { get { return EventType.KeyDown == type || EventType.KeyUp == type; } }
	}
}
