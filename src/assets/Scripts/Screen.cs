/*
 * Draws into four textures taken from the screen sprite renderers and indexed by
 * drawableScreenIndex. Vector line art goes on the top screen and bitmap characters on any screen;
 * screens can also be cleared and scrolled vertically. Every change goes through SetPixel or
 * SetPixels and shows only after applyChanges calls Apply. The current screen type picks the blank
 * artwork that clears restore and whether drawing is white on black or black on white, while the
 * maze screen always uses its own blank artwork.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class Screen : MonoBehaviour {

    public GameController gameController;
    public Sprite[] screenTypes;
    public SpriteRenderer[] screenSpriteRenderers;
    public bool showingMap;
    private BitmapManager bitmapManager;
    private List<Texture2D> screens;
    private Color foregroundColor;
    private Color backgroundColor;
    private screenTypeIndex currentScreenTypeIndex;
    private IntVector2 topViewCenter;
    
    /// <summary>
    /// Expects at least four sprite renderers and draws straight into their textures. topViewCenter
    /// is the middle of the top screen and serves as the pivot for scaleCoordinates.
    /// </summary>
    void Awake() {
        screens = new List<Texture2D>();
        for (int i = 0; i < 4; i++){
        // it's a shame we can't pick a color from the texture to fill out screens.
            SpriteRenderer screen = screenSpriteRenderers[i];
            screens.Add(screen.sprite.texture);
        }

        Texture2D tex = screens[(int) drawableScreenIndex.kTopScreen];
        topViewCenter = new IntVector2(tex.width / 2, tex.height / 2);
        
        changeToScreen(screenTypeIndex.kBlackScreen);
        // set up the bitmap manager
        bitmapManager = gameController.bitmapManager;
    }


    /// <summary>
    /// Copies, from the full blank artwork of the current type, the region that screenFrame gives
    /// for this screen; the maze screen always takes the maze artwork.
    /// </summary>
    private Color[] pixelsForBlankScreen(drawableScreenIndex screenIndex) {
        screenTypeIndex type = (drawableScreenIndex.kMazeScreen == screenIndex) ? 
            screenTypeIndex.kMazeScreen : currentScreenTypeIndex;
        
        Texture2D blankScreen   = screenTypes[(int) type].texture;
        IntRect rect            = screenFrame(screenIndex);
        
        return blankScreen.GetPixels(rect.x, rect.y, rect.width, rect.height);
    }

    public void clearScreen(drawableScreenIndex screenIndex) {
        Color[] pixels = pixelsForBlankScreen(screenIndex);
        screens[(int) screenIndex].SetPixels(pixels);
    }

    public void clearScreens() {        
        for (int i = 0; i < 4; i++) {
            clearScreen((drawableScreenIndex) i);
        }
    }

    /// <summary>
    /// Clears copy blank artwork and never read the colors, so the colors can change after
    /// clearing. Types up to kBlackScreenWithStripe draw white on black.
    /// </summary>
    public void changeToScreen(screenTypeIndex screenIndex) {
        currentScreenTypeIndex  = screenIndex;
        clearScreens();
        applyChanges();

        // white on black for the darker screens
        if (currentScreenTypeIndex <= screenTypeIndex.kBlackScreenWithStripe) {
            foregroundColor = Color.white;
            backgroundColor = Color.black;
        } else {
        // black on white for the rest
            foregroundColor = Color.black;
            backgroundColor = Color.white;
        }
    }

    public void applyChanges() {
        for (int i = 0; i < 4; i++) {
            screens[i].Apply();
        }
    }

    public void applyChanges(drawableScreenIndex screenIndex) {
        screens[(int) screenIndex].Apply();
    }

    /// <summary>
    /// Scales a point about topViewCenter, with 127 as full size: a point 40 pixels right of center
    /// stays there at 127 and ends up 20 pixels right at 63.5.
    /// </summary>
    private Vector2 scaleCoordinates(Vector2 coordinates, float scaleFactor) {
        float x = (coordinates.x - topViewCenter.x) *  scaleFactor / 127.0f + topViewCenter.x;
        float y = (coordinates.y - topViewCenter.y) *  scaleFactor / 127.0f + topViewCenter.y;
        return new Vector2(x, y);
    }

    /// <summary>
    /// Each coordinate list is one polyline, and plotLine joins its truncated points pairwise on
    /// the top screen. A list must hold at least one point, because its first point is read before
    /// the loop.
    /// </summary>
    public void drawVectorListArray(VectorListArray vla, float scaleFactor, int fadeFactor = 0) { 
        
        // fadeFactor of 255 just ignore the whole thing!
        if (255 == fadeFactor) {
            return;
        }
        foreach (CoordinateList vectorList in vla.vectorLists) {
            Vector2 lastPos;
            Vector2 curPos = scaleCoordinates(vectorList.coordiantes[0], scaleFactor);
            
            // first one needs to be skipped
            bool first = true;
            foreach (Vector2 pos in vectorList.coordiantes) {
                if (first) {
                    first = false;
                    continue;
                } 
                lastPos = curPos;
                curPos = scaleCoordinates(pos, scaleFactor); 
                plotLine(truncVector2(lastPos), truncVector2(curPos), fadeFactor);
            }
        }
    }

    private Vector2 truncVector2(Vector2 v2) {
        return new Vector2((int)v2.x, (int)v2.y);
    }

    /// <summary>
    /// Steps len times along the longer axis from the center of the start pixel, moving 1 on that
    /// axis and a fraction on the other; the end pixel itself is not drawn. From (0,0) to (4,2),
    /// steps of 1 and 0.5 give (0,0), (1,1), (2,1), (3,2). Lines shorter than one pixel draw
    /// nothing.
    /// </summary>
    public void plotLine(Vector2 startCoordinates, Vector2 endCoordinates, int fadeFactor){

        // fadeFactor of 255 just ignore the whole thing!
        if (255 == fadeFactor) {
            return;
        }

        float dx    = Mathf.Abs(startCoordinates.x - endCoordinates.x);
        float dy    = Mathf.Abs(startCoordinates.y - endCoordinates.y);

        float len   = dx > dy ? dx : dy;

        // prevent div 0 errors
        if ((int) len == 0) {
            return;
        }

        float x = dx / len * ((startCoordinates.x < endCoordinates.x) ? 1.0f : -1.0f);
        float y = dy / len * ((startCoordinates.y < endCoordinates.y) ? 1.0f : -1.0f);
        float cx = startCoordinates.x + .5f;
        float cy = startCoordinates.y + .5f;

        // track how many steps we need to take
        for (int i = fadeFactor; i < len; i += (fadeFactor + 1)) {
            
            // without fadeFactor, we're not skipping any pixels
            if (0 == fadeFactor) {
                 // in original code, draw boundary was 32,31 for z, 31,30 for y
                if (cx >= 0 && cx < screens[0].width && cy >= 0 && cy < screens[0].height) {
                    plot(drawableScreenIndex.kTopScreen, (int) cx, (int) cy);
                }
                cx += x;
                cy += y;        

            } else {
                // in orig code, generate pixelCount + 1 pixels, starting at i
                // and going to i + (pixelCount + 1)
                cx += x * (fadeFactor + 1);
                // With fadeFactor f, every (f+1)th pixel is drawn, starting at pixel f: each pass
                // advances f+1 steps and plots one step back, so f = 1 on that same line gives
                // (1,1) and (3,2). The bounds test uses the advanced position.
                cy += y * (fadeFactor + 1);

               // in original code, draw boundary was 32,31 for z, 31,30 for y
                if (cx >= 0 && cx < screens[0].width && cy >= 0 && cy < screens[0].height) {
                    plot(drawableScreenIndex.kTopScreen, (int) (cx - x), (int) (cy - y));
                }

            }
        }
    }

   /// <summary>
   /// There is no bounds check here, so callers test coordinates first. The maze screen is always
   /// drawn black on white; the others follow the current screen type.
   /// </summary>
   public void plot(drawableScreenIndex screenIndex, int x, int y, bool useBackgroundColor = false) {

        Color myForegroundColor = (drawableScreenIndex.kMazeScreen == screenIndex) ? 
            Color.black : foregroundColor;
        Color myBackgroundColor = (drawableScreenIndex.kMazeScreen == screenIndex) ? 
            Color.white : backgroundColor;
        
        Color colorToUse = useBackgroundColor ? myBackgroundColor : myForegroundColor ;
        screens[(int) screenIndex].SetPixel(x, y, colorToUse);
    }

    /// <summary>
    /// Draws only when both coordinates are above 0 and below the size of the screen frame, so row
    /// and column 0 are never drawn. It uses the current type's colors even on the maze screen.
    /// </summary>
    public void plot(drawableScreenIndex screenIndex, Vector2 coordinates, bool useBackgroundColor = false) {
      // transform our coordinates to an intVector and update the pixel toggle
        IntVector2 intVector    = new IntVector2(coordinates);
        IntRect range           = screenFrame(screenIndex);

        // grab our range and check to see if the coords are onscreen
        if ((0 < intVector.x && 0 < intVector.y) && 
            (range.width > intVector.x && range.height > intVector.y) ) {
                Color colorToUse    = useBackgroundColor ? backgroundColor : foregroundColor;
                screens[(int) screenIndex].SetPixel(intVector.x, intVector.y, colorToUse);
        }
    }
   
    // draw a string onscreen
    public void drawString(drawableScreenIndex screenIndex, string s, IntVector2 startPos, bool inverse = false) {
        // Characters go into successive cells to the right, one cell each, with no wrapping at the
        // screen edge.
        IntVector2 pos  = new IntVector2(startPos);

        foreach (char c in s) {
            drawCharacter(screenIndex, c, pos, inverse);
            pos.x += 1;
        }
    }

    // draw a character onscreen
    public void drawCharacter(drawableScreenIndex screenIndex, char c, IntVector2 charPos, bool inverse = false) {

        Bitmap bitmap   = bitmapManager.bitmapForCharacter(c);
        drawBitmap(screenIndex, bitmap, charPos, inverse);
    }

    /// <summary>
    /// charPos is in character cells and is scaled by kCharWidth and kCharHeight; each bool list is
    /// one row. Every bit is plotted: set bits in the foreground color and clear bits in the
    /// background color, swapped when inverse is true, so a glyph also clears its cell.
    /// </summary>
    public void drawBitmap(drawableScreenIndex screenIndex, Bitmap bitmap, IntVector2 charPos, bool inverse = false) {
        // get our self some coordinates
        int cy   = charPos.y * KeyboardController.kCharHeight;

        // draw our character to the offscreen manaually
        foreach(BoolList boolList in bitmap.boolLists) {
            int cx = charPos.x * KeyboardController.kCharWidth;
            foreach(bool b in boolList.bools) {
                plot(screenIndex, cx++, cy, inverse ^ !b);
            }
            cy++;
        }
    }
 
 
    /// <summary>
    /// The size is the screen's own texture size. The origin is 0 except for the status screen,
    /// which starts at the top screen's height, and the bottom screen, which starts at the top and
    /// status heights added together.
    /// </summary>
    public IntRect screenFrame(drawableScreenIndex screenIndex) {
        IntVector2 v = IntVector2.zero();

        // we're going to base our size off of the screen specified
        Texture2D screenTexture = screens[(int) screenIndex];
        IntVector2 size         = new IntVector2(screenTexture.width, screenTexture.height);

        switch (screenIndex) {
            case drawableScreenIndex.kStatusScreen:
                v.y = screens[(int) drawableScreenIndex.kTopScreen].height;
                break;
            case drawableScreenIndex.kBottomScreen:
                v.y = screens[(int) drawableScreenIndex.kTopScreen].height + 
                    screens[(int) drawableScreenIndex.kStatusScreen].height; 
                break;
        }  
        return new IntRect(v, size);
    }

    /// <summary>
    /// Starts from blank pixels and, when the shift is smaller than the height, copies the
    /// surviving rows over them. A positive numPixels moves rows toward row 0: with height 8 and a
    /// shift of 2, rows 2–7 become rows 0–5 and rows 6–7 turn blank. A negative shift moves rows
    /// the other way, and a shift of the full height or more just clears.
    /// </summary>
    public void scrollScreenVertically(drawableScreenIndex screenIndex, int numPixels) {

        Color[] pixels = pixelsForBlankScreen(screenIndex);
        Texture2D screen = screens[(int) screenIndex];

        int myNumPixels = Math.Abs(numPixels);

        // figure out where the gap is going to scroll
        if (myNumPixels < screen.height) {
            IntRect scrollArea  = new IntRect(0, numPixels < 0 ? 0 : myNumPixels, screen.width, 
                screen.height - myNumPixels);
            
            // grab the existing pixels
            List<Color> pixelsToScroll = new List<Color>();    
            pixelsToScroll.AddRange(screen.GetPixels(scrollArea.x, 
                scrollArea.y, scrollArea.width, scrollArea.height));

            pixelsToScroll.CopyTo(0, pixels, numPixels < 0 ? myNumPixels * screen.width : 0, pixelsToScroll.Count);
        }

        // send those back to the screen
        screen.SetPixels(pixels);  
    }

    // show or hide the map
    public void showMapScreen(bool show = true) {
        // Shows or hides the whole maze screen object and records the state in showingMap.
        screenSpriteRenderers[(int) drawableScreenIndex.kMazeScreen].gameObject.SetActive(show);
        showingMap = show;
    }
}
