/*
 * Draws the game's title as lit 3D text and runs the opening intro that moves the ship and spawns
 * an asteroid and a UFO. The static classInit builds the shared text models once. classStartup
 * then prepares the main title for rendering, and it returns false until classInit has run. Each
 * instance owns eight fireflies, which act as point lights, and an intro clock. processFrame
 * advances that clock and the fireflies by the renderer's elapsed time. renderFrame anchors the
 * title at a screen point and draws either the piece-by-piece build-up or, once its time has
 * passed, the full title with its subtitle.
 */
using System;
using rendering.core;
using rendering.model;
using app.core;
using OpenTK.Graphics.OpenGL;

namespace app.ui
{
    // ==================================================
    // title screen: animated title text lit by fireflies,
    // plus the intro sequence with the ship
    // ==================================================
    class titleScreen
    {
        // ============================================================
        // ============================================================
        // ============================================================
        // private static methods
        // ============================================================
        // ============================================================
        // ============================================================
        private const double mathRadianToDegrees = 180.0 / Math.PI;
        /// <summary>
        /// Atan2 takes its arguments as (y, x), so the order here is the reverse of the parameters;
        /// the result is in degrees from -180 to 180, counterclockwise from +X, e.g. (1, 1) gives
        /// 45.
        /// </summary>
        private static double mathGetAngle(double deltaX, double deltaY) {
            return Math.Atan2(deltaY, deltaX) * mathRadianToDegrees;
        }
        // ============================================================
        // ============================================================
        // ============================================================
        // variables...
        // ============================================================
        // ============================================================
        // ============================================================
        // title name
        private static bool classIsInitialized = false;
        /// <summary>
        /// Becomes true only when classStartup finds that the main title was prepared for
        /// rendering; a failed attempt leaves it false so the next call retries.
        /// </summary>
        private static bool classIsPrepared = false;
        private static textModel titleModel = null;
        private static textModel titleSubModel = null;
        /// <summary>
        /// Even entries are the capitals that stay on screen and odd entries are the trailing
        /// pieces that fade out; renderTitle draws them in pairs (0,1), (2,3), (4,5), (6,7), and
        /// the last pair keeps its trailing piece visible.
        /// </summary>
        private static string[] animString = new string[] { "N", "ear", "E", "arth", "O", "bject", " ", "Wars" };
        /// <summary>
        /// Must equal animString.Length. The render loops step by 2, so this count must stay even.
        /// </summary>
        private const int numAnimModels = 8;
        private static textModel[] animModel = new textModel[numAnimModels];
        /// <summary>
        /// Runs its body once because the flag is set before any model is built; later calls return
        /// at once, and every model's material is edited before setReadyState is called on it.
        /// </summary>
        public static void classInit() {
            if (classIsInitialized) {
                return;
            }
            classIsInitialized = true;
            // ==========
            // title
            // ==========
            titleModel = new textModel("NEO Wars", true, true, false);
            {
                mdlMaterial m = titleModel.model.materialArray[0];
                m.materialAmbient[0] = m.materialAmbient[1] = m.materialAmbient[2] = 1.0f;
                m.materialDiffuse[0] = m.materialDiffuse[1] = m.materialDiffuse[2] = 0.0f;
                m.materialSpecular[0] = m.materialSpecular[1] = m.materialSpecular[2] = 0.4f;
                m.materialShininess = 80.0f;
                m.materialReflect = -2.0f;
            }
            titleModel.model.setReadyState();
            // ==========
            // title's sub
            // ==========
            titleSubModel = new textModel("Near Earth Object Wars", true, true, false);
            {
                mdlMaterial m = titleSubModel.model.materialArray[0];
                m.materialAmbient[0] = m.materialAmbient[1] = m.materialAmbient[2] = 0.65f;
                m.materialDiffuse[0] = m.materialDiffuse[1] = m.materialDiffuse[2] = 0.65f;
                m.materialSpecular[0] = m.materialSpecular[1] = m.materialSpecular[2] = 1.0f;
                m.materialShininess = 80.0f;
                m.materialReflect = -1.0f;
                // renderTitle resets the subtitle's alpha to this same 0.05 each frame before
                // scaling it down while the subtitle fades in.
                m.materialAlpha = 0.05f;
            }
            titleSubModel.model.setReadyState();
            // ==========
            // animation letters
            // ==========
            for (int i = 0; i < numAnimModels; i++) {
                // Each model takes its text from animString by index, so animString must hold at
                // least numAnimModels entries or this throws IndexOutOfRangeException.
                animModel[i] = new textModel(animString[i], true, true, false);
                {
                    mdlMaterial m = animModel[i].model.materialArray[0];
                    m.materialAmbient[0] = m.materialAmbient[1] = m.materialAmbient[2] = 1.0f;
                    m.materialDiffuse[0] = m.materialDiffuse[1] = m.materialDiffuse[2] = 0.0f;
                    m.materialSpecular[0] = m.materialSpecular[1] = m.materialSpecular[2] = 0.4f;
                    m.materialShininess = 80.0f;
                    m.materialReflect = -2.0f;
                    // Only the animated pieces get back-face culling; the full title and the
                    // subtitle keep their default culling.
                    m.culling = mdlMaterial.cullType.cullBack;
                                   }
                    animModel[i].model.setReadyState();
            }
        }
        // ============================================================
        // ============================================================
        // ============================================================
        // title fireflies
        // ============================================================
        // ============================================================
        // ============================================================
        // fireflies
        private const int fireflyMaxNum = 8;
        /// <summary>
        /// Firefly i drives light i of lighting setup 2, so this count must match the eight lights
        /// that renderTitle configures there.
        /// </summary>
        private firefly[] fireflyArray = new firefly[fireflyMaxNum];
        /// <summary>
        /// Receives the unprojected anchor point in renderFrame; the same array is reused every
        /// frame instead of being allocated.
        /// </summary>
        private float[] reusableArray = new float[3];
        public titleScreen(){
            introIsActive = false;
            for (int i = 0; i < fireflyMaxNum; i++){
                // All fireflies start with identical parameters; introIsActive stays false and
                // introTime stays 0 until initIntro runs.
                fireflyArray[i] = new firefly(1.0f, 0.12f, 0.25f, 1.0f, 0, 0.0f);
            }
        }
        // ============================================================
        // ============================================================
        // ============================================================
        // title intro
        // ============================================================
        // ============================================================
        // ============================================================
        public bool introIsActive;
        private float introTime;
        /// <summary>
        /// The ship starts far below the view at (-300, -1600) with its target at (-43.2, 57.6);
        /// the heading comes from the target treated as a direction, not from target minus
        /// location, so atan2(57.6, -43.2) gives about 126.87 degrees.
        /// </summary>
        public void initIntro(asteroids gameInstance, item shipItem) {
            renderer renderEngine = gameInstance.renderEngine;
            item shipObject = shipItem;
            introIsActive = true;
            introTime = 0.0f;
            shipObject.curLocX = -300;
            shipObject.curLocY = -1600;
            shipObject.targetX = -43.2f;
            shipObject.targetY = 57.600002f;
            shipObject.targetTime = 4.16667f;
            shipObject.velocityX = 0.0f;
            shipObject.velocityY = 0.0f;
            shipObject.angleZ = mathGetAngle(shipObject.targetX, shipObject.targetY);
            item asteroid = gameInstance.spawnAsteroid(null, false, false);
            asteroid.modelRadius = 10.0f;
            asteroid.collisionRadius = asteroid.modelRadius;
            // shipItem is the same object as shipObject, so the asteroid is placed relative to the
            // location just set, at wrapLocation(-440) and wrapLocation(-1572), and it moves with
            // velocity and target (2, 50).
            asteroid.curLocX = specs.wrapLocation(shipItem.curLocX - 140);
            asteroid.curLocY = specs.wrapLocation(shipItem.curLocY + 28);
            asteroid.velocityX = asteroid.targetX = asteroid.modelRadius * 0.2f;
            asteroid.velocityY = asteroid.targetY = asteroid.modelRadius * 5.0f;
        }
        /// <summary>
        /// Timeline: from 0 to 10 the ship's target drifts and the thrust volume rises; on the
        /// frame that crosses 10 the title sound plays and a UFO spawns; from 10 to 16 the volume
        /// falls; at 16 the intro ends and the thrust is silenced.
        /// </summary>
        private void processIntro(asteroids gameInstance, item shipItem) {
            if (!introIsActive) {
                return;
            }
            renderer renderEngine = gameInstance.renderEngine;
            item shipObject = shipItem;
            // While paused, a zero step freezes the intro clock, so the ship target, the volume
            // curve and the title animation all hold still.
            float elapsedTime = (renderEngine.paused) ? 0 : renderEngine.elapsedTime;
            const float timeRotateDuration = 10.0f;
            const float timeFadeDuration = 6.0f;
            const float timeTotal = (timeRotateDuration + timeFadeDuration);
            float oldTime = introTime;
            introTime += elapsedTime;
            // The check runs after the step is added, so the frame that reaches 16 ends the intro
            // and mutes the thrust loop at the same time.
            if (introTime >= timeTotal) {
                introIsActive = false;
                appAudio.setVolume(appAudio.soundEffect.thrustLoop, 0.0f);
                return;
            }
            const float velocity = 4.0f;
            // Keeps extending the ship's targetTime in step with the intro clock for the whole
            // intro, including the fade phase.
            shipObject.targetTime += elapsedTime;
            if (introTime <= timeRotateDuration) {
                // The target drifts only during the first phase, at 6 units per time unit in X and
                // -2 in Y; a step of 0.5 adds 3 to targetX and subtracts 1 from targetY.
                shipObject.targetX += velocity * elapsedTime * 1.5f;
                shipObject.targetY -= velocity * elapsedTime * 0.5f;
            }
            float curVolume;
            if (renderEngine.paused) {
                curVolume = 0.0f;
            }
            else if (introTime <= timeRotateDuration) {
                curVolume = introTime / timeRotateDuration;
            }
            else {
                // The fade falls linearly from 1 at 10 to 0 at 16; at 13 it is (16 - 13) / 6 = 0.5
                // before the curve below.
                curVolume = (timeTotal - introTime) / timeFadeDuration;
            }
            // The curve is 1 - (1 - v)^2: 0.1 becomes 0.19 and 0.5 becomes 0.75, while 0 and 1
            // stay fixed.
            curVolume = 1.0f - (1.0f - curVolume) * (1.0f - curVolume);   // makes the curve go up/down faster
            appAudio.setVolume(appAudio.soundEffect.thrustLoop, curVolume);
            // Comparing against the previous clock value makes this fire only on the frame that
            // crosses 10, even if one large step jumps past it.
            if ((introTime >= timeRotateDuration) && (oldTime < timeRotateDuration)) {
                appAudio.playSound(appAudio.soundEffect.titleScreen, 1.0f, renderEngine.currentTime);
                item ufo = gameInstance.spawnUFO();
                // The UFO's targetTime is pushed out by the six-unit fade duration, and the UFO
                // starts 98 units right and 98 up from the ship with velocity and target (-8, 16).
                ufo.targetTime += timeFadeDuration;
                ufo.curLocX = specs.wrapLocation(shipItem.curLocX + 98);
                ufo.curLocY = specs.wrapLocation(shipItem.curLocY + 98);
                ufo.velocityX = ufo.targetX = velocity * -2.0f;
                ufo.velocityY = ufo.targetY = velocity * 4.0f;
            }
        }
        // ============================================================
        // ============================================================
        // ============================================================
        // render...
        // ============================================================
        // ============================================================
        // ============================================================
        private void renderTitle(renderer renderEngine, item shipItem, bool darkEnvironment){
            // One color array serves all eight lights; only its third component changes per light,
            // from 0.30 for light 0 down to 0.30 - 0.30 * 0.25 = 0.225 for light 7.
            float[] colorOn = new float[] { 0.30f, 0.30f, 0.30f };
            float scaleValue;
            // ==========
            // matrix push
            camera activeCamera = renderEngine.activeCamera;
            // This push is matched by the pop at the very end of the method, so every transform
            // below stays local to the title.
            activeCamera.push();
            // ==========
            // rotate
            {
                // The title turns by half the ship's angleX about Y and by minus half about Z,
                // then tilts a fixed 15 degrees about X.
                activeCamera.setAngle(shipItem.angleX * 0.5, 0.0, 1.0, 0.0);
                activeCamera.setAngle(shipItem.angleX * -0.5, 0.0, 0.0, 1.0);
                activeCamera.setAngle(15.0, 1.0, 0.0, 0.0);
            }
            // ==========
            // title lighting setup
            // ==========
            lighting titleLightSetup = renderEngine.lightSetups[2];
            // The setup is reset and rebuilt every frame, and the reflect values written here stay
            // on the shared static models, so the environment passed on the latest call decides
            // them: dark gives ambient 0.8 and reflect -2, light gives 0.5 and -0.75.
            titleLightSetup.reset();
            if (darkEnvironment) {
                titleLightSetup.lightShaderAmbient[0] =
                titleLightSetup.lightShaderAmbient[1] =
                titleLightSetup.lightShaderAmbient[2] = 0.8f;
                titleModel.model.materialArray[0].materialReflect = -2.0f;
                for(int i = 0; i < numAnimModels; i++) {
                    animModel[i].model.materialArray[0].materialReflect = -2.0f;
                }
            }
            else {
                titleLightSetup.lightShaderAmbient[0] =
                titleLightSetup.lightShaderAmbient[1] =
                titleLightSetup.lightShaderAmbient[2] = 0.5f;
                titleModel.model.materialArray[0].materialReflect = -0.75f;
                for (int i = 0; i < numAnimModels; i++) {
                    animModel[i].model.materialArray[0].materialReflect = -0.75f;
                }
            }
            // Inside this push the lights are placed in a frame offset by (0, -8.67, 2.55) and
            // scaled by 51, so each firefly's first location is given in units of that scale; the
            // pop restores the title frame afterwards.
            activeCamera.push();
            {
                const float fireflySize = 51.0f;
                activeCamera.setLoc(0.0f, fireflySize * -0.17f, fireflySize * 0.05f);
                activeCamera.setScale(fireflySize, fireflySize, fireflySize);
                for (int i = 0; i < fireflyMaxNum; i++) {
                    colorOn[2] = colorOn[0] - (colorOn[0] * (float)i / (float)(fireflyMaxNum - 1)) * 0.25f;
                    titleLightSetup.setLightSource(activeCamera, i, fireflyArray[i].locationsX[0], fireflyArray[i].locationsY[0], fireflyArray[i].locationsZ[0], 0.0f, colorOn, colorOn);
                    titleLightSetup.setLightAttenuation(i, 0.001f, 0.0025f, 0.002f);
                    // The lights stay off during the build-up and are switched on only in the
                    // final branch, where the whole title is drawn.
                    titleLightSetup.setLightEnabled(i, false);
                }
                titleLightSetup.setLightsForLocation(activeCamera, 8);   // we set it like this as they are all at the same location
            }
            activeCamera.pop();
            // ==========
            // render the title
            scaleValue = 15.0f;
            // This scale of 15 also applies to everything drawn below, including the animated
            // pieces, the title and the subtitle.
            activeCamera.setScale(scaleValue, scaleValue, scaleValue);
            float highAmbient = 0.80f;
            float animSecs = 2.80f;
            float animPause = 1.20f;
            float nudgeTimeEach = 1.0f;
            float nudgeTimePause = 3.0f;
            // With these values the total is 0.8 + 6 * 1 + 3 + 2.8 + 1.2 = 13.8. The build-up
            // shows while introTime < 0.8 + 13.8 = 14.6, and the subtitle finishes fading in at
            // 14.6 + 6 = 20.6.
            float nudgeTimeTotal = highAmbient + (animModel.Length - 2) * nudgeTimeEach + nudgeTimePause + animSecs + animPause;
            float boldTimeTotal = 6.0f;
            if(introTime < highAmbient + nudgeTimeTotal) {
                activeCamera.push();
                {
                    // Shifts the first piece by its half width minus the full title's half width,
                    // so the pieces are laid out from the same place as the full title.
                    float lastWidthX = animModel[0].halfWidth - titleModel.halfWidth;
                    activeCamera.setLoc(lastWidthX, 0.0f, 0.0f);
                }
                for(int c = 0; c < numAnimModels; c += 2) {
                    bool isPause = c >= 6;
                    // The start times are 0.8, 2.8 and 4.8 for c = 0, 2 and 4, and 0.8 + 6 + 3 =
                    // 9.8 for the last pair. Because they rise with c, once one pair has not
                    // started no later pair has either.
                    float nudgeStart = highAmbient + ((float)c * nudgeTimeEach);
                    if (isPause) {
                        nudgeStart += nudgeTimePause;
                    }
                    if (introTime >= nudgeStart) {
                        float nudgeTime = introTime - nudgeStart;
                        activeCamera.push();
                        {
                            mdlMaterial m = animModel[c].model.materialArray[0];
                            float curAmbient;
                            // For the first 2.8 units a capital fades in while it slides from
                            // (1.5, 0.65) to its place and turns from -90 to 0 about X; at
                            // nudgeTime 1.4 the alpha is 0.5, the offset is (0.75, 0.325) and the
                            // angle is -45.
                            if (nudgeTime < animSecs) {
                                m.materialAlpha = nudgeTime / animSecs;
                                curAmbient = 0.0f;
                                activeCamera.setLoc((1.0f - m.materialAlpha) * 1.5f, (1.0f - m.materialAlpha) * 0.65f, 0);
                                activeCamera.setAngle((1.0 - m.materialAlpha) * -90.0, 1, 0, 0);
                            }
                            else {
                                m.materialAlpha = 1.0f;
                                // After the fade-in, the ambient ramps from 0 to 1 over the
                                // 1.2-unit pause and then stays at 1.
                                if (nudgeTime < (animSecs + animPause)) {
                                    curAmbient = (nudgeTime - animSecs) / animPause;
                                }
                                else {
                                    curAmbient = 1.0f;
                                }
                            }
                            // Blue ambient goes from 0.3 to 1.0 and green from 0.8 to 1.0, while
                            // red keeps the 1.0 set in classInit, so a piece shifts from yellow
                            // toward white.
                            m.materialAmbient[2] = curAmbient * 0.7f + 0.3f;
                            m.materialAmbient[1] = curAmbient * 0.2f + 0.8f;
                            animModel[c].render(renderEngine);
                            if (c + 1 < numAnimModels) {
                                // The trailing piece is drawn only until it has faded out, except
                                // in the last pair, whose trailing piece stays at full alpha.
                                if ((isPause) || (nudgeTime < animSecs + animPause)) {
                                    m = animModel[c + 1].model.materialArray[0];
                                    if (nudgeTime < animSecs) {
                                        m.materialAlpha = nudgeTime / animSecs;
                                    }
                                    else if (isPause) {
                                        m.materialAlpha = 1.0f;
                                    }
                                    else {
                                        // During the pause the trailing piece fades and tilts up
                                        // to 90 degrees about an X axis moved to y = 0.26; at
                                        // nudgeTime 3.4 the alpha is 1 - 0.6 / 1.2 = 0.5 and the
                                        // tilt is 45 degrees.
                                        m.materialAlpha = 1.0f - (nudgeTime - animSecs) / animPause;
                                        activeCamera.setLoc(0.0f, -0.26f, 0.0f);
                                        activeCamera.setAngle((1.0 - m.materialAlpha) * 90.0, 1, 0, 0);
                                        activeCamera.setLoc(0.0f, +0.26f, 0.0f);
                                    }
                                    m.materialAmbient[2] = curAmbient * 0.7f + 0.3f;
                                    m.materialAmbient[1] = curAmbient * 0.2f + 0.8f;
                                    activeCamera.push();
                                    {
                                        // Places the trailing piece directly after its capital by
                                        // the gap that continuousOffset computes for the two
                                        // models.
                                        activeCamera.setLoc(textModel.continuousOffset(animModel[c], animModel[c + 1]), 0.0f, 0.0f);
                                        animModel[c + 1].render(renderEngine);
                                    }
                                    activeCamera.pop();
                                }
                            }
                        }
                        activeCamera.pop();
                        if (c + 2 < numAnimModels) {
                            // Runs after the per-pair pop, so the step to the next capital builds
                            // on the running offset from the outer push and not on the pair's
                            // slide or tilt.
                            activeCamera.setLoc(textModel.continuousOffset(animModel[c], animModel[c + 2]), 0.0f, 0.0f);
                        }
                    }
                }
                activeCamera.pop();
            }
            else {
                // Once the build-up time has passed, the full title is drawn and all eight firefly
                // lights are switched on and reapplied for the current location.
                titleModel.render(renderEngine);
                for (int i = 0; i < fireflyMaxNum; i++) {
                    titleLightSetup.setLightEnabled(i, true);
                }
                titleLightSetup.setLightsForLocation(activeCamera, 8);   // we set it like this as they are all at the same location
                mdlMaterial m = titleSubModel.model.materialArray[0];
                m.materialAlpha = 0.05f;
                // The subtitle fades in over boldTimeTotal; at introTime 17.6 its alpha is 0.05 *
                // (17.6 - 14.6) / 6 = 0.025.
                if (introTime < highAmbient + nudgeTimeTotal + boldTimeTotal) {
                    m.materialAlpha *= (introTime - highAmbient - nudgeTimeTotal) / boldTimeTotal;
                }
                // The subtitle sits 0.45 below the title, and with the outer scale of 15 its scale
                // of 0.4 works out to 6.
                activeCamera.setLoc(0, -0.45f, 0.0f);
                scaleValue = 0.40f;
                activeCamera.setScale(scaleValue, scaleValue, scaleValue);
                titleSubModel.render(renderEngine);
            }
            // ==========
            // matrix pop
            activeCamera.pop();
        }
        /// <summary>
        /// Returns false while classInit has not run, and true at once after a successful
        /// preparation; only the main title model is prepared here.
        /// </summary>
        public static bool classStartup() {
            if (!classIsInitialized) {
                return false;
            }
            if (classIsPrepared) {
                return true;
            }
            classIsPrepared = true;
            // ==========
            if (!renderer.prepareTextForRender(titleModel)) {
                // Clearing the flag after a failure lets the next call try the preparation again.
                classIsPrepared = false;
            }
            // ==========
            return classIsPrepared;
        }
        /// <summary>
        /// Only stops the clock and the volume updates; introTime and the thrust volume keep their
        /// last values, so rendering keeps showing that point of the animation.
        /// </summary>
        public void abortIntro() {
            introIsActive = false;
        }
        /// <summary>
        /// The intro must be advanced before the fireflies. The fireflies receive the raw elapsed
        /// time even while paused, unlike processIntro, which passes zero then.
        /// </summary>
        public void processFrame(asteroids gameInstance, item shipItem) {
            renderer renderEngine = gameInstance.renderEngine;
            // ==========
            processIntro(gameInstance, shipItem);
            // ==========
            for (int i = 0; i < fireflyMaxNum; i++) {
                fireflyArray[i].processFrame(renderEngine.elapsedTime);
            }
            // ==========
        }
        /// <summary>
        /// Anchors the title at half the viewport width and 65 percent of its height; with a
        /// viewport of (0, 0, 800, 600) the point is (400, 390), unprojected at depth 0.
        /// </summary>
        public void renderFrame(renderer renderEngine, item shipItem, bool darkEnvironment) {
            camera activeCamera = renderEngine.activeCamera;
            // ==========
            // get the locations from the screen
            {
                float curViewX;
                float curViewY;
                float[] viewport = activeCamera.envViewport;
                curViewX = (viewport[0] + viewport[2] * 0.50f);
                curViewY = (viewport[1] + viewport[3] * 0.65f);
                activeCamera.unprojectPoint(curViewX, curViewY, 0.0f, reusableArray);
            }
            // ==========
            activeCamera.push();
            // The title is drawn in a frame translated to the unprojected point, and the push and
            // pop keep that translation from leaking into later drawing.
            activeCamera.setLoc(reusableArray[0], reusableArray[1], reusableArray[2]);
            renderTitle(renderEngine, shipItem, darkEnvironment);
            activeCamera.pop();
            // ==========
        }
    }
}
