/*
 * Simulates debris particles that fly in a straight line from a start point and vanish once they
 * have covered their path. classInit builds static pools of randomised model variants (16 dust
 * clouds, 24 flakes, 16 pebbles), classStartup prepares them with the renderer, and disposeClass
 * releases them and clears the flags. initiateParticle picks a variant, size, speed, direction and
 * spin at random; processParticle advances the position each frame; renderParticle draws the
 * particle with a shared model, setting transparency or material per draw. Glass and metal flakes
 * share one model pool and differ only in which of two materials is selected when drawing.
 */
namespace app.module
{
using System;
using app.core;
using rendering.core;
using rendering.model;

class particle
{
private const double mathRadianToDegrees = (180.0 / Math.PI);
public enum    particleType {dustCloud, metalFlake, glassFlake, pebble};
/// <summary>
/// Sizes of the static variant pools; initiateParticle draws modelIndex below these.
/// </summary>
private const int numModelsDustCloud = 16;
private const int numModelsMetalFlake = 24;
private const int numModelsPebble = 16;

private static bool classIsInitialized = false;
private static bool classIsPrepared = false;
private static mdlModel[] dustCloudModels = new mdlModel[numModelsDustCloud];
private static mdlModel[] metalFlakeModels = new mdlModel[numModelsMetalFlake];
private static mdlModel[] pebbleModels = new mdlModel[numModelsPebble];

public particleType    type;
/// <summary>
/// Index into the pool for the type; glass flakes index the metal flake pool.
/// </summary>
public int             modelIndex;

/// <summary>
/// Spin durations are signed, so the sign picks the rotation direction; radiusSize is the drawn
/// scale.
/// </summary>
public float           spinDuration1, spinDuration2, radiusSize;
/// <summary>
/// speed is distance per unit time along the path; curDistance counts up toward totalDistance, the
/// length of the delta vector.
/// </summary>
public float           speed, totalDistance, curDistance;
public float	        startLocX, startLocY, startLocZ;
/// <summary>
/// The whole travel vector: the path ends at the start location plus delta.
/// </summary>
public float	        deltaLocX, deltaLocY, deltaLocZ;
public float	        curLocX, curLocY, curLocZ;

public bool            active;

/// <summary>
/// Degrees per unit time, 360 / spinDuration, or 0 when that duration is 0, as on a dust cloud's
/// second axis.
/// </summary>
private double         spin360_1, spin360_2;

public particle()
{
    active = false;
}

private static double mathGetAngle(double deltaX, double deltaY)
{
    return(Math.Atan2(deltaY, deltaX) * mathRadianToDegrees);
}

public static void disposeClass()
{
    // Releases every built variant, tolerating empty slots, then drops both flags so classInit can
    // rebuild.
    if (classIsInitialized == false) {return;}
    for (int loop = 0; loop < numModelsDustCloud; loop++)
        {if (dustCloudModels[loop] != null) {dustCloudModels[loop].dispose(); dustCloudModels[loop] = null;}}
    for (int loop = 0; loop < numModelsMetalFlake; loop++)
        {if (metalFlakeModels[loop] != null) {metalFlakeModels[loop].dispose(); metalFlakeModels[loop] = null;}}
    for (int loop = 0; loop < numModelsPebble; loop++)
        {if (pebbleModels[loop] != null) {pebbleModels[loop].dispose(); pebbleModels[loop] = null;}}
    classIsInitialized = classIsPrepared = false;
}

public static void classInit()
{
    if (classIsInitialized == true) {return;}
    // must initialize all of the static things
    for (int loop = 0; loop < numModelsDustCloud; loop++) {dustCloudModels[loop] = null;}
    // Slots start empty, so disposeClass can skip any that were never built.
    for (int loop = 0; loop < numModelsMetalFlake; loop++) {metalFlakeModels[loop] = null;}
    for (int loop = 0; loop < numModelsPebble; loop++) {pebbleModels[loop] = null;}

    // check these off
    classIsInitialized = true;


    mdlGroup      theGroup;
    mdlMesh		  theMesh;
    mdlMaterial	  theMaterial;
    int			  groupIndex, materialIndex;


    // build the dust cloud models
    for (int outerLoop = 0; outerLoop < numModelsDustCloud; outerLoop++)
    {
        // set the faces to always face the camera
        dustCloudModels[outerLoop] = new mdlModel();

        // root the image files in a specific location
        dustCloudModels[outerLoop].filePath = "models/particles";

        groupIndex = dustCloudModels[outerLoop].addRect3D(1.0f, 1.0f, 0.25f, -1, true);
        theGroup = dustCloudModels[outerLoop].groupArray[groupIndex];
        theMesh = dustCloudModels[outerLoop].meshArray[theGroup.meshIndex];
        // Copies the vertex coordinates into the normals, entry for entry.
        for (int loop = 0; loop < theMesh.numNormals; loop++) {theMesh.normalArray[loop] = theMesh.verticeArray[loop];}

        materialIndex = dustCloudModels[outerLoop].addNewMaterial();
        theGroup.materialIndex = materialIndex;
        theMaterial = dustCloudModels[outerLoop].materialArray[materialIndex];
        theMaterial.textureNameDiffuse = "dust-clouds.png";
        theMaterial.materialAmbient[0] = theMaterial.materialAmbient[1] = theMaterial.materialAmbient[2] = 0.3f;
        theMaterial.materialDiffuse[0] = theMaterial.materialDiffuse[1] = theMaterial.materialDiffuse[2] = 0.5f;
        theMaterial.culling = mdlMaterial.cullType.noCull;
        theMaterial.suppressDepth = true;

        // now, set the proper texture coordinates
        double      spacing = outerLoop % 4 * 0.25;
        // Picks one of 16 offsets on a quarter-step grid, column outerLoop % 4 and row outerLoop /
        // 4; variant 6 gets u offset 0.5 and v offset 0.25, and variants 0 to 15 cover every pair
        // from 0 to 0.75.
        double      spacing2 = (outerLoop / 4) * 0.25;
        // Coordinates are stored as u,v pairs, hence the stride of 2.
        for (int innerLoop = 0; innerLoop < theMesh.numTexCoords; innerLoop += 2)
        {
            theMesh.texCoordArray[innerLoop] += (float)spacing;
            theMesh.texCoordArray[innerLoop + 1] += (float)spacing2;
        }

        // set the model to ready
        dustCloudModels[outerLoop].setReadyState();
    }


    // build the metal flake models
    for (int outerLoop = 0; outerLoop < numModelsMetalFlake; outerLoop++)
    {
        // set the faces to always face the camera
        metalFlakeModels[outerLoop] = new mdlModel();
        // A flat rectangle with zero depth, later reshaped by random vertex shifts.
        groupIndex = metalFlakeModels[outerLoop].addRect3D(1.0f, 1.0f, 0.0f, -1, true);
        theGroup = metalFlakeModels[outerLoop].groupArray[groupIndex];
        theMesh = metalFlakeModels[outerLoop].meshArray[theGroup.meshIndex];

        // Material 0 is a grey, shiny metal and is the one assigned to the group here.
        materialIndex = metalFlakeModels[outerLoop].addNewMaterial();
        theGroup.materialIndex = materialIndex;
        theMaterial = metalFlakeModels[outerLoop].materialArray[materialIndex];
        theMaterial.materialAmbient[0] = theMaterial.materialAmbient[1] = theMaterial.materialAmbient[2] = 0.2f;
        theMaterial.materialDiffuse[0] = theMaterial.materialDiffuse[1] = theMaterial.materialDiffuse[2] = 0.2f;
        theMaterial.materialSpecular[0] = theMaterial.materialSpecular[1] = theMaterial.materialSpecular[2] = 0.6f;
        theMaterial.materialShininess = 100.0f;
        theMaterial.culling = mdlMaterial.cullType.noCull;
        theMaterial.suppressDepth = true;

        // Material 1 is a half-transparent bluish one left unassigned; renderParticle switches the
        // group to it for glass flakes.
        materialIndex = metalFlakeModels[outerLoop].addNewMaterial();
        theMaterial = metalFlakeModels[outerLoop].materialArray[materialIndex];
        theMaterial.materialAmbient[0] = theMaterial.materialDiffuse[0] = 0.20f;
        theMaterial.materialAmbient[1] = theMaterial.materialDiffuse[1] = 0.30f;
        theMaterial.materialAmbient[2] = theMaterial.materialDiffuse[2] = 0.40f;
        theMaterial.materialSpecular[0] = theMaterial.materialSpecular[1] = theMaterial.materialSpecular[2] = 0.65f;
        theMaterial.materialShininess = 60.0f;
        theMaterial.materialAlpha = 0.5f;
        theMaterial.culling = mdlMaterial.cullType.noCull;
        theMaterial.suppressDepth = true;

        // create some variation in the flakes, so that they're not all alike.
        for (int innerLoop = 0; innerLoop < theMesh.numVertices; innerLoop += 3)
        {
            // Vertices are x,y,z triples and only x and y move, by randomFloat() * 1.6 - 0.8 (a
            // value of 0.25 shifts a coordinate by -0.4), so each flake stays flat but gets its
            // own outline.
            theMesh.verticeArray[innerLoop] += renderer.randomFloat() * 1.6f - 0.8f;
            theMesh.verticeArray[innerLoop + 1] += renderer.randomFloat() * 1.6f - 0.8f;
        }

        // set the model to ready
        metalFlakeModels[outerLoop].setReadyState();
    }

    // build the pebble models
    for (int outerLoop = 0; outerLoop < numModelsPebble; outerLoop++)
    {
        // Each pebble starts from its own icosphere with its own jitter; z moves up to twice as
        // far as x and y (randomFloat() * 0.8 - 0.4 versus * 0.4 - 0.2).
        icosphere     sphere = new icosphere(0);
        for (int innerLoop = 0; innerLoop < sphere.sphereNumVertices; innerLoop += 3)
        {
            sphere.sphereVertices[innerLoop] += renderer.randomFloat() * 0.4f - 0.2f;
            sphere.sphereVertices[innerLoop + 1] += renderer.randomFloat() * 0.4f - 0.2f;
            sphere.sphereVertices[innerLoop + 2] += renderer.randomFloat() * 0.8f - 0.4f;
        }
        sphere.createTexCoords(false);

        pebbleModels[outerLoop] = new mdlModel();
        pebbleModels[outerLoop].filePath = "models/particles";
        groupIndex = pebbleModels[outerLoop].addIcosphere(sphere, 1, -1);
        theGroup = pebbleModels[outerLoop].groupArray[groupIndex];

        materialIndex = pebbleModels[outerLoop].addNewMaterial();
        theGroup.materialIndex = materialIndex;
        theMaterial = pebbleModels[outerLoop].materialArray[materialIndex];
        theMaterial.textureNameDiffuse = "pebble.jpg";
        theMaterial.materialAmbient[0] = theMaterial.materialAmbient[1] = theMaterial.materialAmbient[2] = 1.0f;
        theMaterial.materialDiffuse[0] = theMaterial.materialDiffuse[1] = theMaterial.materialDiffuse[2] = 1.0f;
        theMaterial.materialSpecular[0] = theMaterial.materialSpecular[1] = theMaterial.materialSpecular[2] = 0.1f;
        theMaterial.materialShininess = 20.0f;

        // because it is difficult to know otherwise
        pebbleModels[outerLoop].makeUniqueVertices(false);
        // Normals are rebuilt from the jittered geometry after the vertices are made unique.
        pebbleModels[outerLoop].createNewNormals(0.0f);

        // set the model to ready
        pebbleModels[outerLoop].setReadyState();
    }
}

public static bool classStartup()
{
    if (classIsInitialized == false) {return(false);}
    if (classIsPrepared == true) {return(true);}
    // Set first and cleared by any failure; every model is still tried, and a false result lets a
    // later call retry them all.
    classIsPrepared = true;
    for (int loop = 0; loop < numModelsDustCloud; loop++)
        {if (renderer.prepareModelForRender(dustCloudModels[loop]) == false) {classIsPrepared = false;}}
    for (int loop = 0; loop < numModelsMetalFlake; loop++)
        {if (renderer.prepareModelForRender(metalFlakeModels[loop]) == false) {classIsPrepared = false;}}
    for (int loop = 0; loop < numModelsPebble; loop++)
        {if (renderer.prepareModelForRender(pebbleModels[loop]) == false) {classIsPrepared = false;}}
    return(classIsPrepared);
}

/// <summary>
/// Resets this instance for a new flight; radius scales drawn size, speed and travel distance
/// together.
/// </summary>
public void initiateParticle(particleType theType, float radius, float locX, float locY, float locZ)
{
    active = true;
    type = theType;
    startLocX = curLocX = locX;
    startLocY = curLocY = locY;
    startLocZ = curLocZ = locZ;

    // glassFlake shares the metal flake pool.
    if ((type == particleType.metalFlake) || (type == particleType.glassFlake)) {modelIndex = renderer.randomInt(numModelsMetalFlake);}
        else if (type == particleType.pebble) {modelIndex = renderer.randomInt(numModelsPebble);}
        else {modelIndex = renderer.randomInt(numModelsDustCloud);}

    // Example with randomFloat 0.5 and radius 10: flakes get 0.16, pebbles 0.4, dust clouds 6.
    if ((type == particleType.metalFlake) || (type == particleType.glassFlake))
        {radiusSize = (renderer.randomFloat() * 0.012f + 0.010f) * radius;}
    else if (type == particleType.pebble) {radiusSize = (renderer.randomFloat() * 0.040f + 0.020f) * radius;}
        else {radiusSize = (renderer.randomFloat() * 0.4f + 0.4f) * radius;}

    // Base speed is 0.6 * radius, then varied by randomFloat() * 0.4 - 0.2 of itself; radius 10
    // with randomFloat 0.75 gives 6 + 0.1 * 6 = 6.6.
    speed = radius * 0.6f;
    speed += (renderer.randomFloat() * 0.4f - 0.2f) * speed;

    // because I set random to return non-zero values only
    deltaLocX = renderer.randomFloat() * 1.50f - 0.75f;
    deltaLocY = renderer.randomFloat() * 1.50f - 0.75f;
    deltaLocZ = renderer.randomFloat() * 1.50f - 0.75f;
    // Each axis is pushed 0.25 further from zero while keeping its sign: randomFloat 0.5 gives 0
    // and then 0.25, randomFloat 0.1 gives -0.6 and then -0.85, both before scaling by radius.
    deltaLocX += (deltaLocX < 0.0f ? -0.25f : 0.25f);
    deltaLocY += (deltaLocY < 0.0f ? -0.25f : 0.25f);
    deltaLocZ += (deltaLocZ < 0.0f ? -0.25f : 0.25f);
    deltaLocX *= radius;
    deltaLocY *= radius;
    deltaLocZ *= radius;

    if ((type == particleType.metalFlake) || (type == particleType.glassFlake))
    {
        // Flake spin durations are pushed 0.5 away from zero in the same way, so each has a random
        // sign and a nonzero size.
        spinDuration1 = renderer.randomFloat() * 6.0f - 3.0f;
        spinDuration1 += spinDuration1 < 0.0f ? -0.5f : 0.5f;
        spinDuration2 = renderer.randomFloat() * 6.0f - 3.0f;
        spinDuration2 += spinDuration2 < 0.0f ? -0.5f : 0.5f;
    }
    else if (type == particleType.pebble)
    {
        // Pebbles use a wider range with a 0.7 push.
        spinDuration1 = renderer.randomFloat() * 14.0f - 7.0f;
        spinDuration1 += spinDuration1 < 0.0f ? -0.7f : 0.7f;
        spinDuration2 = renderer.randomFloat() * 14.0f - 7.0f;
        spinDuration2 += spinDuration2 < 0.0f ? -0.7f : 0.7f;
    }
    else
    {
        // Dust spins about one axis only; spinDuration2 of 0 makes spin360_2 0.
        spinDuration1 = renderer.randomFloat() * 28.0f - 14.0f;
        spinDuration1 += spinDuration1 < 0.0f ? -2.0f : 2.0f;
        spinDuration2 = 0.0f;
    }
    // A spinDuration1 of -4 gives spin360_1 = -90.
    spin360_1 = (spinDuration1 != 0.0f ? 360.0 / spinDuration1 : 0.0);
    spin360_2 = (spinDuration2 != 0.0f ? 360.0 / spinDuration2 : 0.0);

    // Straight-line length of delta; processParticle ends the flight once curDistance exceeds it.
    totalDistance = (float)Math.Sqrt((double)(deltaLocX * deltaLocX + deltaLocY * deltaLocY + deltaLocZ * deltaLocZ));
    curDistance = 0.0f;
}

public void processParticle(float elapsedTime)
{
    if (active == false) {return;}
    // Speed 6 over an elapsedTime of 0.5 adds 3; once the total passes totalDistance the particle
    // switches off without moving.
    curDistance += speed * elapsedTime;
    if (curDistance > totalDistance) {active = false; return;}

    float     scale;

    // Fraction of the path covered: curDistance 3 of totalDistance 12 places the particle a
    // quarter of the way along delta.
    scale = curDistance / totalDistance;
    curLocX = deltaLocX * scale + startLocX;
    curLocY = deltaLocY * scale + startLocY;
    curLocZ = deltaLocZ * scale + startLocZ;

    // Only X and Y wrap; Z stays as computed.
    curLocX = specs.wrapLocation(curLocX);
    curLocY = specs.wrapLocation(curLocY);
}

public void renderParticle(renderer renderEngine, bool setLighting)
{
    // if the particle is not active, no need to render;
    if (active == false) {return;}

    camera    theCamera = renderEngine.activeCamera;
    float	theLocX, theLocY;
    float	scale;

    // get the wrap location for drawing
    theLocX = specs.wrapLocation(curLocX, renderEngine.cameraLocX);
    // Drawing uses camera-relative wrapped coordinates, while curLocX and curLocY keep their
    // stored values.
    theLocY = specs.wrapLocation(curLocY, renderEngine.cameraLocY);

    // set up the camera for rendering
    theCamera.push();
    // Pebble scale falls linearly, so halfway along its path a pebble is drawn at half radiusSize.
    // Location, scale and rotation set here are undone by the pop after drawing.
    theCamera.setLoc(theLocX, theLocY, curLocZ);

    // pebbles shrink over time
    if (type == particleType.pebble) {scale = radiusSize * (1.0f - curDistance / totalDistance); theCamera.setScale(scale, scale, scale);}
        else {theCamera.setScale(radiusSize, radiusSize, radiusSize);}

    // set the camera angle
    if (type == particleType.dustCloud) {theCamera.faceTheCamera(); theCamera.setAngle(renderEngine.timingAngle(spinDuration1, spin360_1), 0.0, 0.0, 1.0);}
        else {theCamera.setAngle(renderEngine.timingAngle(spinDuration1, spin360_1), 1.0, 0.0, 0.0);
        // Flakes and pebbles tumble about X and then Y, each at its own rate.
        theCamera.setAngle(renderEngine.timingAngle(spinDuration2, spin360_2), 0.0, 1.0, 0.0);}

    // setup the lights
    if (setLighting == true) {renderEngine.activeLights.setLightsForLocation(theCamera, (int)lighting.levels.explosions);}

    // display the correct model
    if (type == particleType.dustCloud)
    {
        // Dust fades linearly along its path, to alpha 0.75 a quarter of the way. The material is
        // shared, so it is set on every draw to give each particle its own fade.
        dustCloudModels[modelIndex].materialArray[0].materialAlpha = 1.0f - curDistance / totalDistance;
        dustCloudModels[modelIndex].render(renderEngine);
    }
    else if (type == particleType.pebble)
    {
        pebbleModels[modelIndex].render(renderEngine);
    }
    else
    {
        // The flake models are shared, so the material is chosen again on every draw: 1 for glass,
        // 0 for metal.
        if (type == particleType.glassFlake) {metalFlakeModels[modelIndex].groupArray[0].materialIndex = 1;}
            else {metalFlakeModels[modelIndex].groupArray[0].materialIndex = 0;}
        metalFlakeModels[modelIndex].render(renderEngine);
    }

    // pop the camera state
    theCamera.pop();
}

}

}
