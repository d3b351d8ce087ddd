/*
 * Takes the app from startup to gameplay. engineInit builds a renderer and a logo model, starts
 * texture work and runs asteroids.classInit on a new thread. mainDrawScreen draws the logo on each
 * frame until that thread and asteroids.classStartup both report done, then disposes the startup
 * objects, creates the game and passes it time, pointer positions and frames. Before startup
 * completes, input entry points return at once. Clicks and unload requests that arrive between
 * frames are stored in mainPend* fields and replayed from mainDrawScreen, and y coordinates are
 * flipped against mainScreenBounds before the game sees them.
 */
using rendering.core;
using rendering.model;

using static app.core.specs;
using tools.platform;
using System;

namespace app.core
{
	static class appEntry
	{
		/// <summary>
		/// Passed to asteroids.classInit on the startup thread along with the version string.
		/// </summary>
		private const string mainCopyrightStr = "(c) 2015 Jane Example. All rights reserved.";

                /// <summary>
                /// Preferences key under which a good licence check stores the reading from
                /// mySystem.procGetValue(4); a later failed check reads it back.
                /// </summary>
                private const string mainStrPrefLicenseTime = "ltime";

		/// <summary>
		/// Used only for the startup frames; it is disposed and set to null once the game is
		/// created, so nothing after startup may use it.
		/// </summary>
		private static renderer renderEngine;
                /// <summary>
                /// Logo model with material 0 (the textured logo) and material 1 (blank); disposed
                /// together with the renderer when startup finishes.
                /// </summary>
                private static mdlModel modelLogo;

                private static myPrefs mainPrefs;

                /// <summary>
                /// Null until the first mainDrawScreen call after startup completes; the input
                /// handlers check mainStartupComplete so they never reach it before then.
                /// </summary>
                private static asteroids gameInstance;

                private static int mainMaxMB;

                /// <summary>
                /// Starts from engineInit's recommendation and is forced to true by
                /// mainSetScreenBounds when the maximum bounds are 640 or less on either side.
                /// </summary>
                private static bool mainUseHalfSize = false;

                /// <summary>
                /// Stored press for each button, as a flag plus raw coordinates; both buttons share
                /// the count and modifier fields, so when both are stored they replay with the
                /// values of the later press.
                /// </summary>
                private static bool mainPendClickDownLeft = false;
                private static bool mainPendClickDownRight = false;
                private static int mainPendClickDownNum;
                private static int mainPendClickDownLX;
                private static int mainPendClickDownLY;
                private static int mainPendClickDownRX;
                private static int mainPendClickDownRY;
                private static bool mainPendClickDownMod;

                /// <summary>
                /// Stored releases, kept the same way as stored presses and replayed after them.
                /// </summary>
                private static bool mainPendClickUpLeft = false;
                private static bool mainPendClickUpRight = false;
                private static int mainPendClickUpNum;
                private static int mainPendClickUpLX;
                private static int mainPendClickUpLY;
                private static int mainPendClickUpRX;
                private static int mainPendClickUpRY;
                private static bool mainPendClickUpMod;

                /// <summary>
                /// Set by mainUnload outside the replay window and cleared when mainDrawScreen
                /// replays it.
                /// </summary>
                private static bool mainPendUnload = false;
                /// <summary>
                /// True only while mainDrawScreen replays stored events; while it is false the
                /// input handlers store clicks instead of acting on them.
                /// </summary>
                private static bool mainPendForReal = false;

                /// <summary>
                /// mainLicensed starts true, so the unlicensed branch in mainDrawScreen stays off
                /// until a licenseBad or licenseError command fails the grace check.
                /// </summary>
                private static double mainLicenseTime = 0;
                private static int mainLicenseMinutes = 0;
                private static bool mainLicensed = true;

                /// <summary>
                /// Game clock passed to every game call; it stops following frame time while
                /// mainPaused is set, and appResume resets it.
                /// </summary>
                private static double mainCurTime = 0;

