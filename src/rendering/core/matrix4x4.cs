/*
 * Provides 4x4 matrix math for a renderer on plain float arrays, with the caller passing in every
 * output array so most helpers allocate nothing. Builders such as createRotateMatrix,
 * createSkewMatrix, createFrustumMatrix and createOrthoMatrix fill a whole matrix. rotateMatrix,
 * skewMatrix, translateMatrix and scaleMatrix post-multiply an existing matrix in place, so the
 * transform applied last acts on a vertex first. project carries a point through modelview,
 * projection, perspective division and viewport mapping, and unProject and unProjectFast run that
 * chain backwards through the inverse of projection times modelview. project writes to a static
 * scratch buffer and to the public renderProjectedDepth field that all its calls share.
 */
using System;
using System.Linq;

namespace rendering.core
{
    /// <summary>
    /// Every matrix is a float[16] in column-major order, so element (row r, column c) lives at
    /// index c*4 + r and the translation sits at 12, 13 and 14. No method checks lengths or nulls,
    /// so an array that is too short throws IndexOutOfRangeException when an index past its end is
    /// touched.
    /// </summary>
    public static class matrix4x4
    {
        // ------------------------------
        // Math Helper Functions
        // ------------------------------
        #region Math Helper Functions
        // We can store our projected depth for outside functions :D
        public static float renderProjectedDepth = 0.0f;

        /// <summary>
        /// Sets the diagonal entries 0, 5, 10 and 15 to one and the other twelve entries to zero,
        /// overwriting whatever the array held.
        /// </summary>
        public static void loadIdentity(float[] matrix)
        {
            matrix[0] = matrix[5] = matrix[10] = matrix[15] = 1.0f;
            matrix[1] = matrix[2] = matrix[3] = matrix[4] =
            matrix[6] = matrix[7] = matrix[8] = matrix[9] =
            matrix[11] = matrix[12] = matrix[13] = matrix[14] = 0.0f;
        }

        // Copies a 4x4 matrix
        public static void copyMatrix(float[] outMatrix, float[] inMatrix)
        {
            // Copies all 16 entries one by one; rotateMatrix and skewMatrix use it to move a
            // product from a temporary array back into the caller's array.
            for (int i = 0; i < 16; i++) {
                outMatrix[i] = inMatrix[i];
            }
        }

        // Returns the eye position in the given modelview matrix
        public static void getEyePosition(float[] outVector, float[] inMatrix)
        {
            // These six values are the same cofactors that invertMatrix writes to outMatrix[0],
            // [4], [8], [12], [13] and [14], so together with det they give the translation column
            // of the inverse without building the full inverse.
            float A2323 = inMatrix[5] * inMatrix[10] * inMatrix[15] - inMatrix[5] * inMatrix[11] * inMatrix[14] - inMatrix[9] * inMatrix[6] * inMatrix[15] + inMatrix[9] * inMatrix[7] * inMatrix[14] + inMatrix[13] * inMatrix[6] * inMatrix[11] - inMatrix[13] * inMatrix[7] * inMatrix[10];
            float A1323 = -inMatrix[4] * inMatrix[10] * inMatrix[15] + inMatrix[4] * inMatrix[11] * inMatrix[14] + inMatrix[8] * inMatrix[6] * inMatrix[15] - inMatrix[8] * inMatrix[7] * inMatrix[14] - inMatrix[12] * inMatrix[6] * inMatrix[11] + inMatrix[12] * inMatrix[7] * inMatrix[10];
            float A1223 = inMatrix[4] * inMatrix[9] * inMatrix[15] - inMatrix[4] * inMatrix[11] * inMatrix[13] - inMatrix[8] * inMatrix[5] * inMatrix[15] + inMatrix[8] * inMatrix[7] * inMatrix[13] + inMatrix[12] * inMatrix[5] * inMatrix[11] - inMatrix[12] * inMatrix[7] * inMatrix[9];
            float A1222 = -inMatrix[4] * inMatrix[9] * inMatrix[14] + inMatrix[4] * inMatrix[10] * inMatrix[13] + inMatrix[8] * inMatrix[5] * inMatrix[14] - inMatrix[8] * inMatrix[6] * inMatrix[13] - inMatrix[12] * inMatrix[5] * inMatrix[10] + inMatrix[12] * inMatrix[6] * inMatrix[9];
            float A0323 = inMatrix[0] * inMatrix[9] * inMatrix[14] - inMatrix[0] * inMatrix[10] * inMatrix[13] - inMatrix[8] * inMatrix[1] * inMatrix[14] + inMatrix[8] * inMatrix[2] * inMatrix[13] + inMatrix[12] * inMatrix[1] * inMatrix[10] - inMatrix[12] * inMatrix[2] * inMatrix[9];
            float A0322 = -inMatrix[0] * inMatrix[5] * inMatrix[14] + inMatrix[0] * inMatrix[6] * inMatrix[13] + inMatrix[4] * inMatrix[1] * inMatrix[14] - inMatrix[4] * inMatrix[2] * inMatrix[13] - inMatrix[12] * inMatrix[1] * inMatrix[6] + inMatrix[12] * inMatrix[2] * inMatrix[5];
            float det = inMatrix[0] * A2323 + inMatrix[1] * A1323 + inMatrix[2] * A1223 + inMatrix[3] * A1222;
            // When det is zero it stays zero, so with finite cofactors all three outputs become
            // zero and no division takes place.
            if (det != 0.0f) {
                det = 1 / det;
            }
            // The result is entries 12, 13 and 14 of the inverse, which for a modelview matrix is
            // the point that maps to the eye-space origin. Only the first three elements of
            // outVector are written.
            outVector[0] = A1222 * det; outVector[1] = A0323 * det; outVector[2] = A0322 * det;
        }

