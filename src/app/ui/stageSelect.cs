/*
 * Draws the stage-select scene from a static pylon model and two 3D text captions, which are built
 * once and shared by all instances. classInit must run first to load the models and set their
 * materials. Then classStartup is called until it reports that all three are prepared for
 * rendering. setEnvironment retunes reflection and refraction on those shared materials.
 * renderFrame draws the spinning pylon with its caption, and renderInGame places the 'Select
 * Stage' caption around the camera at a given angle.
 */
namespace app.ui {
  using app.core;
  using rendering.core;
  using rendering.model;
  using System;

  // temporary input handling and display
  internal class stageSelect {
    // constants
    private const double mathDegreesToRadian = 0.017453292519943295;

    // statics
    private static bool classIsInitialized;
    private static bool classIsPrepared;

    private static mdlModel pylonModel;
    private static textModel textStageSelect;
    private static textModel textUnderConstruction;

    // members (transient)
    private float[] reusableArray = new float[3];

    // methods ----

    // class methods ----

    // load up and init stage select resources
    public static void classInit() {
      // Repeat calls return here, so the shared models are built only once.
      if (classIsInitialized)
        return;
      classIsInitialized = true;

      pylonModel = new mdlModel();
      pylonModel.loadModel(@"models/pylon", @"pylon.obj");

      pylonModel.setReadyState();

      textStageSelect = new textModel("Select Stage", true, true, false);

      mdlMaterial mat = textStageSelect.model.materialArray[0];
      mat.materialAmbient[0] = mat.materialAmbient[1] = mat.materialAmbient[2] = 0.1f;
      mat.materialDiffuse[0] = mat.materialDiffuse[1] = mat.materialDiffuse[2] = 0.6f;
      mat.materialSpecular[0] = mat.materialSpecular[1] = mat.materialSpecular[2] = 0.1f;
      mat.materialShininess = 20;

      textStageSelect.model.setReadyState();

      textUnderConstruction = new textModel("Under Construction", true, true, true);

      mat = textUnderConstruction.model.materialArray[0];
      mat.materialAmbient[0] = mat.materialAmbient[1] = mat.materialAmbient[2] = 0.4f;
      mat.materialDiffuse[0] = mat.materialDiffuse[1] = mat.materialDiffuse[2] = 0.6f;
      mat.materialSpecular[0] = mat.materialSpecular[1] = mat.materialSpecular[2] = 0.4f;
      mat.materialShininess = 80;

      textUnderConstruction.model.setReadyState();
    }

    // complete anything deferred after init
    public static bool classStartup() {
      // Returns false until classInit has run. After one full success, later calls return true at
      // once.
      if (!classIsInitialized)
        return false;

      if (classIsPrepared)
        return true;
      // Set ahead of time and cleared by any failed preparation, so a later call retries all
      // three.
      classIsPrepared = true;

      if (!renderer.prepareModelForRender(pylonModel))
        classIsPrepared = false;

      if (!renderer.prepareTextForRender(textStageSelect))
        classIsPrepared = false;

      if (!renderer.prepareTextForRender(textUnderConstruction))
        classIsPrepared = false;

      return classIsPrepared;
    }

    // public 

    public static void setEnvironment(int environment, bool dark) {
      mdlMaterial mat;

      // Needs classInit to have run, since pylonModel and the captions are created there.
      for (int i = 0; i < pylonModel.numMaterials; i++) {
        mat = pylonModel.materialArray[i];

        // Environment 3 turns off reflection and sets refraction to 1.03. Otherwise refraction is
        // cleared. In dark mode, environments 1 and 2 reflect at 1 and the others at -1; in light
        // mode, environment 1 reflects at 1.5 and the others at 1.0.
        if (environment == 3) {
          mat.materialReflect = 0;
          mat.materialRefractiveIndex = 1.03f;
        }
        else {
          if (dark) {
            if (environment == 1 ||
                environment == 2) {
              mat.materialReflect = 1;
            }
            else {
              mat.materialReflect = -1;
            }
          }
          else if (environment == 1)
            mat.materialReflect = 1.5f;
          else
            mat.materialReflect = 1.0f;

          mat.materialRefractiveIndex = 0;
        }
      }

      mat = textUnderConstruction.model.materialArray[0];
      mat.materialReflect = dark ? -1 : 1;
    }

    public void renderFrame(renderer renderEngine) {
      camera cam = renderEngine.activeCamera;
      float[] eView = cam.envViewport;

      float locX = eView[0] + eView[2] * 0.5f;
      float locY = eView[1] + eView[3] * 0.6f;
      // Unprojects, at depth 0 and into the reused array, the point half of envViewport[2] past
      // envViewport[0] and 60% of envViewport[3] past envViewport[1].
      cam.unprojectPoint(locX, locY, 0, reusableArray);

      cam.push();
      // translate
      cam.setLoc(reusableArray[0], reusableArray[1], reusableArray[2]);

      // The inner push confines the pylon's scale and rotations to the pylon, so after the pop the
      // caption starts from the translation alone.
      cam.push();

      // scale
      float size = 20;
      cam.setScale(size, size, size);

      cam.setAngle(-90, 1, 0, 0);
      // The pylon spins by timingAngle(6, 60), and the caption applies the same angle with the
      // opposite sign.
      cam.setAngle(-renderEngine.timingAngle(6, 60), 0, 0, 1);
      cam.setAngle(20, 0, 1, 0);

      pylonModel.render(renderEngine);

      cam.pop();

      // The caption is 0.3 of the pylon's size (20 * 0.3 = 6) and is lifted by 0.2 of that along
      // its local Z after its rotations.
      size *= 0.3f;
      cam.setScale(size, size, size);

      cam.setAngle(90, 1, 0, 0);
      cam.setAngle(renderEngine.timingAngle(6, 60), 0, 0, 1);
      cam.setAngle(-20, 0, 1, 0);
      cam.setAngle(-90, 1, 0, 0);
      cam.setLoc(0, 0, size * 0.2f);

      textUnderConstruction.render(renderEngine);

      cam.pop();
    }

    public void renderInGame(renderer renderEngine, double angle) {
      camera cam = renderEngine.activeCamera;
      cam.push();

      // Math.Cos and Math.Sin take radians. At angle 90 the offset is (0, 17.5), and the Z
      // rotation below is 0.
      double trueAngle = angle * mathDegreesToRadian;
      float distance = 17.5f;
      float offsetX = distance * (float)Math.Cos(trueAngle);
      float offsetY = distance * (float)Math.Sin(trueAngle);
      float offsetZ = -10f;

      float size = 2.8f;

      cam.setLoc(renderEngine.cameraLocX + offsetX, renderEngine.cameraLocY + offsetY, offsetZ);
      cam.setScale(size, size, size);

      cam.setAngle(angle - 90, 0, 0, 1);
      cam.setAngle(15, 1, 0, 0);

      // Lights are chosen for the caption's location after the camera is placed, before rendering.
      renderEngine.activeLights.setLightsForLocation(cam, specs.maxLights);

      textStageSelect.render(renderEngine);

      cam.pop();
    }

  }
}