                /// <summary>
                /// Pointer positions in game coordinates with y upward; main2Mouse holds the second
                /// touch or the right-button position.
                /// </summary>
                private static float mainMouseX;
                private static float mainMouseY;
                private static float main2MouseX;
                private static float main2MouseY;
                /// <summary>
                /// Layout is {left, top, width, height}; the 320 by 320 default holds until
                /// mainSetScreenBounds receives a nonzero rectangle.
                /// </summary>
                private static float[] mainScreenBounds = {0, 0, 320, 320};

                /// <summary>
                /// Extra frames that must be drawn; each mainDrawScreen call uses up one.
                /// </summary>
                private static int mainNumRefreshesNeeded = 0;
                /// <summary>
                /// Refresh request for the current call; together with the previous-call flags, a
                /// request keeps frames drawing for one more call, or two more on Android.
                /// </summary>
                private static bool mainRefreshNeeded = false;
                private static bool mainPrevRefreshNeeded = false;
                private static bool mainPrevPrevRefreshNeeded = false;

                /// <summary>
                /// Written by the startup thread when asteroids.classInit returns and polled by
                /// mainDrawScreen on every frame.
                /// </summary>
                private static bool mainThreadComplete = false;
                /// <summary>
                /// Set once in mainDrawScreen after the game object exists; every input handler
                /// checks it first.
                /// </summary>
                private static bool mainStartupComplete = false;
                private static bool mainPaused = false;

                private static bool mainKeyModifier;

                /// <summary>
                /// Only right counts as the second position and only middle goes to wheel-click
                /// handling; extra1 and extra2 take the left-button path.
                /// </summary>
                public enum mouseButton { left = 0, right = 1, middle = 2, extra1 = 3, extra2 = 4 };

                /// <summary>
                /// Must run before any mainDrawScreen call, because it creates the renderer and
                /// logo for the startup frames and its last step starts the background work that
                /// mainDrawScreen waits for.
                /// </summary>
                public static void engineInit(myPrefs prefs, int maxMB, bool recommendHalfSize)
                {
                        mainPrefs = prefs;
                        mainMaxMB = maxMB;
                        mainUseHalfSize = recommendHalfSize;

                        renderer.classInit();
                        renderEngine = new renderer(1, 0);

                        mainKeyModifier = false;

                        // On Mac and PC only, restores the full-screen choice that the
                        // toggleFullscreen command saves under the same preferences key.
                        if (mySystem.platform == mySystem.platformChoice.macintosh ||
                            mySystem.platform == mySystem.platformChoice.pc)
                        {
                                if (mainPrefs.readBoolean("full screen", false))
                                {
                                        mySystem.procFullScreen(2);   // going full screen...
                                }
                        }

                        modelLogo = new mdlModel();

                        // Material 0 holds the logo texture with a white diffuse colour;
                        // mainDrawScreen rewrites this material's diffuse and group binding before
                        // each logo draw.
                        int materialIndex = modelLogo.addNewMaterial();
                        mdlMaterial material = modelLogo.materialArray[materialIndex];

                        material.textureNameDiffuse = "textures/escape-division.jpg";
                        material.materialDiffuse[0] = material.materialDiffuse[1] = material.materialDiffuse[2] = 1;

                        material.suppressDepth = true;

                        // The rectangle group is bound to material 0, the textured one; the blank
                        // material added next comes second.
                        int groupIndex = modelLogo.addRect2D(1, 1, 1, -1);
                        modelLogo.groupArray[groupIndex].materialIndex = materialIndex;

                        modelLogo.addNewMaterial();   // blank material

                        // Readies the model now, so the first logo frame can render without
                        // further setup.
                        modelLogo.setReadyState();
                        modelLogo.prepareForRender();

                        textModel.classInit();

                        // Starts texture work for everything requested so far, including the logo
                        // texture; inside textures.process a limit of 0 becomes 256.
                        textures.process(0);

                        // Game initialization runs off the calling thread; mainDrawScreen keeps
                        // drawing the logo until this sets mainThreadComplete.
                        mySystem.beginTaskInNewThread(engineStartup);
		}