        // Get our distance from the eye from our modelview matrix!
        public static float getDistanceFromEye(float[] inMatrix, float[] eyeLocation, float locX, float locY, float locZ)
        {
            float[] loc; float[] v; float deltaX; float deltaY; float deltaZ;

            // Transforms (locX, locY, locZ, 1) by inMatrix and measures the Euclidean distance
            // from eyeLocation to the x, y and z of the result. The w component is ignored, so no
            // perspective division happens, and two small arrays are allocated on each call.
            loc = new float[] { locX, locY, locZ, 1 };
            v = new float[4];
            multiplyVector(v, inMatrix, loc);
            deltaX = eyeLocation[0] - v[0];
            deltaY = eyeLocation[1] - v[1];
            deltaZ = eyeLocation[2] - v[2];

            return (float)Math.Sqrt((deltaX * deltaX) + (deltaY * deltaY) + (deltaZ * deltaZ));
        }

        /// <summary>
        /// Gives the same result as the other overload for the local origin, because multiplying
        /// (0, 0, 0, 1) yields exactly column 3. This version reads entries 12 to 14 directly and
        /// allocates nothing.
        /// </summary>
        public static float getDistanceFromEye(float[] inMatrix, float[] eyeLocation)
        {
            float deltaX = eyeLocation[0] - inMatrix[12];
            float deltaY = eyeLocation[1] - inMatrix[13];
            float deltaZ = eyeLocation[2] - inMatrix[14];
            return (float)Math.Sqrt((deltaX * deltaX) + (deltaY * deltaY) + (deltaZ * deltaZ));
        }

        // Tranposes a 4x4 matrix
        public static void transposeMatrix(float[] outMatrix, float[] inMatrix)
        {
            // Writes each in[r*4 + c] to out[c*4 + r]. outMatrix must be a separate array: if it
            // were the same array, out[4] would overwrite in[4] before in[4] is read for out[1].
            outMatrix[0] = inMatrix[0]; outMatrix[4] = inMatrix[1]; outMatrix[8] = inMatrix[2]; outMatrix[12] = inMatrix[3];
            outMatrix[1] = inMatrix[4]; outMatrix[5] = inMatrix[5]; outMatrix[9] = inMatrix[6]; outMatrix[13] = inMatrix[7];
            outMatrix[2] = inMatrix[8]; outMatrix[6] = inMatrix[9]; outMatrix[10] = inMatrix[10]; outMatrix[14] = inMatrix[11];
            outMatrix[3] = inMatrix[12]; outMatrix[7] = inMatrix[13]; outMatrix[11] = inMatrix[14]; outMatrix[15] = inMatrix[15];
        }

