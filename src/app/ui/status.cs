/*
 * Draws the ship's status panel: a background image, health and shield bars, and two short bars
 * for rapid-fire and fireball time left. Four static models are built by classInit and passed to
 * the renderer by classStartup, which must follow it. classInit saves the health and shield bar
 * quads' edge values in healthBarCoords and shieldBarCoords. renderStatus interpolates between
 * those edges by the current fraction and passes the results to a substitution shader as
 * shaderParameter1 to 3. When a value has just changed, a second copy of the bar at the other
 * value fades in or out over the fade window.
 */
using app.core;
using app.module;
using rendering.core;
using rendering.model;

namespace app.ui { 
  class status {
    
    static bool classIsInitialized = false;
    static bool classIsPrepared = false;
    
    public float shipHealth;
    public float shipShield;
    
    /// <summary>
    /// These hold the time and value at the last change. Outside reset they are only read here, and
    /// the fade relies on them being set whenever health or shield changes.
    /// </summary>
    public double prevTimeHealth;
    public double prevTimeShield;
    
    public float prevHealth;
    public float prevShield;

    //static model resources...
    static mdlModel statusModel = null;
    static mdlModel healthBarModel = null;
    static mdlModel shieldBarModel = null;
    static mdlModel genericBarModel = null;
    /// <summary>
    /// Edge values saved from the bar meshes before classInit overwrites them. renderStatus
    /// interpolates between entries 0 and 1 and between entries 3 and 2.
    /// </summary>
    static float[] healthBarCoords = new float[4];
    static float[] shieldBarCoords = new float[4];
    
    /// <summary>
    /// Each of these is drawn as a bar only while it is above zero; 60 gives a vertical scale of 1.
    /// </summary>
    public int rapidFireRemaining, fireballRemaining;
  
    public status () {
      reset (0.0f, 0.0f);
    }
    
