/*
 * Builds a grid maze from a seeded randomizer, keeps one byte per cell, and answers movement,
 * sight and drawing queries from it. A cell holding 0xff is solid; an open cell keeps a two-bit
 * field per side at shift direction*2, read as 0 open, 1 door, 2 secret door, 3 wall.
 * initMazeWithScreen must run first because it builds the step and feature tables that generation
 * and every query index. generateWithSeed then resets the grid to solid, carves rooms with a
 * random walk, flags walls, and adds doors and secret doors.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Maze : MonoBehaviour {
    /// <summary>
    /// Marks a solid cell; getPositionValue also returns it for any position outside the grid, so
    /// the edge behaves like rock.
    /// </summary>
    public const byte kWallValue = 0xff;

    private readonly IntVector2 kMazeStepUp = new IntVector2( 0, -1);
    private readonly IntVector2 kMazeStepRight = new IntVector2( 1,  0);
    private readonly IntVector2 kMazeStepDown = new IntVector2( 0,  1);
    private readonly IntVector2 kMazeStepLeft = new IntVector2(-1,  0);

    private readonly IntVector2 kMazeStepRightUp = new IntVector2( 1, -1);
    private readonly IntVector2 kMazeStepRightDown = new IntVector2( 1,  1);
    private readonly IntVector2 kMazeStepLeftDown = new IntVector2(-1,  1);
    private readonly IntVector2 kMazeStepLeftUp = new IntVector2(-1, -1);

    /// <summary>
    /// Indexed by (int)mazeDirectionIndex, so its order has to match that enum; up, right, down and
    /// left come first, in the same order as the wall, door and secret door tables.
    /// </summary>
    private IntVector2[] kMazeStepDirections;
    private roomFeatures[] kWallFeatures;
    private roomFeatures[] kDoorFeatures;
    private roomFeatures[] kSecretDoorFeatures;

    /// <summary>
    /// Indexed [x][y], so each inner list is one column of size.y bytes.
    /// </summary>
    private List<List<byte>> positions;
    private Screen screen;

    public MazeManager mazeManager;
    public PseudoRandomizer randomizer;
    public int mazeLevel;

    public IntVector2 size;
    public List<Item> itemsOnFloor;

    public void initMazeWithScreen(Screen tScreen, int level) {
        screen = tScreen;
        mazeLevel = level;

        kMazeStepDirections = new IntVector2[] { kMazeStepUp, kMazeStepRight, kMazeStepDown, kMazeStepLeft, kMazeStepRightUp, kMazeStepRightDown, kMazeStepLeftUp, kMazeStepLeftDown };
        kWallFeatures = new roomFeatures[] { roomFeatures.kWallUp, roomFeatures.kWallRight, roomFeatures.kWallDown, roomFeatures.kWallLeft };
        kDoorFeatures = new roomFeatures[] { roomFeatures.kDoorUp, roomFeatures.kDoorRight, roomFeatures.kDoorDown, roomFeatures.kDoorLeft };
        kSecretDoorFeatures = new roomFeatures[] { roomFeatures.kSecretDoorUp, roomFeatures.kSecretDoorRight, roomFeatures.kSecretDoorDown, roomFeatures.kSecretDoorLeft };

        itemsOnFloor = new List<Item>();
    }

    /// <summary>
    /// Each step works on what the one before left in the grid: walls can only be flagged once
    /// carving is done, and doors rely on those wall flags to pick sides that lead into another
    /// open cell.
    /// </summary>
    public void generateWithSeed(string seed, int mazeWidth=32, int mazeHeight=32, int totalRooms=500, int totalDoors=70, int totalSecretDoors=45) {
        size = new IntVector2(mazeWidth, mazeHeight);
        resetAllValues();

        randomizer = new PseudoRandomizer(seed);
        createRooms(totalRooms);
        addWallFlagsToAllRooms();
        addDoorsToMaze(totalDoors);
        addDoorsToMaze(totalSecretDoors, true);
        randomizer.spin((0 < mazeLevel && GameController.sharedController.playingGame) ? -1 : 6);
    }

    /// <summary>
    /// Every cell starts solid, which the carving walk and the wall flagging both depend on.
    /// </summary>
    private void resetAllValues() {
        positions = new List<List<byte>>();

        for (int x = 0; x < size.x; x++) {
            positions.Add(new List<byte>());
            for (int y = 0; y < size.y; y++) {
                positions[x].Add(kWallValue);
            }
        }
    }

    /// <summary>
    /// Random walk that sets solid cells to 0 until totalRooms of them are opened. Hitting the edge
    /// or a cell that fails enoughWallBuffer draws a new direction without moving; stepping onto an
    /// already open cell moves without counting. After the first carve the walker only stands on
    /// open cells, so the carved area stays connected.
    /// </summary>
    private void createRooms(int totalRooms) {
        IntVector2 position = randomizer.randomMazePosition(32, 32);
        mazeDirectionIndex directionIndex = mazeDirectionIndex.kDown;
        int stepsRemainingInDir = 0;
        randomizer.randomDirectionAndDistance(ref directionIndex, ref stepsRemainingInDir, 8);

        int roomCount = totalRooms;
        while (0 < roomCount) {
            IntVector2 newPosition = stepPositionInDirection(position, directionIndex);

            if (outOfBounds(newPosition)) {
                randomizer.randomDirectionAndDistance(ref directionIndex, ref stepsRemainingInDir, 8);
                continue;
            }

            if (kWallValue == getPositionValue(newPosition)) {
                if (!enoughWallBuffer(newPosition)) {
                    randomizer.randomDirectionAndDistance(ref directionIndex, ref stepsRemainingInDir, 8);
                    continue;
                }
                setPositionValue(newPosition, 0);
                roomCount -= 1;
            }

            // Once the last room is carved the loop ends without moving; otherwise the walker
            // advances and takes a new direction when its run of steps is used up.
            if (0 < roomCount) {
                position = newPosition;
                if (0 == (stepsRemainingInDir -= 1)) {
                    randomizer.randomDirectionAndDistance(ref directionIndex, ref stepsRemainingInDir, 8);
                }
            }
        }
    }

    /// <summary>
    /// Runs while every open cell is still 0: each side whose neighbour is solid or off the grid
    /// gets that side's wall bits ORed in. Example: an open cell at x 0 always gets the left wall,
    /// since getPositionValue reports x -1 as 0xff.
    /// </summary>
    private void addWallFlagsToAllRooms() {
        for (int x = 0; x < size.x; x++) {
            positions.Add(new List<byte>());
            for (int y = 0; y < size.y; y++) {
                IntVector2 position = new IntVector2(x, y);
                int positionValue = getPositionValue(position);

                if (kWallValue != positionValue) {
                    // Only the four orthogonal directions, up through left, carry wall fields.
                    for (mazeDirectionIndex directionIndex = mazeDirectionIndex.kUp; directionIndex <= mazeDirectionIndex.kLeft; directionIndex += 1) {
                        if (kWallValue == getValueInDirection(position, directionIndex)) {
                            positionValue = positionValue | (int)kWallFeatures[(int)directionIndex];
                        }
                    }

                    setPositionValue(position, positionValue);
                }
            }
        }
    }

    /// <summary>
    /// Keeps drawing a random cell and side until totalDoors doors are placed, redrawing when the
    /// cell is solid or that side is walled. The door goes on both cells, the neighbour getting the
    /// opposite side, so the passage shows from either direction.
    /// </summary>
    private void addDoorsToMaze(int totalDoors, bool secretDoors=false) {
        int doorIndex = 0;
        while (doorIndex < totalDoors) {
            IntVector2 position = randomizer.randomMazePosition(32, 32);
            int positionValue = getPositionValue(position);

            if (kWallValue == positionValue) {
                continue;
            }

            // Masking with 3 keeps only up, right, down or left.
            mazeDirectionIndex directionIndex = (mazeDirectionIndex)(randomizer.random() & 3);
            if (0 != (positionValue & (int)kWallFeatures[(int)directionIndex])) {
                // A side without wall bits leads to an open neighbour inside the grid, because
                // off-grid neighbours were flagged as walls, so the neighbour write below stays in
                // range.
                continue;
            }

            positionValue |= (int)(secretDoors ? kSecretDoorFeatures[(int)directionIndex] : kDoorFeatures[(int)directionIndex]);
            setPositionValue(position, positionValue);

            int valueInDirection = getValueInDirection(position, directionIndex);
            // Adding 2 and masking with 3 flips the side: right (1) becomes left (3), down (2)
            // becomes up (0).
            mazeDirectionIndex oppositeDirection = (mazeDirectionIndex)(((int)directionIndex + 2) & 3);
            valueInDirection |= (int)(secretDoors ? kSecretDoorFeatures[(int)oppositeDirection] : kDoorFeatures[(int)oppositeDirection]);
            setValueInDirection(position, directionIndex, valueInDirection);

            doorIndex++;
        }
    }

    /// <summary>
    /// Bounds-checked read that turns off-grid positions into kWallValue; the int overload and both
    /// setters index positions directly and need in-range coordinates.
    /// </summary>
    public int getPositionValue(IntVector2 position) {
        if (outOfBounds(position)) {
            return kWallValue;
        }
        return positions[position.x][position.y];
    }

    public int getPositionValue(int x, int y) {
        return positions[x][y];
    }

    /// <summary>
    /// The value is cast to byte, so only its low eight bits are stored.
    /// </summary>
    public void setPositionValue(IntVector2 position, int value) {
        positions[position.x][position.y] = (byte)value;
    }

    public void setPositionValue(int x, int y, int value) {
        positions[x][y] = (byte)value;
    }

    /// <summary>
    /// Adds the step with no bounds check, so the result may lie off the grid.
    /// </summary>
    public IntVector2 stepPositionInDirection(IntVector2 position, mazeDirectionIndex directionIndex) {
        IntVector2 step = kMazeStepDirections[(int)directionIndex];
        return position.plus(step);
    }

    public int getValueInDirection(IntVector2 position, mazeDirectionIndex directionIndex) {
        IntVector2 step = kMazeStepDirections[(int)directionIndex];
        IntVector2 steppedPosition = position.plus(step);
        return getPositionValue(steppedPosition);
    }

    public void setValueInDirection(IntVector2 position,  mazeDirectionIndex directionIndex, int value) {
        IntVector2 step = kMazeStepDirections[(int)directionIndex];
        IntVector2 steppedPosition = position.plus(step);
        setPositionValue(steppedPosition, value);
    }

    public bool outOfBounds(IntVector2 position) {
        return ((0 > position.x) || (position.x >= size.x) || (0 > position.y) || (position.y >= size.y));
    }

    /// <summary>
    /// For each of the four corners, the two side neighbours and the diagonal between them must not
    /// all be 0. During carving open cells are still 0, so a cell is refused when opening it would
    /// complete a fully open 2 by 2 block; off-grid neighbours count as 0xff and never cause a
    /// refusal.
    /// </summary>
    public bool enoughWallBuffer(IntVector2 position) {
        return ((0 < getValueInDirection(position, mazeDirectionIndex.kLeft) + getValueInDirection(position, mazeDirectionIndex.kLeftUp) + getValueInDirection(position, mazeDirectionIndex.kUp))
            && (0 < getValueInDirection(position, mazeDirectionIndex.kUp) + getValueInDirection(position, mazeDirectionIndex.kRightUp) + getValueInDirection(position, mazeDirectionIndex.kRight))
            && (0 < getValueInDirection(position, mazeDirectionIndex.kRight) + getValueInDirection(position, mazeDirectionIndex.kRightDown) + getValueInDirection(position, mazeDirectionIndex.kDown))
            && (0 < getValueInDirection(position, mazeDirectionIndex.kDown) + getValueInDirection(position, mazeDirectionIndex.kLeftDown) + getValueInDirection(position, mazeDirectionIndex.kLeft)));
    }

    /// <summary>
    /// Only a wall field (3) blocks movement; doors and secret doors both let the player through.
    /// Example: facing right (1) the field is bits 2 and 3, so a value of 0x0C blocks.
    /// </summary>
    public bool canMoveInDirection(IntVector2 pos, mazeDirectionIndex directionIndex) {
        int roomValue = getPositionValue(pos);
        int featureValue = (roomValue >> ((int)directionIndex * 2)) & 3;
        return (3 != featureValue);
    }

    /// <summary>
    /// Sight passes only an open side (0); any door, secret or not, stops it.
    /// </summary>
    public bool canSeeInDirection(IntVector2 pos, mazeDirectionIndex directionIndex) {
        int roomValue = getPositionValue(pos);
        int featureValue = (roomValue >> ((int)directionIndex * 2)) & 3;
        return (0 == featureValue);
    }

    /// <summary>
    /// Collects the rooms ahead, starting with the player's own cell, up to ten of them, and stops
    /// after the first room whose facing side is not open; examine mode stops after one room and
    /// draws only that. Edge cells keep their outer wall field, so the walk never leaves the grid.
    /// </summary>
    public void drawPlayersView(Player player, bool isMoving=false, bool movingBackwards=false, bool examineMode=false, Torch torchOverride=null) {
        List<Room> rooms = new List<Room>();
        int perspectiveCounter = 0;
        bool roomIsTransparent = true;

        IntVector2 pos = new IntVector2(player.mapPosition);
        while (perspectiveCounter <= 9 && roomIsTransparent) {
            Room newRoom = new Room();
            newRoom.roomFeatures = new List<dungeonTypeIndex>();
            newRoom.roomFeatures.AddRange(roomDungeonTypeIndexes(pos, player.facingDirection));

            newRoom.verticalFeatureVLAs = mazeManager.gameController.vfManager.vlasForVerticalFeature(mazeLevel, pos);
            newRoom.items = itemsAtPosition(pos);
            newRoom.creature = mazeManager.creatureManager.creatureAtPosition(pos, mazeLevel);
            rooms.Add(newRoom);
            // Checked for the current room before stepping, so the room that blocks the view is
            // still in the list.
            roomIsTransparent = !examineMode && canSeeInDirection(pos, player.facingDirection);

            pos = stepPositionInDirection(pos, player.facingDirection);
            perspectiveCounter += 1;
        }

        if (examineMode) {
            mazeManager.gameController.graphicsManager.drawExamineScreen(rooms[0], player);
        } else {
            // A torch passed in replaces the player's lit torch for this drawing only.
            Torch torch = torchOverride ?? player.litTorch;
            mazeManager.gameController.graphicsManager.drawDungeon(rooms, torch, isMoving, movingBackwards);
        }
    }

    /// <summary>
    /// Scans every floor item; an empty list comes back when none match.
    /// </summary>
    public List<Item> itemsAtPosition(IntVector2 pos) {
        List<Item> items = new List<Item>();
        foreach (Item item in itemsOnFloor) {
            if (pos == item.mapPosition) {
                items.Add(item);
            }
        }

        return items;
    }

    /// <summary>
    /// Turns wrap within 0 to 3: left from up (0) gives left (3), right from left (3) gives up (0),
    /// around from right (1) gives left (3). Any other turn value leaves the direction unchanged.
    /// </summary>
    public mazeDirectionIndex directionAfterTurn(mazeDirectionIndex currentDir, turnDirection turnDir) {
        int intDir = (int)currentDir;

        switch (turnDir) {
            case turnDirection.kLeft:
                intDir = (int)currentDir - 1;
                intDir = (intDir < 0) ? 3 : intDir;
                break;
            case turnDirection.kRight:
                intDir = ((int)currentDir + 1) & 3;
                break;
            case turnDirection.kAround:
                intDir = ((int)currentDir + 2) & 3;
                break;
        }

        return (mazeDirectionIndex)intDir;
    }
    
    /// <summary>
    /// Reads the left, front and right sides relative to the facing direction by turning left once
    /// and then right twice. Example facing up (0): left is side 3 at shift 6, front is side 0 at
    /// shift 0, right is side 1 at shift 2. A secret door adds both its own entry and a wall entry,
    /// and an open side also checks the next cell that way for a creature, using the magical
    /// peeking variant when its magical attack is above 0.
    /// </summary>
    private List<dungeonTypeIndex> roomDungeonTypeIndexes(IntVector2 pos, mazeDirectionIndex directionIndex) {
        List<dungeonTypeIndex> roomFeatures = new List<dungeonTypeIndex>();

        int roomValue = getPositionValue(pos);
        mazeDirectionIndex newDirection = directionAfterTurn(directionIndex, turnDirection.kLeft);
        int featureValue = (roomValue >> ((int)newDirection * 2)) & 3;

        switch (featureValue) {
            case 0:
                roomFeatures.Add(dungeonTypeIndex.kPassageLeft);

                Creature creature = mazeManager.creatureManager.creatureAtPosition(stepPositionInDirection(pos, newDirection), mazeLevel);
                if (creature != null) {
                    roomFeatures.Add((0 < creature.attackStrengthMagical) ? dungeonTypeIndex.kPeekingMagicCreatureLeft : dungeonTypeIndex.kPeekingCreatureLeft);
                }

                break;
            case 1:
                roomFeatures.Add(dungeonTypeIndex.kDoorLeft);
                break;
            case 2:
                roomFeatures.Add(dungeonTypeIndex.kSecretDoorLeft);
                roomFeatures.Add(dungeonTypeIndex.kWallLeft);
                break;
            case 3:
                roomFeatures.Add(dungeonTypeIndex.kWallLeft);
                break;
        }

        newDirection = directionAfterTurn(newDirection, turnDirection.kRight);
        featureValue = (roomValue >> ((int)newDirection * 2)) & 3;

        switch (featureValue) {
            case 0:
                roomFeatures.Add(dungeonTypeIndex.kCeiling);
                break;
            case 1:
                roomFeatures.Add(dungeonTypeIndex.kDoorFront);
                break;
            case 2:
                roomFeatures.Add(dungeonTypeIndex.kSecretDoorFront);
                roomFeatures.Add(dungeonTypeIndex.kWallFront);
                break;
            case 3:
                roomFeatures.Add(dungeonTypeIndex.kWallFront);
                break;
        }

        newDirection = directionAfterTurn(newDirection, turnDirection.kRight);
        featureValue = (roomValue >> ((int)newDirection * 2)) & 3;

        switch (featureValue) {
            case 0:
                roomFeatures.Add(dungeonTypeIndex.kPassageRight);

                Creature creature = mazeManager.creatureManager.creatureAtPosition(stepPositionInDirection(pos, newDirection), mazeLevel);
                if (creature != null) {
                    roomFeatures.Add((0 < creature.attackStrengthMagical) ? dungeonTypeIndex.kPeekingMagicCreatureRight : dungeonTypeIndex.kPeekingCreatureRight);
                }

                break;
            case 1:
                roomFeatures.Add(dungeonTypeIndex.kDoorRight);
                break;
            case 2:
                roomFeatures.Add(dungeonTypeIndex.kSecretDoorRight);
                roomFeatures.Add(dungeonTypeIndex.kWallRight);
                break;
            case 3:
                roomFeatures.Add(dungeonTypeIndex.kWallRight);
                break;
        }

        return roomFeatures;
    }

    /// <summary>
    /// Redraws the whole grid on the maze screen: cleared first, a point plotted for every cell
    /// below kWallValue, then the changes applied.
    /// </summary>
    public void drawMaze() {
        screen.clearScreen(drawableScreenIndex.kMazeScreen);

        for (int x = 0; x < size.x; x++) {
            positions.Add(new List<byte>());
            for (int y = 0; y < size.y; y++) {
                if (positions[x][y] < kWallValue) {
                    screen.plot(drawableScreenIndex.kMazeScreen, x, y);
                }
            }
        }

        screen.applyChanges(drawableScreenIndex.kMazeScreen);
    }

    /// <summary>
    /// Only floor items are saved; the grid itself is not part of this data.
    /// </summary>
    public MazeSaveData generateSaveData() {
        MazeSaveData saveData = new MazeSaveData();
        saveData.itemsOnFloor = new List<ItemSaveData>();
        foreach (Item item in itemsOnFloor) {
            saveData.itemsOnFloor.Add(item.generateSaveData());
        }
        return saveData;
    }

    /// <summary>
    /// Adds restored items to itemsOnFloor without clearing it, parents each to this maze, and
    /// skips any entry whose prefab name yields no object.
    /// </summary>
    public void loadFromSaveData(MazeSaveData saveData) {
        foreach (ItemSaveData itemSaveData in saveData.itemsOnFloor) {
            GameObject gameObject = PrefabFactory.gameObjectForPrefabName(itemSaveData.name);
            if (gameObject != null) {
                gameObject.transform.parent = this.transform;
                Item item = gameObject.GetComponent<Item>();
                item.loadFromSaveData(itemSaveData);
                itemsOnFloor.Add(item);
            }
        }
    }
}
