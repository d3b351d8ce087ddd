using System;

using tools;
using tools.platform;
using rendering.core;
using rendering.model;

namespace rendering.core
{
    /// <summary>
    /// Owns the cameras, light setups and animation clock for one view. Model preparation, random
    /// numbers and platform calls are static and shared by every renderer.
    /// </summary>
    class renderer
    {
        //
        //   renderer ... responsible for rendering, drawing, animating via graphics platform
        //
        
        #region ================== Constructor
        public renderer(int numCameras, int numLightSetups)
        {
            maxCameras = numCameras;
            // With zero cameras activeCamera is null; setViewPort checks for that, but other users
            // of activeCamera must too.
            if (maxCameras == 0)
            {
                cameras = null;
                activeCamera = null;
            }
            else
            {
                cameras = new camera[maxCameras];
                for (int i = 0; i < maxCameras; i++)
                {
                    cameras[i] = new camera();
                }
                activeCamera = cameras[0];
            }

            maxLightSetups = numLightSetups;
            if (maxLightSetups == 0)
            {
                lightSetups = null;
                activeLights = null;
            }
            else
            {
                lightSetups = new lighting[maxLightSetups];
                for (int i = 0; i < maxLightSetups; i++)
                {
                    lightSetups[i] = new lighting();
                }
                activeLights = lightSetups[0];
            }

            // previousTime and elapsedTime are only initialised here; nothing shown advances the
            // clock.
            cameraLocX = cameraLocY = cameraLocZ = 0f;

            currentTime   = previousTime = 0.0;
            elapsedTime = 0f;
            paused = false;
        }
        #endregion

        #region ================== OpenGL Methods

        public static void classInit()
        {
            rendering.platform.myRender.classInit();
        }

        public static int getMaxTextureSize()
        {
            return rendering.platform.myRender.getMaxTextureSize();
        }

        public static void beginTaskInNewThread(Action theTask)
        {
            mySystem.beginTaskInNewThread(theTask);
        }

        public static void disposeModelBuffers(mdlModel theModel)
        {
            rendering.platform.myRender.disposeModelBuffers(theModel);
        }

        public static void prepareModelViaPlatform(mdlModel theModel)
        {
            rendering.platform.myRender.prepareModelViaPlatform(theModel);
        }

        //  Preparing Models for rendering means:
        //
        //      Model Files have been read in and set up,
        //          Using textures as appropriate and Materials
        //      OpenGL has bound textures to texture units
        //      OpenGL has created Materials
        //      OpenGL has created vertex arraies
        //
        //  Preparation must be done sometime before rendering... and we have
        //  to show a progression or percentage complete during preparation.  
        //  Preparation may take more than one cycle (or frame, or episode).
        //

        // Setup for model preparation
        private static int maxModelsPrepared   = Int32.MaxValue;
        private static int numModelsPrepared   = 0;
        private static bool preparationIsComplete = true;
        /// <summary>
        /// Starts a preparation pass. At most maxModelsToPrepare models are prepared in this pass,
        /// spreading the work over several frames. The completion flag starts true and any model
        /// that is not yet ready clears it.
        /// </summary>
        public static void prepareModelBeginCycle(int maxModelsToPrepare)
        {
            maxModelsPrepared = maxModelsToPrepare;
            numModelsPrepared = 0;
            preparationIsComplete = true;
        }

        // Cleanup after model preparation
        public static Boolean prepareModelEndCycle()
        {
            // If prepareModelBeginCycle is not called first to set things up,
            //   preparationIsComplete could have a misleading value from a prior cycle
            return preparationIsComplete;
        }

        // Preparation for a single model
        public static Boolean prepareModelForRender(mdlModel theModel)
        {
            // A null model counts as unfinished, so the pass never reports completion while such a
            // model is in the list.
            if (theModel == null)
            {
                preparationIsComplete = false;
                return false;
            }

            mdlModel.modelState state = theModel.getState();
            // Once the limit is reached, later models in the pass are skipped and stay
            // readyToPrepare, which also marks the pass incomplete.
            if (state == mdlModel.modelState.readyToPrepare && numModelsPrepared < maxModelsPrepared)
            {
                numModelsPrepared++;
                theModel.prepareForRender();
                state = theModel.getState();
            }

            // Model is not ready to render, so preparation is not complete
            if (state != mdlModel.modelState.readyToRender && state != mdlModel.modelState.failed)
            {
                preparationIsComplete = false;
                return false;
            }

            // Return true if it is ready to render
            return true;
        }

