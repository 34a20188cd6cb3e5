/*
 * Keeps one list of creatures per maze level, indexed like the maze list, and owns their
 * GameObjects. Creatures enter the lists by spawning from fixed per-maze data, by random creation
 * or by loading save data; resetCreatureList destroys them all. Placement draws random cells until
 * one is free. Other methods choose which level's creatures run their action timer, show map
 * icons, drop carried items onto the floor and turn the lists into save records.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Wrapper classes give each maze's creatures their own serializable object, since Unity's
/// serializer does not handle a list of lists directly.
/// </summary>
[Serializable]
public class CreatureListSaveData
{
	public List<CreatureSaveData> creatures;
}

[Serializable]
public class CreatureManagerSaveData
{
	public List<CreatureListSaveData> creatureLists;
}

[Serializable]
public class CreatureList
{
	public List<Creature> creatures;
}


public class CreatureManager : MonoBehaviour
{
	public GameController gameController;
	/// <summary>
	/// Index i holds the creatures of maze level i; dropping, saving and loading all rely on this
	/// order.
	/// </summary>
	public List<CreatureList> creatureLists;

	//for maps with a fixed generation (non-random) options
	public void generateOriginalCreatures(OriginalMazeInfo[] origMazeInfoArray, List<Maze> mazeList)
	{
		resetCreatureList();

		for (int i = 0; i < mazeList.Count; i++)
		{
			Maze maze = mazeList[i];
			OriginalMazeInfo origMazeInfo = origMazeInfoArray[i];

			CreatureList cList = new CreatureList() {creatures = new List<Creature>()};	
			// Counts creatures spawned on this maze across all creature types, so the nth creature
			// spawned receives the item for index n.
			int itemIndex = 0;

			// Types are walked from the last entry to the first, which fixes both spawn order and
			// which creature gets which item.
			for (int j = origMazeInfo.creatures.Length-1; j >= 0; j--)
			{
				CreatureCount creatureCount = origMazeInfo.creatures[j];

				for (int k = 0; k < creatureCount.count; k++)
				{
					GameObject creatureObject = Instantiate(creatureCount.creature.gameObject, maze.transform);
					Creature creature = creatureObject.GetComponent<Creature>();
					creature.gameController = this.gameController;
					creature.mazeLevel = i;

					if (2 == i && !gameController.playingGame && itemIndex == 0)
					{
						//unsure why these 3 lines are necessary but the first 2 positions are always repeated otherwise
						findValidNewPosition(maze, cList);
						findValidNewPosition(maze, cList);
						findValidNewPosition(maze, cList);
					}

					creature.mapPosition = findValidNewPosition(maze, cList);
					creature.updatePosition();
					creature.items = new List<Item>();

					//assign any held items to be dropped
					GameObject itemObject = origMazeInfo.instanceForItemPrefab(itemIndex++);
					if (null != itemObject)
					{
						creature.items.Add(itemObject.GetComponent<Item>());
						itemObject.transform.parent = creatureObject.transform;
					}

					cList.creatures.Add(creature);
				}
			}

			creatureLists.Add(cList);
		}
	}

	/// <summary>
	/// Draws random cells until one passes all three tests below. Only creatures already in cList
	/// count as blockers, so during generation each new creature avoids just the earlier ones.
	/// </summary>
	IntVector2 findValidNewPosition(Maze maze, CreatureList cList)
	{
		IntVector2 position = null;
													//32 is hardcoded max mazeWidthX
													//32 is hardcoded max mazeWidthY
		do
		{
			position = maze.randomizer.randomMazePosition(32, 32);
		} while
												//to avoid wall
		(Maze.kWallValue == maze.getPositionValue(position)
													//to avoid other creature
		|| null != creatureAtPosition(position, cList.creatures) 
													//to avoid wizard on the tower map
		|| (2 == maze.mazeLevel && !gameController.playingGame && IntVector2.zero() == position));// this last condition is just for DFTD75-S completion
								//the first position will be for the wizard only in DFTD75

		return position;
	}	

	public Creature creatureAtPosition(IntVector2 pos, int mazeIndex)
	{
		return creatureAtPosition(pos, creatureLists[mazeIndex].creatures);
	}

	/// <summary>
	/// Linear scan using IntVector2 value equality; returns the first match or null.
	/// </summary>
	Creature creatureAtPosition(IntVector2 pos, List<Creature> creatures)
	{
		Creature foundCreature = null;

		foreach (Creature creature in creatures) 
		{
			if (creature.mapPosition == pos) 
			{
				foundCreature = creature;
				break;
			}
		}

		return foundCreature;
	}

	public void removeCreature(Creature creature, int mazeIndex)
	{
		// The GameObject is destroyed even if the creature was not in that maze's list.
		creatureLists[mazeIndex].creatures.Remove (creature);
		Destroy (creature.gameObject);
	}

	/// <summary>
	/// Afterwards creatureLists exists and is empty, so generation and loading append one list per
	/// maze starting at index 0.
	/// </summary>
	public void resetCreatureList()
	{
		if (null == creatureLists) //first time
		{
			creatureLists = new List<CreatureList>();
		}
		else
		{
			foreach (CreatureList cList in creatureLists)
			{
				foreach (Creature creature in cList.creatures)
				{
					Destroy(creature.gameObject);
				}
				cList.creatures.Clear();
			}
			creatureLists.Clear();
		}
	}

	/// <summary>
	/// With overrideInactive false, creatures marked inactive on activateLevel stay idle. Creatures
	/// on every other level are marked inactive, have all coroutines stopped and actionTimerPopped
	/// cleared.
	/// </summary>
	public void activateCreaturesOnLevel(int activateLevel, bool overrideInactive=true)
	{
		for (int i = 0; i < creatureLists.Count; i++)
		{
			List<Creature> creatures = creatureLists[i].creatures;
			foreach (Creature creature in creatures)
			{
				if (i == activateLevel)
				{
					if (!creature.inactive || overrideInactive)
					{
						creature.inactive = false;
						creature.StartCoroutine("actionTimer");
					}
				}
				else
				{
					creature.inactive = true;
					creature.StopAllCoroutines();
					creature.actionTimerPopped = false;
				}
			}
		}
	}

	public void randomizeCreaturePositions(Maze maze)
	{
		int currentLevel = maze.mazeLevel;
		CreatureList cList = creatureLists[currentLevel];

		//reset maze positions so that the original position cannot be selected
		//maze positions will be set randomly again below
		foreach (Creature creature in cList.creatures) 
		{
			// Moving everyone off-grid first means old cells no longer count as occupied; the loop
			// below then places creatures one by one, each avoiding those placed before it.
			creature.mapPosition = new IntVector2 (-1, -1);
		}

		maze.randomizer.spin(-1);

		foreach(Creature creature in cList.creatures)
		{
			creature.mapPosition = findValidNewPosition(maze, cList);
		}
	}

	public void createRandomCreature(Maze maze)
	{
		int currentLevel = maze.mazeLevel;
		List<Creature> creatures = creatureLists[currentLevel].creatures;

		// Caps each maze at 32 creatures; at the cap the call does nothing.
		if (creatures.Count < 32)
		{
			maze.randomizer.spin(-1);

			// random() & 7 keeps the low three bits (0 to 7) and adding 2 gives indexes 2 to 9;
			// e.g. 13 & 7 = 5, giving index 7.
			int index = (maze.randomizer.random() & 7) + 2;//must be a non-wall, non-item prefab
			GameObject creatureObject = PrefabFactory.gameObjectForPrefabIndex(index);
			creatureObject.transform.parent = maze.transform;

			Creature creature = creatureObject.GetComponent<Creature>();
			creature.gameController = this.gameController;
			creature.mazeLevel = currentLevel;
			// The new creature starts off-grid and inactive; randomizeCreaturePositions would give
			// it a cell.
			creature.mapPosition = new IntVector2(-1, -1);
			creature.inactive = true;

			creatures.Add(creature);
		}
	}

	public void showCreaturesOnMap(int mapIndex, bool show)
	{
		List<Creature> creatures = creatureLists[mapIndex].creatures;
		for (int i = 0; i < creatures.Count; i++)
		{
			Creature creature = creatures[i];
			if (!creature.inactive)
				creature.showMapIcon(show);
		}
	}

	public void makeAllCreaturesDropAllItems()
	{
		// Tracks the maze index alongside the list, relying on creatureLists matching mazeList
		// order.
		int currentLevel = 0;
		foreach (CreatureList cList in creatureLists) 
		{
			foreach (Creature creature in cList.creatures) 
			{
				foreach (Item item in creature.items) 
				{
					// Copies the position so the item does not share the creature's IntVector2
					// object.
					item.mapPosition = new IntVector2(creature.mapPosition);
					item.updatePosition();

					Maze maze = gameController.mazeManager.mazeList[currentLevel];
					maze.itemsOnFloor.Insert(0,item);
					item.transform.parent = maze.transform;

				}
				creature.items.Clear ();
			}
			currentLevel++;
		}
	}

	/// <summary>
	/// Builds one record per maze in list order, which loadFromSaveData pairs with mazeList by
	/// index.
	/// </summary>
	public CreatureManagerSaveData generateSaveData()
	{
		CreatureManagerSaveData saveData = new CreatureManagerSaveData ();

		saveData.creatureLists = new List<CreatureListSaveData> ();

		foreach (CreatureList cList in creatureLists) 
		{
			CreatureListSaveData creatureSaveData = new CreatureListSaveData();
			creatureSaveData.creatures = new List<CreatureSaveData>();

			foreach (Creature creature in cList.creatures) 
			{
				creatureSaveData.creatures.Add (creature.generateSaveData ());
			}

			saveData.creatureLists.Add (creatureSaveData);
		}
	
		return saveData;
	}

	public void loadFromSaveData(CreatureManagerSaveData saveData, List<Maze> mazeList)
	{
		int i = 0;
		// Appends rather than replaces; record i goes to mazeList[i] with mazeLevel i, so indexes
		// line up only if creatureLists starts empty, as after resetCreatureList.
		foreach (CreatureListSaveData creatureListSaveData in saveData.creatureLists) 
		{
			Maze maze = mazeList [i];
			CreatureList cList = new CreatureList () { creatures = new List<Creature> () };	
			foreach (CreatureSaveData creatureSaveData in creatureListSaveData.creatures) 
			{
				GameObject creatureObject = PrefabFactory.gameObjectForPrefabName (creatureSaveData.name);
				creatureObject.transform.parent = maze.transform;

				Creature creature = creatureObject.GetComponent<Creature> ();
				creature.gameController = this.gameController;
				creature.mazeLevel = i;

				creature.loadFromSaveData (creatureSaveData);
				cList.creatures.Add (creature);
			}
			creatureLists.Add (cList);
			i++;
		}
	}
}
