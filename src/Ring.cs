/*
 * Ring item whose save data also carries its charge count, written and read after the base Item
 * fields.
 */
using UnityEngine;
using UnityEngine.UI;

public class Ring : Item 
{    
    public int charges = 0;
    public Keyword incantation;
    public GameObject incantedPrefab;

    public override ItemSaveData generateSaveData() {
        ItemSaveData saveData = base.generateSaveData();
        saveData.charges = charges;
        return saveData;
    }

    public override void loadFromSaveData(ItemSaveData saveData) {
        base.loadFromSaveData(saveData);
        charges = saveData.charges;
    }
}
