// A stand-in for Unity: objects, game objects, components and behaviours, cloned and destroyed the way Unity does it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine {
	public class Object {
		string objectName;
		internal bool destroyed;

		public virtual string name { get { return objectName; } set { objectName = value; } }

		// Unity's fake null: a destroyed object equals null
		public static bool operator ==(Object a, Object b) {
			bool aNull = (object)a == null || a.destroyed;
			bool bNull = (object)b == null || b.destroyed;
			return (aNull || bNull) ? (aNull && bNull) : ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) {
			return !(a == b);
		}

		public override bool Equals(object other) {
			return base.Equals(other);
		}

		public override int GetHashCode() {
			return base.GetHashCode();
		}

		public static T Instantiate<T>(T original) where T : Object {
			return Instantiate(original, null);
		}

		public static T Instantiate<T>(T original, Transform parent) where T : Object {
			// Only game objects and components can be cloned here, since anything else fails this
			// cast, unlike Unity, which also clones other objects such as scriptable objects.
			GameObject source = (original as GameObject) ?? ((Component)(Object)original).gameObject;
			Dictionary<object, object> clones = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject clone = cloneObjects(source, clones);
			foreach (KeyValuePair<object, object> pair in clones) {
				if (pair.Key is Component && !(pair.Key is Transform)) {
					copyFields(pair.Key, pair.Value, clones);
				}
			}
			clone.name = source.name + "(Clone)";
			clone.transform.parent = parent;
			EngineLoop.awaken(clone);
			return (T)clones[original];
		}

		static GameObject cloneObjects(GameObject source, Dictionary<object, object> clones) {
			GameObject clone = new GameObject(source.name);
			clone.SetActive(source.activeSelf);
			clone.transform.position = source.transform.position;
			clones[source] = clone;
			clones[source.transform] = clone.transform;
			foreach (Component c in source.components) {
				if (!(c is Transform)) {
					Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
					clone.attach(copy);
					clones[c] = copy;
				}
			}
			foreach (Transform child in source.transform.children) {
				cloneObjects(child.gameObject, clones).transform.parent = clone.transform;
			}
			return clone;
		}

		// Unity serializes public fields: values, strings, serializable classes, arrays and lists are copied,
		// references into the cloned hierarchy point at their clones, other references are kept
		static void copyFields(object from, object to, Dictionary<object, object> clones) {
			// Only public fields are copied here, unlike Unity, which also copies private fields
			// marked with SerializeField.
			foreach (FieldInfo f in from.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance)) {
				if (!f.IsInitOnly && !f.IsNotSerialized && isSerialized(f.FieldType)) {
					f.SetValue(to, copyValue(f.GetValue(from), clones));
				}
			}
		}

		static object copyValue(object value, Dictionary<object, object> clones) {
			if (null == value || value.GetType().IsValueType || value is string) {
				return value;
			}
			object clone;
			if (value is Object) {
				return clones.TryGetValue(value, out clone) ? clone : value;
			}
			if (value is Array array) {
				Array copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++) {
					copy.SetValue(copyValue(array.GetValue(i), clones), i);
				}
				return copy;
			}
			if (value is IList list) {
				IList copy = (IList)Activator.CreateInstance(value.GetType());
				foreach (object o in list) {
					copy.Add(copyValue(o, clones));
				}
				return copy;
			}
			clone = RuntimeHelpers.GetUninitializedObject(value.GetType());
			copyFields(value, clone, clones);
			return clone;
		}

		internal static bool isSerialized(Type t) {
			if (t.IsArray) {
				return isSerialized(t.GetElementType());
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) {
				return isSerialized(t.GetGenericArguments()[0]);
			}
			return t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
				|| (t.IsSerializable && t.Assembly != typeof(object).Assembly);
		}

		/// <summary>
		/// Destruction takes effect at once in this stub, unlike Unity, which delays it until after
		/// the current update loop.
		/// </summary>
		public static void Destroy(Object obj) {
			if (obj is GameObject go) {
				destroyTree(go);
				go.transform.parent = null;
			} else if (obj is Component c) {
				c.gameObject.components.Remove(c);
				destroyComponent(c);
			} else if ((object)obj != null) {
				obj.destroyed = true;
			}
		}

		static void destroyTree(GameObject go) {
			go.destroyed = true;
			foreach (Component c in go.components) {
				destroyComponent(c);
			}
			foreach (Transform child in go.transform.children.ToArray()) {
				destroyTree(child.gameObject);
			}
		}

		static void destroyComponent(Component c) {
			c.destroyed = true;
			MonoBehaviour mb = c as MonoBehaviour;
			if ((object)mb != null) {
				mb.StopAllCoroutines();
			}
		}
	}

	public sealed class GameObject : Object {
		internal readonly List<Component> components = new List<Component>();
		internal bool live;
		readonly Transform ownTransform;
		bool active = true;

		public GameObject(string name) {
			this.name = name;
			ownTransform = new Transform();
			attach(ownTransform);
		}

		public Transform transform { get { return ownTransform; } }
		public bool activeSelf { get { return active; } }
		public bool activeInHierarchy { get { return active && ((object)ownTransform.parent == null || ownTransform.parent.gameObject.activeInHierarchy); } }

		/// <summary>
		/// Only the flag changes here, unlike Unity, where activating or deactivating also runs the
		/// behaviours' enable, disable and first awake callbacks.
		/// </summary>
		public void SetActive(bool value) {
			active = value;
		}

		public T GetComponent<T>() where T : class {
			foreach (Component c in components) {
				if (c is T found) {
					return found;
				}
			}
			return null;
		}

		public T AddComponent<T>() where T : Component, new() {
			T component = new T();
			attach(component);
			if (live) {
				EngineLoop.awaken(this);
			}
			return component;
		}

		internal void attach(Component c) {
			c.owner = this;
			components.Add(c);
		}
	}

	public class Component : Object {
		internal GameObject owner;

		public GameObject gameObject { get { return owner; } }
		public Transform transform { get { return owner.transform; } }
		public override string name { get { return owner.name; } set { owner.name = value; } }

		public T GetComponent<T>() where T : class {
			return owner.GetComponent<T>();
		}
	}

	public class Transform : Component {
		internal readonly List<Transform> children = new List<Transform>();
		Transform parentTransform;

		/// <summary>
		/// A plain stored value in this stub, so moving a parent leaves its children's positions
		/// unchanged, unlike Unity, where position is in world space and follows the parent.
		/// </summary>
		public Vector3 position { get; set; }

		public Transform parent {
			get { return parentTransform; }
			set {
				if ((object)parentTransform != null) {
					parentTransform.children.Remove(this);
				}
				parentTransform = value;
				if ((object)value != null) {
					value.children.Add(this);
				}
			}
		}

		/// <summary>
		/// Only a direct child's exact name matches here, unlike Unity, which also accepts a path
		/// through descendants separated by slashes.
		/// </summary>
		public Transform Find(string childName) {
			foreach (Transform child in children) {
				if (child.name == childName) {
					return child;
				}
			}
			return null;
		}
	}

	public class MonoBehaviour : Component {
		internal readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal bool awoken;

		public Coroutine StartCoroutine(IEnumerator routine) {
			return EngineLoop.startCoroutine(this, routine, null);
		}

		public Coroutine StartCoroutine(string methodName) {
			MethodInfo method = EngineLoop.findMethod(GetType(), methodName);
			return EngineLoop.startCoroutine(this, (IEnumerator)method.Invoke(this, null), methodName);
		}

		public void StopCoroutine(string methodName) {
			foreach (Coroutine c in coroutines.ToArray()) {
				if (methodName == c.methodName) {
					c.stop();
				}
			}
		}

		public void StopCoroutine(Coroutine routine) {
			if (null != routine) {
				routine.stop();
			}
		}

		public void StopAllCoroutines() {
			foreach (Coroutine c in coroutines.ToArray()) {
				c.stop();
			}
		}
	}

	public class ScriptableObject : Object {
		public static T CreateInstance<T>() where T : ScriptableObject, new() {
			return new T();
		}
	}

	public class TextAreaAttribute : Attribute {
		/// <summary>
		/// Both line counts are dropped in this stub, unlike Unity, which keeps them in the
		/// attribute's minLines and maxLines fields.
		/// </summary>
		public TextAreaAttribute(int minLines, int maxLines) {
		}
	}

	public class CreateAssetMenuAttribute : Attribute {
	}
}
