using System;
using OpenTK.Graphics.OpenGL;
using app.core;

namespace rendering.core
{
	internal class camera
	{
		/// <summary>
		/// The modelview stack holds at most 16 saved matrices; push and pop check no bounds, so a
		/// seventeenth push or a pop on an empty stack throws IndexOutOfRangeException.
		/// </summary>
		private const int stackSize = 16;
		//
		// The matrices must be one continuous array of floats because they are consumed by OpenGL via pointers.
		// Theoretically we might have been able to use fixed arrays in C#, but the extra memory copies aren't performance critical here.
		public float[] envViewport = new float[4]; // In using OpenGL coordinates (x=0 to width, y=0 to height, z=0 to 1).
		public float[] envProjectionMatrix = new float[16];
		public float[] envModelviewMatrix = new float[16];
		public float[] envMVPMatrix = new float[16];
		public float[] envUnprojectMatrix = new float[16];
		public float[] envNormalMatrix = new float[9];
		public float envNearPlane, envFarPlane;
		public float envNearLeft, envNearRight, envNearBottom, envNearTop;
		public double worldAngleX, worldAngleY, worldAngleZ; // In degrees for convenience.
		public bool worldOrderZYX;
		//
		private float[][] stackModelview = {
			new float[16], new float[16],
			new float[16], new float[16],
			new float[16], new float[16],
			new float[16], new float[16],
			new float[16], new float[16],
			new float[16], new float[16],
			new float[16], new float[16],
			new float[16], new float[16]
		};
		//
		private int stackCount;
		private float[] fTempo = new float[8];
		private float[] locNear = new float[3];
		private float[] locFar = new float[3];
		//
		public float twoD_X, twoD_Y, twoD_Z; // The projected 2D screen coordinates and distance from eye.
		public float twoD_Radius; // The radius of the projected 2D circle.
		public bool twoD_Visible; // Optimized version of a spherical view-frustum test.
		private float projectedDepth;
		private float[] projectLoc = new float[3];

		//
		public camera()
		{
			// The world angles start at zero so faceTheCamera does nothing until setWorldAngles
			// has been called.
			stackCount = 0;
			worldAngleX = 0.0;
			worldAngleY = 0.0;
			worldAngleZ = 0.0;
			worldOrderZYX = false;
		}

		// Find out about your system's actual current state: The viewport.
		public void setViewPort(float x, float y, float width, float height)
		{
			envViewport[0] = x; envViewport[1] = y; envViewport[2] = width; envViewport[3] = height;
		}

		// Generate the model-view-projection (MVP) matrix.
		// Things like an object's scale, translation, etc. are all applied to the modelview matrix.
		// A projection matrix defines your camera as a mathematical frustrum (left, right, bottom, top, near, far).
		// A weak optimization in OpenGL is to combine the two matrices into one and avoid the extra math of multiplying 
		// a bunch of 3D points by a pair of matrices. We're using 3D vector translations; whereas the hardware prefers 4D vectors (xyzw).
		public float[] createMVPMatrix()
		{
			// Projection is on the left, so a point is taken through the modelview first and then
			// the projection: MVP = P * MV.
			matrix4x4.multiplyMatrix(envMVPMatrix, envProjectionMatrix, envModelviewMatrix);
			return envMVPMatrix;
		}

		// In advanced 3D lighting, we need to apply an additional computation to our normal vectors.
		public float[] createNormalMatrix()
		{
			matrix4x4.createNormalMatrix(envNormalMatrix, envModelviewMatrix);
			return envNormalMatrix;
		}

		public void transformNormal(float[] outNormal, float[] inNormal)
		{
			// The 3x3 normal matrix is stored column-major like the 4x4 ones, so each output row
			// reads elements 0,3,6 then 1,4,7 then 2,5,8.
			outNormal[0] = envNormalMatrix[0] * inNormal[0] + envNormalMatrix[3] * inNormal[1] + envNormalMatrix[6] * inNormal[2];
			outNormal[1] = envNormalMatrix[1] * inNormal[0] + envNormalMatrix[4] * inNormal[1] + envNormalMatrix[7] * inNormal[2];
			outNormal[2] = envNormalMatrix[2] * inNormal[0] + envNormalMatrix[5] * inNormal[1] + envNormalMatrix[8] * inNormal[2];
		}

		public void push()
		{
			// The current matrix is copied into a preallocated slot rather than stored by
			// reference, so later edits to envModelviewMatrix do not reach the saved copy.
			matrix4x4.copyMatrix(stackModelview[stackCount], envModelviewMatrix);
			++stackCount;
		}
		public void pop()
		{
			// Decrement first so stackCount points at the slot push last filled; every pop must
			// match an earlier push.
			--stackCount;
			matrix4x4.copyMatrix(envModelviewMatrix, stackModelview[stackCount]);
		}