                private static void engineStartup()
                {
                        asteroids.classInit(mainPrefs, mainCopyrightStr, "v" + mySystem.appVersionString);

                        mainThreadComplete = true;
                }

                public static void dispose()
		{
		}

                /// <summary>
                /// Outside the replay window this only records the request; during the replay in
                /// mainDrawScreen it runs with mainPendForReal set, so the flag stays cleared after
                /// that.
                /// </summary>
                public static void mainUnload()
                {
                        if (!mainPendForReal)
                        {
                                mainPendUnload = true;
                        }
                }

                public static void appSuspend(double theTime)
                {
                }

		/// <summary>
		/// Resets the clock to the resume time and asks for 12 more drawn frames, one used per
		/// mainDrawScreen call.
		/// </summary>
		public static void appResume(double theTime)
		{
                        mainCurTime = theTime;   // time was paused

                        mainNumRefreshesNeeded = 12;   // updates caused by redraws from system
		}

                public static void mainSetDPI(int dpi)
                {
                }

                /// <summary>
                /// With maxBounds set, the call reports the largest available area; without it, the
                /// call gives the drawing area. Example: a maximum of 1024 by 600 has height 600,
                /// which is 640 or less, so half size is chosen.
                /// </summary>
                public static void mainSetScreenBounds(int top, int left, int bottom, int right, bool maxBounds)
                {
                        if (maxBounds)
                        {
                                if (right - left <= 640 || bottom - top <= 640)
                                {
                                        mainUseHalfSize = true;
                                }
                        }
                        else
                        {
                                mainRefreshNeeded = true;

                                // An all-zero rectangle is ignored and the previous bounds stay.
                                // The game is told only when left, top, width or height actually
                                // changes. Example: top 10, left 20, bottom 490, right 660 stores
                                // {20, 10, 640, 480}.
                                if (top != 0 || left != 0 || bottom != 0 || right != 0)
                                {
                                        if (left != mainScreenBounds[0] || top != mainScreenBounds[1] ||
                                            right - left != mainScreenBounds[2] || bottom - top != mainScreenBounds[3])
                                        {
                                                mainScreenBounds[0] = left;
                                                mainScreenBounds[1] = top;
                                                mainScreenBounds[2] = right - left;
                                                mainScreenBounds[3] = bottom - top;

                                                if (gameInstance != null)
                                                {
                                                        gameInstance.setBounds(mainScreenBounds);
                                                }
                                        }
                                }
                        }
                }

                public static bool mainIsDoneStartup()
                {
                        return mainStartupComplete;
                }

