/*
 * Tracks the player's stats, position, hands and backpack, and turns damage into a heart delay
 * that drives fainting, recovery and game over. Damage in play changes through takeDamage, which
 * recomputes heartDelay and then compares it with the faint thresholds. PlayerSaveData is the
 * serializable snapshot that generateSaveData fills and loadFromSaveData reads back, recreating
 * items from prefab names.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class PlayerSaveData {
    public int powerLevel;
    public int damage;
    public int totalWeight;
    public mazeDirectionIndex facingDirection;
    public int mazeLevel;
    public IntVector2 mapPosition;

    public ItemSaveData leftHand;
    public ItemSaveData rightHand;
    public List<ItemSaveData> backpack;
    /// <summary>
    /// Position of the lit torch inside backpack, or -1 when the lit torch is not in the backpack.
    /// </summary>
    public int litTorchIndex;
}

public class Player : MonoBehaviour {
    public GameController gameController;

    public int powerLevel;
    public int damage;
    public int totalWeight;
    public int heartDelay;
    public mazeDirectionIndex facingDirection;
    public int mazeLevel;
    public IntVector2 mapPosition;

    public Item leftHand;
    public Item rightHand;
    public List<Item> backpack;

    public GameObject leftHandChild;
    public GameObject rightHandChild;
    public GameObject backpackChild;

    public Torch litTorch;
    public SpriteRenderer spriteRenderer;

    public bool heartSlowTimerPopped;
    public bool fainted;
    
    /// <summary>
    /// Uses the hand with the lower totalDefenseValue, the right hand on a tie; a hand without a
    /// shield counts as 0x8080 and yields multipliers (0x80, 0x80). Example: a left shield worth
    /// 0x4060 beats an empty right hand's 0x8080, so that shield's multipliers are returned.
    /// </summary>
    public IntVector2 defenseMultipliers {
        get {
            hand h = (totalDefenseValueForHand(hand.kLeft) < totalDefenseValueForHand(hand.kRight)) ? hand.kLeft : hand.kRight;
            return defenseMultipliersForHand(h);
        }
    }

    private IntVector2 defenseMultipliersForHand(hand h) {
        Shield shield = getShieldFromHand(h);
        return (null != shield) ? shield.defenseMultipliers : new IntVector2(0x80, 0x80);
    }

    /// <summary>
    /// Maps the grid cell to world space with cell (16,16) at the origin, 8 units per column and -6
    /// per row; cell (20,10) lands at (32, 36), and z is kept.
    /// </summary>
    public void updatePosition() {
        Vector3 v = this.transform.position;
        v.x = (mapPosition.x - 16) * 8;
        v.y = (mapPosition.y - 16) * -6;
        this.transform.position = v;
    }

    public void showMapIcon(bool show) {
        spriteRenderer.enabled = show;
    }

    private int totalDefenseValueForHand(hand h) {
        Shield shield = getShieldFromHand(h);
        return (null != shield) ? shield.totalDefenseValue : 0x8080;
    }

    /// <summary>
    /// Integer formula that falls as damage grows: power 100 with damage 0 gives 6400/100 - 18 =
    /// 46, with damage 50 gives 6400/200 - 18 = 14.
    /// </summary>
    public void calcHeartDelay() {
        this.heartDelay = (64 * powerLevel) / (powerLevel + (2 * damage)) - 18;
    }

    /// <summary>
    /// Heals only once damage reaches 64: damage / -64 is negative then, so damage 130 gives -2 and
    /// takeDamage lowers damage by 2. Either way the heart timer is restarted by name afterwards.
    /// </summary>
    public IEnumerator dissipateDamage() {
        int damageToRemove = damage / -64;
        if (0 > damageToRemove) {
            yield return StartCoroutine(takeDamage(damageToRemove));
        } else {
            yield return null;
        }

        StartCoroutine("heartSlowTimer");
    }

    /// <summary>
    /// The cost of a move grows with carried weight: weight 40 gives 40/8 + 3 = 8 damage.
    /// </summary>
    public IEnumerator takeMoveDamage() {
        yield return StartCoroutine(takeDamage((totalWeight / 8) + 3));
    }

    /// <summary>
    /// Negative amounts heal, and damage never drops below 0. A player not fainted faints once
    /// heartDelay is 3 or less, losing keyboard input and its buffer during the fade; a fainted
    /// player recovers once it is 4 or more, getting input and a prompt back after the recovery
    /// effect. The game-over check for damage above powerLevel runs after that, so a faint fade can
    /// play first.
    /// </summary>
    public IEnumerator takeDamage(int damageAmount) {
        damage += damageAmount;

        if (0 > damage) {
            damage = 0;
        }

        calcHeartDelay();

        if (!fainted) {
            if (3 >= heartDelay) {
                fainted = true;
                gameController.keyboardController.active = false;
                gameController.keyboardController.clearBuffer();
                yield return StartCoroutine(gameController.graphicsManager.faintFade(this));
            }
        } else {
            if (4 <= heartDelay) {
                yield return StartCoroutine(gameController.graphicsManager.faintRecovery(this));

                fainted = false;
                gameController.keyboardController.active = true;
                gameController.keyboardController.createPrompt();
            }
        }

        if (damage > powerLevel) {
            gameController.gameOver(false);
        }

        yield return null;
    }

    /// <summary>
    /// Clears the flag, waits heartDelay times kJiffy seconds, then sets it again.
    /// </summary>
    private IEnumerator heartSlowTimer() {
        heartSlowTimerPopped = false;
        yield return new WaitForSeconds(heartDelay * GameController.kJiffy);
        heartSlowTimerPopped = true;
    }

    /// <summary>
    /// A null item empties the hand; a real item is reparented under that hand's child object. Any
    /// hand value other than left is treated as right.
    /// </summary>
    public void putItemInHand(hand h, Item item) {
        if (hand.kLeft == h) {
            leftHand = item;
            if (null != item) {
                item.transform.parent = leftHandChild.transform;
            }
        } else {
            rightHand = item;
            if (null != item) {
                item.transform.parent = rightHandChild.transform;
            }
        }
    }

    public Item getItemFromHand(hand h) {
        return (hand.kLeft == h) ? leftHand : rightHand;
    }

    private Shield getShieldFromHand(hand h) {
        return getItemFromHand(h) as Shield;
    }

    /// <summary>
    /// Empty hands are saved as null. The lit torch is matched by reference while walking the
    /// backpack, so litTorchIndex is its position in the saved list and stays -1 when it is held in
    /// a hand or there is none.
    /// </summary>
    public PlayerSaveData generateSaveData() {
        PlayerSaveData saveData = new PlayerSaveData();
        saveData.powerLevel = powerLevel;
        saveData.damage = damage;
        saveData.totalWeight = totalWeight;
        saveData.facingDirection = facingDirection;
        saveData.mazeLevel = mazeLevel;
        saveData.mapPosition = mapPosition;
        saveData.leftHand = (null == leftHand) ? null : leftHand.generateSaveData();
        saveData.rightHand = (null == rightHand) ? null : rightHand.generateSaveData();

        saveData.litTorchIndex = -1;

        saveData.backpack = new List<ItemSaveData>();
        foreach (Item item in backpack) {
            if (item == litTorch) {
                saveData.litTorchIndex = saveData.backpack.Count;
            }
            saveData.backpack.Add(item.generateSaveData());
        }

        return saveData;
    }

    public void loadFromSaveData(PlayerSaveData saveData) {
        powerLevel = saveData.powerLevel;
        damage = saveData.damage;
        totalWeight = saveData.totalWeight;
        facingDirection = saveData.facingDirection;
        mazeLevel = saveData.mazeLevel;
        mapPosition = saveData.mapPosition;

        // An empty name means no item; a name whose prefab is not found also leaves the hand as it
        // was.
        if ("" != saveData.leftHand.name) {
            GameObject leftGameObject = PrefabFactory.gameObjectForPrefabName(saveData.leftHand.name);
            if (null != leftGameObject) {
                leftGameObject.transform.parent = leftHandChild.transform;
                Item leftItem = leftGameObject.GetComponent<Item>();
                leftItem.loadFromSaveData(saveData.leftHand);
                leftHand = leftItem;
            }
        }

        if ("" != saveData.rightHand.name) {
            GameObject rightGameObject = PrefabFactory.gameObjectForPrefabName(saveData.rightHand.name);
            if (null != rightGameObject) {
                rightGameObject.transform.parent = rightHandChild.transform;
                Item rightItem = rightGameObject.GetComponent<Item>();
                rightItem.loadFromSaveData(saveData.rightHand);
                rightHand = rightItem;
            }
        }

        // The backpack is rebuilt from scratch, and entries whose prefab is missing are left out.
        backpack = new List<Item>();
        foreach (ItemSaveData bpSaveData in saveData.backpack) {
            GameObject bpGameObject = PrefabFactory.gameObjectForPrefabName(bpSaveData.name);
            if (null != bpGameObject) {
                bpGameObject.transform.parent = backpackChild.transform;
                Item item = bpGameObject.GetComponent<Item>();
                item.loadFromSaveData(bpSaveData);
                backpack.Add(item);
            }
        }

        // The index points into the rebuilt backpack, and that torch's burn timer is started
        // again.
        if (0 <= saveData.litTorchIndex) {
            this.litTorch = (Torch)backpack[saveData.litTorchIndex];
            litTorch.StartCoroutine("torchBurnTimer");
        }
    }
}
