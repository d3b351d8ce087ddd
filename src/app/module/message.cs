/*
 * Animates text messages that move in a straight line from a start point by a delta vector,
 * staying fully opaque over a first share of the path and fading out over the rest. A message
 * either owns a textModel that is reused across initiateMessage calls, or points by index into a
 * shared pool of models filled by registerStaticMessage. After initiating, callers run
 * processMessage each frame to advance the position from elapsed time, then renderMessage to draw
 * it with a distance-based alpha. disposeClass releases the pool and dispose releases the
 * instance's own model.
 */
using System;
using rendering.core;
using rendering.model;
using app.core;

namespace app.module
{

    internal class message
    {
        /// <summary>
        /// Pool capacity; registerStaticMessage returns -1 once all 64 slots are taken.
        /// </summary>
        public const int staticMaxMessages = 64;

        /// <summary>
        /// Shared by every instance; a null slot is free, and staticMessageIndex points into this
        /// array.
        /// </summary>
        public static textModel[] staticMessages = new textModel[staticMaxMessages];
        /// <summary>
        /// Set by the first registerStaticMessage and cleared by disposeClass, so disposeClass
        /// before any registration does nothing.
        /// </summary>
        private static bool classIsInitialized = false;


        public textModel messageModel;
        /// <summary>
        /// -1 means renderMessage draws messageModel instead of a pooled model.
        /// </summary>
        public int staticMessageIndex;
        public float scaleFactor;

        // In seconds
        public float timeRemaining;

        // How fast the message should move, in units per second.
        public float speed;

        /// <summary>
        /// Path length drawn at full alpha, then the remainder over which alpha falls to zero.
        /// </summary>
        public float solidDistance;
        public float fadeDistance;

        /// <summary>
        /// totalDistance is the length of the delta vector; curDistance grows by speed times
        /// elapsed time.
        /// </summary>
        public float totalDistance;
        public float curDistance;

        public float startLocX, startLocY, startLocZ;
        /// <summary>
        /// Offset from start to end of the whole path, not a per-frame step.
        /// </summary>
        public float deltaLocX, deltaLocY, deltaLocZ;

        public float curLocX, curLocY, curLocZ;

        public bool active;

        public message()
        {
            this.active = false;
            this.messageModel = null;
            this.staticMessageIndex = -1;
        }

        /// <summary>
        /// Frees every pooled model; a message still holding an index then draws nothing, since
        /// renderMessage skips a null model, until that slot is registered again.
        /// </summary>
        public static void disposeClass()
        {
            if (!message.classIsInitialized) {
                return;
            }

            for (int i = 0; i < staticMaxMessages; ++i) {
                if (staticMessages[i] != null) {
                    staticMessages[i].dispose();
                    staticMessages[i] = null;
                }
            }

            message.classIsInitialized = false;
        }

        /// <summary>
        /// Returns the first null slot's index, or -1 when all are used; the first call also clears
        /// every slot.
        /// </summary>
        public static int registerStaticMessage(string theMessage, bool make3D, bool createNormals)
        {
            int i;
            if (!message.classIsInitialized)
            {
                for (i = 0; i < message.staticMaxMessages; ++i)
                {
                    message.staticMessages[i] = null;
                }
                message.classIsInitialized = true;
            }

            for (i = 0; i < message.staticMaxMessages; ++i)
            {
                if (message.staticMessages[i] == null)
                {
                    break;
                }
            }

            if (i >= message.staticMaxMessages)
            {
                return -1;
            }

            message.staticMessages[i] = new textModel(theMessage, make3D, createNormals, false);
            message.staticMessages[i].model.setReadyState();

            return i;
        }

        /// <summary>
        /// Example: solid 2, fade 1, delta (3,4,0) gives totalDistance 5, solidDistance 10/3 ≈
        /// 3.33, fadeDistance ≈ 1.67 and speed 5/3 per second.
        /// </summary>
        private void initiateCommon(float fontSize, float solidDuration, float fadeDuration, 
                                    float locX, float locY, float locZ, 
                                    float deltaX, float deltaY, float deltaZ)
        {
            this.timeRemaining = solidDuration + fadeDuration;
            this.scaleFactor = fontSize;

            this.startLocX = this.curLocX = locX;
            this.startLocY = this.curLocY = locY;
            this.startLocZ = this.curLocZ = locZ;

            this.deltaLocX = deltaX;
            this.deltaLocY = deltaY;
            this.deltaLocZ = deltaZ;

            this.totalDistance = (float)Math.Sqrt((deltaX * deltaX + deltaY * deltaY + deltaZ * deltaZ));

            this.curDistance = 0;
            this.solidDistance = (this.totalDistance * solidDuration) / (solidDuration + fadeDuration);
            this.fadeDistance = this.totalDistance - this.solidDistance;
            this.speed = this.totalDistance / (solidDuration + fadeDuration);

            this.active = true;
        }

