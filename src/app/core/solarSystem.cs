/*
 * Draws a sun and six textured planets from two static models shared by every instance. classInit
 * builds the models' data and must run before classStartup, which passes both models to the
 * renderer. renderSolarSystem computes each body's position as a fixed fraction of univScale,
 * shifts it by the instance offsets and passes it through specs.wrapUniverse relative to the
 * camera. It then reuses the one planet model for every planet by switching the sphere group's
 * material. The Saturn ring group stays disabled except during Saturn's own draw.
 */
using rendering.core;
using rendering.model;

namespace app.core {  
  class solarSystem {
    
    /// <summary>
    /// Guards classInit so the shared models are built at most once; classIsPrepared does the same
    /// for classStartup.
    /// </summary>
    static bool classIsInitialized = false;
    static bool classIsPrepared = false;
    /// <summary>
    /// Static and shared by all instances. The render code treats planetModel group 0 as the sphere
    /// and group 1 as the rings.
    /// </summary>
    static mdlModel sunModel;
    static mdlModel planetModel;
    
    /// <summary>
    /// Per-instance shift subtracted from every body's base position before wrapping; the
    /// constructor sets both to zero.
    /// </summary>
    public float offsetX, offsetY;

    public solarSystem () {
      
      offsetX = offsetY = 0.0f;
    }
    
    /// <summary>
    /// Fills in the shared models' data only; nothing goes to the renderer until classStartup. The
    /// flag is set before building, so a repeat call returns at once.
    /// </summary>
    public static void classInit() {
      if (classIsInitialized) return;
      classIsInitialized = true;
      
      rendering.model.mdlMaterial material;
      int materialI, groupI;
      
      sunModel = new mdlModel ();
      sunModel.filePath = "models/planets";
      materialI = sunModel.addNewMaterial ();
      material = sunModel.materialArray[materialI];
      material.textureNameDiffuse = "sun.png";
      material.culling = mdlMaterial.cullType.noCull;
      material.materialDiffuse[0] = material.materialDiffuse[1] = material.materialDiffuse[2] = 1f;
      // Culling is off so the flat quad is drawn from either side.
      material.suppressDepth = true;
      groupI = sunModel.addRect3D (1f, 1f, 1f, -1, false);
      sunModel.groupArray[groupI].materialIndex = materialI;      
      sunModel.setReadyState (); 
      
      planetModel = new mdlModel ();
      // The sphere group's material is not set here; renderSolarSystem assigns it before each
      // planet draw.
      groupI = planetModel.addIcosphere (3, 1, -1, true, false);
      planetModel.filePath = "models/planets";
      // Materials are added in the order earth, mercury, venus, mars, jupiter, saturn, and the
      // render code selects them by the indices 0 to 5 in that same order, so the order must not
      // change.
      materialI = planetModel.addNewMaterial ();
      material = planetModel.materialArray[materialI];
      material.textureNameDiffuse = "earth.jpg";
      material.materialSpecular[0] = material.materialSpecular[1] = material.materialSpecular[2] = 0.2f;
      material.materialShininess = 20;
      materialI = planetModel.addNewMaterial ();
      material = planetModel.materialArray[materialI];
      material.textureNameDiffuse = "mercury.jpg";
      material.materialSpecular[0] = material.materialSpecular[1] = material.materialSpecular[2] = 0.2f;
      material.materialShininess = 10;      
      materialI = planetModel.addNewMaterial ();
      material = planetModel.materialArray[materialI];
      material.textureNameDiffuse = "venus.jpg";
      material.materialSpecular[0] = material.materialSpecular[1] = material.materialSpecular[2] = 0.2f;
      material.materialShininess = 20;      
      materialI = planetModel.addNewMaterial ();
      material = planetModel.materialArray[materialI];
      material.textureNameDiffuse = "mars.jpg";
      material.materialSpecular[0] = material.materialSpecular[1] = material.materialSpecular[2] = 0.15f;
      material.materialShininess = 20;      
      materialI = planetModel.addNewMaterial ();
      material = planetModel.materialArray[materialI];
      material.textureNameDiffuse = "jupiter.jpg";
      material.materialSpecular[0] = material.materialSpecular[1] = material.materialSpecular[2] = 0.25f;
      material.materialShininess = 20;      
      materialI = planetModel.addNewMaterial ();
      material = planetModel.materialArray[materialI];
      material.textureNameDiffuse = "saturn.jpg";
      material.materialSpecular[0] = material.materialSpecular[1] = material.materialSpecular[2] = 0.2f;
      material.materialShininess = 20;      
      groupI = planetModel.addRect3D (2f, 2f, 1f, -1, true);
      rendering.model.mdlMesh tempMesh = planetModel.meshArray[planetModel.groupArray[groupI].meshIndex];
      // Overwrites the last 12 entries of the ring mesh's normal array with the last 12 entries of
      // its vertex array, so those normals take the same values as the matching positions.
      for (int i=0; i<12; i++) tempMesh.normalArray[tempMesh.numNormals - i - 1] = tempMesh.verticeArray[tempMesh.numVertices - i - 1];
      // Disabled by default so every planet but Saturn draws without rings; renderSolarSystem
      // enables it only around Saturn's draw.
      planetModel.groupArray[groupI].disabled = true;
      materialI = planetModel.addNewMaterial ();
      planetModel.groupArray[groupI].materialIndex = materialI;
      material = planetModel.materialArray[materialI];
      material.textureNameDiffuse = "saturn-rings.png";
      material.materialSpecular[0] = material.materialSpecular[1] = material.materialSpecular[2] = 0.3f;
      material.materialShininess = 80;
      material.culling = mdlMaterial.cullType.noCull;
      // Runs after the ring material is added, so all seven planet materials, rings included, get
      // ambient 0.3 and full white diffuse; the sun model is not touched.
      for (int i=0; i<planetModel.numMaterials; i++) {
        material = planetModel.materialArray[i];
        material.materialAmbient[0] = material.materialAmbient[1] = material.materialAmbient[2] = 0.3f;
        material.materialDiffuse[0] = material.materialDiffuse[1] = material.materialDiffuse[2] = 1f;
      }
      planetModel.setReadyState (); 
    }
    /// <summary>
    /// Returns false until classInit has run. The prepared flag is set first and cleared if either
    /// model fails, so a later call retries. Both models are attempted even when the first one
    /// fails.
    /// </summary>
    public static bool classStartup() {
      if (!classIsInitialized) return false;
      if (classIsPrepared) return true;
      classIsPrepared = true;

      if (!renderer.prepareModelForRender (sunModel)) classIsPrepared = false;
      if (!renderer.prepareModelForRender (planetModel)) classIsPrepared = false;
      
      return classIsPrepared;
    }