        // Inverts a square matrix
        public static bool invertMatrix(float[] outMatrix, float[] inMatrix)
        {
            // Fills outMatrix with the adjugate (the transposed cofactors) one entry at a time
            // while still reading inMatrix, so the two arrays must be distinct.
            outMatrix[0] = inMatrix[5] * inMatrix[10] * inMatrix[15] - inMatrix[5] * inMatrix[11] * inMatrix[14] - inMatrix[9] * inMatrix[6] * inMatrix[15] + inMatrix[9] * inMatrix[7] * inMatrix[14] + inMatrix[13] * inMatrix[6] * inMatrix[11] - inMatrix[13] * inMatrix[7] * inMatrix[10];
            outMatrix[4] = -inMatrix[4] * inMatrix[10] * inMatrix[15] + inMatrix[4] * inMatrix[11] * inMatrix[14] + inMatrix[8] * inMatrix[6] * inMatrix[15] - inMatrix[8] * inMatrix[7] * inMatrix[14] - inMatrix[12] * inMatrix[6] * inMatrix[11] + inMatrix[12] * inMatrix[7] * inMatrix[10];
            outMatrix[8] = inMatrix[4] * inMatrix[9] * inMatrix[15] - inMatrix[4] * inMatrix[11] * inMatrix[13] - inMatrix[8] * inMatrix[5] * inMatrix[15] + inMatrix[8] * inMatrix[7] * inMatrix[13] + inMatrix[12] * inMatrix[5] * inMatrix[11] - inMatrix[12] * inMatrix[7] * inMatrix[9];
            outMatrix[12] = -inMatrix[4] * inMatrix[9] * inMatrix[14] + inMatrix[4] * inMatrix[10] * inMatrix[13] + inMatrix[8] * inMatrix[5] * inMatrix[14] - inMatrix[8] * inMatrix[6] * inMatrix[13] - inMatrix[12] * inMatrix[5] * inMatrix[10] + inMatrix[12] * inMatrix[6] * inMatrix[9];
            outMatrix[1] = -inMatrix[1] * inMatrix[10] * inMatrix[15] + inMatrix[1] * inMatrix[11] * inMatrix[14] + inMatrix[9] * inMatrix[2] * inMatrix[15] - inMatrix[9] * inMatrix[3] * inMatrix[14] - inMatrix[13] * inMatrix[2] * inMatrix[11] + inMatrix[13] * inMatrix[3] * inMatrix[10];
            outMatrix[5] = inMatrix[0] * inMatrix[10] * inMatrix[15] - inMatrix[0] * inMatrix[11] * inMatrix[14] - inMatrix[8] * inMatrix[2] * inMatrix[15] + inMatrix[8] * inMatrix[3] * inMatrix[14] + inMatrix[12] * inMatrix[2] * inMatrix[11] - inMatrix[12] * inMatrix[3] * inMatrix[10];
            outMatrix[9] = -inMatrix[0] * inMatrix[9] * inMatrix[15] + inMatrix[0] * inMatrix[11] * inMatrix[13] + inMatrix[8] * inMatrix[1] * inMatrix[15] - inMatrix[8] * inMatrix[3] * inMatrix[13] - inMatrix[12] * inMatrix[1] * inMatrix[11] + inMatrix[12] * inMatrix[3] * inMatrix[9];
            outMatrix[13] = inMatrix[0] * inMatrix[9] * inMatrix[14] - inMatrix[0] * inMatrix[10] * inMatrix[13] - inMatrix[8] * inMatrix[1] * inMatrix[14] + inMatrix[8] * inMatrix[2] * inMatrix[13] + inMatrix[12] * inMatrix[1] * inMatrix[10] - inMatrix[12] * inMatrix[2] * inMatrix[9];
            outMatrix[2] = inMatrix[1] * inMatrix[6] * inMatrix[15] - inMatrix[1] * inMatrix[7] * inMatrix[14] - inMatrix[5] * inMatrix[2] * inMatrix[15] + inMatrix[5] * inMatrix[3] * inMatrix[14] + inMatrix[13] * inMatrix[2] * inMatrix[7] - inMatrix[13] * inMatrix[3] * inMatrix[6];
            outMatrix[6] = -inMatrix[0] * inMatrix[6] * inMatrix[15] + inMatrix[0] * inMatrix[7] * inMatrix[14] + inMatrix[4] * inMatrix[2] * inMatrix[15] - inMatrix[4] * inMatrix[3] * inMatrix[14] - inMatrix[12] * inMatrix[2] * inMatrix[7] + inMatrix[12] * inMatrix[3] * inMatrix[6];
            outMatrix[10] = inMatrix[0] * inMatrix[5] * inMatrix[15] - inMatrix[0] * inMatrix[7] * inMatrix[13] - inMatrix[4] * inMatrix[1] * inMatrix[15] + inMatrix[4] * inMatrix[3] * inMatrix[13] + inMatrix[12] * inMatrix[1] * inMatrix[7] - inMatrix[12] * inMatrix[3] * inMatrix[5];
            outMatrix[14] = -inMatrix[0] * inMatrix[5] * inMatrix[14] + inMatrix[0] * inMatrix[6] * inMatrix[13] + inMatrix[4] * inMatrix[1] * inMatrix[14] - inMatrix[4] * inMatrix[2] * inMatrix[13] - inMatrix[12] * inMatrix[1] * inMatrix[6] + inMatrix[12] * inMatrix[2] * inMatrix[5];
            outMatrix[3] = -inMatrix[1] * inMatrix[6] * inMatrix[11] + inMatrix[1] * inMatrix[7] * inMatrix[10] + inMatrix[5] * inMatrix[2] * inMatrix[11] - inMatrix[5] * inMatrix[3] * inMatrix[10] - inMatrix[9] * inMatrix[2] * inMatrix[7] + inMatrix[9] * inMatrix[3] * inMatrix[6];
            outMatrix[7] = inMatrix[0] * inMatrix[6] * inMatrix[11] - inMatrix[0] * inMatrix[7] * inMatrix[10] - inMatrix[4] * inMatrix[2] * inMatrix[11] + inMatrix[4] * inMatrix[3] * inMatrix[10] + inMatrix[8] * inMatrix[2] * inMatrix[7] - inMatrix[8] * inMatrix[3] * inMatrix[6];
            outMatrix[11] = -inMatrix[0] * inMatrix[5] * inMatrix[11] + inMatrix[0] * inMatrix[7] * inMatrix[9] + inMatrix[4] * inMatrix[1] * inMatrix[11] - inMatrix[4] * inMatrix[3] * inMatrix[9] - inMatrix[8] * inMatrix[1] * inMatrix[7] + inMatrix[8] * inMatrix[3] * inMatrix[5];
            outMatrix[15] = inMatrix[0] * inMatrix[5] * inMatrix[10] - inMatrix[0] * inMatrix[6] * inMatrix[9] - inMatrix[4] * inMatrix[1] * inMatrix[10] + inMatrix[4] * inMatrix[2] * inMatrix[9] + inMatrix[8] * inMatrix[1] * inMatrix[6] - inMatrix[8] * inMatrix[2] * inMatrix[5];
            // calculate determinant
            float det = inMatrix[0] * outMatrix[0] + inMatrix[1] * outMatrix[4] + inMatrix[2] * outMatrix[8] + inMatrix[3] * outMatrix[12];
            // Check for zero det matrices
            if (det == 0.0f) return false;
            // calculate matrix inverse
            det = 1.0f / det;
            // Scaling the adjugate by 1/det gives the inverse. When the determinant is zero the
            // method returns false and outMatrix still holds the unscaled adjugate, so callers
            // must check the result before using it. Only an exact zero is rejected, so a nearly
            // singular matrix produces very large entries.
            for (int i = 0; i < 16; i++)
                outMatrix[i] *= det;
            return true;
        }