    /// <summary>
    /// The flag is set before building, so repeat calls return at once. Only model data is prepared
    /// here.
    /// </summary>
    public static void classInit() {
      if (classIsInitialized) return;
      float leftPadding = 4f, topPadding = 6f;
      mdlGroup group;
      mdlMesh mesh;
      mdlMaterial material;
      
      classIsInitialized = true;
      
      statusModel = new mdlModel ();
      statusModel.filePath = "models/status";     
      int matIndex = statusModel.addNewMaterial ();      
      material = statusModel.materialArray[matIndex];
      material.textureNameDiffuse = "ship-status.png";
      material.materialDiffuse[0] = material.materialDiffuse[1] = material.materialDiffuse[2] = 1.0f;
      material.suppressDepth = true;
      material.textureMipmap = false;
      
      int gIndex = statusModel.addRect (-1.0f, 0.0f, 0.0f, 4.0f, 0.0f, 0.0f, 1.0f, 1.0f, -1, false, false);
      statusModel.groupArray[gIndex].materialIndex = matIndex;      
      statusModel.setReadyState (); 

      healthBarModel = new mdlModel ();
      healthBarModel.filePath = "models/status";  
      matIndex = healthBarModel.addNewMaterial ();      
      material = healthBarModel.materialArray[matIndex];
      material.shaderType = shaderSetup.shaderRequest.substitution;
      material.textureNameDiffuse = "health-bar.png";
      material.materialDiffuse[0] = material.materialDiffuse[1] = material.materialDiffuse[2] = 1.0f;
      material.suppressDepth = true;
      material.textureMipmap = false;
      
      gIndex = healthBarModel.addRect (-(208f - leftPadding) / 512f, (432f + topPadding) / 2048f * 4f,
                                        -(48f + leftPadding) / 512f, (1984f - topPadding) / 2048f * 4f,
                                        0, 0, 1, 1, -1, false, false);
      group = healthBarModel.groupArray[gIndex];
      mesh = healthBarModel.meshArray[group.meshIndex];
      group.materialIndex = matIndex;
      
      // Lowers entries 0 and 2 of the vertex array by half the difference between entries 1 and 7.
      float halfHeight = (mesh.verticeArray[1] - mesh.verticeArray[7]) / 2f;
      mesh.verticeArray[0] -= halfHeight;
      mesh.verticeArray[2] -= halfHeight;
      
      // The edge values are saved before entries 2 and 4 are overwritten, so the shader parameters
      // are computed from these saved copies and not from the mesh.
      healthBarCoords[0] = mesh.verticeArray[0];
      healthBarCoords[1] = mesh.verticeArray[2];
      healthBarCoords[2] = mesh.verticeArray[4];
      healthBarCoords[3] = mesh.verticeArray[6];
      mesh.verticeArray[2] = 999f;
      mesh.verticeArray[4] = 998f;      
      
      healthBarModel.setReadyState ();  
      
      shieldBarModel = new mdlModel ();
      shieldBarModel.filePath = "models/status";  
      matIndex = shieldBarModel.addNewMaterial ();      
      material = shieldBarModel.materialArray[matIndex];
      material.shaderType = shaderSetup.shaderRequest.substitution;
      material.textureNameDiffuse = "shield-bar.png";
      material.materialDiffuse[0] = material.materialDiffuse[1] = material.materialDiffuse[2] = 1.0f;
      material.suppressDepth = true;
      material.textureMipmap = false;
      
      gIndex = shieldBarModel.addRect (-(400f - leftPadding) / 512f, (352f + topPadding) / 2048f * 4f,
                                        -(272f + leftPadding) / 512f, (1696f - topPadding) / 2048f * 4f,
                                        0, 1, 1, 0, -1, false, false);
      group = shieldBarModel.groupArray[gIndex];
      mesh = shieldBarModel.meshArray[group.meshIndex];
      group.materialIndex = matIndex;
      
      halfHeight = (mesh.verticeArray[1] - mesh.verticeArray[7]) / 2f;
      // Mirrors the health bar, except that entries 0 and 2 are raised by the half difference and
      // entries 0 and 6 are overwritten after saving.
      mesh.verticeArray[0] += halfHeight;
      mesh.verticeArray[2] += halfHeight;

      shieldBarCoords[0] = mesh.verticeArray[0];
      shieldBarCoords[1] = mesh.verticeArray[2];
      shieldBarCoords[2] = mesh.verticeArray[4];
      shieldBarCoords[3] = mesh.verticeArray[6];
      mesh.verticeArray[0] = 999f;
      mesh.verticeArray[6] = 998f;
      
      shieldBarModel.setReadyState (); 

      genericBarModel = new mdlModel ();
      genericBarModel.filePath = "models/status";  
      matIndex = genericBarModel.addNewMaterial ();      
      material = genericBarModel.materialArray[matIndex];
      // Green is only the starting colour; renderStatus sets the diffuse before each use of this
      // shared model.
      material.materialDiffuse[0] = material.materialDiffuse[2] = 0.0f; material.materialDiffuse[1] = 1.0f;
      material.textureNameDiffuse = "progress-bar.png";
      material.suppressDepth = true;
      
      gIndex = genericBarModel.addRect (-1.0f, -0.5f, 0.0f, 0.5f, 0.0f, 0.0f, 1.0f, 1.0f, -1, false, false);
      genericBarModel.groupArray[gIndex].materialIndex = matIndex;      
      genericBarModel.setReadyState (); 
    }
    /// <summary>
    /// Returns false until classInit has run. The flag is cleared if any model fails, so a later
    /// call retries all four.
    /// </summary>
    public static bool classStartup() {
      if (!classIsInitialized) return false;
      if (classIsPrepared) return true;
      classIsPrepared = true;

      if (!renderer.prepareModelForRender (statusModel)) classIsPrepared = false;
      if (!renderer.prepareModelForRender (healthBarModel)) classIsPrepared = false;
      if (!renderer.prepareModelForRender (shieldBarModel)) classIsPrepared = false;
      if (!renderer.prepareModelForRender (genericBarModel)) classIsPrepared = false;

      return classIsPrepared;
    }

    /// <summary>
    /// Setting the previous values equal to the new ones means neither bar counts as having risen
    /// or dropped after a reset.
    /// </summary>
    public void reset (float health, float shield) {
      shipHealth = health;
      shipShield = shield;
      
      prevTimeHealth = 0.0f;
      prevTimeShield = 0.0f;
      
      prevHealth = shipHealth;
      prevShield = shipShield;
      
      rapidFireRemaining = 0;
      fireballRemaining = 0;
    }
    
