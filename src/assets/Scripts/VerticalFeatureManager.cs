using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Unity won't serialize nested arrays, so each level's features are wrapped.
/// </summary>
[Serializable]
// This is needed because unity doesn't support arbitrary two dimensional arrays
// via the serializable attribute
public class OrigVerticalFeatureArray {
    public OriginalVerticalFeatures[] verticalFeatures;
}

[Serializable]
public class VerticalFeatureArray {
    public VerticalFeature[] verticalFeatures;
}

public class VerticalFeatureManager : MonoBehaviour {

    public GameObject vfPrefab;
    public OrigVerticalFeatureArray[] origVerticalFeatureArrays;
    public VerticalFeatureArray[] verticalFeatureArrays;

    /// <summary>
    /// Output arrays keep the input order, and lookups index them by maze level. Level holders are
    /// reused, but each call instantiates a new object for every feature.
    /// </summary>
    public void createFromOrigGameInfo() {

        // generate an array of vertical features that's more usable
        List<VerticalFeatureArray> arrays = new List<VerticalFeatureArray>();

        foreach(OrigVerticalFeatureArray origVerticalFeatureArray in origVerticalFeatureArrays) {
            List<VerticalFeature> features = new List<VerticalFeature>();

            foreach(OriginalVerticalFeatures origVF in origVerticalFeatureArray.verticalFeatures) {
                // create a holding transform for this level if it doesn't already exist
                string myName = "level" + origVF.mazeLevel;
                Transform parent = transform.Find(myName);
                if (null == parent) {
                    parent = new GameObject(myName).transform;
                    parent.parent = transform;
                }

                GameObject vfGameObject         = Instantiate(vfPrefab, parent);
                VerticalFeature verticalFeature = vfGameObject.GetComponent<VerticalFeature>(); 
                verticalFeature.populateFromOrigVF(origVF);
                features.Add(verticalFeature);
            }
            VerticalFeatureArray array = new VerticalFeatureArray();
            array.verticalFeatures = features.ToArray();
            arrays.Add(array);
        }
        verticalFeatureArrays = arrays.ToArray();
    }

    // check to see if there's a ladder heading upwards at the specificied pos
    public bool canClimbUp(int mazeLevel, IntVector2 pos) {
        
        // grab the vf
        VerticalFeature verticalFeature = this.verticalFeature(mazeLevel, pos);
        
        // return false if something's null
        if (null == verticalFeature) {
            return false;
        }

        // Going up needs both a hole up and a ladder; going down needs only a hole.
        return -1 < System.Array.IndexOf(verticalFeature.types, verticalFeatureTypes.kHoleUp) &&
            -1 < System.Array.IndexOf(verticalFeature.types, verticalFeatureTypes.kLadder);
    }

    public bool canClimbDown(int mazeLevel, IntVector2 pos) {
           // grab the vf
        VerticalFeature verticalFeature = this.verticalFeature(mazeLevel, pos);
        
        // return false if something's null
        if (null == verticalFeature) {
            return false;
        }

        return -1 < System.Array.IndexOf(verticalFeature.types, verticalFeatureTypes.kHoleDown);       
    }

    public VectorListArray[] vlasForVerticalFeature(int mazeLevel, IntVector2 pos) {
           // grab the vf
        VerticalFeature verticalFeature = this.verticalFeature(mazeLevel, pos);
        
        // return null if something's null
        if (null == verticalFeature) {
            // Callers must handle null when there is no feature at pos.
            return null;
        }
        return verticalFeature.vlas; 
    }

    public void showVerticalFeaturesOnMap(int mapIndex, bool show) {
        // No range check; mapIndex must be a valid level.
        foreach (VerticalFeature vf in verticalFeatureArrays[mapIndex].verticalFeatures) {
            vf.showMapIcon(show);
        }
    }

    // find the vertical feature at the specified level and pos
    private VerticalFeature verticalFeature(int mazeLevel, IntVector2 pos) {

        // An out-of-range level yields null instead of throwing. A linear scan returns the first
        // feature at pos.
        if (mazeLevel < 0 || mazeLevel >= verticalFeatureArrays.Length) {
            return null;
        }

        VerticalFeature feature = null;
        foreach (VerticalFeature vf in verticalFeatureArrays[mazeLevel].verticalFeatures) {
            if (vf.mapPosition == pos) {
                feature = vf;
                break;
            }
        }
        return feature;
    }
}