		public void reset(bool modelview)
		{
			if (modelview)
				matrix4x4.loadIdentity(envModelviewMatrix);
			else matrix4x4.loadIdentity(envProjectionMatrix);
		}

		// Configure a perspective projection for your camera, with frustrum parameters.
		public void matrixFrustum(float left, float right, float bottom, float top, float zNear, float zFar)
		{
			// The near-plane extents are cached here because the viewport-to-near-plane helpers
			// and projectDepth read them later without rebuilding the matrix.
			envNearPlane = zNear;
			envFarPlane = zFar;
			envNearLeft = left; envNearRight = right;
			envNearBottom = bottom; envNearTop = top;
			matrix4x4.createFrustumMatrix(envProjectionMatrix, left, right, bottom, top, zNear, zFar);
		}

		// Configure an orthogonal projection for your camera, with frustrum parameters.
		public void matrixOrtho(float left, float right, float bottom, float top, float zNear, float zFar)
		{
			envNearPlane = zNear;
			envFarPlane = zFar;
			envNearLeft = left; envNearRight = right;
			envNearBottom = bottom; envNearTop = top;
			matrix4x4.createOrthoMatrix(envProjectionMatrix, left, right, bottom, top, zNear, zFar);
		}

		/// <summary>
		/// Only valid after matrixFrustum; an ortho matrix keeps different terms in elements 10 and
		/// 14, and this overwrites them with perspective values.
		/// </summary>
		public void matrixChangeFarPlane(float zFar)
		{
			envFarPlane = zFar;
			// These are the two variables that are actually affected by changing zFar:
			envProjectionMatrix[10] = -(envFarPlane + envNearPlane) / (envFarPlane - envNearPlane);
			// With near=3 and far=380: element 10 = -383/377 = about -1.016, element 14 =
			// -2280/377 = about -6.05.
			envProjectionMatrix[14] = (-2 * envFarPlane * envNearPlane) / (envFarPlane - envNearPlane);
		}

		// Offset the modelview matrix by translation.
		public void setLoc(float x, float y, float z)
		{
			matrix4x4.translateMatrix(envModelviewMatrix, x, y, z);
		}
		public void setScale(float x, float y, float z)
		{
			matrix4x4.scaleMatrix(envModelviewMatrix, x, y, z);
		}
		// angle=degrees.
		public void setAngle(double angle, double x, double y, double z)
		{
			matrix4x4.rotateMatrix(envModelviewMatrix, angle, (float)x, (float)y, (float)z);
		}
		/// <summary>
		/// The order changes the result because rotations do not commute; faceTheCamera undoes them
		/// in the reverse order using the angles and order saved below.
		/// </summary>
		public void setWorldAngles(double angleX, double angleY, double angleZ, bool zyxOrder)
		{
			if (zyxOrder)
			{
				// Zero angles are skipped so no identity rotation is multiplied in.
				if (angleZ != 0.0) setAngle(angleZ, 0.0, 0.0, 1.0);
				if (angleY != 0.0) setAngle(angleY, 0.0, 1.0, 0.0);
				if (angleX != 0.0) setAngle(angleX, 1.0, 0.0, 0.0);
			}
			else
			{
				if (angleX != 0.0) setAngle(angleX, 1.0, 0.0, 0.0);
				if (angleY != 0.0) setAngle(angleY, 0.0, 1.0, 0.0);
				if (angleZ != 0.0) setAngle(angleZ, 0.0, 0.0, 1.0);
			}
			worldAngleX = angleX;
			worldAngleY = angleY;
			worldAngleZ = angleZ;
			worldOrderZYX = zyxOrder;
		}
		public void faceTheCamera()
		{
			// The reversed sequence with negated angles cancels the world rotation, so later
			// geometry such as billboards faces the viewer.
			if (!worldOrderZYX)
			{
				if (worldAngleZ != 0.0) setAngle(-worldAngleZ, 0.0, 0.0, 1.0);
				if (worldAngleY != 0.0) setAngle(-worldAngleY, 0.0, 1.0, 0.0);
				if (worldAngleX != 0.0) setAngle(-worldAngleX, 1.0, 0.0, 0.0);
			}
			else
			{
				if (worldAngleX != 0.0) setAngle(-worldAngleX, 1.0, 0.0, 0.0);
				if (worldAngleY != 0.0) setAngle(-worldAngleY, 0.0, 1.0, 0.0);
				if (worldAngleZ != 0.0) setAngle(-worldAngleZ, 0.0, 0.0, 1.0);
			}
		}
		public void getEyePosition(float[] eyeLocation)
		{
			matrix4x4.getEyePosition(eyeLocation, envModelviewMatrix);
		}
		public float getDistanceFromEye(float[] eyeLocation, float locX, float locY, float locZ)
		{
			return matrix4x4.getDistanceFromEye(envModelviewMatrix, eyeLocation, locX, locY, locZ);
		}
		public float getDistanceFromEye(float[] eyeLocation)
		{
			return matrix4x4.getDistanceFromEye(envModelviewMatrix, eyeLocation);
		}

