// A stand-in for Unity: Application, PlayerPrefs (kept in a file) and JsonUtility (public fields, Unity's way).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine {
	public static class Application {
		public static event Action quitting;

		/// <summary>
		/// This only raises quitting and returns, so the process keeps running; Unity would end the
		/// player.
		/// </summary>
		public static void Quit() {
			if (null != quitting) {
				quitting();
			}
		}

		public static void OpenURL(string url) {
			// This looks for xdg-open on PATH and otherwise just prints the address, whereas Unity
			// hands the URL to the platform's browser.
			string opener = (Environment.GetEnvironmentVariable("PATH") ?? "").Split(':').Select(dir => Path.Combine(dir, "xdg-open")).FirstOrDefault(File.Exists);
			if (null != opener) {
				Process.Start(opener, url);
			} else {
				Console.WriteLine("Open " + url);
			}
		}
	}

	// kept in the file that PLAYERPREFS_PATH names, else in the user's application data
	public static class PlayerPrefs {
		class Store {
			public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
			public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
			public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
		}

		static string path {
			get {
				return Environment.GetEnvironmentVariable("PLAYERPREFS_PATH")
					?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Dungeon", "PlayerPrefs.json");
			}
		}

		static Store load() {
			return File.Exists(path) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(path)) : new Store();
		}

		/// <summary>
		/// Each setter reads the whole file, changes one key and writes it back at once; Unity
		/// keeps changes in memory until Save or quit.
		/// </summary>
		static void save(Action<Store> change) {
			Store store = load();
			change(store);
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
			File.WriteAllText(path, JsonSerializer.Serialize(store));
		}

		public static float GetFloat(string key, float defaultValue = 0) {
			float value;
			return load().floats.TryGetValue(key, out value) ? value : defaultValue;
		}

		public static int GetInt(string key, int defaultValue = 0) {
			int value;
			return load().ints.TryGetValue(key, out value) ? value : defaultValue;
		}

		public static string GetString(string key, string defaultValue = "") {
			string value;
			return load().strings.TryGetValue(key, out value) ? value : defaultValue;
		}

		public static void SetFloat(string key, float value) {
			save(store => store.floats[key] = value);
		}

		public static void SetInt(string key, int value) {
			save(store => store.ints[key] = value);
		}

		public static void SetString(string key, string value) {
			save(store => store.strings[key] = value);
		}
	}

	// a null serializable object is written with its defaults, a null string as ""; objects are made without a constructor
	public static class JsonUtility {
		public static string ToJson(object obj) {
			return write(obj.GetType(), obj).ToJsonString();
		}

		public static T FromJson<T>(string json) {
			return (T)read(typeof(T), JsonNode.Parse(json));
		}

		static Type elementType(Type t) {
			return t.IsArray ? t.GetElementType() : (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) ? t.GetGenericArguments()[0] : null;
		}

		static IEnumerable<FieldInfo> fields(Type t) {
			return t.GetFields(BindingFlags.Public | BindingFlags.Instance).Where(f => !f.IsInitOnly && !f.IsNotSerialized && Object.isSerialized(f.FieldType));
		}

		static JsonNode write(Type t, object value) {
			if (t == typeof(string)) {
				return JsonValue.Create((string)value ?? "");
			}
			if (t.IsEnum) {
				return JsonValue.Create(Convert.ToInt32(value));
			}
			if (t.IsPrimitive) {
				return JsonSerializer.SerializeToNode(value, t);
			}
			Type element = elementType(t);
			if (null != element) {
				JsonArray array = new JsonArray();
				foreach (object o in (IEnumerable)value ?? new object[0]) {
					array.Add(write(element, o));
				}
				return array;
			}
			JsonObject json = new JsonObject();
			value = value ?? RuntimeHelpers.GetUninitializedObject(t);
			foreach (FieldInfo f in fields(t)) {
				json[f.Name] = write(f.FieldType, f.GetValue(value));
			}
			return json;
		}

		static object read(Type t, JsonNode node) {
			if (t == typeof(string)) {
				return node.GetValue<string>();
			}
			if (t.IsEnum) {
				return Enum.ToObject(t, node.GetValue<int>());
			}
			if (t.IsPrimitive) {
				return node.Deserialize(t);
			}
			Type element = elementType(t);
			if (null != element) {
				JsonArray array = node.AsArray();
				IList list = t.IsArray ? (IList)Array.CreateInstance(element, array.Count) : (IList)Activator.CreateInstance(t);
				for (int i = 0; i < array.Count; i++) {
					object o = read(element, array[i]);
					if (t.IsArray) {
						list[i] = o;
					} else {
						list.Add(o);
					}
				}
				return list;
			}
			object obj = RuntimeHelpers.GetUninitializedObject(t);
			foreach (FieldInfo f in fields(t)) {
				JsonNode child = node[f.Name];
				if (null != child) {
					f.SetValue(obj, read(f.FieldType, child));
				}
			}
			return obj;
		}
	}
}