                /// <summary>
                /// Called once per frame; returns true when something was drawn and false when the
                /// frame can be skipped. Before startup finishes it draws only the logo, and the
                /// first call after startup disposes the startup objects and creates the game.
                /// </summary>
                public static bool mainDrawScreen(double theTime)
                {
                        // Texture work advances on every frame, with at most 3 textures finalized
                        // per call; the result turns true once every requested texture is finished
                        // or has failed.
                        bool resComplete = textures.process(3);
                        bool doneInit = true;

                        if (!mainStartupComplete)
                        {
                                // asteroids.classStartup is polled every frame until startup
                                // completes. It and the texture result must both be true, and the
                                // startup thread must have finished, before the game is created.
                                doneInit = asteroids.classStartup() && resComplete;
                        }

                        if (!doneInit || !mainThreadComplete)
                        {
                                // clear the screen and draw a logo

                                float sb = 1;
                                float[] background = { sb, sb, sb, 1 };

                                camera cam = renderEngine.activeCamera;

                                renderEngine.setViewPort(mainScreenBounds);
                                renderEngine.clearScreen(background);

                                // The orthographic camera spans the screen bounds in pixels, so
                                // the logo placement below uses the same units as
                                // mainScreenBounds.
                                cam.matrixOrtho(mainScreenBounds[0], mainScreenBounds[0] + mainScreenBounds[2], mainScreenBounds[1], mainScreenBounds[1] + mainScreenBounds[3], 0, 1);
                                cam.reset(true);

                                // The logo is a quarter of the screen width wide and a quarter of
                                // that high, centred horizontally, and placed 48% of the height
                                // below the top. Example: a width of 320 gives a scale of 80 by
                                // 20.
                                float sx = cam.nearSizeX() * 0.25f;

                                cam.push();

                                cam.setLoc(cam.nearCenterX(), cam.envNearTop - cam.nearSizeY() * 0.48f, 0);
                                cam.setScale(sx, sx * 0.25f, 1);

                                modelLogo.groupArray[0].materialIndex = 0;   // a material indexing detail

                                mdlMaterial material = modelLogo.materialArray[0];

                                if ((material.materialDiffuse[0] == 1) != (sb == 1))
                                        material.shader.useShader = null;   // necessary to detect change from light screen to dark screen

                                material.materialDiffuse[0] = material.materialDiffuse[1] = material.materialDiffuse[2] = sb;

                                modelLogo.render(renderEngine);

                                cam.pop();

                                // Logo frames always report true, and nothing below runs until
                                // startup is finished.
                                return true;
                        }

                        // classes have initted...

                        if (!mainStartupComplete)
                        {
                                // The logo and renderer are needed only for the startup frames, so
                                // they are released before the game is created. The game gets the
                                // current bounds at once, because later changes reach it only
                                // through mainSetScreenBounds.
                                if (modelLogo != null)
                                {
                                        modelLogo.dispose(false, true);
                                        modelLogo = null;
                                }

                                if (renderEngine != null)
                                {
                                        renderEngine.dispose();
                                        renderEngine = null;
                                }

                                gameInstance = new asteroids();
                                gameInstance.setBounds(mainScreenBounds);

                                mainStartupComplete = true;
                        }

                        if (!mainPaused)
                        {
                                mainCurTime = theTime;
                        }

                        // Shader time follows the frame time even while paused, unlike
                        // mainCurTime.
                        shaderSetup.currentTime = (float)theTime;

                        if (mainStartupComplete)
                        {
                                // pended events...

                                mainPendForReal = true;

                                // Replay order is unload, right press, left press, right release,
                                // left release. Each flag is cleared before its handler runs, and
                                // because mainPendForReal is true the handlers act at once instead
                                // of storing again.
                                if (mainPendUnload)
                                {
                                        mainPendUnload = false;

                                        mainUnload();
                                }

                                if (mainPendClickDownRight)
                                {
                                        mainPendClickDownRight = false;
                                        mainClickDown(mouseButton.right, mainPendClickDownRX, mainPendClickDownRY, mainPendClickDownNum, mainPendClickDownMod);
                                }

                                if (mainPendClickDownLeft)
                                {
                                        mainPendClickDownLeft = false;
                                        mainClickDown(mouseButton.left, mainPendClickDownLX, mainPendClickDownLY, mainPendClickDownNum, mainPendClickDownMod);
                                }

                                if (mainPendClickUpRight)
                                {
                                        mainPendClickUpRight = false;
                                        mainClickUp(mouseButton.right, mainPendClickUpRX, mainPendClickUpRY, mainPendClickUpNum, mainPendClickUpMod);
                                }

                                if (mainPendClickUpLeft)
                                {
                                        mainPendClickUpLeft = false;
                                        mainClickUp(mouseButton.left, mainPendClickUpLX, mainPendClickUpLY, mainPendClickUpNum, mainPendClickUpMod);
                                }

                                // Closing the window makes events that arrive between frames be
                                // stored again until the next replay.
                                mainPendForReal = false;
                        }
                        else
                        {
                                // clear

                                mainPendUnload = false;

                                // Until startup completes, stored events are dropped rather than
                                // kept for later.
                                mainPendClickDownLeft = false;
                                mainPendClickDownRight = false;

                                mainPendClickUpLeft = false;
                                mainPendClickUpRight = false;
                        }

                        if (!mySystem.appIsFree && mainStartupComplete && !mainLicensed)
                        {
                                // Any game state other than titleScreen pushes the licence time
                                // 3 seconds past the current time, so it is refreshed each frame
                                // while unlicensed.
                                if (gameInstance.gameState != asteroids.gameStates.titleScreen)
                                {
                                        // show licensing info one time

                                        mainLicenseTime = mainCurTime + 3;
                                }
                        }

                        mainRefreshNeeded = true;

                        // Each call uses up one of the extra refreshes that appResume asks for.
                        if (mainNumRefreshesNeeded > 0)
                        {
                                mainNumRefreshesNeeded--;
                                mainRefreshNeeded = true;
                        }
                        if (!mainRefreshNeeded && !mainStartupComplete)
                        {
                                mainRefreshNeeded = true;
                        }

                        // A frame is skipped only when neither this call nor the previous one
                        // asked for a refresh (on Android, the one before that too). Otherwise the
                        // flag history shifts and the game processes and renders.
                        if ((mainRefreshNeeded || mainPrevRefreshNeeded || mainPrevPrevRefreshNeeded) == false)
                        {
                                return false;
                        }
                        else
                        {
                                if (mySystem.platform == mySystem.platformChoice.android)
                                {
                                        mainPrevPrevRefreshNeeded = mainPrevRefreshNeeded;
                                }

                                mainPrevRefreshNeeded = mainRefreshNeeded;
                                mainRefreshNeeded = false;

                                // The game is updated only on this path, so a skipped frame also
                                // skips the game's processFrame.
                                gameInstance.processFrame(mainCurTime, mainMouseX, mainMouseY);
                                gameInstance.renderFrame();

                                return true;
                        }
                }

