/*
 * Runs one maze creature's turns. performAction either picks up the first floor item in its cell,
 * attacks the player when both share a cell, or moves. It then starts actionTimer, which clears
 * actionTimerPopped and sets it again after a speed-scaled delay. A move first tries a straight
 * walk to the player, and otherwise tries up to four directions around facingDirection, in an
 * order set by the maze's randomizer. CreatureSaveData carries the state that generateSaveData
 * writes and loadFromSaveData restores, carried items included.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Serializable copy of the creature's changing state; generateSaveData removes the clone suffix
/// from name.
/// </summary>
[System.Serializable]
public class CreatureSaveData {
    public string name;
    public IntVector2 mapPosition;
    public mazeDirectionIndex facingDirection;
    public int damage;
    public bool inactive;
    public List<ItemSaveData> items;
}

public class Creature : MonoBehaviour {

    public GameController gameController;
    public int powerLevel;
    public int attackStrengthMagical;
    public int defenseStrengthMagical;
    public int attackStrengthPhysical;
    public int defenseStrengthPhysical;
    public int damage;
    public int moveSpeed;
    public int attackSpeed;
    public mazeDirectionIndex facingDirection;
    public int mazeLevel;
    public IntVector2 mapPosition;
    public List<Item> items;   
    public bool inactive;
    public bool actionTimerPopped;
    public bool ignoresItems;
    
    public VectorListArray vla;
    public SpriteRenderer spriteRenderer;
    public AudioSource audioPlayer;
   
    /// <summary>
    /// The list is created here so pickUpItem and loadFromSaveData can append to it; any value set
    /// in the Inspector is replaced.
    /// </summary>
    void Awake() {
        items = new List<Item>();
    }

    /// <summary>
    /// Magical goes in x and physical in y, matching defenseMultipliers; attackPlayer passes this
    /// and the player's defenseMultipliers to attackDamage.
    /// </summary>
    public IntVector2 offenseMultipliers {
        get {
            return new IntVector2(attackStrengthMagical, attackStrengthPhysical);
        }
    }

    public IntVector2 defenseMultipliers {
        get {
            return new IntVector2(defenseStrengthMagical, defenseStrengthPhysical);
        }
    }

    /// <summary>
    /// Cell (16,16) sits at the origin, with 8 units per column and 6 per row going downward; cell
    /// (20,10) lands at x = 32, y = 36.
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

    private bool inSameRoomAsPlayer() {
        return gameController.player.mapPosition == mapPosition;
    }

    private IntVector2 posRelativeToPlayer() {
        return gameController.player.mapPosition.minus(mapPosition);
    }

    /// <summary>
    /// Only one action runs per turn, and a pickup just waits one frame. The timer is started
    /// without waiting on it after the action, so actionTimerPopped stays false until its delay
    /// ends.
    /// </summary>
    public IEnumerator performAction() {

        if (pickUpItem()) {
            yield return null;
        } else if (inSameRoomAsPlayer()) {
            yield return StartCoroutine("attackPlayer");
        } else {
            yield return StartCoroutine("move");
        }
        StartCoroutine("actionTimer");
    }

    /// <summary>
    /// Takes only the first item in the cell, moves it from the floor list into items, and redraws
    /// the view it may have appeared in. Returns false when ignoresItems is set or the cell is
    /// empty, which leaves the turn to attack or move.
    /// </summary>
    private bool pickUpItem() {
        if (ignoresItems) {
            return false;
        }

        List<Item> itemsAtPos = gameController.currentMaze.itemsAtPosition(mapPosition);
        if (0 == itemsAtPos.Count) {
            return false;
        }

        Item item = itemsAtPos[0];
        item.showMapIcon(false);
        items.Add(item);
        gameController.currentMaze.itemsOnFloor.Remove(item);
        if (!gameController.player.fainted) {
            gameController.currentMaze.drawPlayersView(gameController.player, false, false,
                gameController.examineMode);
        }
        return true;   
    }

    private IEnumerator attackPlayer() {

        // The creature's sound, kept in the shared currentSoundTask, finishes before the hit roll.
        // On a hit, creatureHitPlayerSound plays, then this waits for player.takeDamage with
        // damage worked out from both power levels and both sets of multipliers.
        gameController.currentSoundTask = StartCoroutine(gameController.playSound(audioPlayer));
        yield return gameController.currentSoundTask;         

        // does it connect?
        Player player = gameController.player;
        if (gameController.attackHit(powerLevel, player.powerLevel, player.damage)) {
            
            // play the 'He is hit sound' ick
            gameController.currentSoundTask = StartCoroutine(gameController.playSound(gameController.creatureHitPlayerSound));
            yield return gameController.currentSoundTask;       

            int dmg = gameController.attackDamage(powerLevel, offenseMultipliers, player.defenseMultipliers);
            // take that, sucka!
            yield return StartCoroutine(player.takeDamage(dmg));
        }
    }

    private IEnumerator move() {
        
        bool moved                      = false;
        IntVector2 newPosition          = new IntVector2(mapPosition);
        Maze maze                       = gameController.currentMaze;
        CreatureManager creatureManager = gameController.mazeManager.creatureManager;
        
        // first see if the creature can walk
        // directly in line to the player!
        mazeDirectionIndex dir = directionToPlayer();
        // The straight walk needs a direction up to kLeft and an open line to the player; only the
        // next cell is checked for another creature.
        if (dir <= mazeDirectionIndex.kLeft && canWalkStraightToPlayer(dir)) {
            // do that
            newPosition = maze.stepPositionInDirection(newPosition, dir);
            facingDirection = dir;
            // The creature turns toward the player even when that cell is taken, and in that case
            // it stays put this turn.
            moved   = (null == creatureManager.creatureAtPosition(newPosition, mazeLevel));
        } else {

        // randomize the starting direction
        // forcing the creature to try and avoid other creatures
        // and prevent it from backtracking, if possible
        int rnd     = maze.randomizer.random();
        // Bit 7 picks 3 or 0, and one is added when the low two bits are both clear, so start is
        // 0, 1, 3 or 4.
        int start   = (rnd & 128) == 0 ? 3 : 0;

        // makes sure we've arrived at one of these values
        // 3, 0, 1, 2
        start       += (((rnd & 3) != 0) ? 0 : 1);

        // try 4 times
            for (int i = 0; i < 4; i++) {
                
                // if we're at three, full stop
                int multiplier = (3 == i) ? 2 : ((start % 3 == 0) ? 0 : ((start % 2 == 0) ? 1 : 3));
                // Each offset comes from start before it advances: 0 for a multiple of 3, 1 for an
                // even value, otherwise 3, and always 2 on the fourth try. Start 1 gives 3, 1, 0,
                // 2 and start 4 gives 1, 3, 0, 2. Each offset is added to facingDirection and
                // wrapped with & 3.
                start += 1;

                // walk until the facing direction, or directly in line
                // with the player!
                mazeDirectionIndex tryDir = (mazeDirectionIndex) (((int) facingDirection + multiplier) & 3);
                
                // Wait? We can walk in this direction?!
                if (maze.canMoveInDirection(mapPosition, tryDir)) {
                    
                    // try to figure out the next position
                    newPosition = maze.stepPositionInDirection(mapPosition, tryDir);

                    // if this square is clear let's head that way
                    if (null == creatureManager.creatureAtPosition(newPosition, mazeLevel)) {
                        // The first open direction with no creature on this level wins and becomes
                        // the new facing; if all four fail, the creature keeps its cell this turn.
                        moved = true;
                        facingDirection = tryDir;
                        break;
                    }
                }
            } 
        }
        
        if (moved) {
            yield return StartCoroutine(creatureMoved(newPosition));
        } else {
            yield return null;
        }
    }

    // handles the creature moving
    private IEnumerator creatureMoved(IntVector2 pos) {
        Maze maze   = gameController.currentMaze;

        // play a sound if it's close to the player
        IntVector2 rp   = posRelativeToPlayer();
        rp.abs();

        // if we're withing range, pump out a scratching
        // sound half of the time
        if ((rp.x <= 8 && rp.y <= 8) && (0 == (maze.randomizer.random() & 2))) {
            // Distance is measured from the cell being left, because mapPosition changes later; 3
            // across and 5 down gives a volume of 1/5. Since move runs only when the two cells
            // differ, the divisor is at least 1.
            audioPlayer.volume  = 1.0f / Mathf.Max(rp.x, rp.y);

            gameController.currentSoundTask = StartCoroutine(gameController.playSound(audioPlayer));
            yield return gameController.currentSoundTask;       
        } else {
            yield return null;
        }

        // The move is committed only after the sound, then the sprite updates and, unless the
        // player has fainted, so does the view.
        mapPosition = pos;
        updatePosition();
        if (!gameController.player.fainted) {
            maze.drawPlayersView(gameController.player, false, false, gameController.examineMode);
        }
    }

    /// <summary>
    /// True only if stepping along open passages reaches the player's cell before the first blocked
    /// step.
    /// </summary>
    private bool canWalkStraightToPlayer(mazeDirectionIndex dirToPlayer) {
        
        if (dirToPlayer > mazeDirectionIndex.kLeft) {
            return false;
        }

        IntVector2 pos  = new IntVector2(mapPosition);
        Maze maze = gameController.currentMaze;
        while (maze.canMoveInDirection(pos, dirToPlayer)) {
            pos = maze.stepPositionInDirection(pos, dirToPlayer);

            if (pos == gameController.player.mapPosition) {
                return true;
            }
        }        
        return false;
    }

    /// <summary>
    /// In a shared column or row this returns the exact direction, with a shared cell counting as
    /// kUp. Otherwise it returns y + x, where y is 1 for a player at larger map y and x is 2 unless
    /// the player is to the right, so a player at larger y and to the left gives 3.
    /// </summary>
    private mazeDirectionIndex directionToPlayer() {
        
        IntVector2 playerPos = gameController.player.mapPosition;

        // right in line, vertically
        if (mapPosition.x == playerPos.x) {
            if (mapPosition.y >= playerPos.y) {
                return mazeDirectionIndex.kUp;
            } else {
                return mazeDirectionIndex.kDown;
            }
        }

        // likewise, right in line horizontally
        if (mapPosition.y == playerPos.y) {
            if (mapPosition.x >= playerPos.x) {
                return mazeDirectionIndex.kLeft;
            } else {
                return mazeDirectionIndex.kRight;
            }
        }


        int y = (mapPosition.y < playerPos.y) ? 1 : 0; // down or up
        int x = (mapPosition.x < playerPos.x) ? 0 : 2; // left or right
        return (mazeDirectionIndex) (y + x);
    }

    // count down our action timer
    private IEnumerator actionTimer() {
        // The delay is attackSpeed when the creature is now in the player's cell, otherwise
        // moveSpeed, times factor/100. The factor is 10 when not playing, otherwise 20 -
        // creatureSpeed with any excess over 10 doubled; creatureSpeed 5 gives 20, so moveSpeed 3
        // waits 0.6 seconds.
        actionTimerPopped   = false;
        float waitTime      = inSameRoomAsPlayer() ? attackSpeed : moveSpeed;
        int gameSpeed       = !gameController.playingGame ? 10 : 
            20 - gameController.creatureSpeed;
        gameSpeed           += (gameSpeed < 10) ? 0 : gameSpeed - 10;
        waitTime            = waitTime * gameSpeed / 100f;
        yield return new WaitForSeconds(waitTime);
        actionTimerPopped   = true;
    }

    public CreatureSaveData generateSaveData() {
        CreatureSaveData saveData   = new CreatureSaveData();

        // Take the clone() string off the end
        int parenIndex  = name.IndexOf('(');
        // Unity's clone suffix is cut off at the first '('; a name without one is kept whole.
        saveData.name   = (-1 == parenIndex) ? name : name.Substring(0, parenIndex);
        saveData.mapPosition    = mapPosition;
        saveData.facingDirection    = facingDirection;
        saveData.damage         = damage;
        saveData.inactive       = inactive;
        saveData.items          = new List<ItemSaveData>();

        foreach (Item item in items) {
            saveData.items.Add(item.generateSaveData());
        }

        return saveData;
    }
    
    public void loadFromSaveData(CreatureSaveData saveData) {
        mapPosition = saveData.mapPosition;
        updatePosition();
        facingDirection = saveData.facingDirection;
        damage = saveData.damage;
        inactive = saveData.inactive;
        // Items are rebuilt from their prefab names, parented under this creature and appended
        // without clearing the list; names for which PrefabFactory returns null are skipped.
        foreach (ItemSaveData itemSaveData in saveData.items) {
            GameObject gameObject = PrefabFactory.gameObjectForPrefabName(itemSaveData.name);
            if (null != gameObject) {
                gameObject.transform.parent = transform;
                Item newItem = gameObject.GetComponent<Item>();
                newItem.loadFromSaveData(itemSaveData);
                items.Add(newItem);
            }
        }
    }
}
