/*
 * Serializable pairing of a creature with a count.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class CreatureCount 
{
	public Creature creature;
	public int count;
}
