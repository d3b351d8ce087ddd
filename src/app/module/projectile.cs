/*
 * Moves and draws projectiles: lasers rendered as a stretched, tinted rod and fireballs as a trail
 * of camera-facing sprites. The static models are built once by classInit, which the constructor
 * also calls, and classStartup prepares them with the renderer. initiateProjectile turns a start
 * point, target and speed into a constant velocity and a lifetime, processProjectile moves the
 * projectile until that lifetime runs out, and renderProjectile draws it at its current position.
 * getLightDiffuse and getLightSpecular hand out the static light colours for each type.
 */
namespace app.module
{
using System;
using app.core;
using rendering.core;
using rendering.model;

class projectile
{
    private const double mathRadianToDegrees = (180.0 / Math.PI);
    public enum projectileType {laserGreen, laserRed, fireball};

    // lighting
    private static float[]       lightGreenDiffuse = new float[] {0.0f, 0.1f, 0.0f};
    private static float[]       lightGreenSpecular = new float[] {0.1f, 0.2f, 0.1f};
    private static float[]       lightRedDiffuse = new float[] {0.1f, 0.0f, 0.0f};
    private static float[]       lightRedSpecular = new float[] {0.2f, 0.1f, 0.1f};
    private static float[]       lightFireballDiffuse = new float[] {0.1f, 0.05f, 0.0f};
    private static float[]       lightFireballSpecular = new float[] {0.2f, 0.15f, 0.1f};

    // class
    private static bool          classIsInitialized = false;
    private static bool          classIsPrepared = false;
    private static mdlModel      laserModel = null;
    private static mdlModel      fireballModel = null;

    public projectileType    type;
    /// <summary>
    /// itemOwner and lightingIndex are only stored here, for code outside this class.
    /// </summary>
    public int               itemOwner;
    public int               lightingIndex;
    public float             duration, timeRemaining;
    /// <summary>
    /// Heading in degrees in the XY plane, from mathGetAngle; rotates the drawn model about Z.
    /// </summary>
    public double            angle;
    public float             velocityX, velocityY, velocityZ;
    public float             curLocX, curLocY, curLocZ;
    /// <summary>
    /// Offset from the head back along the path, set only for fireballs.
    /// </summary>
    public float             trailX, trailY, trailZ;

