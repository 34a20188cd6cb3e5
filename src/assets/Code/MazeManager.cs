/*
 * Builds the fixed set of mazes from seeds in origMazeInfoArray, one child object per entry, and
 * keeps them in mazeList in that order, where the list index is the map index. Save data is a list
 * of per-maze records in that same order. Loading regenerates the mazes from their seeds without
 * creatures and then applies each record by position. Floor items can be shown on the map or
 * destroyed across every maze.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[Serializable]
public class MazeManagerSaveData {
  public List<MazeSaveData> mazeList;
}

public class MazeManager : MonoBehaviour {
  public GameController gameController;
  public CreatureManager creatureManager;
  public GameObject mazePrefab;
  public OriginalMazeInfo[] origMazeInfoArray;
  public List<Maze> mazeList;

  /// <summary>
  /// Any existing mazes are destroyed first, so calling this again rebuilds everything. When
  /// creatures are not generated, the creature list is reset instead.
  /// </summary>
  public void generateOriginalMazes(bool generateCreatures = true) {
    if (null == mazeList) {
      mazeList = new List<Maze>();
    } else {
      foreach (Maze m in mazeList) {
        GameObject.Destroy(m.gameObject);
      }
      mazeList.Clear();
    }
    int mapIndex = 0;
    foreach (OriginalMazeInfo mazeInfo in origMazeInfoArray) {
      // Each maze gets the next map index in array order, and it is regenerated from the same seed
      // and sizes every time.
      GameObject mazeGO = GameObject.Instantiate(mazePrefab, transform);
      mazeGO.name = mazeInfo.name;
      Maze maze = mazeGO.GetComponent<Maze>();
      maze.mazeManager = this;
      maze.initMazeWithScreen(gameController.screen, mapIndex++);
      maze.generateWithSeed(mazeInfo.mazeSeed, mazeInfo.mazeWidth, mazeInfo.mazeHeight, mazeInfo.mazeTotalRooms, mazeInfo.mazeTotalDoors, mazeInfo.mazeTotalSecretDoors);
      mazeList.Add(maze);
    }
    if (generateCreatures) {
      creatureManager.generateOriginalCreatures(origMazeInfoArray, mazeList);
    } else {
      creatureManager.resetCreatureList();
    }
  }

  public void drawMaze(int mazeLevel) {
    // Levels past the end of the list are ignored.
    if (mazeLevel < mazeList.Count) {
      mazeList[mazeLevel].drawMaze();
    }
  }

  public void showItemsOnFloor(int mapIndex, bool show) {
    foreach (Item item in mazeList[mapIndex].itemsOnFloor) {
      item.showMapIcon(show);
    }
  }

  public void destroyItemsOnFloor(bool exceptSupremeRing) {
    foreach (Maze m in mazeList) {
      // Iterates a copy, because matching items are removed from itemsOnFloor inside the loop.
      foreach (Item item in m.itemsOnFloor.ToArray()) {
        // With the flag set, any item whose name contains "ringSupreme" is kept.
        if (!exceptSupremeRing || !item.name.Contains("ringSupreme")) {
          m.itemsOnFloor.Remove(item);
          GameObject.Destroy(item.gameObject);
        }
      }
    }
  }

  public MazeManagerSaveData generateSaveData() {
    MazeManagerSaveData saveData = new MazeManagerSaveData();
    saveData.mazeList = new List<MazeSaveData>();
    foreach (Maze maze in mazeList) {
      saveData.mazeList.Add(maze.generateSaveData());
    }
    return saveData;
  }

  /// <summary>
  /// The saved records are applied by position, so they must be in the order and no more in number
  /// than the mazes that origMazeInfoArray produces.
  /// </summary>
  public void loadFromSaveData(MazeManagerSaveData saveData) {
    generateOriginalMazes(false);
    int mazeIndex = 0;
    foreach (MazeSaveData mazeData in saveData.mazeList) {
      mazeList[mazeIndex++].loadFromSaveData(mazeData);
    }
  }
}
