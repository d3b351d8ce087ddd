/*
 * Moves a point through straight segments between random targets in 3D and keeps a trail of where
 * it has been. Each processFrame call advances a chase point along the current segment. It then
 * eases the trail head, index 0 of the location arrays, toward that point, and at fixed intervals
 * shifts older heads back through the arrays.
 */
namespace app.ui {
  using tools.platform;
  using System; // Math

  // linear slerp between random points
  internal class firefly {
    public int numLocations;

    public float[] locationsX;
    public float[] locationsY;
    public float[] locationsZ;

    private float duration;
    private float curTime;
    private float trailTime;
    private float trailInterval;

    private float rangeX;
    private float rangeY;
    private float rangeZ;

    private float startLocX;
    private float startLocY;
    private float startLocZ;

    private float endLocX;
    private float endLocY;
    private float endLocZ;

    private float chaseLocX;
    private float chaseLocY;
    private float chaseLocZ;

    // ctor
    public firefly(float radiusX, float radiusY, float radiusZ,
                   float zigZagTime, int trailSize, float interval) {
      // The extra slot is the head, so a trailSize of 0 gives one location and no shifting.
      numLocations = trailSize + 1;

      duration = zigZagTime;
      // Starting at the full duration makes the first processFrame begin a segment from the
      // origin.
      curTime = duration;

      trailTime = 0;
      trailInterval = interval;

      rangeX = radiusX;
      rangeY = radiusY;
      rangeZ = radiusZ;

      startLocX = startLocY = startLocZ = 0;
      endLocX = endLocY = endLocZ = 0;
      chaseLocX = chaseLocY = chaseLocZ = 0;

      locationsX = new float[numLocations];
      locationsY = new float[numLocations];
      locationsZ = new float[numLocations];

      for (int i = 0; i < numLocations; i++)
        locationsX[i] = locationsY[i] = locationsZ[i] = 0;
    }

    // methods ----

    public void processFrame(float elapsedTime) {
      if ((curTime += elapsedTime) >= duration) {
        // new segment
        curTime -= duration;

        // The new segment starts where the last one aimed, and the overshoot left in curTime
        // carries into it.
        startLocX = chaseLocX = endLocX;
        startLocY = chaseLocY = endLocY;
        startLocZ = chaseLocZ = endLocZ;

        // A procRandom result r becomes (2r - 1) * range, so r of 0.75 with a range of 10 gives 5
        // on that axis.
        endLocX = ((float)mySystem.procRandom() * 2 - 1) * rangeX;
        endLocY = ((float)mySystem.procRandom() * 2 - 1) * rangeY;
        endLocZ = ((float)mySystem.procRandom() * 2 - 1) * rangeZ;
      }
      else {
        // segment process
        float lerpValue = curTime / duration;
        chaseLocX = (endLocX - startLocX) * lerpValue + startLocX;
        chaseLocY = (endLocY - startLocY) * lerpValue + startLocY;
        chaseLocZ = (endLocZ - startLocZ) * lerpValue + startLocZ;
      }

      if (numLocations > 1) {
        if ((trailTime += elapsedTime) >= trailInterval) {
          trailTime -= trailInterval;

          // shift 'em all back
          for (int i = numLocations - 1; i > 0; i--) {
            locationsX[i] = locationsX[i - 1];
            locationsY[i] = locationsY[i - 1];
            locationsZ[i] = locationsZ[i - 1];
          }
        }
      }

      // actual location
      float slerpValue = (float)Math.Pow(0.16080667078495026, elapsedTime);

      // Scales the head's distance to the chase point by the constant raised to elapsedTime, so
      // frame splits don't matter: two 0.5 s frames give c^0.5 * c^0.5 = c, the same as one 1 s
      // frame.
      locationsX[0] = (locationsX[0] - chaseLocX) * slerpValue + chaseLocX;
      locationsY[0] = (locationsY[0] - chaseLocY) * slerpValue + chaseLocY;
      locationsZ[0] = (locationsZ[0] - chaseLocZ) * slerpValue + chaseLocZ;
    }

  }
}
