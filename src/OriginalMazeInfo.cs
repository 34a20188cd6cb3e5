using System;
using System.Collections.Generic;
using UnityEngine;

//serialized asset used to configure item layout in maze

[CreateAssetMenu]
public class OriginalMazeInfo : ScriptableObject {
	public string mazeSeed;
	public int mazeWidth, mazeHeight;
	public int mazeTotalRooms, mazeTotalDoors, mazeTotalSecretDoors;
	public CreatureCount[] creatures;
	public ItemCount[] items;
	public List<Item> itemPrefabList;

	//this method populates the itemPrefabList from the items array
	public void createItemList() {
		itemPrefabList = new List<Item>();
		// Walks items backwards, so the last entry's prefabs come first: [A x2, B x1] gives [B, A,
		// A]. A count of zero or less adds nothing.
		for (int i = items.Length - 1; i >= 0; i--) {
			ItemCount thisItemCount = items[i];
			for (int j = 0; j < thisItemCount.count; j++) {
				itemPrefabList.Add(thisItemCount.item);
			}
		}
	}

	//call this to get the next gameobject to instantiate (its index needs to match the proper room's indexInRoomArray to associate who holds this item)
	public GameObject instanceForItemPrefab(int prefabIndex) {
		GameObject go = null;
		// An index past the end returns null instead of throwing.
		if (prefabIndex < itemPrefabList.Count) {
			go = Instantiate(itemPrefabList[prefabIndex].gameObject);

		}
		return go;
	}
}
