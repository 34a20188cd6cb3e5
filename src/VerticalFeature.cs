/*
 * Map marker for a feature on a maze level, placed in world space from its grid cell and filled
 * from an OriginalVerticalFeatures record.
 */
using UnityEngine;
using UnityEngine.UI;

public class VerticalFeature : MonoBehaviour 
{
    public verticalFeatureTypes[] types;
    public int mazeLevel;
    public IntVector2 mapPosition;
    public VectorListArray[] vlas;

    public SpriteRenderer spriteRenderer;

    public void updatePosition() {
        Vector3 v = this.transform.position;
        v.x = (mapPosition.x - 16) * 8;
        v.y = (mapPosition.y - 16) * -6;
        this.transform.position = v;
    }

    public void showMapIcon(bool show) {
        spriteRenderer.enabled = show;
    }

    /// <summary>
    /// Array.Clone gives new arrays whose elements are shared with the original; mapPosition is set
    /// before updatePosition reads it.
    /// </summary>
    public void populateFromOrigVF(OriginalVerticalFeatures origVF) {
        types = (verticalFeatureTypes[])origVF.types.Clone();
        mazeLevel = origVF.mazeLevel;
        mapPosition = new IntVector2(origVF.mapPosition);
        updatePosition();
        vlas = (VectorListArray[])origVF.vlas.Clone();

        this.name = origVF.name;
    }
}
