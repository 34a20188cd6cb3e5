/*
 * Serializable holder for one row of flags, as built by Bitmap.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class BoolList {
    public System.Collections.Generic.List<bool> bools;
}