                /// <summary>
                /// Key events are ignored until startup completes and then go straight to the game
                /// with the current clock; unlike clicks, they are never stored for replay.
                /// </summary>
                public static void mainKeyDown(int keyCode, char theKey, bool modifier)
                {
                        if (!mainStartupComplete)
                                return;

                        mainKeyModifier = modifier;

                        gameInstance.processKeyPress(mainCurTime, keyCode, theKey, modifier);
                }

                public static void mainKeyUp(int keyCode, char theKey, bool modifier)
                {
                        if (!mainStartupComplete)
                                return;

                        mainKeyModifier = modifier;
                        gameInstance.processKeyRelease(mainCurTime, keyCode, theKey, modifier);
                }

                /// <summary>
                /// Outside the replay window, presses other than middle are stored with raw
                /// coordinates and the method returns. During replay, and for the middle button at
                /// any time, the y coordinate is flipped and the game is called.
                /// </summary>
                public static void mainClickDown(mouseButton whichButton, int clickX, int clickY, int numClicks, bool modifier)
                {
                        if (!mainStartupComplete)
                                return;

                        bool isSecondPos = whichButton == mouseButton.right;

                        if (!mainPendForReal && whichButton != mouseButton.middle)
                        {
                                mainPendClickDownNum = numClicks;
                                mainPendClickDownMod = modifier;

                                if (isSecondPos)
                                {
                                        mainPendClickDownRX = clickX;
                                        mainPendClickDownRY = clickY;
                                        mainPendClickDownRight = true;
                                }
                                else
                                {
                                        mainPendClickDownLX = clickX;
                                        mainPendClickDownLY = clickY;
                                        mainPendClickDownLeft = true;
                                }

                                return;
                        }

                        float x1 = clickX;
                        // Flips from top-down screen coordinates: with bounds {0, 0, 320, 320}, a
                        // click at y 20 becomes 0 + 320 - 20 = 300.
                        float y1 = mainScreenBounds[1] + mainScreenBounds[3] - clickY;

                        if (whichButton == mouseButton.middle)
                        {
                                gameInstance.processWheelClick(mainCurTime, x1, y1, numClicks, modifier);
                        }
                        else
                        {
                                // The right button updates the second position, yet
                                // processTouchPress gets the first position in both cases, with
                                // isSecondPos naming the button.
                                if (isSecondPos)
                                {
                                        main2MouseX = x1;
                                        main2MouseY = y1;
                                }
                                else
                                {
                                        mainMouseX = x1;
                                        mainMouseY = y1;
                                }

                                gameInstance.processTouchPress(mainCurTime, mainMouseX, mainMouseY, numClicks, isSecondPos, modifier);
                        }
                }

