/*
 * Keeps up to 32 numbered light sources in view space and, for each object being drawn, copies the
 * few that matter most into fixed-size arrays of at most 8 entries that a shader can read.
 * setLightSource, setLightAttenuation, setLightSpotlight and setLightEnabled fill the per-index
 * list. setLightsForLocation then ranks the enabled lights against a point, and setChosenLights
 * copies the winners into the public lightShader arrays and sets lightShaderNum. Distances compare
 * positions transformed by the camera, so lights and query points must be set using the same
 * camera matrices. reset empties the list between uses.
 */
using System;

namespace rendering.core
{
	/* lighting functions */
	internal class lighting
	{
		/// <summary>
		/// Capacity of the private per-index list; every light index passed in must lie in 0 to 31.
		/// </summary>
		public const int lightMaxNum = 32;
		/// <summary>
		/// Most lights copied to the shader arrays; chooseLightsForModelview clamps larger requests
		/// to this.
		/// </summary>
		public const int shaderMaxLights = 8;
		/// <summary>
		/// Numbers of lights handed to setLightsForLocation for each kind of drawing.
		/// </summary>
		public enum levels { explosions = 5 }

		/// <summary>
		/// Shader slot s occupies entries 3s to 3s+2 of each vector array; only the first
		/// lightShaderNum slots are current after setChosenLights.
		/// </summary>
		public float[] lightShaderPosition = new float[shaderMaxLights * 3];
		public float[] lightShaderAttenuation = new float[shaderMaxLights * 3];
		public float[] lightShaderDiffuse = new float[shaderMaxLights * 3];
		public float[] lightShaderSpecular = new float[shaderMaxLights * 3];
		/// <summary>
		/// Fixed mid-grey ambient term; reset does not touch it.
		/// </summary>
		public float[] lightShaderAmbient = new float[3] {0.5f, 0.5f, 0.5f};
		public float[] lightShaderSpotDir = new float[shaderMaxLights * 3];
		public float[] lightShaderSpotCosCutoff = new float[shaderMaxLights];
		public float[] lightShaderSpotExponent = new float[shaderMaxLights];

		/// <summary>
		/// Indexed by light index, times three for vector values, and held in the view space of the
		/// camera passed when each light was set.
		/// </summary>
		private float[] lightListPosition = new float[lightMaxNum * 3];
		private float[] lightListAttenuation = new float[lightMaxNum * 3];
		private float[] lightListDiffuse = new float[lightMaxNum * 3];
		private float[] lightListSpecular = new float[lightMaxNum * 3];
		private float[] lightListSpotDir = new float[lightMaxNum * 3];
		private float[] lightListSpotCosCutoff = new float[lightMaxNum];
		private float[] lightListSpotExponent = new float[lightMaxNum];
		/// <summary>
		/// Subtracted from the distance when ranking, so a light with greater reach counts as
		/// nearer.
		/// </summary>
		private float[] lightListReach = new float[lightMaxNum];
		private bool[] lightEnabled = new bool[lightMaxNum];
		/// <summary>
		/// Scratch buffer reused for the indices chosen by each setLightsForModelview call.
		/// </summary>
		private int[] closestLights = new int[shaderMaxLights];
		
		public int lightShaderNum;
		/// <summary>
		/// One past the highest index set since reset; unset or disabled indices below it are
		/// skipped through lightEnabled.
		/// </summary>
		private int lightListNum;
		
		public lighting()
        {
			// Puts attenuation and the enabled flags into their default state; without it
			// attenuation would start at all zeros.
			reset();
		}
		
