/*
 * Turns key presses into typed commands on the bottom screen. OnGUI appends one character per new
 * key press to buffer, or, when typing is off, uses the key to close the map or start a game.
 * processbuffer later drains buffer: it echoes characters, handles backspace, and submits on Enter
 * or once the line reaches 31 characters. The line is then split into words and handed to Parser.
 * Failed commands get a " ???" mark and a new prompt, and scrolling keeps the cursor and prompt
 * row on screen.
 */
using UnityEngine;
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;

public class KeyboardController : MonoBehaviour {
  /// <summary>
  /// When false, key presses are not typed; instead they close the map or start a new game.
  /// </summary>
  public bool active;
  public GameController gameController;
  public Parser parser;
  /// <summary>
  /// Enter and Backspace are stored in buffer as these single-character markers. Letters arrive as
  /// the uppercase KeyCode names, so the markers cannot collide with typed text.
  /// </summary>
  public const string kEnterString = "v";
  public const string kBackspaceString = "<";
  public const string kPromptString = ". ";
  public const string kCursorString = "_";
  public const string kBadCommandSuffix = " ???";
  public const string kHitCreatureSuffix = " !!!";
  public const int kCharWidth = 8;
  public const int kCharHeight = 8;
  public const int kMaxCommandLineLength = 31;

  private Screen screen;
  /// <summary>
  /// The screen size here is measured in 8-by-8 character cells, not pixels.
  /// </summary>
  private IntVector2 screenSize;
  private IntVector2 cursorPos;
  /// <summary>
  /// Row of the current prompt. Scrolling moves it up together with the cursor.
  /// </summary>
  private int promptLine;
  /// <summary>
  /// Keys that are still held are listed here, so auto-repeat key-down events are ignored until the
  /// key is released.
  /// </summary>
  private List<KeyCode> downKeys;
  private string buffer;
  private string commandLine;

  // Use this for initialization
  void Start () {
    screen = gameController.screen;
    IntRect screenRect = screen.screenFrame(drawableScreenIndex.kBottomScreen);
    screenSize = new IntVector2(screenRect.width / kCharWidth, screenRect.height / kCharHeight);
    cursorPos = IntVector2.zero();
    downKeys = new List<KeyCode>();
    clearBuffer();
	}

  public void clearBuffer() {
    buffer = "";
    commandLine = "";
  }

  public void addStringToBuffer(string s) {
    buffer += s;
  }

  /// <summary>
  /// Letter KeyCodes share their numbers with lowercase ASCII, so the range check finds them, and
  /// ToString gives an uppercase name such as "A". Every other key except Enter and Backspace
  /// becomes a space.
  /// </summary>
  private string convertKeyEventToString(KeyCode keyCode) {
    string s = " ";
    int keyNum = (int)keyCode;
    if ((keyNum >= 'a') && (keyNum <= 'z')) {
      s = keyCode.ToString();
    } else {
      if ((KeyCode.Return == keyCode) || (KeyCode.KeypadEnter == keyCode)) {
        s = kEnterString;
      } else if (KeyCode.Backspace == keyCode) {
        s = kBackspaceString;
      }
    }
    return s;
  }
  
  /// <summary>
  /// Returns null while no Enter has arrived, keeping the partial line for the next call. Empty or
  /// unparsed lines get a new prompt, and reading continues through the rest of buffer until a line
  /// parses.
  /// </summary>
  public Keyword[] processbuffer() {
    Keyword[] result = null;
    do {
      bool gotEnter = false;
      while ((false == gotEnter) && (0 < buffer.Length)) {
        string s = buffer.Substring(0, 1);
        buffer = buffer.Substring(1);
        if (kBackspaceString == s) {
          processBackspace();
        } else if (kEnterString == s) {
          gotEnter = true;
        } else {
          displayChar(s[0]);
          commandLine += s;
          // Reaching 31 characters submits the line just as Enter would.
          gotEnter = commandLine.Length >= kMaxCommandLineLength;
        }
      }
      
      if (false == gotEnter) {
        screen.applyChanges(drawableScreenIndex.kBottomScreen);
        return null;
      }
      
      // The cursor is erased before parsing, so the " ???" mark or the next prompt is written over
      // it.
      screen.drawCharacter(drawableScreenIndex.kBottomScreen, ' ', cursorPos); // Erase cursor
      result = processCommandLine();
      
    } while (null == result);
    
    screen.applyChanges(drawableScreenIndex.kBottomScreen);
    return result;
  }

  private IntVector2 calcCursorPositionForward() {
    IntVector2 newCursorPos = new IntVector2(cursorPos.x + 1, cursorPos.y);
    if (newCursorPos.x >= screenSize.x) {
      newCursorPos.x = 0;
      newCursorPos.y++;
    }
    return newCursorPos;
  }

  private void displayChar(char c) {
    screen.drawCharacter(drawableScreenIndex.kBottomScreen, c, cursorPos);
    cursorPos = calcCursorPositionForward();
    screen.drawString(drawableScreenIndex.kBottomScreen, kCursorString, cursorPos);
    scrollUpIfNecessary(false);
  }