        // Multiplies two 4x4 matrices
        public static void multiplyMatrix(float[] outMatrix, float[] inMatrix1, float[] inMatrix2)
        {
            // Column-major product out = in1 * in2, where entry (r, c) is the sum over k of
            // in1[k*4 + r] * in2[c*4 + k]. outMatrix must not be either input, because out[0] is
            // written before in1[0] and in2[0] are read again for later entries.
            outMatrix[0 + 0] = inMatrix1[0 + 0] * inMatrix2[0 + 0] + inMatrix1[0 + 4] * inMatrix2[0 + 1] + inMatrix1[0 + 8] * inMatrix2[0 + 2] + inMatrix1[0 + 12] * inMatrix2[0 + 3];
            outMatrix[0 + 4] = inMatrix1[0 + 0] * inMatrix2[4 + 0] + inMatrix1[0 + 4] * inMatrix2[4 + 1] + inMatrix1[0 + 8] * inMatrix2[4 + 2] + inMatrix1[0 + 12] * inMatrix2[4 + 3];
            outMatrix[0 + 8] = inMatrix1[0 + 0] * inMatrix2[8 + 0] + inMatrix1[0 + 4] * inMatrix2[8 + 1] + inMatrix1[0 + 8] * inMatrix2[8 + 2] + inMatrix1[0 + 12] * inMatrix2[8 + 3];
            outMatrix[0 + 12] = inMatrix1[0 + 0] * inMatrix2[12 + 0] + inMatrix1[0 + 4] * inMatrix2[12 + 1] + inMatrix1[0 + 8] * inMatrix2[12 + 2] + inMatrix1[0 + 12] * inMatrix2[12 + 3];

            outMatrix[1 + 0] = inMatrix1[1 + 0] * inMatrix2[0 + 0] + inMatrix1[1 + 4] * inMatrix2[0 + 1] + inMatrix1[1 + 8] * inMatrix2[0 + 2] + inMatrix1[1 + 12] * inMatrix2[0 + 3];
            outMatrix[1 + 4] = inMatrix1[1 + 0] * inMatrix2[4 + 0] + inMatrix1[1 + 4] * inMatrix2[4 + 1] + inMatrix1[1 + 8] * inMatrix2[4 + 2] + inMatrix1[1 + 12] * inMatrix2[4 + 3];
            outMatrix[1 + 8] = inMatrix1[1 + 0] * inMatrix2[8 + 0] + inMatrix1[1 + 4] * inMatrix2[8 + 1] + inMatrix1[1 + 8] * inMatrix2[8 + 2] + inMatrix1[1 + 12] * inMatrix2[8 + 3];
            outMatrix[1 + 12] = inMatrix1[1 + 0] * inMatrix2[12 + 0] + inMatrix1[1 + 4] * inMatrix2[12 + 1] + inMatrix1[1 + 8] * inMatrix2[12 + 2] + inMatrix1[1 + 12] * inMatrix2[12 + 3];

            outMatrix[2 + 0] = inMatrix1[2 + 0] * inMatrix2[0 + 0] + inMatrix1[2 + 4] * inMatrix2[0 + 1] + inMatrix1[2 + 8] * inMatrix2[0 + 2] + inMatrix1[2 + 12] * inMatrix2[0 + 3];
            outMatrix[2 + 4] = inMatrix1[2 + 0] * inMatrix2[4 + 0] + inMatrix1[2 + 4] * inMatrix2[4 + 1] + inMatrix1[2 + 8] * inMatrix2[4 + 2] + inMatrix1[2 + 12] * inMatrix2[4 + 3];
            outMatrix[2 + 8] = inMatrix1[2 + 0] * inMatrix2[8 + 0] + inMatrix1[2 + 4] * inMatrix2[8 + 1] + inMatrix1[2 + 8] * inMatrix2[8 + 2] + inMatrix1[2 + 12] * inMatrix2[8 + 3];
            outMatrix[2 + 12] = inMatrix1[2 + 0] * inMatrix2[12 + 0] + inMatrix1[2 + 4] * inMatrix2[12 + 1] + inMatrix1[2 + 8] * inMatrix2[12 + 2] + inMatrix1[2 + 12] * inMatrix2[12 + 3];

            outMatrix[3 + 0] = inMatrix1[3 + 0] * inMatrix2[0 + 0] + inMatrix1[3 + 4] * inMatrix2[0 + 1] + inMatrix1[3 + 8] * inMatrix2[0 + 2] + inMatrix1[3 + 12] * inMatrix2[0 + 3];
            outMatrix[3 + 4] = inMatrix1[3 + 0] * inMatrix2[4 + 0] + inMatrix1[3 + 4] * inMatrix2[4 + 1] + inMatrix1[3 + 8] * inMatrix2[4 + 2] + inMatrix1[3 + 12] * inMatrix2[4 + 3];
            outMatrix[3 + 8] = inMatrix1[3 + 0] * inMatrix2[8 + 0] + inMatrix1[3 + 4] * inMatrix2[8 + 1] + inMatrix1[3 + 8] * inMatrix2[8 + 2] + inMatrix1[3 + 12] * inMatrix2[8 + 3];
            outMatrix[3 + 12] = inMatrix1[3 + 0] * inMatrix2[12 + 0] + inMatrix1[3 + 4] * inMatrix2[12 + 1] + inMatrix1[3 + 8] * inMatrix2[12 + 2] + inMatrix1[3 + 12] * inMatrix2[12 + 3];
        }

