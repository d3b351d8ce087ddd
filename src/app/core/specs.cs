using System;
using System.Windows.Forms;
using OpenTK;

namespace app.core {
    internal class specs {
        
        public const float DEFAULT_NEAR_CLIP_DISTANCE = 1.0f;
        public const float DEFAULT_FAR_CLIP_DISTANCE = 50.0f;
        public const float DEFAULT_FIELD_OF_VIEW = 30.0f;
        public const float DEFAULT_WIDTH = 2048f;
        public const float DEFAULT_HEIGHT = 2048f;

        public const int HALF_WIDTH = 1024;
        public const int HALF_HEIGHT = 1024;

        public const int MAX_OBJECTS = 200;

        public const float LOC_BOUND = 1024;
        public const float LOC_WRAP_AMOUNT = 2048;

        /// <summary>
        /// Folds a coordinate that has stepped past either edge of the 2048-wide field back in by
        /// one field width, e.g. 1030 becomes -1018. Only one step is applied, so a value beyond
        /// 3072 stays outside.
        /// </summary>
        public static float wrapLocation(float theAmount) {
            if (theAmount > LOC_BOUND) {
                theAmount -= LOC_WRAP_AMOUNT;
            }
            else if (theAmount < -LOC_BOUND) {
                theAmount += LOC_WRAP_AMOUNT;
            }
            return theAmount;
        }

        /// <summary>
        /// Shifts a location by one field width toward the camera's side once the camera itself has
        /// reached an edge, so an object near the far edge is drawn beside the camera.
        /// </summary>
        public static float wrapLocation(float theAmount, float cameraWrap) {
            float wrapLoc = 0;
            if (cameraWrap <= -LOC_BOUND) {
                wrapLoc = -LOC_WRAP_AMOUNT;
            }
            else if (cameraWrap >= LOC_BOUND) {
                wrapLoc = LOC_WRAP_AMOUNT;
            }
            // When the camera is inside the bounds the amount is returned unchanged.
            return theAmount += wrapLoc;
        }

        public const float HALF_PI = (float)(Math.PI / 2);

        // Angle of 1 degree in Radians
        public const float RADIANS_ONE = (float)(Math.PI / 180);
    }
}