  /// <summary>
  /// Going back past column 0 wraps to the last column of the previous row. On the prompt row the
  /// cursor stops at column 2, right after ". ".
  /// </summary>
  private IntVector2 calcCursorPositionBack() {
    IntVector2 newCursorPos = new IntVector2(cursorPos.x - 1, cursorPos.y);
    if (newCursorPos.x < 0) {
      newCursorPos.x = screenSize.x - 1;
      newCursorPos.y--;
    } else if ((newCursorPos.x < kPromptString.Length) && (promptLine == newCursorPos.y)) {
      newCursorPos.x = kPromptString.Length;
    }
    return newCursorPos;
  }

  private void processBackspace() {
    IntVector2 newCursorPos = calcCursorPositionBack();
    // Only the column is compared. At the start of the prompt the clamped position equals the
    // current one, so backspace does nothing and the command line is not shortened.
    if (newCursorPos.x != cursorPos.x) {
      // Erase the cursor, move back one char, and redraw the cursor
      screen.drawCharacter(drawableScreenIndex.kBottomScreen, ' ', cursorPos);
      cursorPos = newCursorPos;
      screen.drawString(drawableScreenIndex.kBottomScreen, kCursorString, cursorPos);
      commandLine = commandLine.Remove(commandLine.Length - 1);
    }
  }

  /// <summary>
  /// Runs of whitespace collapse to single spaces and the ends are trimmed, so no word passed to
  /// Parser is empty. An empty line only gets a new prompt, and an empty keyword array gets the
  /// bad-command mark.
  /// </summary>
  private Keyword[] processCommandLine() {
    // Clean up the command line string
    string cleanedUpString = Regex.Replace(commandLine, @"\s+", " ").Trim();
    string[] wordsArray = cleanedUpString.Split(' ');
    commandLine = "";
    if (0 == wordsArray[0].Length) {
      createPrompt();
    } else {
      Keyword[] keywords = parser.parseWordsIntoKeywords(wordsArray);
      if (0 != keywords.Length) {
        return keywords;
      } else {
        badCommand();
      }
    }
    return null;
  }

  public void badCommand() {
    // Display the bad command indicator ' ???'
    foreach (char s in kBadCommandSuffix) {
      screen.drawCharacter(drawableScreenIndex.kBottomScreen, s, cursorPos);
      cursorPos = calcCursorPositionForward();
    }
    createPrompt();
  }

  public void displayHit() {
    // Display the hit indicator ' !!!'
    foreach (char s in kHitCreatureSuffix) {
      screen.drawCharacter(drawableScreenIndex.kBottomScreen, s, cursorPos);
      cursorPos = calcCursorPositionForward();
    }
    screen.applyChanges(drawableScreenIndex.kBottomScreen);
  }

  /// <summary>
  /// Scrolls one text row at a time until the cursor is high enough. One row is kept free for a
  /// prompt, and one more if the cursor sits in the last column and will wrap. For example, with 8
  /// rows and a prompt requested mid-line, row 7 scrolls once to row 6.
  /// </summary>
  private bool scrollUpIfNecessary(bool forPrompt) {
    bool result = false;
    int lowestPossibleCharPos = (forPrompt ? 1 : 0) + (cursorPos.x < screenSize.x - 1 ? 0 : 1);
    while (cursorPos.y >= screenSize.y - lowestPossibleCharPos) {
      result = true;
      screen.scrollScreenVertically(drawableScreenIndex.kBottomScreen, kCharHeight);
      cursorPos.y--;
      promptLine--;
    }
    return result;
  }

  /// <summary>
  /// Erases the cursor and starts ". " on the next row, or on the last row if scrolling was needed.
  /// resetPos starts again from the top-left.
  /// </summary>
  public void createPrompt(bool resetPos = false) {
    if (resetPos) {
      cursorPos = IntVector2.zero();
      promptLine = 0;
    }
    screen.drawCharacter(drawableScreenIndex.kBottomScreen, ' ', cursorPos);
    cursorPos.x = kPromptString.Length;
    if (scrollUpIfNecessary(true)) {
      cursorPos.y = promptLine = screenSize.y - 1;
    } else {
      promptLine = ++cursorPos.y;
    }
    screen.drawString(drawableScreenIndex.kBottomScreen, kPromptString, new IntVector2(0, promptLine));
    screen.drawString(drawableScreenIndex.kBottomScreen, kCursorString, cursorPos);
    screen.applyChanges(drawableScreenIndex.kBottomScreen);
  }

  void OnGUI() {
    Event e = Event.current;
    if (e.isKey) {
      KeyCode keyCode = e.keyCode;
      if (e.type.Equals(EventType.KeyDown)) {
        if (KeyCode.Escape == keyCode) {
          gameController.togglePause();
        } else if ((keyCode > 0) && (-1 == downKeys.IndexOf(e.keyCode))) {
          if (active) {
            downKeys.Add(keyCode);
            buffer += convertKeyEventToString(keyCode);
          } else if (screen.showingMap) {
            gameController.showMap(false, false);
          } else if (!gameController.playingGame) {
            gameController.startNewGame(false);
          }
        }
      } else if (e.type.Equals(EventType.KeyUp)) {
        downKeys.Remove(keyCode);
      }
    }
  }
}
