/*
 * Instantiates prefabs by name or by array index through static calls on the single instance
 * registered in Awake. It returns null for unknown names or out-of-range indexes.
 */
using System.Collections.Generic;
using UnityEngine;

public class PrefabFactory : MonoBehaviour {
  private static PrefabFactory instance;
  public GameObject[] prefabs;

  private Dictionary<string, GameObject> prefabsByName;

  void Awake() {
    instance = this;
    prefabsByName = new Dictionary<string, GameObject>();
    foreach (GameObject go in prefabs) {
      // Prefab names must be unique, because Dictionary.Add throws on a duplicate key.
      prefabsByName.Add(go.name, go);
    }
  }

  public static GameObject gameObjectForPrefabName(string prefabName) {
    // Each call creates a new copy of the prefab. The static methods work only after Awake has set
    // instance.
    if (instance.prefabsByName.ContainsKey(prefabName)) {
      return GameObject.Instantiate(instance.prefabsByName[prefabName]);
    }
    return null;
  }

  public static GameObject gameObjectForPrefabIndex(int prefabIndex) {
    if ((prefabIndex >= 0) && (prefabIndex < instance.prefabs.Length)) {
      return GameObject.Instantiate(instance.prefabs[prefabIndex]);
    }
    return null;
  }
}
