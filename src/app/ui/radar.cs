/*
 * Draws a circular radar overlay that shows items by their offset from the camera. classInit
 * builds four textured quad models once: a frame, a scrolling grid, an arrow blip and a ball blip.
 * classStartup then hands them to the renderer, and only after that can renderRadar draw them. The
 * models and their materials are static, so every radar instance shares them. renderRadar nests
 * camera transforms: position and scale for the whole radar, a rotation for the grid and blips,
 * and a per-blip offset. It recolours the shared blip materials before each draw.
 */
using System;
using OpenTK;

using tools.platform;
using rendering.file;
using rendering.core;
using rendering.model;
using app.core;

namespace app.ui {
    class radar {

        /// <summary>
        /// Multiplier that converts radians to degrees, since the camera angles here are set in
        /// degrees.
        /// </summary>
        const double mathRadianToDegrees = 180.0 / Math.PI;


        private static bool classIsInitialized = false;
        private static bool classIsPrepared = false;
        private static mdlModel radarModel;
        private static mdlModel radarGridModel;
        private static mdlModel blipArrowModel;
        private static mdlModel blipBallModel;


        /*############################################################*/
        static double mathGetAngle(double deltaX, double deltaY) {
            // Atan2 measures from +X toward +Y and returns a value between -180 and 180 degrees.
            // For example, (0, 1) gives 90 and (-1, 0) gives 180.
            return (Math.Atan2(deltaY,deltaX)*mathRadianToDegrees);
        }


        /*############################################################*/
        public static void classInit() {

            if (classIsInitialized == true) {
                return; // class is already initialized. no more work to do.
            }
            // The flag is set before the models are built, so a nested or repeated call returns
            // immediately.
            classIsInitialized = true; // that little bit is so we only do this once

            int groupIndex, materialIndex;
            mdlMaterial theMaterial;

            // because scale applies to all radar elements,
            // depth suppression is not what we want,
            // because it would clip the outer radar circle,
            // which is larger than everything it contains.

            radarModel = new mdlModel();
            // All four models share this path. Each gets one material and one rectangle group
            // bound to it. The blip colours are left for renderRadar, because they change per
            // blip.
            radarModel.filePath = "models/radar";

            materialIndex = radarModel.addNewMaterial();
            theMaterial = radarModel.materialArray[materialIndex];
            theMaterial.textureNameDiffuse = "radar.png";
            theMaterial.materialDiffuse[0] =
                theMaterial.materialDiffuse[1] =
                theMaterial.materialDiffuse[2] = 1.0f;
            theMaterial.suppressDepth = true;
            theMaterial.textureMipmap = false;

            groupIndex = radarModel.addRect2D(1, 1, 1, -1);
            radarModel.groupArray[groupIndex].materialIndex = materialIndex;
            radarModel.setReadyState();

            radarGridModel = new mdlModel();
            radarGridModel.filePath = "models/radar";

            materialIndex = radarGridModel.addNewMaterial();
            theMaterial = radarGridModel.materialArray[materialIndex];
            // This quad differs from the others in its uiRadialFade shader, its repeating texture
            // and the 8 passed to addRect2D. renderRadar feeds its shader offsets each frame.
            theMaterial.shaderType = shaderSetup.shaderRequest.uiRadialFade;
            theMaterial.textureNameDiffuse = "radar-grid.png";
            theMaterial.materialAlpha = 0.7f;
            theMaterial.suppressDepth = true;
            theMaterial.textureRepeat = true;

            groupIndex = radarGridModel.addRect2D(1, 1, 8, -1);
            radarGridModel.groupArray[groupIndex].materialIndex = materialIndex;
            radarGridModel.setReadyState();

            blipArrowModel = new mdlModel();
            blipArrowModel.filePath = "models/radar";

            materialIndex = blipArrowModel.addNewMaterial();
            theMaterial = blipArrowModel.materialArray[materialIndex];
            theMaterial.textureNameDiffuse = "blip-arrow.png";
            theMaterial.suppressDepth = true;
            theMaterial.textureMipmap = false;

            groupIndex = blipArrowModel.addRect2D(1, 1, 1, -1);
            blipArrowModel.groupArray[groupIndex].materialIndex = materialIndex;
            blipArrowModel.setReadyState();

            blipBallModel = new mdlModel();
            blipBallModel.filePath = "models/radar";

            materialIndex = blipBallModel.addNewMaterial();
            theMaterial = blipBallModel.materialArray[materialIndex];
            theMaterial.textureNameDiffuse = "blip-ball.png";
            theMaterial.suppressDepth = true;
            theMaterial.textureMipmap = false;

            groupIndex = blipBallModel.addRect2D(1, 1, 1, -1);
            blipBallModel.groupArray[groupIndex].materialIndex = materialIndex;
            blipBallModel.setReadyState();
        }

