/*
 * Draws a settings pane of twelve sliders, each with a label and a reset button, and maps touches
 * onto slider values from 0 to 1. When the pane is off, it shows a timed reminder or help message
 * instead. processOptions does both the drawing and the hit testing in one layout pass, chosen by
 * its index argument, and drawOptions, processTouchPress and processFrame call it. A press on a
 * slider stores its index so that later frames keep dragging it until processTouchRelease.
 * setOptionsValue clamps and stores a value, and pushes three of the values into the asteroid
 * models' first material.
 */
namespace app.ui {
  using app.core;
  using rendering.core;
  using rendering.model;
  using tools.platform;
  using System;

  // temporary input handling and display
  internal class options {
    // constants
    public const int optionsNum = 12;
    private const string optionsMessage = "BETA - Press the space bar to toggle help text.\r\nAlso look in the menu bar for stuff to see.";

    // statics
    private static string optionsHelpText = "BETA - This is a work in progress.\r\nLook in the menu bar for stuff to see.\r\n\r\nesc : pause (even on menu screens)\r\ntab : toggle settings UI\r\ntilde : toggle cockpit view\r\ndelete : destroy all objects\r\nspace : toggle this help text\r\n\r\nup/down : switch background\r\nleft/right : switch model materials\r\n+/- : switch shield model\r\n\r\n~ ~ ~ Sample models ~ ~ ~\r\nright-click & drag : rotate\r\nright-dbl-click : reset angle\r\nmouse-wheel : zoom";
    private static string[] optionsStrings = new string[] {
      "Camera X angle", "Camera Y angle", "Camera Z angle",
      "Ship spotlight size (100% for none)",
      "Asteroid diffuse intesity",
      "Asteroid specular intesity",
      "Asteroid specular shininess (0% for none)",
      "Light diffuse intesity",
      "Light specular intesity",
      "Light attenuation (constant)",
      "Light attenuation (linear)",
      "Light attenuation (quadratic)"
    };
    private static float[] optionsDefaultValues;

    public static bool optionsHelpOn = false;
    /// <summary>
    /// Static and only set while still -1: the render time at which the reminder clock starts.
    /// </summary>
    private static double optionsStartTime = -1;

    // members
    public bool optionsAreOn;
    public float[] optionsValues = new float[15];
    private float[] optionsColor = new float[] { 1, 1, 1, 1 };
    private textModel[] textStrings = new textModel[optionsNum];

    /// <summary>
    /// Index of the slider being dragged, or -1 for none. A reset press leaves -2, which
    /// processFrame also skips.
    /// </summary>
    private int optionsTrackIndex = -1;

    private int asteroidNumModels;
    private mdlModel[] asteroidModels;

    private textModel textReset, textMessage;
    private mdlModel optionsFrame;

    // class constructor ----
    static options() {
      // Values are in slider units. The attenuation entries store the square root of 0.007 (about
      // 0.084) and the fourth root of 0.00005 (about 0.084).
      optionsDefaultValues = new float[] {
        (float)2.5 / 6, 0.5f, (float)1.7 / 3.6f,
        1,
        0.75f,
        0.25f,
        (float)2 / 64,
        1,
        1,
        0.5f,  // attenuation constant
        (float)Math.Sqrt(0.007),     // attenuation linear
	      (float)Math.Sqrt(Math.Sqrt(0.00005))     // attenuation quadratic
      };
      optionsStartTime = -1;
    }

    // instance constructor ----
    public options() { }

    // methods ----

    // class methods ----

    // private class methods ----

