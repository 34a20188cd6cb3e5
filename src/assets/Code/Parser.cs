/*
 * Turns a list of typed words into keywords. The first word must match a command; then an optional
 * direction from that command's own list; then an object type, which may be preceded by an
 * adjective the object accepts. INCANT takes its second word as an exact adjective name, and ZLOAD
 * and ZSAVE store their second word as the save name. An empty result means the command was
 * rejected.
 */
using System.Collections.Generic;
using UnityEngine;

public class Parser : MonoBehaviour {
  public Keyword[] commands;
  public Keyword[] objectTypes;
  public Keyword[] adjectives;

  public Keyword[] parseWordsIntoKeywords(string[] words) {
    List<Keyword> keywordList = new List<Keyword>();

    // words must hold at least one non-empty word, because keywordForWord takes its first
    // character.
    Keyword keywordCmd = keywordForWord(words[0], commands);
    if (null != keywordCmd) {
      keywordList.Add(keywordCmd);
      Keyword keywordDir = null;
      Keyword keywordObjType = null;
      // A direction is only looked for when the command lists some. A second word that matches
      // none of them rejects the whole command.
      if ((words.Length > 1) && (0 != keywordCmd.directions.Length)) {
        keywordDir = keywordForWord(words[1], keywordCmd.directions);
        if (null != keywordDir) {
          keywordList.Add(keywordDir);
          if ((words.Length > 2) && keywordCmd.requiresObject) {
            keywordObjType = keywordForWord(words[2], objectTypes);
            if (null == keywordObjType) {
              // Check for an adjective and then an object type
              Keyword keywordAdj = keywordForWord(words[2], adjectives);
              if ((null != keywordAdj) && (words.Length > 3)) {
                keywordObjType = keywordForWord(words[3], objectTypes);
                if (null != keywordObjType) {
                  // The adjective is kept only if the matched object type lists it. Otherwise the
                  // object is dropped, which rejects any command that requires an object.
                  int adjectiveIndex = System.Array.IndexOf(keywordObjType.adjectives, keywordAdj);
                  if (-1 == adjectiveIndex) {
                    keywordObjType = null;
                  } else {
                    keywordList.Add(keywordAdj);
                  }
                }
              }
            }
            if (null != keywordObjType) {
              keywordList.Add(keywordObjType);
            }
          }
        } else {
          keywordList.Clear();
        }
      } else if (("INCANT" == keywordCmd.name) && (1 < words.Length)) {
        foreach (Keyword k in keywordCmd.adjectives) {
          if (words[1] == k.name) {
            keywordList.Add(k);
            break;
          }
        }
      } else if (("ZLOAD" == keywordCmd.name) || ("ZSAVE" == keywordCmd.name)) {
        // The save name is set on the shared controller, and becomes empty when no name follows.
        GameController.sharedController.saveGameName = (words.Length > 1) ? words[1] : "";
      }
      // This check runs on every path, so a required direction or object that is missing or
      // unmatched always empties the result.
      if ((null == keywordDir && keywordCmd.requiresDirection) || (null == keywordObjType && keywordCmd.requiresObject)) {
        keywordList.Clear();
      }
    }
    return keywordList.ToArray();
  }
  
  /// <summary>
  /// Narrows the candidates one character at a time, keeping names that start with the prefix
  /// (case-sensitive). It returns a keyword only if exactly one is left. For example, with CLIMB
  /// and CLOSE, "CL" leaves two and gives null, while "CLI" gives CLIMB. A word longer than the
  /// name, such as "CLIMBX", matches nothing.
  /// </summary>
  private Keyword keywordForWord(string word, Keyword[] possibleKeywords) {
    List<Keyword> firstPass = new List<Keyword>();
    firstPass.AddRange(possibleKeywords);
    int numChars = 0;
    do {
      string testWord = word.Substring(0, ++numChars);
      foreach(Keyword k in firstPass.ToArray()) {
        if (!k.name.StartsWith(testWord, System.StringComparison.Ordinal)) {
          firstPass.Remove(k);
        }
      }
    } while ((0 < firstPass.Count) && (numChars < word.Length));
    if (1 == firstPass.Count) {
      return firstPass[0];
    }
    return null;
  }
}
