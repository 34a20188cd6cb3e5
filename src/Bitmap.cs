/*
 * Turns each hex string into an int and into eight flags, highest bit first, kept in two lists
 * that line up with hexValueStrings.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

[CreateAssetMenu]
public class Bitmap : ScriptableObject {
    public string[] hexValueStrings;

    public List<int> lineValues;
    public List<BoolList> boolLists;

    public void createBoolLists() {
        lineValues = new List<int>();
        boolLists = new List<BoolList>();

        foreach (string str in hexValueStrings) {
            int lineValue = int.Parse(str, NumberStyles.HexNumber);
            lineValues.Add(lineValue);
            boolLists.Add(calcBoolList(lineValue));
        }
    }

    private BoolList calcBoolList(int lineValue) {
        BoolList list = new BoolList();
        list.bools = new List<bool>();
        // Only the low eight bits are tested, 0x80 down to 1, so "A5" (165) gives true, false,
        // true, false, false, true, false, true.
        for (int i = 0x80; 1 <= i; i >>= 1) {
            list.bools.Add((lineValue & i) != 0);
        }
        return list;
    }
}