    private int processOptions(renderer renderEngine, asteroids gameInstance,
                               int optionsIndex, float touchX, float touchY) {
      // optionsIndex : -2 for draw only, -1 for find the index, >= 0 is set at index
      bool drawOnly = optionsIndex == -2;

      camera cam = renderEngine.activeCamera;

      int retVInt;
      float charSize, useY;

      // control display of a reminder message
      if (optionsStartTime < 0) {
        // The reminder clock starts the first time help is on or the game reaches getReady.
        if (optionsHelpOn || (gameInstance.gameState == asteroids.gameStates.getReady))
          optionsStartTime = renderEngine.currentTime;
      }

      if (!optionsAreOn) {
        // While the pane is off, touches never hit anything, and nothing is drawn before the clock
        // has started.
        if (!drawOnly || optionsStartTime < 0)
          return -1;

        // draw 'press space bar'
        float messageTime = 6, messageDuration = 4;
        float cTime = (float)(renderEngine.currentTime - optionsStartTime);

        // Help on holds the message at full opacity. With help off, the reminder draws only until
        // the help text has been used.
        if (optionsHelpOn)
          cTime = 0;
        else {
          if (optionsHelpText == null)
            return -1;
        }

        if (cTime >= messageTime + messageDuration)
          return -1;

        // The message is opaque for 6 s, then fades over 4 s. At cTime 8 the alpha is 1 - 2/4 =
        // 0.5, and from 10 s nothing is drawn.
        if (cTime > messageTime)
          optionsColor[3] = 1 - (cTime - messageTime) / messageDuration;
        else
          optionsColor[3] = 1;

        charSize = cam.nearSizeY() / 40f;

        if (textMessage == null) {
          textMessage = new textModel(optionsMessage, false, false, false);
          textMessage.model.setReadyState();
        }
        // The help text replaces the reminder once. Nulling the static marks it as used for every
        // instance.
        if (optionsHelpOn && optionsHelpText != null) {
          textMessage.setText(optionsHelpText);
          optionsHelpText = null;
          textMessage.model.setReadyState();
        }

        float useX = cam.envNearRight - charSize / 2;
        // Text is centred on halfWidth, so its right edge lands at useX. Only the short reminder
        // is moved eight characters further left.
        if (optionsHelpText != null)
          useX -= (charSize * 8);

        useY = cam.envNearTop - charSize;

        cam.push();
        cam.setLoc(useX - textMessage.halfWidth * charSize, useY, 0f);
        cam.setScale(charSize, charSize, 1f);

        textMessage.model.materialArray[0].materialAlpha = optionsColor[3];

        textMessage.render(renderEngine);

        cam.pop();
        return -1;
      }

      int i;
      mdlMaterial mat;

      // Lazily builds one translucent unit rectangle, which is rescaled and recoloured for every
      // bar and button.
      if (optionsFrame == null) {
        optionsFrame = new mdlModel();
        i = optionsFrame.addRect2D(1, 1, 0, -1);

        int sMat = optionsFrame.addNewMaterial();
        optionsFrame.groupArray[i].materialIndex = sMat;
        mat = optionsFrame.materialArray[sMat];

        mat.materialDiffuse[0] = 1;
        mat.materialDiffuse[1] = 0.9f;
        mat.materialDiffuse[2] = 0.8f;
        mat.materialAlpha = 0.1f;
        mat.suppressDepth = true;

        optionsFrame.setReadyState();
        optionsFrame.prepareForRender();
      }

      // pane size
      charSize = cam.nearSizeY() / 36;
      // With nearSizeY 12, a row is 1 unit tall and the inset is 1/6. That makes the touch band
      // from upY to downY 2/3 of a unit.
      float frameHeight = cam.nearSizeY() / 12;
      float frameWidth = cam.nearSizeX() * 0.125f;
      float frameInset = frameHeight * 0.16667f;

      float upY = cam.envNearTop;
      float leftX = cam.envNearLeft + frameWidth - frameInset;
      float downY = cam.envNearTop - frameHeight + frameInset + frameInset;
      float rightX = cam.envNearRight - frameWidth + frameInset;

      float textX = cam.envNearLeft + frameWidth;
      useY = upY - charSize;

      // Drawing uses only the lower quarter of each row's band as the visible bar, while hit
      // testing uses the full band.
      if (drawOnly)
        upY -= (upY - downY) * 0.75f;

      if (textReset == null) {
        textReset = new textModel("Reset", false, false, false);
        textReset.model.setReadyState();
      }

      float resetTopY = downY + charSize * 1.25f;
      // The reset button begins just right of the slider's right edge.
      float resetLeftX = rightX + charSize * 1.25f;
      float resetBottomY = downY;
      float resetRightX = rightX + textReset.fullWidth * charSize + charSize * 2;
      float sliderRightX = rightX;

      for (i = 0; i < optionsNum; i++) {
        // A fixed index collapses the loop to that one pass over that row; the tracked slider
        // returns from inside, and a dimmed one ends the loop before the row step.
        if (optionsIndex >= 0)
          i = optionsIndex;

        // The three camera-angle rows are dimmed on the title and stage-select screens. Dimmed
        // rows draw at half alpha and take no touches.
        float intensity = ((i < 3) && (gameInstance != null) &&
                           ((gameInstance.gameState == asteroids.gameStates.titleScreen) ||
                            (gameInstance.gameState == asteroids.gameStates.stageSelect)))
                          ? 0.5f : 1;

        if (drawOnly) {
          // draw the bar

          cam.push();
          cam.setLoc((leftX + rightX) * 0.5f, (upY + downY) * 0.5f, 0);
          cam.setScale((rightX - leftX) * 0.5f, (upY - downY) * 0.5f, 1);
          optionsFrame.materialArray[0].materialDiffuse[0] = 1f;
          optionsFrame.materialArray[0].materialAlpha = 0.1f * intensity;
          optionsFrame.render(renderEngine);
          cam.pop();

          // Temporarily shrinks rightX to the filled width for the value bar, then restores it
          // from sliderRightX.
          rightX = leftX + (rightX - leftX) * optionsValues[i];

          cam.push();
          cam.setLoc((leftX + rightX) * 0.5f, (upY + downY) * 0.5f, 0);
          cam.setScale((rightX - leftX) * 0.5f, (upY - downY) * 0.5f, 1);
          optionsFrame.materialArray[0].materialDiffuse[0] = 0f;
          optionsFrame.materialArray[0].materialAlpha = 0.2f * intensity;
          optionsFrame.render(renderEngine);
          cam.pop();

          rightX = sliderRightX;

          if (textStrings[i] == null) {
            textStrings[i] = new textModel(optionsStrings[i], false, false, false);
            textStrings[i].model.setReadyState();
          }

          textStrings[i].model.materialArray[0].materialAlpha = intensity;
          cam.push();
          cam.setLoc(textX + textStrings[i].halfWidth * charSize, useY, 0f);
          cam.setScale(charSize, charSize, 1f);

          textStrings[i].render(renderEngine);
          cam.pop();

          // 'restore defaults'
          cam.push();
          cam.setLoc((resetLeftX + resetRightX) * 0.5f, (resetTopY + resetBottomY) * 0.5f, 0);
          cam.setScale((resetRightX - resetLeftX) * 0.5f, (resetTopY - resetBottomY) * 0.5f, 1);
          optionsFrame.materialArray[0].materialDiffuse[0] = 0.5f;

          // The reset button is faint while the value equals its default, and brighter once it
          // differs.
          if (optionsValues[i] == optionsDefaultValues[i]) {
            optionsFrame.materialArray[0].materialAlpha = 0.1f * intensity;
            optionsColor[3] = 0.2f;
          }
          else {
            optionsFrame.materialArray[0].materialAlpha = 0.4f * intensity;
            optionsColor[3] = 1f;
          }

          optionsFrame.render(renderEngine);
          cam.pop();

          cam.push();
          cam.setLoc((resetLeftX + resetRightX) * 0.5f, (resetTopY + resetBottomY) * 0.5f, 0);
          cam.setScale(charSize, charSize, 1);

          textReset.model.materialArray[0].materialAlpha = intensity;

          textReset.render(renderEngine);
          cam.pop();
        }
        else {
          if (intensity == 1) {
            retVInt = -1;

            // A tracked slider takes the touch wherever it is, and setOptionsValue clamps it, so
            // dragging left of the bar gives 0. Otherwise only a touch inside the band counts.
            if (optionsIndex == i || (touchX >= leftX && touchX < rightX && touchY >= downY && touchY < upY)) {
              setOptionsValue(i, (touchX - leftX) / (rightX - leftX));
              retVInt = i;
            }
            else if (optionsIndex == -1 && (touchX >= resetLeftX && touchX < resetRightX && touchY >= resetBottomY && touchY < resetTopY)) {
              setOptionsValue(i, optionsDefaultValues[i]);
              retVInt = -2;
            }

            if (retVInt != -1)
              return retVInt;
          }
          // A fixed index handles only its own row, so a dimmed tracked row ends here and returns
          // -1.
          if (optionsIndex >= 0)
            break;
        }

        // Each row's bar, label and reset button move down by one row height.
        upY -= frameHeight;
        downY -= frameHeight;

        resetTopY -= frameHeight;
        resetBottomY -= frameHeight;

        useY -= frameHeight;
      }

      return -1;
    }