        public void dispose()
        {
            if (this.messageModel != null)
            {
                this.messageModel.dispose();
                this.messageModel = null;
            }
        }

        public void initiateMessage(string theMessage, bool make3D, bool createNormals, 
                                    float fontSize, float solidDuration, float fadeDuration, 
                                    float locX, float locY, float locZ, 
                                    float deltaX, float deltaY, float deltaZ)
        {
            // The model is created once with no text and reused; later calls only replace its
            // text.
            if (this.messageModel == null)
            {
                this.messageModel = new textModel((string)null, make3D, createNormals, false);
                this.messageModel.model.setReadyState();
            }
            this.messageModel.setText(theMessage, make3D, createNormals, false);
            // Clears any pooled index so renderMessage uses this instance's own model.
            this.staticMessageIndex = -1;

            this.initiateCommon(fontSize, solidDuration, fadeDuration, locX, locY, locZ, deltaX, deltaY, deltaZ);
        }

        public void initiateMessage(int staticMessage,
                                    float fontSize, float solidDuration, float fadeDuration, 
                                    float locX, float locY, float locZ, 
                                    float deltaX, float deltaY, float deltaZ)
        {
            // The instance's own messageModel is kept but not drawn while this index is set.
            this.staticMessageIndex = staticMessage;

            this.initiateCommon(fontSize, solidDuration, fadeDuration, locX, locY, locZ, deltaX, deltaY, deltaZ);
        }

        public void processMessage(float elapsedTime)
        {
            if (!this.active)
            {
                return;
            }

            // Progress is driven by distance, not timeRemaining; the message ends before the
            // position is updated, so the last drawn position stays as it was.
            this.curDistance += this.speed * elapsedTime;
            if (this.curDistance > this.totalDistance)
            {
                this.active = false;
                return;
            }

            this.timeRemaining -= elapsedTime;

            // Example: curDistance 2.5 of 5 gives 0.5, placing the message halfway along the
            // delta.
            float newPct = this.curDistance / this.totalDistance;
            this.curLocX = this.deltaLocX * newPct + this.startLocX;
            this.curLocY = this.deltaLocY * newPct + this.startLocY;
            this.curLocZ = this.deltaLocZ * newPct + this.startLocZ;

            // Only X and Y are wrapped; Z is left as interpolated.
            this.curLocX = specs.wrapLocation(this.curLocX);
            this.curLocY = specs.wrapLocation(this.curLocY);
        }

        public void renderMessage(renderer renderEngine, bool setLighting)
        {
            if (!this.active)
            {
                return;
            }

            textModel theModel;

            if (this.staticMessageIndex >= 0)
            {
                theModel = message.staticMessages[this.staticMessageIndex];
            }
            else
            {
                theModel = this.messageModel;
            }

            if (theModel == null) {
                return;
            }

            camera theCamera = renderEngine.activeCamera;

            // Wraps against the camera's X and Y using the two-argument wrapLocation overload.
            float wrappedLocX = specs.wrapLocation(this.curLocX, renderEngine.cameraLocX);
            float wrappedLocY = specs.wrapLocation(this.curLocY, renderEngine.cameraLocY);

            // Paired with pop so the location, scale and facing set here are undone after
            // rendering.
            theCamera.push();

            theCamera.setLoc(
                wrappedLocX,
                wrappedLocY,
                this.curLocZ
                );

            theCamera.setScale(this.scaleFactor, this.scaleFactor, this.scaleFactor);
            theCamera.faceTheCamera();

            // Lights are set only when asked for and the model has normals.
            if (setLighting && theModel.flagHasNormals)
            {
                renderEngine.activeLights.setLightsForLocation(theCamera, specs.maxLights);
            }

            // Example: with solidDistance 3.33 and fadeDistance 1.67, curDistance 4.17 gives alpha
            // 1 − 0.84/1.67 ≈ 0.5.
            float alpha = 1;
            if (this.curDistance > this.solidDistance)
            {
                alpha -= (this.curDistance - this.solidDistance) / this.fadeDistance;
            }
            // A pooled model is shared, so alpha is written before every render rather than kept
            // per message.
            theModel.model.materialArray[0].materialAlpha = alpha;

            theModel.render(renderEngine);

            theCamera.pop();
        }

    }
}