		// A combination of 4x4 matrix-vector multiplication, followed by homogeneous divide.
		// location=0 is left/bottom, location=1 is right/top.
		public bool projectPoint(float locX, float locY, float locZ, float[] locScreen)
		{
			// Transform the object point by the modelview matrix.
			fTempo[0] = envModelviewMatrix[0] * locX + envModelviewMatrix[4] * locY + envModelviewMatrix[8] * locZ + envModelviewMatrix[12];
			// The modelview is column-major: indices 12, 13 and 14 hold the translation, and index
			// 15 is normally 1.
			fTempo[1] = envModelviewMatrix[1] * locX + envModelviewMatrix[5] * locY + envModelviewMatrix[9] * locZ + envModelviewMatrix[13];
			fTempo[2] = envModelviewMatrix[2] * locX + envModelviewMatrix[6] * locY + envModelviewMatrix[10] * locZ + envModelviewMatrix[14];
			fTempo[3] = envModelviewMatrix[3] * locX + envModelviewMatrix[7] * locY + envModelviewMatrix[11] * locZ + envModelviewMatrix[15];

			// Transform the eye point (origin) by the projection matrix.
			fTempo[4] = envProjectionMatrix[0] * fTempo[0] + envProjectionMatrix[4] * fTempo[1] + envProjectionMatrix[8] * fTempo[2] + envProjectionMatrix[12] * fTempo[3];
			fTempo[5] = envProjectionMatrix[1] * fTempo[0] + envProjectionMatrix[5] * fTempo[1] + envProjectionMatrix[9] * fTempo[2] + envProjectionMatrix[13] * fTempo[3];
			fTempo[6] = envProjectionMatrix[2] * fTempo[0] + envProjectionMatrix[6] * fTempo[1] + envProjectionMatrix[10] * fTempo[2] + envProjectionMatrix[14] * fTempo[3];

			// Get the actual z component for the projection so we can divide by that next.
			fTempo[7] = -fTempo[2];
			// The clip-space w (the eye depth) is kept before the divide so projectSize can scale
			// by depth from this last call.
			projectedDepth = fTempo[7];
			// A point on the eye plane has w=0 and cannot be divided; locScreen is then left
			// unchanged.
			if (fTempo[7] == 0.0)
				return false;

			// "The homogeneous divide is where you take the input position and divide it by the clip-space's w coordinate.
			// The resulting value is called the Normalized Device Coordinates (NDC) value."
			fTempo[7] = 1.0F / fTempo[7];
			fTempo[4] *= fTempo[7];
			fTempo[5] *= fTempo[7];
			fTempo[6] *= fTempo[7];

			// Map to viewport, "Window space is obtained by transforming the output position by a viewport and depth range.
			// Once the NDC has been computed, that is used to compute window space."
			locScreen[0] = (fTempo[4] * 0.5F + 0.5F) * envViewport[2] + envViewport[0];
			locScreen[1] = (fTempo[5] * 0.5F + 0.5F) * envViewport[3] + envViewport[1];
			// OpenGL z-values span -1 to +1, rather than 0 to 1.
			locScreen[2] = (1.0F + fTempo[6]) * 0.5F;
			return true;
		}
		// The perspective-default version of the OpenGL projection, size scales linearly with scene size.
		public float projectDepth(float depth)
		{
			// A zero distance returns 0, which means no minimum-distance cull in boundsAreVisible.
			if (depth == 0F)
				return 0.0F;
			depth = depth + envNearPlane;
			depth = (envProjectionMatrix[10] * -(depth) + envProjectionMatrix[14]) / depth;
			return (1.0F + depth) * 0.5F;
		}

		// Scaling an object at a given distance from the camera.
		public float projectSize(float size)
		{
			// projectedDepth comes from the most recent projectPoint call, so this must follow it.
			if (size == 0F || projectedDepth == 0F)
				return 0.0F;
			// Element 0 is 2*near/(right-left); halving maps NDC units to pixels across the
			// viewport width.
			return 0.5F * ((envProjectionMatrix[0] * size) / projectedDepth) * envViewport[2];
		}

