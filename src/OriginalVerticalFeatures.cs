using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public enum verticalFeatureTypes {kHoleDown = 1, kHoleUp = 2, kLadder = 4}

//asset to store ladder/hole/spinning disk locations for a particular level of the maze
[CreateAssetMenu]
public class OriginalVerticalFeatures : ScriptableObject {
	public verticalFeatureTypes[] types; //0k to add object of any other kind, they'll just be ignored

	public int mazeLevel;
	public IntVector2 mapPosition; //explicitly provide this mats so we can ignore any "holes" that would line up with the wall to an empty space drawn on the map

	public VectorListArray[] vlas;
}

[Serializable]
public class CoordinateList {
	public List<Vector2> coordiantes; //first coordinate is of the first placed object. Any others are villains at the location
}

//asset to store any set of Vector2s
[CreateAssetMenu]
public class VectorListArray : ScriptableObject {
	public bool isHex = true;
	[TextArea(10,10)] public string rawData = ""; //format: 1 digit for number of lists; first number in list = number of coords in it
	public List<CoordinateList> vectorLists;

	public void createVectorLists() {
		int currIndex = 0;
		// Hex example: "010210203040" is one list of two coordinates, (16,32) and (48,64).
		int numberOfLists = nextValue(ref currIndex);
		vectorLists = new List<CoordinateList>();
		for (int i = 0; i < numberOfLists; i++) {
			vectorLists.Add(nextCoordinateList(ref currIndex));
		}
	}

	private CoordinateList nextCoordinateList(ref int currentIndex) {
		CoordinateList cl = new CoordinateList();
		cl.coordiantes = new List<Vector2>();
		// Decimal lists carry no count prefix and always hold two coordinates. Each coordinate
		// reads two values.
		int count = isHex ? nextValue(ref currentIndex) : 2;
		for (int i = 0; i < count; i++) {
			Vector2 thisCoordinate = new Vector2(nextValue(ref currentIndex), nextValue(ref currentIndex));
			cl.coordiantes.Add(thisCoordinate);
		}
		return cl;
	}

	/// <summary>
	/// A hex value takes two characters (0 to 255) and a decimal value one digit. Substring throws
	/// if rawData ends early.
	/// </summary>
	private int nextValue(ref int currentIndex) {
		int nextValue; 
		if (isHex) {
			nextValue = int.Parse(rawData.Substring(currentIndex,2), NumberStyles.HexNumber);
			currentIndex += 2;
		} else {
			nextValue = int.Parse(rawData.Substring(currentIndex++,1));
		}
		return nextValue;
	}
}