        // Multiplies a 4x4 matrix by a 4x1 vector
        public static void multiplyVector(float[] outVector, float[] inMatrix, float[] inVector)
        {
            // Computes out = M * v with v as a column. outVector must differ from inVector,
            // because outVector[0] is written before inVector[0] is read for the other three rows.
            outVector[0] = inMatrix[0] * inVector[0] + inMatrix[4] * inVector[1] + inMatrix[8] * inVector[2] + inMatrix[12] * inVector[3];
            outVector[1] = inMatrix[1] * inVector[0] + inMatrix[5] * inVector[1] + inMatrix[9] * inVector[2] + inMatrix[13] * inVector[3];
            outVector[2] = inMatrix[2] * inVector[0] + inMatrix[6] * inVector[1] + inMatrix[10] * inVector[2] + inMatrix[14] * inVector[3];
            outVector[3] = inMatrix[3] * inVector[0] + inMatrix[7] * inVector[1] + inMatrix[11] * inVector[2] + inMatrix[15] * inVector[3];
        }

        // Translates the specified matrix
        public static void translateMatrix(float[] matrix, float originX, float originY, float originZ)
        {
            // Post-multiplies by a translation: column 3 becomes M * (originX, originY, originZ,
            // 1) and columns 0 to 2 stay unchanged, so the update can be done in place. Starting
            // from the identity, a call with (2, 3, 4) sets entries 12, 13 and 14 to 2, 3 and 4.
            matrix[12] += matrix[0] * originX + matrix[4] * originY + matrix[8] * originZ;
            matrix[13] += matrix[1] * originX + matrix[5] * originY + matrix[9] * originZ;
            matrix[14] += matrix[2] * originX + matrix[6] * originY + matrix[10] * originZ;
            matrix[15] += matrix[3] * originX + matrix[7] * originY + matrix[11] * originZ;
        }

        // Scales the specified matrix
        public static void scaleMatrix(float[] matrix, float xScale, float yScale, float zScale)
        {
            // Post-multiplies by diag(xScale, yScale, zScale, 1) by scaling columns 0, 1 and 2.
            // Column 3 is left alone, so a translation already in the matrix is not scaled.
            matrix[0] *= xScale; matrix[1] *= xScale; matrix[2] *= xScale; matrix[3] *= xScale;
            matrix[4] *= yScale; matrix[5] *= yScale; matrix[6] *= yScale; matrix[7] *= yScale;
            matrix[8] *= zScale; matrix[9] *= zScale; matrix[10] *= zScale; matrix[11] *= zScale;
        }

        public static void rotateMatrix(float[] matrix, double angle, float x, float y, float z)
        {
            // Builds the rotation in a fresh array, forms matrix * rotation in a second array
            // because multiplyMatrix cannot write into one of its inputs, then copies the result
            // back. Two arrays are allocated on each call.
            float[] rotationalMatrix = new float[16];
            float[] tempMatrix = new float[16];
            createRotateMatrix(rotationalMatrix, angle, x, y, z);
            multiplyMatrix(tempMatrix, matrix, rotationalMatrix);
            copyMatrix(matrix, tempMatrix);
        }
        public static void skewMatrix(float[] matrix, float skewX, float skewY)
        {
            // Follows the same pattern as rotateMatrix: matrix becomes matrix * skew, going
            // through tempMatrix for the same aliasing reason.
            float[] skewMatrix = new float[16];
            float[] tempMatrix = new float[16];
            createSkewMatrix(skewMatrix, skewX, skewY);
            multiplyMatrix(tempMatrix, matrix, skewMatrix);
            copyMatrix(matrix, tempMatrix);
        }
        public static void createRotateMatrix(float[] outMatrix, double angle, float x, float y, float z)
        {
            // angle arrives in degrees and is converted to radians here before Math.Sin and
            // Math.Cos are called.
            angle = angle * Math.PI / 180;
            float sine = (float)Math.Sin(angle);
            float cosine = (float)Math.Cos(angle);
            float oneMinusCosine = 1.0f - cosine;
            // Axis-angle rotation. The axis (x, y, z) is used as given and not normalized, so it
            // must have unit length for a pure rotation; a longer axis also adds scale and shear.
            float xxValue = oneMinusCosine * x;
            float yyValue = oneMinusCosine * y;
            float zzValue = oneMinusCosine * z;
            float xyzSin = sine * z;
            float xzySin = sine * y;
            float yzxSin = sine * x;

            // For 90 degrees about (0, 0, 1), cosine is about 0 and sine is 1. Entries 0 and 5
            // become about 0, entry 1 becomes 1, entry 4 becomes -1 and entry 10 becomes 1, so
            // column 0 is (0, 1, 0) and the x axis turns onto the y axis.
            outMatrix[0] = xxValue * x + cosine;
            outMatrix[1] = xxValue * y + xyzSin;
            outMatrix[2] = xxValue * z - xzySin;
            // The fourth row and column are set to those of the identity, so this matrix adds no
            // translation and leaves w unchanged.
            outMatrix[3] = 0.0f;
            outMatrix[4] = xxValue * y - xyzSin;
            outMatrix[5] = yyValue * y + cosine;
            outMatrix[6] = yyValue * z + yzxSin;
            outMatrix[7] = 0.0f;
            outMatrix[8] = xxValue * z + xzySin;
            outMatrix[9] = yyValue * z - yzxSin;
            outMatrix[10] = zzValue * z + cosine;
            outMatrix[11] = 0.0f;
            outMatrix[12] = 0.0f;
            outMatrix[13] = 0.0f;
            outMatrix[14] = 0.0f;
            outMatrix[15] = 1.0f;
        }

