/*
 * Exposes a shield's magical and physical defense as a pair and as one packed number.
 */
using UnityEngine;
using UnityEngine.UI;

public class Shield : Item 
{   
    public int defenseMagical;
    public int defensePhysical;

    public IntVector2 defenseMultipliers {
        get {
            return new IntVector2(defenseMagical, defensePhysical);
        }
    }

    /// <summary>
    /// Magical defense fills the high byte and outranks physical: magical 2, physical 5 gives 517.
    /// </summary>
    public int totalDefenseValue {
        get {
            return (defenseMagical * 0x100) + defensePhysical;
        }
    }
}
