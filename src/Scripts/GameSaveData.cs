/*
 * Groups the serializable save records for the maze manager, creature manager and game controller,
 * plus a keyword list for a demo command.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class GameSaveData
{
	public MazeManagerSaveData mazeManager;
	public CreatureManagerSaveData creatureManager;
	public GameControllerSaveData gameController;
}

[Serializable]
public class GameControllerSaveData
{
	public int heartIndex;
	public screenTypeIndex currentScreenType;
	public int currentMazeLevel;
	public bool wizardDead;

	public PlayerSaveData player;
}

[Serializable]
public class DemoCommand
{
	public Keyword[] keywords;
}
