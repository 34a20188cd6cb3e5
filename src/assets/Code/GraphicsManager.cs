/*
 * Draws the first-person dungeon view, the turning sweep, the examine listing and the wizard
 * sequences onto the shared Screen, and plays their sounds. Most drawing follows one pattern:
 * clear a screen region, draw vector art or strings into it, then call applyChanges so the result
 * appears. Brightness comes from calcFadeFactor, which combines the lit torch's strength with a
 * room's distance into a fade value that is passed to every drawing call. The animated sequences
 * are coroutines stepped with WaitForSeconds; the wizard sequences chain into one another and end
 * by calling GameController.prepareMessageComplete. The faintTorch field is shared by faintFade,
 * faintRecovery and destroyFaintTorch.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class GraphicsManager : MonoBehaviour {
  private const string kPrepareString = "PREPARE!";
  private const string kExamineTitleString = "IN THIS ROOM";
  private const string kExamineCreatureString = "!CREATURE!";
  private const string kExamineSeparatorString = "!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!";
  private const string kExamineBackpackString = "BACKPACK";

  public GameController gameController;
  public Screen screen;
  public VectorListArray[] creatureVLAs;
  public VectorListArray[] dungeonVLAs;
  /// <summary>
  /// turnDelta is the pixel step of the vertical sweep line per frame, and turnDelay is the number
  /// of seconds between frames. turnOffsetX keeps the sweep that far from either side, and the line
  /// runs from turnTopLineY to turnBottomLineY.
  /// </summary>
  public float turnDelay;
  public int turnDelta;
  public int turnOffsetX;
  public int turnTopLineY;
  public int turnBottomLineY;
  public string copyright;
  /// <summary>
  /// Each string is drawn as one row of the bottom screen. Message 1 is shown before a game, 2
  /// after the wizard's image is defeated, 3 on death and 4 after winning.
  /// </summary>
  public string[] wizMessage1;
  public string[] wizMessage2;
  public string[] wizMessage3;
  public string[] wizMessage4;
  /// <summary>
  /// wizFadeDealy is the pause between each of wizFader's 17 fade steps (32 down to 0, or 0 up to
  /// 32, in steps of 2). wizMessageDelay sets how long a message or PREPARE! stays up.
  /// </summary>
  public float wizFadeDealy;
  public float wizMessageDelay;
  public AudioClip wizFadeInSound;
  public AudioClip wizFadeCrashSound;

  /// <summary>
  /// These lists hold one scale per room distance, indexed by a room's position in the list given
  /// to drawDungeon.
  /// </summary>
  private List<float> normalScales;
  private List<float> movingScales;
  /// <summary>
  /// Keeps the handle of the running wizFader so that displayPrepareMessage can stop it directly.
  /// </summary>
  private Coroutine wizFadeCoroutine;
  private AudioSource audioPlayer;
  /// <summary>
  /// Set by faintFade, brightened again by faintRecovery and removed by destroyFaintTorch.
  /// </summary>
  private Torch faintTorch;

  // Use this for initialization
  void Awake () {
    // Every sound goes through this single AudioSource, so starting one clip cuts off any clip
    // that is still playing.
    audioPlayer = GetComponent<AudioSource>();
    createScaleLists();
	}

  /// <summary>
  /// Each step away shrinks the scale by a factor of 0.633. Normal scales run 200, 126.6, 80.1 and
  /// so on for 10 entries, and moving scales run 256, 162.0 and so on.
  /// </summary>
  private void createScaleLists() {
    normalScales = new List<float>();
    movingScales = new List<float>();

    float normal = 200.0f;
    float moving = 256.0f;
    for (int i = 0; i < 10; i++) {
      normalScales.Add(normal);
      movingScales.Add(moving);
      normal *= 0.633f;
      moving *= 0.633f;
    }
    // The extra eleventh moving scale lets drawDungeon look up roomIndex + 1 when moving
    // backwards, even for the tenth room.
    movingScales.Add(moving);
  }

  /// <summary>
  /// Dims the view one step every 0.75 s, from the torch's physical light down to -7, which gives
  /// torchLight + 8 frames. For example, a light of 3 gives 11 frames, about 8.25 s. Without a lit
  /// torch it starts at 0 and draws 8 frames with a null torch.
  /// </summary>
  public IEnumerator faintFade(Player player) {
    clearBottomScreen();
    // The faint torch stays in the field after the fade, so faintRecovery can brighten it and
    // destroyFaintTorch can remove it.
    faintTorch = null == player.litTorch ? null : player.litTorch.createFaintTorch();
    int torchLight = null == faintTorch ? 0 : faintTorch.lightPhysical;
    for (int i = torchLight; i > -8; i--) {
      if (null != faintTorch) {
        faintTorch.lightPhysical--;
        faintTorch.lightMagical--;
      }
      gameController.currentMaze.drawPlayersView(player, false, false, gameController.examineMode, faintTorch);
      yield return new WaitForSeconds(0.75f);
    }
  }

  /// <summary>
  /// Runs as many frames as faintFade did, from -8 up to one below the new faint torch's light, and
  /// brightens the faintTorch field by one step each frame. The local torch is created only to read
  /// that target light and is then destroyed.
  /// </summary>
  public IEnumerator faintRecovery(Player player) {
    Torch torch = null == player.litTorch ? null : player.litTorch.createFaintTorch();
    int torchLight = null == torch ? 0 : torch.lightPhysical;
    for (int i = -8; i < torchLight; i++) {
      if (null != faintTorch) {
        faintTorch.lightPhysical++;
        faintTorch.lightMagical++;
      }
      gameController.currentMaze.drawPlayersView(player, false, false, gameController.examineMode, faintTorch);
      yield return new WaitForSeconds(0.75f);
    }
    if (null != torch) {
      GameObject.Destroy(torch.gameObject);
    }
    // Removes the torch that faintFade left behind, so the next draw uses the player's normal
    // torch.
    destroyFaintTorch();
  }

  public void destroyFaintTorch() {
    if (null != faintTorch) {
      GameObject.Destroy(faintTorch.gameObject);
      faintTorch = null;
    }
  }

  /// <summary>
  /// A left turn sweeps the line from the left offset to the right. A right turn sweeps once from
  /// right to left. Turning around makes the right-to-left sweep twice. Callers yield on this
  /// coroutine to wait for the whole animation.
  /// </summary>
  public IEnumerator turn(turnDirection tDir) {
    IntRect rect = screen.screenFrame(drawableScreenIndex.kTopScreen);
    switch (tDir) {
      case turnDirection.kLeft:
        yield return StartCoroutine(drawTurn(turnOffsetX, rect.width - turnOffsetX, turnDelta, 1));
        break;
      case turnDirection.kRight:
        yield return StartCoroutine(drawTurn(rect.width - turnOffsetX, turnOffsetX, -turnDelta));
        break;
      case turnDirection.kAround:
        yield return StartCoroutine(drawTurn(rect.width - turnOffsetX, turnOffsetX, -turnDelta, 2));
        break;
      default:
        break;
    }
  }

  /// <summary>
  /// The brightness is worked out once, at distance 0, for the whole animation. The inner loop
  /// moves j by delta until it leaves the startX..endX range. For example, startX 16, endX 240 and
  /// delta 8 give 29 frames.
  /// </summary>
  private IEnumerator drawTurn(int startX, int endX, int delta, int numTimes = 1) {
    int fadeFactor = calcFadeFactor(gameController.player.litTorch, 0);
    for (int i = 0; i < numTimes; i++) {
      int minX = Mathf.Min(startX, endX);
      int maxX = Mathf.Max(startX, endX);
      for (int j = startX; j >= minX && j <= maxX; j += delta) {
        screen.clearScreen(drawableScreenIndex.kTopScreen);
        screen.drawVectorListArray(dungeonVLAs[(int)dungeonTypeIndex.kTurnHorizontalLines], 127.0f, fadeFactor);
        screen.plotLine(new Vector2(j, turnTopLineY), new Vector2(j, turnBottomLineY), fadeFactor);
        screen.applyChanges(drawableScreenIndex.kTopScreen);
        yield return new WaitForSeconds(turnDelay);
      }
    }
  }

  /// <summary>
  /// Stops any playing clip, then runs the matching sequence, started by name. Callers that yield
  /// here resume when that sequence finishes, although the before-game sequence leaves
  /// displayPrepareMessage still running.
  /// </summary>
  public IEnumerator fadeWizard(wizardFadeType wizFadeType) {
    audioPlayer.Stop();
    switch (wizFadeType) {
      case wizardFadeType.kBeforeGame:
        yield return StartCoroutine("wizFadeBeforeGame");
        break;
      case wizardFadeType.kAfterWizardsImageDefeated:
        yield return StartCoroutine("wizFadeAfterWizardsImageDefeated");
        break;
      case wizardFadeType.kOnPlayerDeath:
        yield return StartCoroutine("wizFadeOnPlayerDeath");
        break;
      case wizardFadeType.kAfterWinning:
        yield return StartCoroutine("wizFadeAfterWinning");
        break;
    }
  }

  /// <summary>
  /// Plays the crash clip at full volume and waits for its length, so code that yields on this
  /// resumes only after the sound ends.
  /// </summary>
  private IEnumerator playWizFadeCrashSound() {
    audioPlayer.Stop();
    audioPlayer.volume = 1.0f;
    audioPlayer.clip = wizFadeCrashSound;
    audioPlayer.Play();
    yield return new WaitForSeconds(wizFadeCrashSound.length);
  }

  /// <summary>
  /// Clears the bottom screen and writes each string on its own row, starting at row 1, with the
  /// column reset to 0 for each row.
  /// </summary>
  private void displayWizMessage(string[] wizMessage) {
    IntVector2 pos = new IntVector2(0, 1);
    screen.clearScreen(drawableScreenIndex.kBottomScreen);
    foreach (string s in wizMessage) {
      screen.drawString(drawableScreenIndex.kBottomScreen, s, pos, false);
      pos.x = 0;
      pos.y++;
    }
    screen.applyChanges(drawableScreenIndex.kBottomScreen);
  }

  public void clearStatusAndBottomScreens(bool displayCopyright = false) {
    screen.clearScreen(drawableScreenIndex.kStatusScreen);
    if (displayCopyright) {
      screen.drawString(drawableScreenIndex.kStatusScreen, copyright, IntVector2.zero(), true);
    }
    screen.applyChanges(drawableScreenIndex.kStatusScreen);
    clearBottomScreen();
  }

  private void clearBottomScreen() {
    screen.clearScreen(drawableScreenIndex.kBottomScreen);
    screen.applyChanges(drawableScreenIndex.kBottomScreen);
  }

  private IEnumerator wizFadeBeforeGame() {
    clearStatusAndBottomScreens(true);
    wizFadeCoroutine = StartCoroutine(wizFader(creatureVLAs[(int)creatureTypeIndex.kWizard], true));
    yield return wizFadeCoroutine;
    yield return StartCoroutine("playWizFadeCrashSound");
    wizFadeCoroutine = null;

    displayWizMessage(wizMessage1);
    yield return new WaitForSeconds(wizMessageDelay);
    clearBottomScreen();

    yield return StartCoroutine("playWizFadeCrashSound");
    wizFadeCoroutine = StartCoroutine(wizFader(creatureVLAs[(int)creatureTypeIndex.kWizard], false));
    yield return wizFadeCoroutine;
    wizFadeCoroutine = null;

    clearStatusAndBottomScreens(true);
    // This is started rather than awaited, so it runs on its own and is what reports completion to
    // GameController.
    StartCoroutine("displayPrepareMessage");
  }

  /// <summary>
  /// The wizard appears at once at full brightness (fade 0) with no fade-in, followed by the crash
  /// sound. Message 2 then stays up for twice wizMessageDelay before the wizard fades out.
  /// </summary>
  private IEnumerator wizFadeAfterWizardsImageDefeated() {
    wizFadeCoroutine = null;
    clearStatusAndBottomScreens(false);

    screen.clearScreen(drawableScreenIndex.kTopScreen);
    screen.drawVectorListArray(creatureVLAs[(int)creatureTypeIndex.kWizard], 127.0f, 0);
    screen.applyChanges();
    yield return StartCoroutine("playWizFadeCrashSound");

    displayWizMessage(wizMessage2);
    yield return new WaitForSeconds(wizMessageDelay);
    yield return new WaitForSeconds(wizMessageDelay);
    clearBottomScreen();

    yield return StartCoroutine("playWizFadeCrashSound");
    wizFadeCoroutine = StartCoroutine(wizFader(creatureVLAs[(int)creatureTypeIndex.kWizard], false));
    yield return wizFadeCoroutine;
    wizFadeCoroutine = null;
    // The short pause before prepareMessageComplete runs as a separate coroutine, so a caller
    // yielding on this sequence resumes before the game is told to continue.
    StartCoroutine("wizFadeAfterWizardsImageDefeated2");
  }

  private IEnumerator wizFadeAfterWizardsImageDefeated2() {
    yield return new WaitForSeconds(0.25f); // Just to make the transition from image to maze feel a bit less awkward
    gameController.prepareMessageComplete();
  }

  /// <summary>
  /// Leaves message 3 on screen and makes no call back to GameController.
  /// </summary>
  private IEnumerator wizFadeOnPlayerDeath() {
    clearStatusAndBottomScreens(false);
    wizFadeCoroutine = StartCoroutine(wizFader(creatureVLAs[(int)creatureTypeIndex.kWizard], true));
    yield return wizFadeCoroutine;
    wizFadeCoroutine = null;

    yield return StartCoroutine("playWizFadeCrashSound");
    displayWizMessage(wizMessage3);
  }

  /// <summary>
  /// The same as the death sequence, but it uses the wizard-with-stars art and message 4.
  /// </summary>
  private IEnumerator wizFadeAfterWinning() {
    clearStatusAndBottomScreens(false);
    wizFadeCoroutine = StartCoroutine(wizFader(creatureVLAs[(int)creatureTypeIndex.kWizardWithStars], true));
    yield return wizFadeCoroutine;
    wizFadeCoroutine = null;

    yield return StartCoroutine("playWizFadeCrashSound");
    displayWizMessage(wizMessage4);
  }

  /// <summary>
  /// A fade-in counts fadeFactor down from 32 to 0, and a fade-out counts up from 0 to 32, in steps
  /// of 2, redrawing the art each step.
  /// </summary>
  private IEnumerator wizFader(VectorListArray wizVLA, bool fadeIn = true) {
    audioPlayer.clip = wizFadeInSound;
    int fade = fadeIn ? 32 : 0;
    int fadeStep = fadeIn ? -2 : 2;
    for (int fadeFactor = fade; fadeFactor >= 0 && fadeFactor <= 32; fadeFactor += fadeStep) {
      screen.clearScreen(drawableScreenIndex.kTopScreen);
      screen.drawVectorListArray(wizVLA, 127.0f, fadeFactor);
      screen.applyChanges();
      // The volume rises as fadeFactor falls: 32 gives volume 0, 16 gives 0.5 and 0 gives 1.
      audioPlayer.volume = (32 - fadeFactor) / 32.0f;
      // Play restarts the fade-in clip each step at the new volume.
      audioPlayer.Play();
      yield return new WaitForSeconds(wizFadeDealy);
    }
    audioPlayer.Stop();
  }

  /// <summary>
  /// Stops the wizard animation and any sound, clears the bottom screen and shows PREPARE! on the
  /// top screen. After wizMessageDelay it tells GameController the sequence is done.
  /// </summary>
  private IEnumerator displayPrepareMessage() {
    if (null != wizFadeCoroutine) {
      StopCoroutine(wizFadeCoroutine);
      wizFadeCoroutine = null;
    }
    StopCoroutine("drawTurn");
    StopCoroutine("playWizFadeCrashSound");
    StopCoroutine("wizFader");
    audioPlayer.Stop();

    clearBottomScreen();
    screen.clearScreen(drawableScreenIndex.kTopScreen);
    screen.drawString(drawableScreenIndex.kTopScreen, kPrepareString, new IntVector2(12, 9), false);
    screen.applyChanges(drawableScreenIndex.kTopScreen);
    yield return new WaitForSeconds(wizMessageDelay);
    gameController.prepareMessageComplete();
  }

  /// <summary>
  /// brightPower = 7 + range - torch light, where the magic flag picks the x part of calcTorchlight
  /// and otherwise the y part. A result of 0 or less returns 0, 7 or more returns 0xff, and
  /// anything between returns 1 &lt;&lt; (brightPower - 1). For example, light 5 at distance 0
  /// gives 2, so the value returned is 2. At distance 3 it gives 5, so the value returned is 16.
  /// With no torch the result is 0xff.
  /// </summary>
  private int calcFadeFactor(Torch litTorch, int range, bool magicFlag = false) {
    int brightPower = 7;
    if (null != litTorch) {
      var torchLight = litTorch.calcTorchlight();
      brightPower = 7 + range - (magicFlag ? torchLight.x : torchLight.y);
    }
    if (brightPower <= 0) {
      return 0;
    } else if (brightPower >= 7) {
      return 0xff;
    } else {
      return 1 << (brightPower - 1);
    }
  }

  /// <summary>
  /// The list index of each room is its distance from the player, which picks both its scale and
  /// its brightness. Without a lit torch the top screen is only cleared.
  /// </summary>
  public void drawDungeon(List<Room> rooms, Torch litTorch, bool isMoving, bool movingBackwards) {
    screen.clearScreen(drawableScreenIndex.kTopScreen);

    if (null != litTorch) {
      int fadeFactor;
      int roomIndex = 0;
      foreach (Room r in rooms) {
        // When moving backwards, every room uses the next, smaller moving scale.
        float scale = isMoving ? movingScales[roomIndex + (movingBackwards ? 1 : 0)] : normalScales[roomIndex];
        foreach (dungeonTypeIndex roomFeature in r.roomFeatures) {
          // Peeking magic creatures are lit by the torch's magical light. This test depends on
          // those features lying between the Left and Right entries of dungeonTypeIndex.
          bool magicFlag = (roomFeature >= dungeonTypeIndex.kPeekingMagicCreatureLeft) && (roomFeature <= dungeonTypeIndex.kPeekingMagicCreatureRight);
          fadeFactor = calcFadeFactor(litTorch, roomIndex, magicFlag);
          screen.drawVectorListArray(dungeonVLAs[(int)roomFeature], scale, fadeFactor);
        }
        if (null != r.verticalFeatureVLAs) {
          fadeFactor = calcFadeFactor(litTorch, roomIndex);
          foreach (VectorListArray vla in r.verticalFeatureVLAs) {
            screen.drawVectorListArray(vla, scale, fadeFactor);
          }
        }
        fadeFactor = calcFadeFactor(litTorch, roomIndex);
        foreach (Item item in r.items) {
          screen.drawVectorListArray(item.vla, scale, fadeFactor);
        }
        if (null != r.creature) {
          // A creature counts as magical, and is lit by the magical light, only when its magical
          // attack strength is above zero.
          bool magicFlag = r.creature.attackStrengthMagical > 0;
          fadeFactor = calcFadeFactor(litTorch, roomIndex, magicFlag);
          screen.drawVectorListArray(r.creature.vla, scale, fadeFactor);
        }
        roomIndex++;
      }
    }
    screen.applyChanges(drawableScreenIndex.kTopScreen);
  }

  /// <summary>
  /// Lists the room's items and then the backpack in two columns. Names alternate between column 0
  /// and the screen's middle column, and the row advances after each right-hand entry.
  /// </summary>
  public void drawExamineScreen(Room room, Player player) {
    screen.clearScreen(drawableScreenIndex.kTopScreen);
    int y = 0;
    // This centres the title. For example, with 32 status characters, (32 - 12) / 2 = 10.
    int x = (gameController.statusScreenMaxChars - kExamineTitleString.Length) / 2;
    screen.drawString(drawableScreenIndex.kTopScreen, kExamineTitleString, new IntVector2(x, y++), false);
    if (null != room.creature) {
      x = (gameController.statusScreenMaxChars - kExamineCreatureString.Length) / 2;
      screen.drawString(drawableScreenIndex.kTopScreen, kExamineCreatureString, new IntVector2(x, y++), false);
    }
    int centerX = gameController.statusScreenMaxChars / 2;
    bool leftRight = false;
    foreach (Item item in room.items) {
      screen.drawString(drawableScreenIndex.kTopScreen, item.displayName(), new IntVector2(leftRight ? centerX : 0, y), false);
      y = leftRight ? y + 1 : y;
      leftRight = !leftRight;
    }
    // If an odd number of items left the right column empty, this moves down so the separator
    // starts on a fresh row.
    y = leftRight ? y + 1 : y;
    screen.drawString(drawableScreenIndex.kTopScreen, kExamineSeparatorString, new IntVector2(0, y++), false);
    x = (gameController.statusScreenMaxChars - kExamineBackpackString.Length) / 2;
    screen.drawString(drawableScreenIndex.kTopScreen, kExamineBackpackString, new IntVector2(x, y++), false);
    leftRight = false;
    // The lit torch is listed first, with the final flag set, and is skipped in the loop below.
    if (null != player.litTorch && player.backpack.Contains(player.litTorch)) {
      screen.drawString(drawableScreenIndex.kTopScreen, player.litTorch.displayName(), new IntVector2(0, y), true);
      leftRight = true;
    }
    foreach (Item item in player.backpack) {
      if (player.litTorch != item) {
        screen.drawString(drawableScreenIndex.kTopScreen, item.displayName(), new IntVector2(leftRight ? centerX : 0, y), false);
        y = leftRight ? y + 1 : y;
        leftRight = !leftRight;
      }
    }
    screen.applyChanges(drawableScreenIndex.kTopScreen);
  }
}
