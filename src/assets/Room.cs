/*
 * Data for one room drawn by drawDungeon: feature indices, extra vector art, items and creature.
 */
using UnityEngine;
using System.Collections.Generic;

public class Room {
  public List<dungeonTypeIndex> roomFeatures;
  public VectorListArray[] verticalFeatureVLAs;
  public List<Item> items;
  public Creature creature;
}