        // create a skew matrix
        public static void createSkewMatrix(float[] outMatrix, float skewX, float skewY)
        {
            // skew=0 means no skew!
            /*
            Visually: (Where angle is expressed as a ratio per pixel away from skew.
                              angle y
             ___               __!
            |   |     =>      /  !
            !___!            /___!
                          angle x
            */
            outMatrix[0] = 1.0f; outMatrix[1] = skewY; outMatrix[2] = 0.0f; outMatrix[3] = 0.0f;
            // Entry 4 (row 0, column 1) adds skewX times y to x, and entry 1 (row 1, column 0)
            // adds skewY times x to y. With skewX = 0.5 and skewY = 0, the point (0, 2) maps to
            // (1, 2).
            outMatrix[4] = skewX; outMatrix[5] = 1.0f; outMatrix[6] = 0.0f; outMatrix[7] = 0.0f;
            outMatrix[8] = 0.0f; outMatrix[9] = 0.0f; outMatrix[10] = 1.0f; outMatrix[11] = 0.0f;
            outMatrix[12] = 0.0f; outMatrix[13] = 0.0f; outMatrix[14] = 0.0f; outMatrix[15] = 1.0f;
        }

        public static void createFrustumMatrix(float[] outMatrix, float left, float right, float bottom, float top, float zNear, float zFar)
        {
            // Perspective projection that maps eye-space z = -zNear to normalized depth -1 and z =
            // -zFar to +1. With left = bottom = -1, right = top = 1, zNear = 1 and zFar = 3, entry
            // 10 is -2 and entry 14 is -3, so a point at z = -3 gives clip z = 6 - 3 = 3 and w =
            // 3, which is depth 1.
            outMatrix[0] = 2 * zNear / (right - left);  outMatrix[1] = 0;                           outMatrix[2] = 0;                               outMatrix[3] = 0;
            outMatrix[4] = 0;                           outMatrix[5] = 2 * zNear / (top - bottom);  outMatrix[6] = 0;                               outMatrix[7] = 0;
            // Entry 11 = -1 makes clip w equal -z, and entry 15 = 0 keeps the input w out of it.
            // This is the last row that project relies on. Equal left and right, equal bottom and
            // top, or equal zNear and zFar divide by zero and give infinity or NaN rather than an
            // exception.
            outMatrix[8] = (right + left) / (right - left); outMatrix[9] = (top + bottom) / (top - bottom); outMatrix[10] = -(zFar + zNear) / (zFar - zNear); outMatrix[11] = -1;
            outMatrix[12] = 0;                          outMatrix[13] = 0;                          outMatrix[14] = -2 * zFar * zNear / (zFar - zNear); outMatrix[15] = 0;
        }

        public static void createOrthoMatrix(float[] outMatrix, float left, float right, float bottom, float top, float zNear, float zFar)
        {
            // Orthographic projection that keeps w at 1 and maps left..right to -1..1. For left =
            // 0 and right = 800, entry 0 is 0.0025 and entry 12 is -1, so x = 0 maps to -1 and x =
            // 800 maps to 1.
            outMatrix[0] = 2 / (right - left);               outMatrix[1] = 0;                           outMatrix[2] = 0;                              outMatrix[3] = 0;
            outMatrix[4] = 0;                                outMatrix[5] = 2 / (top - bottom);          outMatrix[6] = 0;                              outMatrix[7] = 0;
            // Entries 10 and 14 map eye z = -zNear to -1 and z = -zFar to +1, the same depth range
            // as createFrustumMatrix but without a divide by w.
            outMatrix[8] = 0;                                outMatrix[9] = 0;                           outMatrix[10] = -2 / (zFar - zNear);            outMatrix[11] = 0;
            outMatrix[12] = -(right + left) / (right - left); outMatrix[13] = -(top + bottom) / (top - bottom); outMatrix[14] = -(zFar + zNear) / (zFar - zNear); outMatrix[15] = 1;
        }

