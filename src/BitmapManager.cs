/*
 * Looks up a bitmap for a character through two parallel arrays, and maps a whole string,
 * uppercased first, to one bitmap per character.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu]
public class BitmapManager : ScriptableObject {
    public Bitmap[] bitmaps;
    public char[] characters;

    public Bitmap bitmapForCharacter(char c) {
        int index = System.Array.IndexOf(characters, c);
        // A character missing from characters gets the bitmap at the last characters index.
        return bitmaps[((-1 == index) ? (characters.Length - 1) : index)];
    }

    public Bitmap[] bitmapsForString(string s) {
        List<Bitmap> list = new List<Bitmap>();
        s = s.ToUpper();
        foreach (char c in s) {
            list.Add(bitmapForCharacter(c));
        }
        return list.ToArray();
    }
}
