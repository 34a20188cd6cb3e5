/*
 * Tracks how long a torch keeps burning and how much light it gives, counting burn in pops of a
 * repeating timer. An unrevealed torch carries a child copy made from unrevealedPrefab that takes
 * the burn and supplies the light until reveal; then its state is copied back and the child
 * destroyed. checkTorchTime advances the burn once each time the timer has fired.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class Torch : Item 
{  
    public int burnTime;
    public int lightMagical;
    public int lightPhysical;

    public int torchBurnTimerDelay;
    public int numBurnPopsRemaining;
    private int burnPopMultiplier;

    public bool torchBurnTimerPopped;

    public Keyword deadKeyword;
    public Torch unrevealedTorch;

    private void Awake() {
        // Pops per burn unit is 60 / torchBurnTimerDelay, 0 when the delay is 0: a 5-second delay
        // gives 12, so burnTime 20 becomes 240 pops.
        burnPopMultiplier = (0 == torchBurnTimerDelay) ? 0 : 60 / torchBurnTimerDelay;
        numBurnPopsRemaining = burnPopMultiplier * burnTime;

        GameObject unrevealedPrefabGameObject = (!revealed && null != this.unrevealedPrefab) ? unrevealedPrefab.gameObject : null;

        // The child copy gets the same pop setup from its own prefab values.
        if (null == unrevealedTorch && unrevealedPrefabGameObject != null) {
            GameObject go = Instantiate(unrevealedPrefabGameObject, gameObject.transform);
            unrevealedTorch = go.GetComponent<Torch>();
            unrevealedTorch.burnPopMultiplier = (0 == unrevealedTorch.torchBurnTimerDelay) ? 0 : 60 / unrevealedTorch.torchBurnTimerDelay;
            unrevealedTorch.numBurnPopsRemaining = unrevealedTorch.burnPopMultiplier * unrevealedTorch.burnTime;
        }
    }

    public void torchRevealed() {
        if (null != unrevealedTorch) {
            Destroy(unrevealedTorch.gameObject);
            unrevealedTorch = null;
        }
    }

    /// <summary>
    /// Clones the child copy when present, otherwise this torch; the clone has no parent and a name
    /// starting with faint-.
    /// </summary>
    public Torch createFaintTorch() {
        GameObject go = Instantiate((unrevealedTorch ?? this).gameObject);
        go.name = "faint-" + go.name;
        return go.GetComponent<Torch>();
    }

    public IntVector2 calcTorchlight() {
        Torch torch = unrevealedTorch ?? this;
        return new IntVector2(torch.lightMagical, torch.lightPhysical);
    }

    /// <summary>
    /// Waits torchBurnTimerDelay seconds, then raises the flag checkTorchTime reads.
    /// </summary>
    public IEnumerator torchBurnTimer() {
        torchBurnTimerPopped = false;
        yield return new WaitForSeconds(torchBurnTimerDelay);
        torchBurnTimerPopped = true;
    }

    /// <summary>
    /// Returns true only on a pop that completes a burn unit, when burnTime and the light caps have
    /// just changed; other pops, an unfired timer or an empty torch give false. Example with 12
    /// pops per unit: dropping from 241 to 240 gives burnTime 20 and caps both lights at 20.
    /// </summary>
    public bool checkTorchTime() {
        if (torchBurnTimerPopped) {
            // Restarting first keeps the timer cycling even when this pop returns false.
            StartCoroutine("torchBurnTimer");

            Torch torch = unrevealedTorch ?? this;
            if (0 == torch.numBurnPopsRemaining) {
                return false;
            }

            if (0 == --torch.numBurnPopsRemaining % torch.burnPopMultiplier) {
                torch.burnTime = torch.numBurnPopsRemaining / torch.burnPopMultiplier;
                torch.lightMagical = Mathf.Min(torch.lightMagical, torch.burnTime);
                torch.lightPhysical = Mathf.Min(torch.lightPhysical, torch.burnTime);

                // At burnTime 5 or below the torch takes the dead adjective and counts as
                // revealed; a child copy's counts and light are copied onto this torch before the
                // copy is destroyed.
                if (torch.burnTime <= 5) {
                    adjective = deadKeyword;
                    revealed = true;
                    if (this != torch) {
                        numBurnPopsRemaining = torch.numBurnPopsRemaining;
                        burnTime = torch.burnTime;
                        lightMagical = torch.lightMagical;
                        lightPhysical = torch.lightPhysical;
                        torchRevealed();
                    }
                }

                return true;
            }
        }
        return false;
    }

    public override ItemSaveData generateSaveData() {
        ItemSaveData saveData = base.generateSaveData();
        saveData.numBurnPopsRemaining = numBurnPopsRemaining;
        // The child copy's pops are saved separately, 0 when there is none.
        saveData.unrevealedNumBurnPopsRemaining = (null == unrevealedTorch) ? 0 : unrevealedTorch.numBurnPopsRemaining;
        return saveData;
    }

    /// <summary>
    /// Relies on Awake having built the child copy: burn time and light caps are derived from the
    /// saved pops, then the copy is destroyed if the save says revealed, otherwise its own pops are
    /// restored the same way.
    /// </summary>
    public override void loadFromSaveData(ItemSaveData saveData) {
        base.loadFromSaveData(saveData);
        burnPopMultiplier = (0 == torchBurnTimerDelay) ? 0 : 60 / torchBurnTimerDelay;  

        numBurnPopsRemaining = saveData.numBurnPopsRemaining;
        burnTime = numBurnPopsRemaining / burnPopMultiplier;
        lightMagical = Mathf.Min(lightMagical, burnTime);
        lightPhysical = Mathf.Min(lightPhysical, burnTime);

        if (saveData.revealed) {
            torchRevealed();
        }

        if (null != unrevealedTorch) {
            unrevealedTorch.burnPopMultiplier = (0 == unrevealedTorch.torchBurnTimerDelay) ? 0 : 60 / unrevealedTorch.torchBurnTimerDelay;
            unrevealedTorch.numBurnPopsRemaining = saveData.unrevealedNumBurnPopsRemaining;
            unrevealedTorch.burnTime = unrevealedTorch.numBurnPopsRemaining / unrevealedTorch.burnPopMultiplier;
            unrevealedTorch.lightMagical = Mathf.Min(unrevealedTorch.lightMagical, unrevealedTorch.burnTime);
            unrevealedTorch.lightPhysical = Mathf.Min(unrevealedTorch.lightPhysical, unrevealedTorch.burnTime);
        }
    }
}
