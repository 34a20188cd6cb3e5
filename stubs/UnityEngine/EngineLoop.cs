// A stand-in for Unity: the player loop (Awake, Start, Update, OnGUI), game time and coroutines.
// The console player steps it by real time, tests by fixed steps; keys go in through sendKey in both.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
	public static class EngineLoop {
		static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static readonly List<MonoBehaviour> notStarted = new List<MonoBehaviour>();
		internal static readonly List<Coroutine> routines = new List<Coroutine>();
		static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
		internal static double time;
		internal static int frame;

		// the scene is built with every field set: now every behaviour in it gets Awake, then Start before its first frame
		public static void begin(params GameObject[] sceneRoots) {
			behaviours.Clear();
			notStarted.Clear();
			routines.Clear();
			time = 0;
			frame = 0;
			Time.timeScale = 1;
			foreach (GameObject root in sceneRoots) {
				awaken(root);
			}
		}

		internal static void awaken(GameObject root) {
			List<MonoBehaviour> awakened = new List<MonoBehaviour>();
			collect(root, awakened);
			foreach (MonoBehaviour mb in awakened) {
				call(mb, "Awake");
			}
		}

		static void collect(GameObject go, List<MonoBehaviour> awakened) {
			go.live = true;
			foreach (Component c in go.components) {
				if (c is MonoBehaviour mb && !mb.awoken) {
					mb.awoken = true;
					behaviours.Add(mb);
					notStarted.Add(mb);
					awakened.Add(mb);
				}
			}
			foreach (Transform child in go.transform.children) {
				collect(child.gameObject, awakened);
			}
		}

		// one frame: game time moves by the step scaled by Time.timeScale
		public static void step(float seconds) {
			frame++;
			time += seconds * Time.timeScale;
			foreach (MonoBehaviour mb in notStarted.ToArray()) {
				notStarted.Remove(mb);
				if (runs(mb)) {
					call(mb, "Start");
				}
			}
			foreach (MonoBehaviour mb in behaviours.ToArray()) {
				if (runs(mb)) {
					call(mb, "Update");
				}
			}
			foreach (Coroutine c in routines.ToArray()) {
				if (c.ready) {
					c.advance();
				}
			}
			behaviours.RemoveAll(mb => mb.destroyed);
		}

		// a key press: OnGUI gets a KeyDown event and then a KeyUp event
		public static void sendKey(KeyCode key) {
			foreach (EventType type in new EventType[] { EventType.KeyDown, EventType.KeyUp }) {
				Event.current = new Event(type, key);
				foreach (MonoBehaviour mb in behaviours.ToArray()) {
					if (runs(mb)) {
						call(mb, "OnGUI");
					}
				}
			}
			Event.current = null;
		}

		static bool runs(MonoBehaviour mb) {
			return !mb.destroyed && mb.gameObject.activeInHierarchy;
		}

		static void call(MonoBehaviour mb, string methodName) {
			MethodInfo method = findMethod(mb.GetType(), methodName);
			if (null != method) {
				method.Invoke(mb, null);
			}
		}

		internal static MethodInfo findMethod(Type type, string methodName) {
			MethodInfo found;
			if (!methods.TryGetValue((type, methodName), out found)) {
				for (Type t = type; null == found && typeof(MonoBehaviour) != t; t = t.BaseType) {
					found = t.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				}
				methods[(type, methodName)] = found;
			}
			return found;
		}

		internal static Coroutine startCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName) {
			Coroutine c = new Coroutine(owner, routine, methodName);
			if (!owner.destroyed) {
				owner.coroutines.Add(c);
				routines.Add(c);
				c.advance();
			}
			return c;
		}
	}

	public class YieldInstruction {
	}

	public sealed class WaitForSeconds : YieldInstruction {
		internal readonly float seconds;

		public WaitForSeconds(float seconds) {
			this.seconds = seconds;
		}
	}

	// runs at once up to its first yield; null waits a frame, WaitForSeconds waits game time,
	// a Coroutine or an IEnumerator waits until it ends
	public sealed class Coroutine : YieldInstruction {
		internal readonly MonoBehaviour owner;
		internal readonly string methodName;
		readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		readonly List<Coroutine> waiters = new List<Coroutine>();
		Coroutine waitingOn;
		int resumeFrame;
		double resumeTime;
		internal bool done;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName) {
			this.owner = owner;
			this.methodName = methodName;
			stack.Push(routine);
		}

		internal bool ready {
			get { return !done && null == waitingOn && EngineLoop.frame >= resumeFrame && EngineLoop.time >= resumeTime; }
		}

		internal void advance() {
			while (!done) {
				IEnumerator top = stack.Peek();
				bool more = top.MoveNext();
				if (done) {
					return;
				}
				if (!more) {
					stack.Pop();
					if (0 == stack.Count) {
						finish();
						return;
					}
					continue;
				}
				object yielded = top.Current;
				if (yielded is IEnumerator nested) {
					stack.Push(nested);
					continue;
				}
				if (yielded is Coroutine other) {
					if (!other.done) {
						waitingOn = other;
						other.waiters.Add(this);
						return;
					}
					continue;
				}
				resumeFrame = EngineLoop.frame + 1;
				resumeTime = (yielded is WaitForSeconds wait) ? EngineLoop.time + wait.seconds : 0;
				return;
			}
		}

		internal void stop() {
			done = true;
			owner.coroutines.Remove(this);
			EngineLoop.routines.Remove(this);
		}

		void finish() {
			stop();
			foreach (Coroutine waiter in waiters) {
				if (this == waiter.waitingOn) {
					waiter.waitingOn = null;
					waiter.advance();
				}
			}
		}
	}
}