		/// <summary>
		/// Fills chosenLights with up to maxLights enabled indices, nearest first, and returns how
		/// many; locX to locZ must be in the same view space as the stored light positions.
		/// </summary>
		private int chooseLightsForModelview(int[] chosenLights, int maxLights, float locX, float locY, float locZ)
        {
			int numChosen = 0;
			if (maxLights > shaderMaxLights)
            {
				maxLights = shaderMaxLights;
			}
			// When the whole list fits, enabled lights are taken in index order with no ranking or
			// distance math.
			if (lightListNum <= maxLights)
            {
				for (int light = 0; light < lightListNum; light++)
                {
					if (lightEnabled[light])
                    {
						chosenLights[numChosen++] = light;
					}
				}
				return numChosen;
			}
			// Otherwise an insertion sort keeps the best maxLights scores, with distances[k]
			// holding the score of chosenLights[k].
			var distances = new Double[shaderMaxLights];
			for (int light = 0, light3 = 0; light < lightListNum; light++, light3 += 3)
            {
				if (lightEnabled[light])
                {
					var ldx = lightListPosition[light3] - locX;
					var ldy = lightListPosition[light3+1] - locY;
					var ldz = lightListPosition[light3+2] - locZ;
					var dist = Math.Sqrt(ldx * ldx + ldy * ldy + ldz * ldz);
					// Score is distance minus reach: a light 10 away with reach 8 scores 2 and
					// ranks ahead of one 3 away with reach 0.
					dist -= lightListReach[light];
					int chosen;
					for (chosen = 0; chosen < numChosen; chosen++)
                    {
						// Stops at the first stored score that is not smaller, so a new light goes
						// ahead of any with an equal score.
						if (dist <= distances[chosen])
							break;
					}
					// A light ranking past the last kept slot is dropped; until the list is full
					// it grows, after which each insertion pushes the worst entry off the end.
					if (chosen < maxLights)
                    {
						if (numChosen < maxLights)
							numChosen++;
						// Shifts entries right, from the end down to the insertion point, to open
						// slot chosen.
						for (var i = numChosen - 1; i > chosen; i--)
                        {
							chosenLights[i] = chosenLights[i - 1];
							distances[i] = distances[i - 1];
						}
						chosenLights[chosen] = light;
						distances[chosen] = dist;
					}
				}
			}
			return numChosen;
		}
		
		private void setLightsForModelview(int maxLights, float locX, float locY, float locZ)
        {
			var chosenNum = chooseLightsForModelview(closestLights, maxLights, locX, locY, locZ);
			setChosenLights(closestLights, chosenNum);
		}
		
		/// <summary>
		/// Clears both counts, sets attenuation back to constant 1 with no linear or quadratic
		/// falloff, zeroes the spot exponent and disables all 32 slots. Positions, colours, reach,
		/// spot cutoff and direction keep their old values until overwritten.
		/// </summary>
		public void reset()
        {
			lightShaderNum = 0;
			lightListNum = 0;
			for (int i = 0; i < lightMaxNum; i++)
            {
				lightListAttenuation[i * 3] = 1;
				lightListAttenuation[i * 3+1] = 0;
				lightListAttenuation[i * 3+2] = 0;
				lightListSpotExponent[i] = 0;
				lightEnabled[i] = false;
			}
		}
		
		/// <summary>
		/// Stores the position after multiplying it, as a point with w = 1, by the camera's
		/// envModelviewMatrix; diffuse and specular take the first three entries of each colour
		/// array. Enables the slot and raises lightListNum if needed, leaving attenuation and
		/// spotlight settings as they were.
		/// </summary>
		public void setLightSource(camera theCamera, int lightIndex, float locX, float locY, float locZ, float reach, float[] diffuseColor, float[] specularColor)
        {
			var v = lightIndex * 3;
			var pos = new float[4]{locX, locY, locZ, 1};
			var transP = new float[4];
			matrix4x4.multiplyVector(transP, theCamera.envModelviewMatrix, pos);
			lightListPosition[v] = transP[0];
			lightListPosition[v + 1] = transP[1];
			lightListPosition[v + 2] = transP[2];
			lightListDiffuse[v] = diffuseColor[0];
			lightListDiffuse[v + 1] = diffuseColor[1];
			lightListDiffuse[v + 2] = diffuseColor[2];
			lightListSpecular[v] = specularColor[0];
			lightListSpecular[v + 1] = specularColor[1];
			lightListSpecular[v + 2] = specularColor[2];
			lightListReach[lightIndex] = reach;
			lightEnabled[lightIndex] = true;
			if (lightIndex >= lightListNum) {
				lightListNum = lightIndex + 1;
			}
		}
		
		public void setLightAttenuation(int lightIndex, float constant, float linear, float quadratic)
        {
			var v = lightIndex * 3;
			lightListAttenuation[v] = constant;
			lightListAttenuation[v + 1] = linear;
			lightListAttenuation[v + 2] = quadratic;
		}
		
