using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
// these are all of the constant fields used for serializing the maze to game data
public class MazeSaveData {

    /// <summary>
    /// Only items lying on the floor are recorded here.
    /// </summary>
    public List<ItemSaveData> itemsOnFloor;    
}