                /// <summary>
                /// Releases follow the same store-then-replay rule as presses.
                /// </summary>
                public static void mainClickUp(mouseButton whichButton, int clickX, int clickY, int numClicks, bool modifier)
                {
                        // A middle click is handled whole at its press, so its release is dropped.
                        if (!mainStartupComplete || whichButton == mouseButton.middle)
                                return;

                        bool isSecondPos = whichButton == mouseButton.right;

                        if (!mainPendForReal)
                        {
                                mainPendClickUpNum = numClicks;
                                mainPendClickUpMod = modifier;

                                if (isSecondPos)
                                {
                                        mainPendClickUpRX = clickX;
                                        mainPendClickUpRY = clickY;
                                        mainPendClickUpRight = true;
                                }
                                else
                                {
                                        mainPendClickUpLX = clickX;
                                        mainPendClickUpLY = clickY;
                                        mainPendClickUpLeft = true;
                                }

                                return;
                        }

                        float x1 = clickX;
                        float y1 = mainScreenBounds[1] + mainScreenBounds[3] - clickY;

                        // A release moves both tracked positions to the release point.
                        mainMouseX = main2MouseX = x1;
                        mainMouseY = main2MouseY = y1;

                        gameInstance.processTouchRelease(mainCurTime, isSecondPos);
                }

                /// <summary>
                /// Wheel movement is not stored for replay; once startup is done it reaches the
                /// game at once, with y flipped like clicks.
                /// </summary>
                public static void mainWheelMoved(float wheelDeltaY, int mouseX, int mouseY, bool modifier)
                {
                        if (!mainStartupComplete)
                                return;

                        float x1 = mouseX;
                        float y1 = mainScreenBounds[1] + mainScreenBounds[3] - mouseY;

                        gameInstance.processMouseWheel(wheelDeltaY, x1, y1, modifier);
                }

                /// <summary>
                /// Only records positions for the next processFrame call in mainDrawScreen; the
                /// game is not called here.
                /// </summary>
                public static void mainMouseMoved(int mouseX, int mouseY, int twoTouchX, int twoTouchY)
                {
                        if (!mainStartupComplete)
                                return;

                        mainMouseX = mouseX;
                        mainMouseY = mainScreenBounds[1] + mainScreenBounds[3] - mouseY;
                        main2MouseX = twoTouchX;
                        main2MouseY = mainScreenBounds[1] + mainScreenBounds[3] - twoTouchY;
                }

                /// <summary>
                /// Single-pointer form: the second position follows the first.
                /// </summary>
                public static void mainMouseMoved(int mouseX, int mouseY)
                {
                        mainMouseMoved(mouseX, mouseY, mouseX, mouseY);
                }

                public static String mainClipboardCopy()
                {
                        return null;
                }

                public static void mainClipboardPaste(String clipText)
                {
                        if (clipText != null)
                        {
                                int len = clipText.Length;
                        }
                }

