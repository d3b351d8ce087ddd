/*
 * Runs short-lived visual effects: explosions drawn as camera-facing quads and expanding
 * translucent rings drawn as tori. The static models are built once by classInit and handed to the
 * renderer by classStartup, while disposeClass releases them and clears both flags so the pair can
 * run again. Each instance is armed by initiateEffect, advanced once per frame by processEffect
 * and drawn by renderEffect, which reads the timeScale and radiusCurrent that processEffect last
 * computed. Every instance draws through the same static models, so renderEffect rewrites their
 * alpha and shader parameter right before each draw.
 */
namespace app.module
{
using app.core;
using rendering.core;
using rendering.model;

class effect
{
    /// <summary>
    /// lightSpark and lightExplosion are timed by processEffect like the others, but renderEffect
    /// draws nothing for them.
    /// </summary>
    public enum effectType {none, explosion, chainExplosion, shockwave, repulse, lightSpark, lightExplosion};

    public effectType    type;
    public int           uniqueID;
    /// <summary>
    /// timeScale is the fraction of duration still remaining, running from 1 toward 0; it is
    /// refreshed only by processEffect.
    /// </summary>
    public float         duration, timeRemaining, timeScale;
    /// <summary>
    /// radiusCurrent moves linearly from radiusStart to radiusEnd as timeScale falls; scaleFactor
    /// feeds into the drawn size differently for explosions and rings (see renderEffect).
    /// </summary>
    public float         scaleFactor, radiusStart, radiusEnd, radiusCurrent;
    public float         locationX, locationY, locationZ;
    /// <summary>
    /// classIsInitialized guards model construction; classIsPrepared records that
    /// renderer.prepareModelForRender accepted every model.
    /// </summary>
    private static bool  classIsInitialized = false;
    private static bool  classIsPrepared = false;
    private static mdlModel      modelExplosion = null;
    /// <summary>
    /// Counter shared by all instances and reset to zero by classInit; each initiateEffect takes
    /// the next value.
    /// </summary>
    static int           effectUniqueID = 0;
    private static mdlModel      modelTorusRepulse = null;
    private static mdlModel      modelTorusFast = null;
    private static mdlModel      modelTorusPrimary = null;
    private static mdlModel      modelTorusSlow = null;


/// <summary>
/// A new instance stays inert with type none until initiateEffect arms it, so processEffect and
/// renderEffect skip it.
/// </summary>
public effect()
{
    // zero variables
    type = effect.effectType.none;
}

//CLASS

public static void disposeClass()
{
    // With nothing built there is nothing to release; otherwise each model is disposed and nulled,
    // then both flags drop so classInit can rebuild and classStartup must prepare again.
    if (classIsInitialized == false) {return;}
    if (modelExplosion != null) {modelExplosion.dispose(); modelExplosion = null;}
    if (modelTorusRepulse != null) {modelTorusRepulse.dispose(); modelTorusRepulse = null;}
    if (modelTorusFast != null) {modelTorusFast.dispose(); modelTorusFast = null;}
    if (modelTorusPrimary != null) {modelTorusPrimary.dispose(); modelTorusPrimary = null;}
    if (modelTorusSlow != null) {modelTorusSlow.dispose(); modelTorusSlow = null;}
    classIsInitialized = classIsPrepared = false;
}

public static void classInit()
{
    // Repeated calls are ignored until disposeClass clears the flag.
    if (classIsInitialized == true) {return;}
    classIsInitialized = true;

    // IDs restart with each rebuild, so the first effect initiated after classInit gets 1.
    effectUniqueID = 0;

    // explosion type effects
    modelExplosion = new mdlModel();
    int     explosionMaterial;
    mdlMaterial     theMaterial;

    // Explosion material is full white with no culling and depth suppressed; its alpha is
    // overwritten on every draw from timeScale.
    explosionMaterial = modelExplosion.addNewMaterial();
    theMaterial = modelExplosion.materialArray[explosionMaterial];
    theMaterial.shaderType = shaderSetup.shaderRequest.explosion;
    theMaterial.culling = mdlMaterial.cullType.noCull;
    theMaterial.materialAmbient[0] = theMaterial.materialAmbient[1] = theMaterial.materialAmbient[2] = 1.0f;
    theMaterial.materialDiffuse[0] = theMaterial.materialDiffuse[1] = theMaterial.materialDiffuse[2] = 1.0f;
    theMaterial.materialAlpha = 1.0f;
    theMaterial.suppressDepth = true;

    // A unit rectangle that renderEffect scales and turns to face the camera.
    int     rectIndex = modelExplosion.addRect3D(1.0f, 1.0f, 1.0f, -1, false);
    modelExplosion.groupArray[rectIndex].materialIndex = explosionMaterial;

    modelExplosion.setReadyState();

    // expansion type effects
    modelTorusRepulse = new mdlModel();
    int     torusMaterial, groupIndex;

    // The thinnest ring, tube 0.05, used for repulse; the next three tori differ in tube thickness
    // (0.1, 0.2, 0.15) and colour and are drawn together for shockwave.
    groupIndex = modelTorusRepulse.addTorus(1.0f, 0.05f, 36, 18, -1, false);
        torusMaterial = modelTorusRepulse.addNewMaterial();
        modelTorusRepulse.groupArray[groupIndex].materialIndex = torusMaterial;
        theMaterial = modelTorusRepulse.materialArray[torusMaterial];
        theMaterial.shaderType = shaderSetup.shaderRequest.expansion;
        theMaterial.culling = mdlMaterial.cullType.translucent;
        theMaterial.materialAmbient[0] = theMaterial.materialDiffuse[0] = 0.02f;
        theMaterial.materialAmbient[1] = theMaterial.materialDiffuse[1] = 0.06f;
        theMaterial.materialAmbient[2] = theMaterial.materialDiffuse[2] = 0.16f;
        theMaterial.materialSpecular[0] = theMaterial.materialSpecular[1] = theMaterial.materialSpecular[2] = 0.35f;
        theMaterial.materialShininess = 100.0f;
        // Half alpha is only the starting value; renderEffect replaces it from timeScale before
        // each draw.
        theMaterial.materialAlpha = 0.5f;
        theMaterial.suppressDepth = true;

    modelTorusRepulse.setReadyState();

    modelTorusFast = new mdlModel();
    groupIndex = modelTorusFast.addTorus(1.0f, 0.1f, 36, 18, -1, false);
        torusMaterial = modelTorusFast.addNewMaterial();
        modelTorusFast.groupArray[groupIndex].materialIndex = torusMaterial;
        theMaterial = modelTorusFast.materialArray[torusMaterial];
        theMaterial.shaderType = shaderSetup.shaderRequest.expansion;
        theMaterial.culling = mdlMaterial.cullType.translucent;
        theMaterial.materialAmbient[0] = theMaterial.materialDiffuse[0] = 0.06f;
        theMaterial.materialAmbient[1] = theMaterial.materialDiffuse[1] = 0.04f;
        theMaterial.materialAmbient[2] = theMaterial.materialDiffuse[2] = 0.13f;
        theMaterial.materialSpecular[0] = theMaterial.materialSpecular[1] = theMaterial.materialSpecular[2] = 0.25f;
        theMaterial.materialShininess = 60.0f;
        theMaterial.materialAlpha = 0.5f;
        theMaterial.materialReflect = -1.0f;
        theMaterial.suppressDepth = true;
    modelTorusFast.setReadyState();

    modelTorusPrimary = new mdlModel();
    groupIndex = modelTorusPrimary.addTorus(1.0f, 0.2f, 36, 18, -1, false);
        torusMaterial = modelTorusPrimary.addNewMaterial();
        modelTorusPrimary.groupArray[groupIndex].materialIndex = torusMaterial;
        theMaterial = modelTorusPrimary.materialArray[torusMaterial];
        theMaterial.shaderType = shaderSetup.shaderRequest.expansion;
        theMaterial.culling = mdlMaterial.cullType.translucent;
        theMaterial.materialAmbient[0] = theMaterial.materialDiffuse[0] = 0.08f;
        theMaterial.materialAmbient[1] = theMaterial.materialDiffuse[1] = 0.06f;
        theMaterial.materialAmbient[2] = theMaterial.materialDiffuse[2] = 0.17f;
        theMaterial.materialSpecular[0] = theMaterial.materialSpecular[1] = theMaterial.materialSpecular[2] = 0.25f;
        theMaterial.materialShininess = 60.0f;
        theMaterial.materialAlpha = 0.5f;
        theMaterial.materialReflect = -1.0f;
        theMaterial.suppressDepth = true;
    modelTorusPrimary.setReadyState();

    modelTorusSlow = new mdlModel();
    groupIndex = modelTorusSlow.addTorus(1.0f, 0.15f, 36, 18, -1, false);
        torusMaterial = modelTorusSlow.addNewMaterial();
        modelTorusSlow.groupArray[groupIndex].materialIndex = torusMaterial;
        theMaterial = modelTorusSlow.materialArray[torusMaterial];
        theMaterial.shaderType = shaderSetup.shaderRequest.expansion;
        theMaterial.culling = mdlMaterial.cullType.translucent;
        theMaterial.materialAmbient[0] = theMaterial.materialDiffuse[0] = 0.07f;
        theMaterial.materialAmbient[1] = theMaterial.materialDiffuse[1] = 0.05f;
        theMaterial.materialAmbient[2] = theMaterial.materialDiffuse[2] = 0.15f;
        theMaterial.materialSpecular[0] = theMaterial.materialSpecular[1] = theMaterial.materialSpecular[2] = 0.25f;
        theMaterial.materialShininess = 60.0f;
        theMaterial.materialAlpha = 0.5f;
        theMaterial.materialReflect = -1.0f;
        theMaterial.suppressDepth = true;
    modelTorusSlow.setReadyState();
}

public static bool classStartup()
{
    // classInit must run first, since without models there is nothing to prepare.
    if (classIsInitialized == false) {return(false);}
    if (classIsPrepared == true) {return(true);}
    // Set first and cleared by any failure; every model is still tried, and because the flag then
    // ends false, a later call retries the whole set.
    classIsPrepared = true;

    if (renderer.prepareModelForRender(modelExplosion) == false) {classIsPrepared = false;}
    if (renderer.prepareModelForRender(modelTorusRepulse) == false) {classIsPrepared = false;}
    if (renderer.prepareModelForRender(modelTorusFast) == false) {classIsPrepared = false;}
    if (renderer.prepareModelForRender(modelTorusPrimary) == false) {classIsPrepared = false;}
    if (renderer.prepareModelForRender(modelTorusSlow) == false) {classIsPrepared = false;}

    return(classIsPrepared);
}

/// <summary>
/// Arms or re-arms this instance. timeScale is not reset here, so a renderEffect before the first
/// processEffect uses whatever value the instance held before.
/// </summary>
public void initiateEffect(effect.effectType theType, float theDuration, float effectSize, float startRadius, float endRadius, float locX, float locY, float locZ)
{
    // create mew unique ID
    uniqueID = ++effectUniqueID;

    // inialize normal variables
    type = theType;
    // timeRemaining starts full, so the first processEffect yields timeScale near 1 and
    // radiusCurrent near radiusStart.
    duration = theDuration;
    timeRemaining = duration;
    scaleFactor = effectSize;
    radiusStart = startRadius;
    radiusEnd = endRadius;
    radiusCurrent = radiusStart;
    locationX = locX;
    locationY = locY;
    locationZ = locZ;
}

public void processEffect(float elapsedTime)
{
    if (type == effectType.none) {return;}

    if (timeRemaining > 0)
    {
        timeRemaining -= elapsedTime;
        // Reaching zero retires the effect, but this call still finishes computing timeScale and
        // radiusCurrent from the now non-positive remainder.
        if (timeRemaining <= 0f) {type = effectType.none;}
    }
    // Example: duration 2 and timeRemaining 0.5 give timeScale 0.25; with radiusStart 1 and
    // radiusEnd 9, radiusCurrent = (1 - 9) * 0.25 + 9 = 7.
    timeScale = timeRemaining / duration;
    radiusCurrent = (radiusStart - radiusEnd) * timeScale + radiusEnd;
}

public void renderEffect(renderer renderEngine)
{
    if ((type == effectType.none) || (type == effectType.lightSpark) || (type == effectType.lightExplosion)) {return;}

    camera    theCamera = renderEngine.activeCamera;
    float	  theScale;

    if ((type == effectType.explosion) || (type == effectType.chainExplosion))
    {
        // Explosions follow a cubic curve, so most of the size change comes early: scaleFactor 2,
        // radiusStart 1, radiusEnd 3 at timeScale 0.5 gives 2 * (1 - 3) * 0.125 + 3 = 2.5, ending
        // at radiusEnd. Rings instead use scaleFactor * timeScale, shrinking to zero.
        theScale = scaleFactor * (radiusStart - radiusEnd) * timeScale * timeScale * timeScale + radiusEnd;
    }
    else {theScale = scaleFactor * (timeScale);}
    // The location, scale and facing set below are undone by the pop after drawing, so they do not
    // carry into the next draw.
    theCamera.push();
    // X and Y are wrapped relative to the camera position; Z is used as stored.
    theCamera.setLoc(specs.wrapLocation(locationX, renderEngine.cameraLocX), specs.wrapLocation(locationY, renderEngine.cameraLocY),
        locationZ);
    theCamera.setScale(theScale, theScale, theScale);

    // Explosion quads are turned toward the camera and get no lighting setup; rings get
    // explosion-level lights for this location.
    if ((type == effectType.explosion) || (type == effectType.chainExplosion)) {theCamera.faceTheCamera();}
    else {renderEngine.activeLights.setLightsForLocation(theCamera, (int)lighting.levels.explosions);}

    if ((type == effectType.explosion) || (type == effectType.chainExplosion))
    {
        // The material is shared, so it is rewritten before each render to give each instance its
        // own fade.
        modelExplosion.materialArray[0].materialAlpha = timeScale;
        modelExplosion.render(renderEngine);
    }
    else if (type == effectType.repulse)
    {
        modelTorusRepulse.materialArray[0].materialAlpha = timeScale;
        // The shader receives the current radius over the drawn scale, minus one; radiusCurrent 3
        // at scale 2 gives 0.5.
        float   shaderProgress = radiusCurrent / theScale;
        modelTorusRepulse.shaderParameter1 = shaderProgress - 1.0f;
        modelTorusRepulse.render(renderEngine);
    }
    else
    {
        float	progress;
        float	positionFast, positionSlow;

        // Three rings spread apart: fast uses timeScale^4, primary the linear radiusCurrent, slow
        // 1 - (1 - timeScale)^2. At timeScale 0.5 these progress values are 0.0625, 0.5 and 0.75,
        // so the fast ring lies nearest radiusEnd and the slow ring nearest radiusStart.
        progress = timeScale * timeScale * timeScale * timeScale;
        positionFast = (radiusStart - radiusEnd) * progress + radiusEnd;

        progress = 1.0f - timeScale; progress = 1.0f - progress * progress;
        positionSlow = (radiusStart - radiusEnd) * progress + radiusEnd;

        // All three fade with timeScale at fixed weights, with the primary ring brightest.
        modelTorusFast.materialArray[0].materialAlpha = timeScale * 0.2f;
        modelTorusPrimary.materialArray[0].materialAlpha = timeScale * 0.8f;
        modelTorusSlow.materialArray[0].materialAlpha = timeScale * 0.4f;

        // Each ring gets its own radius-to-scale ratio minus one, as for repulse; they render in
        // the order fast, primary, slow.
        float   shaderProgress = positionFast / theScale;
        modelTorusFast.shaderParameter1 = shaderProgress - 1.0f;
        modelTorusFast.render(renderEngine);
        shaderProgress = radiusCurrent / theScale;
        modelTorusPrimary.shaderParameter1 = shaderProgress - 1.0f;
        modelTorusPrimary.render(renderEngine);
        shaderProgress = positionSlow / theScale;
        modelTorusSlow.shaderParameter1 = shaderProgress - 1.0f;
        modelTorusSlow.render(renderEngine);
    }

    // pop the camera state
    theCamera.pop();
}

}

}
