/*
 * Holds an item's map position, reveal state and display name, and saves and restores them through
 * ItemSaveData.
 */
using UnityEngine;

[System.Serializable]
public class ItemSaveData {
    public string name;
    public bool revealed;
    public IntVector2 mapPosition;
    public int charges;
    public int numBurnPopsRemaining;
    public int unrevealedNumBurnPopsRemaining;
}

public class Item : MonoBehaviour {

    public Keyword itemType;
    public Keyword adjective;
    public int revealStregthRequired;
    public int offenseMultiplierMagical;
    public int offenseMultiplierPhysical;
    public int weight;
    public bool revealed;
    public Item unrevealedPrefab;

    public IntVector2 mapPosition;

    public VectorListArray vla;
    public SpriteRenderer spriteRenderer;
    public AudioSource audioPlayer;
   
    /// <summary>
    /// Uses the same mapping as Creature.updatePosition: cell (16,16) at the origin, 8 units per
    /// column and 6 per row going downward.
    /// </summary>
    public void updatePosition() {
        // calc our position on the screen
        Vector3 pos     = transform.position;
        pos.x           = (mapPosition.x - 16) * 8;
        pos.y           = (mapPosition.y - 16) * -6;
        transform.position  = pos;
    } 

    public void showMapIcon(bool show) {
        spriteRenderer.enabled = show;
    }


    /// <summary>
    /// An unrevealed item shows only its type name; once revealed, the adjective comes first,
    /// separated by a space.
    /// </summary>
    public string displayName() {
        return revealed ? adjective.name + " " + itemType.name : itemType.name;
    }

    /// <summary>
    /// Only name, position and revealed are filled here; the other ItemSaveData fields keep their
    /// defaults unless an override sets them. The name is cut at the first '(' as in Creature.
    /// </summary>
    public virtual ItemSaveData generateSaveData() {
        ItemSaveData saveData   = new ItemSaveData();

        // Take the clone() string off the end
        int parenIndex  = name.IndexOf('(');
        saveData.name   = (-1 == parenIndex) ? name : name.Substring(0, parenIndex);
        saveData.mapPosition    = mapPosition;
        saveData.revealed       = revealed;
        return saveData;
    }

    public virtual void loadFromSaveData(ItemSaveData saveData) {
        mapPosition = saveData.mapPosition;
        revealed = saveData.revealed;
    }
}