		public void setLightSpotlight(camera theCamera, int lightIndex, float x, float y, float z, double cutoffAngle, float exponent)
        {
			var v = lightIndex * 3;
			// An exponent of 0 marks a plain point light: cutoff cosine and direction are zeroed
			// and the angle is ignored.
			if (exponent == 0)
            {
				lightListSpotExponent[lightIndex] = exponent;
				lightListSpotCosCutoff[lightIndex] = 0;
				lightListSpotDir[v] = lightListSpotDir[v + 1] = lightListSpotDir[v + 2] = 0;
				return;
			}
			// cutoffAngle is in degrees; 60, for example, becomes π/3 and stores a cosine of 0.5.
			lightListSpotCosCutoff[lightIndex] = (float)Math.Cos(cutoffAngle / 180.0 * Math.PI);
			lightListSpotExponent[lightIndex] = exponent;
			var lightDir = new float[3]{x, y, z};
			var transDir = new float[3];
			// The normal matrix is built first, so the direction goes through the camera's normal
			// transform rather than the point transform used for positions.
			theCamera.createNormalMatrix();
			theCamera.transformNormal(transDir, lightDir);
			lightListSpotDir[v] = transDir[0];
			lightListSpotDir[v + 1] = transDir[1];
			lightListSpotDir[v + 2] = transDir[2];
		}
		
		public void setLightEnabled(int lightIndex, bool enabled)       
        {
			lightEnabled[lightIndex] = enabled;
		}
		
		public void setLightsForLocation(camera theCamera, int maxLights, float locX, float locY, float locZ)
        {
			// Transforms the query point exactly as light positions are transformed, so distances
			// compare points in one space.
			var pos = new float[4]{locX, locY, locZ, 1};
			var transP = new float[4];
			matrix4x4.multiplyVector(transP, theCamera.envModelviewMatrix, pos);
			setLightsForModelview(maxLights, transP[0], transP[1], transP[2]);
		}
		
		public void setLightsForLocation(camera theCamera, int maxLights)
        {
			// Takes elements 12, 13 and 14 of envModelviewMatrix directly as the view-space
			// location instead of transforming a given point.
			setLightsForModelview(maxLights, theCamera.envModelviewMatrix[12], theCamera.envModelviewMatrix[13], theCamera.envModelviewMatrix[14]);
		}
		
		/// <summary>
		/// Copies the listed lights into shader slots 0 to numLights-1 in the given order;
		/// numLights must not exceed 8 and each index must be a valid list entry. Slots beyond
		/// numLights keep their old values, and lightShaderNum tells how many are current.
		/// </summary>
		public void setChosenLights(int[] chosenLights, int numLights)
        {
			lightShaderNum = numLights;
			for (int shader = 0, shader3 = 0; shader < lightShaderNum; shader++, shader3 += 3)
            {
				var list = chosenLights[shader];
				var list3 = list * 3;
				lightShaderPosition[shader3] = lightListPosition[list3];
				lightShaderPosition[shader3 + 1] = lightListPosition[list3 + 1];
				lightShaderPosition[shader3 + 2] = lightListPosition[list3 + 2];
				lightShaderAttenuation[shader3] = lightListAttenuation[list3];
				lightShaderAttenuation[shader3 + 1] = lightListAttenuation[list3 + 1];
				lightShaderAttenuation[shader3 + 2] = lightListAttenuation[list3 + 2];
				lightShaderDiffuse[shader3] = lightListDiffuse[list3];
				lightShaderDiffuse[shader3 + 1] = lightListDiffuse[list3 + 1];
				lightShaderDiffuse[shader3 + 2] = lightListDiffuse[list3 + 2];
				lightShaderSpecular[shader3] = lightListSpecular[list3];
				lightShaderSpecular[shader3 + 1] = lightListSpecular[list3 + 1];
				lightShaderSpecular[shader3 + 2] = lightListSpecular[list3 + 2];
				lightShaderSpotDir[shader3] = lightListSpotDir[list3];
				lightShaderSpotDir[shader3 + 1] = lightListSpotDir[list3 + 1];
				lightShaderSpotDir[shader3 + 2] = lightListSpotDir[list3 + 2];
				lightShaderSpotCosCutoff[shader] = lightListSpotCosCutoff[list];
				lightShaderSpotExponent[shader] = lightListSpotExponent[list];
			}
		}
	}
}