    // public instance members (class init)

    public void initOptions(mdlModel[] asteroidModelArray, int numModels) {
      // Values are copied directly rather than through setOptionsValue, so the asteroid materials
      // are not changed here.
      asteroidModels = asteroidModelArray;
      asteroidNumModels = numModels;

      for (int i = 0; i < optionsNum; i++) {
        optionsValues[i] = optionsDefaultValues[i];
      }
    }

    public void setOptionsValue(int optionsIndex, float value) {
      if (value < 0)
        value = 0;
      else if (value > 1)
        value = 1;

      // An unchanged value returns early, so the material loops run only on a real change.
      if (optionsValues[optionsIndex] == value)
        return;
      optionsValues[optionsIndex] = value;

      // for ints : shininess
      if (optionsIndex == 6)
        value *= 128;

      // Only indexes 4, 5 and 6 reach the asteroids, and only through each model's first material.
      // For 6 the value was multiplied by 128 above, so 0.5 becomes shininess 64. Other indexes
      // are only stored.
      switch (optionsIndex) {
        case 4:
          for (int i = 0; i < asteroidNumModels; i++) {
            asteroidModels[i].materialArray[0].materialDiffuse[0] =
            asteroidModels[i].materialArray[0].materialDiffuse[1] =
            asteroidModels[i].materialArray[0].materialDiffuse[2] = value;
          }
          break;
        case 5:
          for (int i = 0; i < asteroidNumModels; i++) {
            asteroidModels[i].materialArray[0].materialSpecular[0] =
            asteroidModels[i].materialArray[0].materialSpecular[1] =
            asteroidModels[i].materialArray[0].materialSpecular[2] = value;
          }
          break;
        case 6:
          for (int i = 0; i < asteroidNumModels; i++) {
            asteroidModels[i].materialArray[0].materialShininess = value;
          }
          break;
        default:
          break;
      }
    }

    public void drawOptions(renderer renderEngine, asteroids gameInstance) {
      processOptions(renderEngine, gameInstance, -2, 0, 0);
    }

    public void processFrame(renderer renderEngine, asteroids gameInstance, float touchX, float touchY) {
      // process slider tracking
      if (optionsTrackIndex >= 0) {
        processOptions(renderEngine, gameInstance, optionsTrackIndex, touchX, touchY);
      }
    }

    public bool processTouchPress(renderer renderEngine, asteroids gameInstance, float touchX, float touchY) {
      // process slider button presses
      optionsTrackIndex = processOptions(renderEngine, gameInstance, -1, touchX, touchY);
      // Any result other than -1, including -2 from a reset press, reports the touch as handled.
      if (optionsTrackIndex != -1)
        return true;

      return false;
    }

    public void processTouchRelease(renderer renderEngine) {
      // Ends any drag, so processFrame stops moving a slider.
      optionsTrackIndex = -1;
    }

  }
}