                /// <summary>
                /// Returns a bit set for command state. For toggleFullscreen, the bit with value 1
                /// mirrors mySystem.procFullScreen(0); every other command reports 0.
                /// </summary>
                public static int mainCommandStatus(commands command)
                {
                        int status = 0;

                        switch (command)
                        {
                                case commands.toggleFullscreen:
                                        if (mySystem.procFullScreen(0))
                                                status |= 1;
                                        break;

                                default:
                                        break;
                        }

                        return status;
                }

                public static void mainCommandProcess(commands command)
                {
                        switch (command)
                        {
                                // A good licence stores the current mySystem.procGetValue(4)
                                // reading in preferences and flushes it, so a later failed check
                                // can measure how long ago the last good one was.
                                case commands.licenseGood:
                                        mainLicensed = true;
                                        mainLicenseMinutes = mySystem.procGetValue(4);

                                        mainPrefs.writeInt32(mainStrPrefLicenseTime, mainLicenseMinutes);
                                        mainPrefs.flush();

                                        mainLicenseMinutes = 0;
                                        break;
                                case commands.licenseBad:
                                case commands.licenseError:
                                        mainLicensed = false;
                                        // -1 means no good licence was ever stored, which leaves
                                        // mainLicensed false.
                                        mainLicenseMinutes = mainPrefs.readInt32(mainStrPrefLicenseTime, -1);

                                        if (mainLicenseMinutes >= 0)
                                        {
                                                // Grace check: elapsed is the current reading minus
                                                // the stored one, and values from 0 to 4 * 60 * 60 -
                                                // 1 = 14399 keep the app licensed. Example: stored
                                                // 1000 and current 1500 give 500, still licensed; a
                                                // current reading below the stored one gives a
                                                // negative value and fails.
                                                mainLicenseMinutes = mySystem.procGetValue(4) - mainLicenseMinutes;

                                                if (mainLicenseMinutes >= 0 && mainLicenseMinutes < 4 * 60 * 60)
                                                {
                                                        // still licensed locally (had a good license recently)

                                                        mainLicensed = true;
                                                        break;
                                                }
                                        }

                                        break;

                                // A new game is mapped onto the game's stage restart at the
                                // current clock.
                                case commands.newGame:
                                        gameInstance.processCommand(commands.stageRestart, mainCurTime);
                                        break;

                                // After toggling, the state reported by procFullScreen(0) is
                                // saved, and engineInit restores it at the next launch.
                                case commands.toggleFullscreen:
                                        mySystem.procFullScreen(3);

                                        mainPrefs.writeBoolean("full screen", mySystem.procFullScreen(0));
                                        mainPrefs.flush();
                                        break;

                                case commands.quitApp:
                                        mySystem.procSetValue(mySystem.VALUE_QUIT_APP, 0);
                                        break;

                                default:
                                        break;
                        }
                }

                public static myFile newMyFile(String pathName, String fileName)
                {
                        return mySystem.newFileFromResource(pathName, fileName);
                }

                public static void playSound(int whichSound)
                {
                }

                public static void launchURL(String urlText)
                {
                        mySystem.procLaunchURL(urlText);
                }

                /// <summary>
                /// Maps the random value onto min..max by scaling with the span max - min + 1 and
                /// truncating. Example: min 1, max 6 and a random value of 0.5 give (int)(0.5 * 6)
                /// + 1 = 4.
                /// </summary>
                public static int mainSmartRandom(int min, int max)
                {
                        double rnd = mySystem.procRandom();
                        return (int)(rnd * (max - min + 1)) + min;
                }

                // MS .NET -- not supported
                public static void mainSetVolume(float volume, bool forEffects, bool playSampleEffect, bool permanent)
                {
                }

                /// <summary>
                /// Reports 1 whatever forEffects is.
                /// </summary>
                public static float mainGetVolume(bool forEffects)
                {
                        return 1;
                }
	}
}