        // Math Projection from Coordinate space to screen space
        // Return true if we were able to back-project otherwise false.
        // If we could not back-project, we are not in viewport frustum
        static float[] frameTempo = new float[8];
        /// <summary>
        /// Stores the eye-space point in frameTempo[0..3] and the clip-space point in
        /// frameTempo[4..7]. That static array is shared by every call, so calls must not overlap.
        /// screenCoordinate is written only when the method returns true: x and y in window units
        /// and z in 0..1.
        /// </summary>
        public static bool project(float locX, float locY, float locZ,
				 float[] modelview, float[] projection,
				 float[] viewport,
				 float[] screenCoordinate)
        {
            /* Modelview transform */
            frameTempo[0] = modelview[0] * locX + modelview[4] * locY + modelview[8] * locZ + modelview[12]; /* w is always 1 */
            // Input w is taken as 1, so column 3 of modelview is added without scaling.
            frameTempo[1] = modelview[1] * locX + modelview[5] * locY + modelview[9] * locZ + modelview[13];
            frameTempo[2] = modelview[2] * locX + modelview[6] * locY + modelview[10] * locZ + modelview[14];
            frameTempo[3] = modelview[3] * locX + modelview[7] * locY + modelview[11] * locZ + modelview[15];

            /* Projection transform, the final row of projection matrix is always [0 0 -1 0]
               so we optimize for that. */
            frameTempo[4] = projection[0] * frameTempo[0] + projection[4] * frameTempo[1] + projection[8] * frameTempo[2] + projection[12] * frameTempo[3];
            // Only the first three clip rows are computed from projection, and clip w is set to
            // minus eye z. That matches the last row of a createFrustumMatrix result but not one
            // from createOrthoMatrix, whose last row is 0 0 0 1.
            frameTempo[5] = projection[1] * frameTempo[0] + projection[5] * frameTempo[1] + projection[9] * frameTempo[2] + projection[13] * frameTempo[3];
            frameTempo[6] = projection[2] * frameTempo[0] + projection[6] * frameTempo[1] + projection[10] * frameTempo[2] + projection[14] * frameTempo[3];
            frameTempo[7] = -frameTempo[2];

            // renderProjectedDepth receives clip z before perspective division. It is updated even
            // when the method goes on to return false.
            renderProjectedDepth = frameTempo[6];

            /* The result normalizes between -1 and 1 */
            if (frameTempo[7] == 0.0)	/* The w value */
                return false;
            // Reached whenever eye z is not exactly zero. A point behind the eye gives a negative
            // w here and also reaches this line.
            frameTempo[7] = 1 / frameTempo[7];
            /* Perspective division */
            frameTempo[4] *= frameTempo[7];
            frameTempo[5] *= frameTempo[7];
            frameTempo[6] *= frameTempo[7];
            /* Window coordinates */
            /* Screen size */
            screenCoordinate[0] = (frameTempo[4] * 0.5f + 0.5f) * viewport[2] + viewport[0];
            // Maps normalized x and y from -1..1 into the viewport, given as x, y, width, height.
            // With viewport (0, 0, 800, 600), normalized x = 0.5 lands at 0.75 * 800 = 600, and
            // depth -1..1 becomes 0..1 on the next line.
            screenCoordinate[1] = (frameTempo[5] * 0.5f + 0.5f) * viewport[3] + viewport[1];
            // Map depth to range 0-1
            screenCoordinate[2] = (1.0f + frameTempo[6]) * 0.5f;
            return true;
        }

        // The inverted_MVP matrix is the modelview and projection concactenated before the viewport is applied.
        public static bool unProjectFast(float winx, float winy, float winz,
                                    float[] invertedMVP,
                                    float[] viewport,
                                    float[] objectCoordinate)
        {

            // We have to get the coordinate back into the clip space (PROJECTION)
            float[] in1 = new float[4]; float[] out1 = new float[4];
            // Undoes project's viewport step: with viewport (0, 0, 800, 600), winx = 600 gives 600
            // / 800 * 2 - 1 = 0.5. invertedMVP must already be the inverse of projection *
            // modelview, and the method does not check this.
            in1[0] = (winx - viewport[0]) / viewport[2] * 2 - 1;
            in1[1] = (winy - viewport[1]) / viewport[3] * 2 - 1;
            in1[2] = 2*winz-1; // Depth buffer is 0.0 - 1.0, so adjust for the full coverage of the projection -1.0 - 1.0
            in1[3] = 1.0f;

            /* Map x, y and z to range -1 to 1 */
            /* Map x,y to viewport */
            multiplyVector(out1, invertedMVP, in1);

            // A zero w means the window point has no finite object-space position. The method then
            // returns false and leaves objectCoordinate untouched.
            if (out1[3] == 0.0f)
                return false;
            // Dividing x, y and z by w undoes the perspective division that project applied.
            out1[3] = 1 / out1[3];
            objectCoordinate[0] = out1[0] * out1[3];
            objectCoordinate[1] = out1[1] * out1[3];
            objectCoordinate[2] = out1[2] * out1[3];
            return true;
        }

