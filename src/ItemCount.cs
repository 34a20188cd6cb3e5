/*
 * Serializable pairing of an item with a count.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class ItemCount 
{
	public Item item;
	public int count;
}
