/*
 * Shared numeric constants for the view projection, world extent, object limit and angle
 * conversion, referenced as specs members across the program.
 */
using System;
using System.Windows.Forms;
using OpenTK;

namespace app.core {
    internal static partial class specs {
        
        public const float DEFAULT_NEAR_CLIP_DISTANCE = 1.0f;
        public const float DEFAULT_FAR_CLIP_DISTANCE = 50.0f;
        public const float DEFAULT_FIELD_OF_VIEW = 30.0f;
        public const float DEFAULT_WIDTH = 2048f;
        public const float DEFAULT_HEIGHT = 2048f;

        /// <summary>
        /// These equal half of DEFAULT_WIDTH and DEFAULT_HEIGHT (2048 / 2 = 1024), so keep them in
        /// step if the defaults change.
        /// </summary>
        public const int HALF_WIDTH = 1024;
        public const int HALF_HEIGHT = 1024;

        public const int MAX_OBJECTS = 200;

        public const float LOC_BOUND = 1024;
        /// <summary>
        /// Equals twice LOC_BOUND (2 * 1024 = 2048).
        /// </summary>
        public const float LOC_WRAP_AMOUNT = 2048;

        public const float HALF_PI = (float)(Math.PI / 2);

        // Angle of 1 degree in Radians
        public const float RADIANS_ONE = (float)(Math.PI / 180);
    }
}