    public bool              active;


public projectile()
{
    // Building any projectile ensures the shared models exist; later calls return at once.
    classInit();

    // zero out variables
    active = false;
}

private static double mathGetAngle(double deltaX, double deltaY)
{
    // Result is in degrees from -180 to 180; (3, 4) gives about 53.13.
    return(Math.Atan2(deltaY, deltaX) * mathRadianToDegrees);
}

public static void classInit()
{
    if (classIsInitialized == true) {return;}

    classIsInitialized = true;

    laserModel = new mdlModel();
    int     stickMaterial, stickIndex;
    mdlMaterial     theMaterial;

    stickMaterial = laserModel.addNewMaterial();
    theMaterial = laserModel.materialArray[stickMaterial];
    theMaterial.shaderType = shaderSetup.shaderRequest.laser;
    theMaterial.materialDiffuse[0] = 0.0f;
    theMaterial.materialDiffuse[1] = 1.0f;
    theMaterial.materialDiffuse[2] = 0.0f;
    theMaterial.materialAlpha = 1.0f;
    theMaterial.suppressDepth = true;

    // The icosphere is stretched 8 times longer along X than along Y and Z, making a rod that
    // angle then turns toward the heading.
    stickIndex = laserModel.addIcosphere(1, 1, -1, false, false);
    laserModel.scale(1.0f, 0.125f, 0.125f, false);
    laserModel.groupArray[stickIndex].materialIndex = stickMaterial;

    laserModel.setReadyState();

    fireballModel = new mdlModel();
    int     fireballMaterial;

    fireballMaterial = fireballModel.addNewMaterial();
    theMaterial = fireballModel.materialArray[fireballMaterial];
    theMaterial.shaderType = shaderSetup.shaderRequest.fireball;
    theMaterial.culling = mdlMaterial.cullType.noCull;
    theMaterial.materialDiffuse[0] = theMaterial.materialDiffuse[1] = theMaterial.materialDiffuse[2] = 1.0f;
    theMaterial.materialAlpha = 1.0f;
    theMaterial.suppressDepth = true;

    // A unit rectangle; each fireball sprite is turned toward the camera when drawn.
    stickIndex = fireballModel.addRect3D(1.0f, 1.0f, 1.0f, -1, false);
    fireballModel.groupArray[stickIndex].materialIndex = fireballMaterial;

    fireballModel.setReadyState();
}

public static bool classStartup()
{
    // Fails before classInit; otherwise both models are tried, and any failure leaves the flag
    // false so a later call retries.
    if (classIsInitialized == false) {return(false);}
    if (classIsPrepared == true) {return(true);}
    classIsPrepared = true;

    if (renderer.prepareModelForRender(laserModel) == false) {classIsPrepared = false;}
    if (renderer.prepareModelForRender(fireballModel) == false) {classIsPrepared = false;}

    return(classIsPrepared);
}

public static float[] getLightDiffuse(projectileType theType)
{
    if (theType == projectileType.laserGreen) {return(lightGreenDiffuse);}
        else if (theType == projectileType.laserRed) {return(lightRedDiffuse);}
        else if (theType == projectileType.fireball) {return(lightFireballDiffuse);}
    // Reached only for a value outside the three named types.
    return(null);
}

public static float[] getLightSpecular(projectileType theType)
{
    if (theType == projectileType.laserGreen) {return(lightGreenSpecular);}
        else if (theType == projectileType.laserRed) {return(lightRedSpecular);}
        else if (theType == projectileType.fireball) {return(lightFireballSpecular);}
    return(null);
}

/// <summary>
/// Example: start (0,0,0), end (3,4,0) and speed 10 give distance 5, velocity scale 2, velocity
/// (6,8,0), duration 0.5 and angle about 53.13 degrees.
/// </summary>
public void initiateProjectile(projectileType theType, float startX, float startY, float startZ, float endX, float endY, float endZ, float speed, int owner, int lightIndex)
{
    type = theType;
    active = true;
    itemOwner = owner;
    lightingIndex = lightIndex;

    // set the current location
    curLocX = startX;
    curLocY = startY;
    curLocZ = startZ;

    // calculate the delta locations
    float     deltaX = endX - startX;
    float     deltaY = endY - startY;
    float     deltaZ = endZ - startZ;

    // calculate the velocity scale
    float     distance = (float)(Math.Sqrt((double)(deltaX * deltaX + deltaY * deltaY + deltaZ * deltaZ)));
    float     velocityScale = speed / distance;

    // set the velocities
    velocityX = deltaX * velocityScale;
    velocityY = deltaY * velocityScale;
    velocityZ = deltaZ * velocityScale;

    // calculate the angle
    angle = mathGetAngle(deltaX, deltaY);

    // calculate the time remaining
    duration = timeRemaining = distance / speed;

    // calculate the trail if required
    if (type == projectileType.fireball)
    {
        // The trail works out to velocity * 8 / speed, which is the unit direction times 8 for any
        // speed; in the example above it is (4.8, 6.4, 0).
        float       theScale = speed;
        theScale = 4.0f / theScale * 2.0f;
        trailX = velocityX * theScale;
        trailY = velocityY * theScale;
        trailZ = velocityZ * theScale;
    }
}

public void processProjectile(float elapsedTime)
{
    // if the projectile is not active, no need to process;
    if (active == false) {return;}

    // update the time remaining
    timeRemaining -= elapsedTime;
    // The projectile is retired on the frame its lifetime runs out and does not move on that
    // frame.
    if (timeRemaining <= 0.0f) {active = false; return;}

    // move the projectile
    curLocX += velocityX * elapsedTime;
    curLocY += velocityY * elapsedTime;
    curLocZ += velocityZ * elapsedTime;

    // All three axes wrap here, unlike particles, which wrap only X and Y.
    curLocX = specs.wrapLocation(curLocX);
    curLocY = specs.wrapLocation(curLocY);
    curLocZ = specs.wrapLocation(curLocZ);
}

public void renderProjectile(renderer renderEngine)
{
    // if the projectile is not active, no need to render;
    if (active == false) {return;}

    camera    theCamera = renderEngine.activeCamera;

    // setup the matrix engine
    if (type == projectileType.fireball)
    {
        // set up multiple explosions
        int     numExplosions = 12;
        // Only loops 7 to 12 are drawn, six sprites in all; fraction = (loop / 12)^3 runs from
        // about 0.198 up to 1 at the head.
        float   stepSize = 1.0f / numExplosions;
        // Grows from 0 at launch to 1 at the end of the lifetime, so the fireball starts at zero
        // size and its trail stretches out over time.
        float   timeScale = 1.0f - timeRemaining / duration;
        for (int loop = 7; loop <= numExplosions; loop++)
        {
            float   fraction = loop * stepSize;
            fraction = fraction * fraction * fraction;
            // scale places the sprite back along the trail, and alpha, despite its name, sets the
            // sprite size. At timeScale 1, loop 12 sits at the head with size 4, while loop 7 sits
            // about 0.80 of the trail behind with size 4 * 0.198 * 0.85, about 0.67.
            float   scale = (1.0f - fraction) * timeScale;
            float   alpha = 4.0f * fraction * timeScale;
            if (loop < numExplosions) {alpha *= 0.85f;}

            theCamera.push();
            theCamera.setLoc(specs.wrapLocation(curLocX - trailX * scale, renderEngine.cameraLocX),
                                specs.wrapLocation(curLocY - trailY * scale, renderEngine.cameraLocY),
                                curLocZ - trailZ * scale);
            theCamera.setScale(alpha, alpha, alpha);

                theCamera.faceTheCamera();
                theCamera.setAngle(angle, 0.0, 0.0, 1.0);

            // Material alpha is fraction squared, so tail sprites are faint (about 0.039 for loop
            // 7) and the head is opaque; the shared material is rewritten before each sprite.
            fireballModel.materialArray[0].materialAlpha = fraction * fraction;
            fireballModel.render(renderEngine);
            theCamera.pop();
        }
    }
    else
    {
        theCamera.push();
        theCamera.setLoc(specs.wrapLocation(curLocX, renderEngine.cameraLocX),
                            specs.wrapLocation(curLocY, renderEngine.cameraLocY),
                            curLocZ);
        // Lasers keep the fixed size specs.sizeLaser and are only rotated toward the heading.
        theCamera.setScale(specs.sizeLaser, specs.sizeLaser, specs.sizeLaser);
        theCamera.setAngle(angle, 0.0, 0.0, 1.0);

        // The one laser model is shared, so its diffuse colour is reset on every draw: green for
        // laserGreen, red otherwise.
        if (type == projectileType.laserGreen)
        {
            laserModel.materialArray[0].materialDiffuse[0] = 0.0f;
            laserModel.materialArray[0].materialDiffuse[1] = 1.0f;
            laserModel.materialArray[0].materialDiffuse[2] = 0.0f;
        }
        else
        {
            laserModel.materialArray[0].materialDiffuse[0] = 1.0f;
            laserModel.materialArray[0].materialDiffuse[1] = 0.0f;
            laserModel.materialArray[0].materialDiffuse[2] = 0.0f;
        }
        laserModel.render(renderEngine);
        theCamera.pop();
    }
}

}

}