		// Do a frustrum view check on a meshes internal bounding sphere.
		public bool boundsAreVisible(float locX, float locY, float locZ, float radius, float minDistFromCamera)
		{
			// The return value is ignored; if w is zero, projectLoc keeps the previous point's
			// values.
			projectPoint(locX, locY, locZ, projectLoc);
			twoD_X = projectLoc[0];
			twoD_Y = projectLoc[1];
			twoD_Z = projectLoc[2];
			// Perspective completely out of range makes the rest of the object sizing code explode, so it's a special case.
			if (twoD_Z < 0 || twoD_Z > 1.0F)
			{
				twoD_Visible = false;
				return twoD_Visible;
			}
			// Check this here to avoid more perspective calculations.
			if (twoD_Z < projectDepth(minDistFromCamera))
			{
				twoD_Visible = false;
				return twoD_Visible;
			}
			twoD_Visible = true;
			// twoD_Radius optimizes the check and needs to be cached to support skinny meshes.
			twoD_Radius = projectSize(radius);
			// The disc is hidden only when it lies entirely outside a viewport edge, so objects
			// that are partly on screen stay visible.
			if (twoD_X + twoD_Radius < envViewport[0] || twoD_X - twoD_Radius > envViewport[0] + envViewport[2] ||
				twoD_Y + twoD_Radius < envViewport[1] || twoD_Y - twoD_Radius > envViewport[1] + envViewport[3])
			{
				twoD_Visible = false;
			}
			return twoD_Visible;
		}

		//
		// Reverse mapping (2D screen to 3D space) must use each frame's dynamic projection and modelview values.
		//
		/// <summary>
		/// Generate an Unproject matrix from the current model-view and projection matrices.
		/// This includes the MVP matrix, appended by some special OpenGL calculations, 
		/// which may use more clock-cycles than you'd like (do this math sparingly).
		/// </summary>
		public void createUnprojectMatrix()
		{
			// The MVP is rebuilt here rather than reused, so the inverse always matches the
			// current matrices even if createMVPMatrix was not called.
			matrix4x4.multiplyMatrix(envMVPMatrix, envProjectionMatrix, envModelviewMatrix);
			matrix4x4.invertMatrix(envUnprojectMatrix, envMVPMatrix);
		}

		/// <summary>
		/// GLUnProject for mapping 2D window space to 3D world space.
		/// We can use these values as our range search for clicking on a built mesh.
		/// An object-based distance from eye filter, can determine it exactly.
		/// Pass in any 3D world space value, so that the Z of X, Y, and Z match, 
		/// and create a location vector that occurs on the camera's frustum projection of this plane. 
		/// </summary>
		/// <param name="screenX">Window-relative in pixels</param>
		/// <param name="screenY">Window-relative in pixels</param>
		/// <param name="worldZ">This is used to produce one 3D coordinate</param>
		/// <param name="loc3D">This array is used to return x,y,z</param>
		/// <returns>True if completed without error</returns>
		public bool unprojectPoint(float screenX, float screenY, float worldZ, float[] loc3D)
		{
			// If the 2D Z is set to 0, then the point will be on the near plane of this frustum (actually about 1 mm closer).
			if (!matrix4x4.unProjectFast(screenX, screenY, 0F,
				envUnprojectMatrix, envViewport, locNear))
			{
				return false;
			}
			// If the 2D Z is set to 1, then the point will be on the far plane of this frustum (actually 1 mm farther out).
			if (!matrix4x4.unProjectFast(screenX, screenY, 1F,
				envUnprojectMatrix, envViewport, locFar))
			{
				return false;
			}
			// Straight-line interpolation between the near and far points, chosen so loc3D[2]
			// equals worldZ. If both points share the same z, this divides by zero.
			loc3D[0] = (locFar[0] - locNear[0]) * (worldZ - locNear[2]) / (locFar[2] - locNear[2]) + locNear[0];
			loc3D[1] = (locFar[1] - locNear[1]) * (worldZ - locNear[2]) / (locFar[2] - locNear[2]) + locNear[1];
			// Algebraically this reduces to worldZ, apart from rounding.
			loc3D[2] = (locFar[2] - locNear[2]) * (worldZ - locNear[2]) / (locFar[2] - locNear[2]) + locNear[2];
			return true;
		}