        // Preparation for a single string of text
        public static Boolean prepareTextForRender(textModel theText)
        {
            if (theText == null)
            {
                preparationIsComplete = false;
                return false;
            }
            return prepareModelForRender(theText.model);
        }
        #endregion

        #region ================== Methods

        // Random numbers from the platform's random source
        public static double randomDouble()
        { 
            return mySystem.procRandom();
        }
        public static float randomFloat()
        {
            return (float)mySystem.procRandom();
        }
        public static int  randomInt(int ceiling)
        {
            // procRandom is scaled by ceiling and truncated toward zero; with results in [0,1) and
            // ceiling 10 that gives 0 to 9. A negative ceiling gives values from ceiling+1 up to
            // 0.
            return (int)( mySystem.procRandom() * ceiling );
        }

        // Resources to dispose
        public void dispose()
        {
            // Only the references are dropped; cameras and lights hold nothing disposed here.
            // activeCamera and activeLights are left pointing at their former objects.
            if (cameras != null)
            {
                for (int i = 0; i < maxCameras; i++)
                {
                    if (cameras[i] != null)
                    {
                        cameras[i] = null;
                    }
                }
                cameras = null;
            }
            maxCameras = 0;

            if (lightSetups != null)
            {
                for (int i = 0; i < maxLightSetups; i++)
                {
                    if (lightSetups[i] != null)
                    {
                        lightSetups[i] = null;
                    }
                }
                lightSetups = null;
            }
            maxLightSetups = 0;
        }

        // Set the view port (visible screen area), also tell the active camera
        public void setViewPort(float[] viewPort)
        {
            rendering.platform.myRender.setViewPort(viewPort);

            if (activeCamera != null)
            {
                // viewPort must hold at least four values, which are passed in order as the
                // camera's four viewport arguments.
                activeCamera.setViewPort(viewPort[0], viewPort[1], viewPort[2], viewPort[3]);
            }
        }

        // Clear the the screen
        public void clearDepthBuffer()
        {
            rendering.platform.myRender.clearDepthBuffer();
        }
        public void clearScreen(float[] colorRGBA)
        {
            rendering.platform.myRender.clearScreen(colorRGBA);
        }

        // Render a model
        public void renderModel(mdlModel theModel)
        {
            rendering.platform.myRender.renderModel(this, theModel);
        }

        // Render some text
        public void renderText(textModel theText)
        {
            // theText must not be null, unlike prepareTextForRender, which checks for it.
            rendering.platform.myRender.renderModel(this, theText.model);
        }
        #endregion

        #region ================== Animation Methods

        // Motion Timing 
        //    You supply duration(s), we tick off the time,
        //      and we return what is probably the desired motion
        //        if you intend to use the motion to rotate
        //        or move in a continuous looping fashion
        public double timingSpan(double duration, double span)
        {
            // IEEERemainder rounds the quotient to the nearest integer, so ticks runs from
            // -duration/2 to +duration/2, not from 0 to duration. With duration 4 and time 3 it
            // gives -1, so span 100 yields -25.
            double ticks = System.Math.IEEERemainder(currentTime, duration);
            return (ticks * span) / duration;
        }
        /// <summary>
        /// Lets callers precompute span/duration once; the result equals the first overload.
        /// </summary>
        public double timingSpan(double duration, double span, double spanDividedByDuration)
        {
            double ticks = System.Math.IEEERemainder(currentTime, duration);
            return ticks * spanDividedByDuration;
        }
        public double timingAngle(double duration)
        {
            // This yields angles from -180 to 180 over one duration, which wrap smoothly for a
            // rotation. With duration 8 and time 6 it gives -2, so -90 degrees.
            double ticks = System.Math.IEEERemainder(currentTime, duration);
            return (ticks * 360.0) / duration;
        }
        public double timingAngle(double duration, double threeSixtyDividedByDuration)
        {
            double ticks = System.Math.IEEERemainder(currentTime, duration);
            return ticks * threeSixtyDividedByDuration;
        }

        #endregion

        #region ================== Implementation

        // Cameras
        public camera[] cameras;        // Capacity is maxCameras
        public camera activeCamera;     // There is a single active camera
        public int maxCameras;

        // Light Setups
        public lighting[] lightSetups;  // Capacity is maxLightSetups
        public lighting activeLights;   // There is one active LightSetup
        public int maxLightSetups;

        // Camera Location
        public float cameraLocX;
        public float cameraLocY;
        public float cameraLocZ;

        // Time Keeping
        public double currentTime;
        public double previousTime;
        public float elapsedTime;
        public Boolean	paused;
        
        #endregion
    }
}