        public static bool classStartup() {

            // Requires classInit to have run, because it prepares the models that classInit
            // created.
            if (classIsInitialized == false) {
                return false; // class is not initialized thus can not startup.
            }
            if (classIsPrepared == true) {
                return true; // class is already started.
            }
            // The flag starts true and any failed preparation clears it. All four models are tried
            // even after one fails, and a later call retries all four. Once all four succeed,
            // later calls return true at once.
            classIsPrepared = true;

            if (renderer.prepareModelForRender(radarModel) == false) {
                classIsPrepared = false;
            }
            if (renderer.prepareModelForRender(radarGridModel) == false) {
                classIsPrepared = false;
            }
            if (renderer.prepareModelForRender(blipArrowModel) == false) {
                classIsPrepared = false;
            }
            if (renderer.prepareModelForRender(blipBallModel) == false) {
                classIsPrepared = false;
            }

            return classIsPrepared;
        }



        /*############################################################*/
        public void renderRadar(renderer renderEngine,
                                item[] itemList, int numItems, int shipIndex,
                                float radarLocX, float radarLocY,
                                float radarRadius, double angle) {
            /*
            scaling factors here are based entirely on the 140x140 world area

            if angle is 0, blips match the screen layout
            angle should be the angle of the primary ship, to make
              it seem to stay oriented "up".
            */


            int countdown;
            app.core.item itemTemp;
            rendering.model.mdlModel currentModel;
            rendering.model.mdlMaterial theMaterial;
            rendering.core.camera theCamera;

            float distX, distY;
            float radMax, radItem;
            float rangeLimit;
            float multBlip, multLevelShipBlip, multShipBlip;

            // The outer push sets position and scale so that the quad models are sized by
            // radarRadius. The inner push adds the rotation by angle. Every push is matched by a
            // pop before the method returns, which leaves the active camera as it was.
            theCamera = renderEngine.activeCamera;
            theCamera.push();

            theCamera.setLoc(radarLocX, radarLocY, 0);
            theCamera.setScale(radarRadius, radarRadius, 1);

            theCamera.push();
            theCamera.setAngle(angle, 0, 0, 1);

            // The ball model is drawn once at the radar's full scale, in black at 0.65 alpha, as a
            // dark backdrop. Its material is shared with the blips, which overwrite these values
            // later, so they are set again every frame.
            currentModel = blipBallModel;
            theMaterial = currentModel.materialArray[0];
            theMaterial.materialDiffuse[0] = 0.0f;
            theMaterial.materialDiffuse[1] = 0.0f;
            theMaterial.materialDiffuse[2] = 0.0f;
            theMaterial.materialAlpha = 0.65f;
            currentModel.render(renderEngine);

            // The grid's shader offset follows the camera position, so moving one fieldRadius
            // shifts it by 5. The Y offset is negated. For example, cameraLocX = fieldRadius / 2
            // gives a parameter of 2.5.
            radarGridModel.shaderParameter1 = renderEngine.cameraLocX / specs.fieldRadius * 5.0f;
            radarGridModel.shaderParameter2 = -renderEngine.cameraLocY / specs.fieldRadius * 5.0f;
            radarGridModel.render(renderEngine);

            // Blip offsets and sizes are divided by scaleRadarRange, while radMax is multiplied by
            // it, so the two cancel. A clamped blip lands at fieldRadius × 0.9 × 0.05 / 7 in radar
            // units, whatever the range. The ship arrow is drawn 1.5 times the size of other blips
            // (0.075 against 0.05).
            multBlip = 0.05f / 7.0f;

            multLevelShipBlip = 0.05f / 7.0f;
            multShipBlip = 0.075f / 7.0f;

            radMax = specs.scaleRadarRange; // this is absolute, in the model-view name, and other stuff
            multBlip /= radMax;
            multLevelShipBlip /= radMax;
            multShipBlip /= radMax;

            radMax *= specs.fieldRadius;
            radMax *= 0.9f; // radar test draws this at 90% of radar radius
            // rangeLimit is the band of distance between the radar edge and fieldRadius that is
            // used to fade edge arrows. For example, fieldRadius 70 and scaleRadarRange 0.5 give
            // radMax 31.5 and rangeLimit 38.5.
            rangeLimit = specs.fieldRadius - radMax; // max range to go before drawing at edge of radar

            for (countdown = 0; countdown < numItems; countdown++) {

                itemTemp = itemList[countdown];
                // Slots of type none are skipped, so numItems may include empty entries.
                if (itemTemp.type == app.core.item.itemType.none) {
                    continue;
                }

                // Offsets are taken from the camera position and passed through specs.wrapLocation
                // before their length is measured.
                distX = specs.wrapLocation(itemTemp.curLocX - renderEngine.cameraLocX);
                distY = specs.wrapLocation(itemTemp.curLocY - renderEngine.cameraLocY);

                radItem = (float)Math.Sqrt(distX * distX + distY * distY);

                // An item beyond radMax is pulled back onto the radar edge along the same
                // direction and drawn as an arrow. With radMax 50, an offset of (60, 80) at
                // distance 100 becomes (30, 40). This test comes before the shipIndex test, but
                // the ship still takes its own drawing branch below.
                if (radItem > radMax) {
                    distX = distX * radMax / radItem;
                    distY = distY * radMax / radItem;
                    currentModel = blipArrowModel;
                }
                else if (countdown == shipIndex) {
                    currentModel = blipArrowModel;
                }
                else {
                    currentModel = blipBallModel;
                }

                // Alpha is reset to 1 for each blip, because the material is shared and the fade
                // below multiplies into it.
                theMaterial = currentModel.materialArray[0];
                theMaterial.materialAlpha = 1;

                theCamera.push();
                theCamera.setLoc(distX * multBlip, distY * multBlip, 0);

                // The player ship is tinted bluish, rotated by its own angleZ rather than its
                // direction, and never faded.
                if (countdown == shipIndex) {
                    theMaterial.materialDiffuse[0] = 0.5f;
                    theMaterial.materialDiffuse[1] = 0.7f;
                    theMaterial.materialDiffuse[2] = 0.8f;
                    theCamera.setAngle(itemTemp.angleZ, 0, 0, 1);
                    theCamera.setScale(itemTemp.modelRadius * multShipBlip, itemTemp.modelRadius * multShipBlip, 1);
                    currentModel.render(renderEngine);
                }
                else {
                    // The colour depends on type. Any type other than ufo or powerUp gets the
                    // orange tint.
                    if (itemTemp.type == item.itemType.ufo) {
                        theMaterial.materialDiffuse[0] = 0.6f;
                        theMaterial.materialDiffuse[1] = 0;
                        theMaterial.materialDiffuse[2] = 0;
                    }
                    else if (itemTemp.type == item.itemType.powerUp) {
                        theMaterial.materialDiffuse[0] = 0;
                        theMaterial.materialDiffuse[1] = 0.5f;
                        theMaterial.materialDiffuse[2] = 0;
                    }
                    else { // all asteroids
                        theMaterial.materialDiffuse[0] = 0.6f;
                        theMaterial.materialDiffuse[1] = 0.25f;
                        theMaterial.materialDiffuse[2] = 0.05f;
                    }

                    theCamera.setScale(itemTemp.modelRadius * multLevelShipBlip,
                                       itemTemp.modelRadius * multLevelShipBlip, 1);

                    // Off-range blips point outward through mathGetAngle. They fade linearly from
                    // 1 at radMax to 0 at fieldRadius. With the numbers above, an item at distance
                    // 50 gets alpha (70 - 50) / 38.5 ≈ 0.52.
                    if (radItem > radMax) {
                        theCamera.setAngle(mathGetAngle(distX, distY), 0, 0, 1);
                        theMaterial.materialAlpha *= ((specs.fieldRadius - radItem) / rangeLimit);
                    }

                    currentModel.render(renderEngine);
                }

                theCamera.pop();
            }

            // Popping the rotation first means the frame is drawn with the radar's position and
            // scale but without rotation. The last pop restores the caller's camera.
            theCamera.pop();

            radarModel.render(renderEngine);
            theCamera.pop();
        }
    }
}