    /// <summary>
    /// The sun is drawn without a visibility test, while each planet is skipped when
    /// cam.boundsAreVisible rejects it. Every draw is bracketed by cam.push and cam.pop, so its
    /// location, scale and rotations do not carry into the next draw.
    /// </summary>
    public void renderSolarSystem (renderer renderEngine, double cameraAngleX, float universeX, float universeY) {
      const float univScale = 12000f;
      camera cam = renderEngine.activeCamera;
      lighting lights = renderEngine.activeLights;
      
      // One spin angle is shared by all planets and applied about their Z axis after the tilts.
      double planetAngle = renderEngine.timingAngle (60.0, 6.0);

      cam.push ();
      
      // The camera location is passed relative to universeX/Y, and universeX/Y is added back, so
      // the result is an absolute position. The sun's base point is (12000 - offsetX, -12000 -
      // offsetY).
      float locX = specs.wrapUniverse (univScale - offsetX, renderEngine.cameraLocX - universeX) + universeX, 
      locY = specs.wrapUniverse (-univScale - offsetY, renderEngine.cameraLocY - universeY) + universeY, 
      locZ = specs.sunLocZ;
      
      cam.setLoc (locX, locY, locZ);
      cam.setScale (specs.sunSize, specs.sunSize, specs.sunSize);
      // The sun quad is turned toward the camera instead of being rotated like the planets, and no
      // lights are set for it.
      cam.faceTheCamera ();
      sunModel.render (renderEngine);
      cam.pop (); 

      // Earth's base point is 12000 / 6 = 2000, giving (2000 - offsetX, -2000 - offsetY).
      locX = specs.wrapUniverse (univScale / 6 - offsetX, renderEngine.cameraLocX - universeX) + universeX; 
      locY = specs.wrapUniverse (-univScale / 6 - offsetY, renderEngine.cameraLocY - universeY) + universeY; 
      locZ = -400;

      if (cam.boundsAreVisible (locX, locY, locZ, specs.planetSizeEarth, specs.planetSizeEarth)) {
        cam.push ();
        cam.setLoc (locX, locY, locZ);
        cam.setScale (specs.planetSizeEarth, specs.planetSizeEarth, specs.planetSizeEarth);
        // Rotations apply in this order: a tilt about X that follows cameraAngleX, a fixed lean of
        // 15 about Y, then the shared spin about Z.
        cam.setAngle (-80f - cameraAngleX, 1f, 0f, 0f);
        cam.setAngle (15f, 0f, 1f, 0f);
        cam.setAngle (planetAngle, 0f, 0f, 1f); 
        // Lights are chosen with the camera already positioned for this planet, before the model
        // is drawn.
        lights.setLightsForLocation (cam, specs.maxLights);
        // Selects the earth material on the shared sphere group. Every planet block sets this
        // before rendering because the value stays in the static model.
        planetModel.groupArray[0].materialIndex = 0;
        planetModel.render (renderEngine);
        cam.pop (); 
      }

      // Mercury's base point is 12000 * 5 / 8 = 7500 and -12000 * 5 / 12 = -5000.
      locX = specs.wrapUniverse (univScale * 5 / 8 - offsetX, renderEngine.cameraLocX - universeX) + universeX; 
      locY = specs.wrapUniverse (-univScale * 5 / 12 - offsetY, renderEngine.cameraLocY - universeY) + universeY; 
      locZ = -350;

      if (cam.boundsAreVisible (locX, locY, locZ, specs.planetSizeMercury, specs.planetSizeMercury)) {
        cam.push ();
        cam.setLoc (locX, locY, locZ);
        cam.setScale (specs.planetSizeMercury, specs.planetSizeMercury, specs.planetSizeMercury);
        cam.setAngle (-80f - cameraAngleX, 1f, 0f, 0f);
        cam.setAngle (15f, 0f, 1f, 0f);
        cam.setAngle (planetAngle, 0f, 0f, 1f); 
        lights.setLightsForLocation (cam, specs.maxLights);
        planetModel.groupArray[0].materialIndex = 1;
        planetModel.render (renderEngine);
        cam.pop (); 
      }

      locX = specs.wrapUniverse (univScale * 23 / 48 - offsetX, renderEngine.cameraLocX - universeX) + universeX; 
      locY = specs.wrapUniverse (-univScale * 5 / 48 - offsetY, renderEngine.cameraLocY - universeY) + universeY; 
      locZ = -395;

      if (cam.boundsAreVisible (locX, locY, locZ, specs.planetSizeVenus, specs.planetSizeVenus)) {
        cam.push ();
        cam.setLoc (locX, locY, locZ);
        cam.setScale (specs.planetSizeVenus, specs.planetSizeVenus, specs.planetSizeVenus);
        cam.setAngle (-80f - cameraAngleX, 1f, 0f, 0f);
        cam.setAngle (15f, 0f, 1f, 0f);
        cam.setAngle (planetAngle, 0f, 0f, 1f); 
        lights.setLightsForLocation (cam, specs.maxLights);
        planetModel.groupArray[0].materialIndex = 2;
        planetModel.render (renderEngine);
        cam.pop (); 
      }

      // Mars has a base X of zero, so only offsetX shifts it horizontally.
      locX = specs.wrapUniverse (-offsetX, renderEngine.cameraLocX - universeX) + universeX; 
      locY = specs.wrapUniverse (univScale * 7 / 48 - offsetY, renderEngine.cameraLocY - universeY) + universeY; 
      locZ = -370;

      if (cam.boundsAreVisible (locX, locY, locZ, specs.planetSizeMars, specs.planetSizeMars)) {
        cam.push ();
        cam.setLoc (locX, locY, locZ);
        cam.setScale (specs.planetSizeMars, specs.planetSizeMars, specs.planetSizeMars);
        cam.setAngle (-80f - cameraAngleX, 1f, 0f, 0f);
        cam.setAngle (15f, 0f, 1f, 0f);
        cam.setAngle (planetAngle, 0f, 0f, 1f); 
        lights.setLightsForLocation (cam, specs.maxLights);
        planetModel.groupArray[0].materialIndex = 3;
        planetModel.render (renderEngine);
        cam.pop ();
      }      

      locX = specs.wrapUniverse (-univScale * 5 / 12 - offsetX, renderEngine.cameraLocX - universeX) + universeX; 
      locY = specs.wrapUniverse (-univScale * 13 / 48 - offsetY, renderEngine.cameraLocY - universeY) + universeY; 
      locZ = -800;
      
      if (cam.boundsAreVisible (locX, locY, locZ, specs.planetSizeJupiter, specs.planetSizeJupiter)) {
        cam.push ();
        cam.setLoc (locX, locY, locZ);
        cam.setScale (specs.planetSizeJupiter, specs.planetSizeJupiter, specs.planetSizeJupiter);
        cam.setAngle (-80f - cameraAngleX, 1f, 0f, 0f);
        cam.setAngle (15f, 0f, 1f, 0f);
        cam.setAngle (planetAngle, 0f, 0f, 1f);
        lights.setLightsForLocation (cam, specs.maxLights);
        planetModel.groupArray[0].materialIndex = 4;
        planetModel.render (renderEngine);
        cam.pop ();
      }

      locX = specs.wrapUniverse (-univScale * 13 / 24 - offsetX, renderEngine.cameraLocX - universeX) + universeX; 
      locY = specs.wrapUniverse (univScale * 23 / 48 - offsetY, renderEngine.cameraLocY - universeY) + universeY; 
      locZ = -600;
      
      // Saturn's visibility test passes 600 as the first extent and planetSizeSaturn as the
      // second. Its Y lean below is 25 instead of 15.
      if (cam.boundsAreVisible (locX, locY, locZ, 600, specs.planetSizeSaturn)) {
        cam.push ();
        cam.setLoc (locX, locY, locZ);
        cam.setScale (specs.planetSizeSaturn, specs.planetSizeSaturn, specs.planetSizeSaturn);
        cam.setAngle (-80f - cameraAngleX, 1f, 0f, 0f);
        cam.setAngle (25f, 0f, 1f, 0f);
        cam.setAngle (planetAngle, 0f, 0f, 1f);
        lights.setLightsForLocation (cam, specs.maxLights);
        planetModel.groupArray[0].materialIndex = 5;
        // The ring group is enabled only for this draw and disabled straight after, which restores
        // the state every other planet relies on.
        planetModel.groupArray[1].disabled = false;
        planetModel.render (renderEngine);
        planetModel.groupArray[1].disabled = true;
        cam.pop ();
      }

    }
  }
}