		/// <summary>
		/// Results will tell you the normalized direction of a 3D vector that points from the eye through the screen coordinate given and into the 3D world space.
		/// The absolute distance from the camera only comes from these coordinates in a ortho view.
		/// </summary>
		/// <param name="screenX">Window-relative in pixels</param>
		/// <param name="screenY">Window-relative in pixels</param>
		/// <param name="dir3D">A direction in 3D space where X, Y, and Z point.</param>
		/// <returns>True if completed without error</returns>
		public bool unprojectDirection(float screenX, float screenY, float[] dir3D)
		{
			if (!matrix4x4.unProjectFast(screenX, screenY, 0F,
				envUnprojectMatrix, envViewport, locNear))
			{
				return false;
			}
			// The Z dictates that the end point of this vector is on the far clipping plane of the frustum.
			// The direction then is the vector from (0,0,0 to X,Y,Z) in the return values.
			if (!matrix4x4.unProjectFast(screenX, screenY, 1F,
				envUnprojectMatrix, envViewport, dir3D))
			{
				return false;
			}
			// Take the results and return the actual vector from origin to end
			dir3D[0] -= locNear[0];
			dir3D[1] -= locNear[1];
			dir3D[2] -= locNear[2];
			// Now normalize that vector
			float length = (float)Math.Sqrt((dir3D[0] * dir3D[0]) + (dir3D[1] * dir3D[1]) + (dir3D[2] * dir3D[2]));
			dir3D[0] /= length;
			dir3D[1] /= length;
			dir3D[2] /= length;
			return true;
		}
		//
		public bool unprojectDirection2D(float screenX, float screenY, float[] dir2D)
		{
			if (!matrix4x4.unProjectFast(screenX, screenY, 0F,
				envUnprojectMatrix, envViewport, locNear))
			{
				return false;
			}
			if (!matrix4x4.unProjectFast(screenX, screenY, 1F,
				envUnprojectMatrix, envViewport, locFar))
			{
				return false;
			}
			// Z is dropped, so the ray is normalised within the XY plane only; a ray along Z gives
			// length 0 and NaN.
			dir2D[0] = locFar[0] - locNear[0];
			dir2D[1] = locFar[1] - locNear[1];
			float length = (float)Math.Sqrt((dir2D[0] * dir2D[0]) + (dir2D[1] * dir2D[1]));
			dir2D[0] /= length;
			dir2D[1] /= length;
			return true;
		}
		//
		public float nearFromViewportX(float locX)
		{
			// Converts a pixel x to the matching x on the near plane; the viewport's left edge
			// maps to envNearLeft.
			return (((locX - envViewport[0]) / envViewport[2]) * (envNearRight - envNearLeft)) + envNearLeft;
		}
		public float nearFromViewportY(float locY)
		{
			// Y is flipped: pixel y equal to the viewport's bottom value maps to envNearTop, so
			// this suits window coordinates whose y grows downward.
			return envNearTop - (((locY - envViewport[1]) / envViewport[3]) * (envNearTop - envNearBottom));
		}
		public float nearSizeX()
		{
			return envNearRight - envNearLeft;
		}
		public float nearSizeY()
		{
			return envNearTop - envNearBottom;
		}
		public float nearSizeMin()
		{
			// Returns the smaller of the near-plane width and height.
			return (envNearRight - envNearLeft < envNearTop - envNearBottom) ? (envNearRight - envNearLeft) : (envNearTop - envNearBottom);
		}
		public float nearSizeMax()
		{
			return (envNearRight - envNearLeft > envNearTop - envNearBottom) ? (envNearRight - envNearLeft) : (envNearTop - envNearBottom);
		}
		public float nearCenterX()
		{
			return (envNearRight + envNearLeft) / 2;
		}
		public float nearCenterY()
		{
			return (envNearTop + envNearBottom) / 2;
		}
		public float nearRatioX2Y()
		{
			return (envNearRight - envNearLeft) / (envNearTop - envNearBottom);
		}
		public float nearRatioY2X()
		{
			return (envNearTop - envNearBottom) / (envNearRight - envNearLeft);
		}
		public float nearSquareScaleX()
		{
			// The wider axis gets width/height and the other keeps 1; for a 16x9 near plane this
			// returns about 1.78.
			if (envNearTop - envNearBottom >= envNearRight - envNearLeft)
				return 1.0F;
			else return (envNearRight - envNearLeft) / (envNearTop - envNearBottom);
		}
		public float nearSquareScaleY()
		{
			if (envNearTop - envNearBottom <= envNearRight - envNearLeft)
				return 1.0F;
			else return (envNearTop - envNearBottom) / (envNearRight - envNearLeft);
		}
		public bool nearIsPortrait()
		{
			return (envNearTop - envNearBottom > envNearRight - envNearLeft);
		}
	}
}