        // Results are computed in the required order from projection*modelview matrix
        public static bool unProject(float winx, float winy, float winz,
				 float[] modelview, float[] projection,
				 float[] viewport,
				 float[] objectCoordinate)
        {
            // Allocates four arrays and inverts a new product on every call. unProjectFast takes
            // the inverse ready-made, so a single inversion can serve many points.
            float[] inv = new float[16];
            float[] product = new float[16];
            float[] in1 = new float[4]; float[] out1 = new float[4];
            // In column-major order, projection * modelview applies modelview first, the same
            // order project uses.
            multiplyMatrix(product, projection, modelview);
            // A singular product makes the method return false before objectCoordinate is written.
            if (!invertMatrix(inv, product)) return false;

            /* Map x and y from window coordinates */
            in1[0] = (winx - viewport[0]) / viewport[2] * 2 - 1;
            in1[1] = (winy - viewport[1]) / viewport[3] * 2 - 1;
            // Correct, add 1.0 to -1.0, divide by 2.0 to map
            in1[2] = 2*winz-1; // Depth buffer is 0.0 - 1.0, so adjust for the full coverage of the projection -1.0 - 1.0
            in1[3] = 1.0f;

            /* Map x, y and z to range -1 to 1 */
            /* Map x,y to viewport */
            multiplyVector(out1, inv, in1);

            // Handles w the same way unProjectFast does: a zero w returns false with no output,
            // otherwise x, y and z are divided by w.
            if (out1[3] == 0.0f)
                return false;
            out1[3] = 1 / out1[3];
            objectCoordinate[0] = out1[0] * out1[3];
            objectCoordinate[1] = out1[1] * out1[3];
            objectCoordinate[2] = out1[2] * out1[3];
            return true;
        }

        // Created normal matrix from ModelView Matrix; STIL USING CHEAP DETERMINANT CHECK
        // Assumes MV matrix is 4x4, Normal should be 3x3
        // Simple Math on the MV matrix, should not need to transpose on GLSL!
        public static bool createNormalMatrix(float[] outNormalMatrix3x3, float[] inMVMatrix4x4)
        {
            // Checking to see if it's 0 would avoid a crash,
            // but suffering really horrible lagg at that point.
            // Therefore, check to see if the determinant
            // is 0. If it is, our math will go to shit anyway,
            // so we are just avoiding the time spent lagging.
            float det = inMVMatrix4x4[0] * (inMVMatrix4x4[5] * inMVMatrix4x4[10] - inMVMatrix4x4[9] * inMVMatrix4x4[6]) -
                  inMVMatrix4x4[1] * (inMVMatrix4x4[4] * inMVMatrix4x4[10] - inMVMatrix4x4[6] * inMVMatrix4x4[8]) +
                  inMVMatrix4x4[2] * (inMVMatrix4x4[4] * inMVMatrix4x4[9] - inMVMatrix4x4[5] * inMVMatrix4x4[8]);
            // The determinant is that of the upper-left 3x3 only, expanded along its first column.
            // On an exact zero the method returns false before writing anything, so
            // outNormalMatrix3x3 keeps its previous contents.
            if (det == 0) { return false; }
            det = 1 / det;
            // Each entry is a cofactor of the upper-left 3x3 divided by the determinant, stored
            // column-major at index column*3 + row. Cofactors over the determinant form the
            // inverse transpose, so no separate transpose is needed. For a uniform scale of 2, det
            // is 8 and each diagonal cofactor is 4, giving 0.5 on the diagonal.
            outNormalMatrix3x3[0] = (inMVMatrix4x4[5] * inMVMatrix4x4[10] - inMVMatrix4x4[9] * inMVMatrix4x4[6]) * det;
            outNormalMatrix3x3[3] = -(inMVMatrix4x4[1] * inMVMatrix4x4[10] - inMVMatrix4x4[2] * inMVMatrix4x4[9]) * det;
            outNormalMatrix3x3[6] = (inMVMatrix4x4[1] * inMVMatrix4x4[6] - inMVMatrix4x4[2] * inMVMatrix4x4[5]) * det;

            // This group fills row 1 of the result (indices 1, 4, 7) from the cofactors of source
            // entries 1, 5 and 9. The group above filled row 0, and the next group fills row 2
            // (indices 2, 5, 8).
            outNormalMatrix3x3[1] = -(inMVMatrix4x4[4] * inMVMatrix4x4[10] - inMVMatrix4x4[6] * inMVMatrix4x4[8]) * det;
            outNormalMatrix3x3[4] = (inMVMatrix4x4[0] * inMVMatrix4x4[10] - inMVMatrix4x4[2] * inMVMatrix4x4[8]) * det;
            outNormalMatrix3x3[7] = -(inMVMatrix4x4[0] * inMVMatrix4x4[6] - inMVMatrix4x4[4] * inMVMatrix4x4[2]) * det;

            outNormalMatrix3x3[2] = (inMVMatrix4x4[4] * inMVMatrix4x4[9] - inMVMatrix4x4[8] * inMVMatrix4x4[5]) * det;
            outNormalMatrix3x3[5] = -(inMVMatrix4x4[0] * inMVMatrix4x4[9] - inMVMatrix4x4[8] * inMVMatrix4x4[1]) * det;
            outNormalMatrix3x3[8] = (inMVMatrix4x4[0] * inMVMatrix4x4[5] - inMVMatrix4x4[4] * inMVMatrix4x4[1]) * det;
            return true;
        }
        #endregion
    }
}