    public void renderStatus (renderer renderEngine, float leftLoc, float topLoc, float scaleFactor) {
      camera cam = renderEngine.activeCamera;
      // The window is 3.333 time units; both the swap test and the fade use it.
      double fadeWindow = 3.333;
      
      float healthValue, prevHealthValue;
      // If the value rose within the window, the solid bar keeps the old, lower value and the
      // fading bar shows the new one, so the gain appears as a bar fading in. Otherwise the solid
      // bar shows the current value and the fading bar the previous one. For example, prevHealth
      // 0.4 and shipHealth 0.7 give a solid bar at 0.4 and a fading bar at 0.7.
      if (renderEngine.currentTime - prevTimeHealth < fadeWindow && prevHealth < shipHealth) {
        healthValue = prevHealth;
        prevHealthValue = shipHealth;
      }
      else {
        healthValue = shipHealth;
        prevHealthValue = prevHealth;
      }

      float shieldValue, prevShieldValue;
      if (renderEngine.currentTime - prevTimeShield < fadeWindow && prevShield < shipShield) {
        shieldValue = prevShield;
        prevShieldValue = shipShield;
      }
      else {
        shieldValue = shipShield;
        prevShieldValue = prevShield;
      }      
      
      cam.push();
      cam.setLoc (leftLoc, topLoc, 0);
      cam.setScale (scaleFactor, scaleFactor, 1f);
      
      statusModel.render (renderEngine);
      
      // diffAmount runs from 1 at the change down to 0 at the end of the window. A drop fades the
      // old bar out as diffAmount squared; a rise, or no change, fades in as 1 minus its fifth
      // power. One unit after a rise, diffAmount is about 0.7 and alpha is about 1 - 0.168 = 0.83.
      if (renderEngine.currentTime - prevTimeHealth < fadeWindow) {
        float diffAmount = (float) (1.0 - (renderEngine.currentTime - prevTimeHealth) / fadeWindow);
        if (prevHealth > shipHealth) healthBarModel.materialArray[0].materialAlpha = diffAmount * diffAmount;
        else healthBarModel.materialArray[0].materialAlpha = 1.0f - diffAmount * diffAmount * diffAmount * diffAmount * diffAmount;
        // Linear interpolation between the saved edges: a value of 0 gives healthBarCoords[0], and
        // 1 gives healthBarCoords[1].
        healthBarModel.shaderParameter1 = healthBarCoords[0] + (healthBarCoords[1] - healthBarCoords[0]) * prevHealthValue;
        healthBarModel.shaderParameter2 = healthBarCoords[3] + (healthBarCoords[2] - healthBarCoords[3]) * prevHealthValue;
        healthBarModel.shaderParameter3 = prevHealthValue; 
        healthBarModel.render (renderEngine);
        // Alpha is restored because the same material is used for the solid bar drawn below.
        healthBarModel.materialArray[0].materialAlpha = 1.0f;
      }
      
      if (renderEngine.currentTime - prevTimeShield < fadeWindow) {
        float diffAmount = (float) (1.0 - (renderEngine.currentTime - prevTimeShield) / fadeWindow);
        if (prevShield > shipShield) shieldBarModel.materialArray[0].materialAlpha = diffAmount * diffAmount;
        else shieldBarModel.materialArray[0].materialAlpha = 1.0f - diffAmount * diffAmount * diffAmount * diffAmount * diffAmount;
        // The shield bar interpolates from the opposite edge: a value of 0 gives
        // shieldBarCoords[1], and 1 gives shieldBarCoords[0].
        shieldBarModel.shaderParameter1 = shieldBarCoords[1] - (shieldBarCoords[1] - shieldBarCoords[0]) * prevShieldValue;
        shieldBarModel.shaderParameter2 = shieldBarCoords[2] - (shieldBarCoords[2] - shieldBarCoords[3]) * prevShieldValue;
        shieldBarModel.shaderParameter3 = prevShieldValue;
        shieldBarModel.render (renderEngine);
        shieldBarModel.materialArray[0].materialAlpha = 1.0f;
      }
      
      // The solid bars are drawn after the fading copies.
      healthBarModel.shaderParameter1 = healthBarCoords[0] + (healthBarCoords[1] - healthBarCoords[0]) * healthValue;
      healthBarModel.shaderParameter2 = healthBarCoords[3] + (healthBarCoords[2] - healthBarCoords[3]) * healthValue;
      healthBarModel.shaderParameter3 = healthValue;
      healthBarModel.render (renderEngine);
      
      shieldBarModel.shaderParameter1 = shieldBarCoords[1] - (shieldBarCoords[1] - shieldBarCoords[0]) * shieldValue;
      shieldBarModel.shaderParameter2 = shieldBarCoords[2] - (shieldBarCoords[2] - shieldBarCoords[3]) * shieldValue;
      shieldBarModel.shaderParameter3 = shieldValue;
      shieldBarModel.render (renderEngine);

      // One model serves both power-up bars, so its colour is set before each draw. Location and
      // scale apply inside the panel transform pushed above; for example, 30 remaining scales the
      // bar's height by 0.5.
      if (rapidFireRemaining > 0) {
        genericBarModel.materialArray[0].materialDiffuse[0] = 0f;
        genericBarModel.materialArray[0].materialDiffuse[1] = 1f;
        genericBarModel.materialArray[0].materialDiffuse[2] = 0f;
        cam.push ();
          cam.setLoc (0.1f, -0.9f, 0f);
          cam.setScale (0.1f, rapidFireRemaining / 60f, 1f);
          genericBarModel.render (renderEngine);
        cam.pop ();   
      }
      
      if (fireballRemaining > 0) {
        genericBarModel.materialArray[0].materialDiffuse[0] = 1f;
        genericBarModel.materialArray[0].materialDiffuse[1] = 0.35f;
        genericBarModel.materialArray[0].materialDiffuse[2] = 0f;
        cam.push ();
          cam.setLoc (0.25f, -0.9f, 0f);
          cam.setScale (0.1f, fireballRemaining / 60f, 1f);
          genericBarModel.render (renderEngine);
        cam.pop ();   
      }
      
      // Matches the push made before the panel draw.
      cam.pop ();
    }
  }
}
