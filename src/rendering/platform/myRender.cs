/*
 * rendering platform Renderer, CLI version
 */

using System;
using rendering.core;
using rendering.model;
using OpenTK.Graphics.ES20;

namespace rendering.platform
{
	/// <summary>
	/// Draws models through OpenGL ES 2.0 with static shared state, and classInit must run once
	/// before anything else. It checks the GL version, sets the default depth and cull state, and
	/// creates the shaders. prepareModelViaPlatform copies a model's index, vertex, normal and
	/// texture-coordinate arrays into GPU buffers, then drops the CPU arrays. renderModel draws
	/// each group: setupShader activates the program, binds textures, attributes and blending, and
	/// renderGroup sets culling and issues the draw. The renderTexture table records which texture
	/// is on each sampler unit, so bindTexture can unbind the previous one.
	/// </summary>
	internal static class myRender
	{
		private static bool classIsInitialized = false;

		/// <summary>
		/// One slot per texture unit, 0 to 7; bindTexture indexes it by samplerID, so any other
		/// sampler ID throws IndexOutOfRangeException.
		/// </summary>
		private static myTexture[] renderTexture = new myTexture[8];

		/// <summary>
		/// Gates depth-test setup in classInit and the depth part of both clear methods; nothing
		/// here changes it.
		/// </summary>
		private static bool enableDepthBuffer = true;

		/// <summary>
		/// These four constants are the only keys getCapability answers; any other value yields
		/// false.
		/// </summary>
		public const int CAP_NON_POT_TEXTURE = 0;

		public const int CAP_NON_POT_MIPMAP = 1;

		public const int CAP_NON_POT_MIP_REPEAT = 2;

		public const int CAP_CAN_USE_MIPMAP = 3;

		private static int glMaxTextureSize;

		private static bool glCapNonPotTexture;

		private static bool glCapNonPotMipmap;

		private static bool glCapNonPotMipRepeat;

		private static bool glCapCanUseMipmap;

		private static void determineCapabilities()
		{
			// Parses the first three characters of the GL version string as major.minor, so a
			// string starting "2.1" gives 2.1; anything below 2.0 throws NotSupportedException.
			System.Version ver = new System.Version(GL.GetString(StringName.Version).Substring(0, 3));
			System.Version targetVer = new System.Version(2, 0);

			if (ver < targetVer)
				throw new System.NotSupportedException(string.Format("OpenGL {0} is required (you only have {1}).", targetVer, ver));

			glMaxTextureSize = 0;
			GL.GetInteger(GetPName.MaxTextureSize, out glMaxTextureSize);
			// The reported maximum is raised to at least 2048, so a driver reporting 1024 still
			// yields 2048 from getMaxTextureSize.
			if (glMaxTextureSize < 2048)
				glMaxTextureSize = 2048;

			// All four capability flags are set true without querying the driver.
			glCapNonPotMipRepeat = true;
			glCapNonPotMipmap = true;
			glCapNonPotTexture = true;
			glCapCanUseMipmap = true;
		}

		/// <summary>
		/// Returns null for a disabled group, a mesh index out of range, or a material with no
		/// program. Otherwise it leaves the program active and the group's buffers bound for
		/// renderGroup.
		/// </summary>
		private static shaderSetup setupShader(renderer renderEngine, mdlModel theModel, mdlGroup
		theGroup)
		{
			if (theGroup.disabled)
				return null;

			mdlMesh theMesh = null;
			if (theGroup.meshIndex >= 0 && theGroup.meshIndex < theModel.numMeshes)
				theMesh = theModel.meshArray[theGroup.meshIndex];
			if (theMesh == null)
				return null;

			// An out-of-range material index falls back to a newly added material when the model
			// has none, or else to material 0. The index is written back so renderGroup and later
			// passes see a valid one.
			int materialIndex = theGroup.materialIndex;
			mdlMaterial theMaterial = null;
			if (materialIndex >= 0 && materialIndex < theModel.numMaterials)
			{
				theMaterial = theModel.materialArray[materialIndex];
			}
			else
			{
				if (theModel.numMaterials == 0)
				{
					materialIndex = theModel.addNewMaterial();
				}
				else
				{
					materialIndex = 0;
				}
				theGroup.materialIndex = materialIndex;
				theMaterial = theModel.materialArray[materialIndex];
			}
			shaderSetup shaderSetup = theMaterial.shader;

			shaderSetup.makeReady(theModel, theGroup);
			myShader useShader = shaderSetup.useShader;
			// Deactivating here leaves no program active, and returning null makes callers skip
			// the draw.
			if (useShader == null)
			{
				myShader.deactivate();
				return null;
			}
			useShader.activate();

			// Binds each of the five textures to its sampler unit; a null texture only unbinds
			// whatever that unit held.
			bindTexture(shaderSetup.textureSamplerDiffuse, shaderSetup.textureDiffuse);
			bindTexture(shaderSetup.textureSamplerNormals, shaderSetup.textureNormals);
			bindTexture(shaderSetup.textureSamplerSpecular, shaderSetup.textureSpecular);
			bindTexture(shaderSetup.textureSamplerShininess, shaderSetup.textureShininess);
			bindTexture(shaderSetup.textureSamplerReflect, shaderSetup.textureReflect);

			int attrLocation;
			if (theMesh.verticeBufferID != 0)
			{
				GL.BindBuffer(BufferTarget.ArrayBuffer, theMesh.verticeBufferID);
				attrLocation = useShader.getAttributeLocation("in_position");
				// Positions are tightly packed floats at stride 0 and offset 0, with 2 components
				// for 2D meshes and 3 otherwise. This is skipped when the mesh has no vertex
				// buffer.
				GL.VertexAttribPointer(attrLocation, (theMesh.is2D ? 2 : 3), VertexAttribPointerType.Float, false, 0, 0);
				GL.EnableVertexAttribArray(attrLocation);
			}

			if (shaderSetup.useNormals)
			{
				GL.BindBuffer(BufferTarget.ArrayBuffer, theMesh.normalBufferID);
				attrLocation = useShader.getAttributeLocation("in_normal");
				GL.VertexAttribPointer(attrLocation, 3, VertexAttribPointerType.Float, true, 0, 0);
				GL.EnableVertexAttribArray(attrLocation);
			}

			if (shaderSetup.useTexCoords)
			{
				GL.BindBuffer(BufferTarget.ArrayBuffer, theMesh.texCoordBufferID);
				attrLocation = useShader.getAttributeLocation("in_texcoord");
				GL.VertexAttribPointer(attrLocation, 2, VertexAttribPointerType.Float, true, 0, 0);
				GL.EnableVertexAttribArray(attrLocation);
			}

			// The element buffer stays bound, so renderGroup's DrawElements at offset 0 reads this
			// group's indices.
			GL.BindBuffer(BufferTarget.ElementArrayBuffer, theGroup.indiceBufferID);

			shaderSetup.setUniforms(renderEngine, theModel, theGroup);

			// Blending is enabled when the shader asks for it or the material alpha is not exactly
			// 1. Premultiplied colour uses a source factor of One instead of SrcAlpha.
			if (shaderSetup.useBlending || (theMaterial != null && theMaterial.materialAlpha != 1.0f))
			{
				GL.Enable(EnableCap.Blend);
				if (shaderSetup.premultiplied)
					GL.BlendFunc(BlendingFactorSrc.One, BlendingFactorDest.OneMinusSrcAlpha);
				else
					GL.BlendFunc(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);
			}
			else
			{
				GL.Disable(EnableCap.Blend);
			}

			// Turns off depth writes for suppressDepth shaders while leaving the depth test
			// active.
			GL.DepthMask(!shaderSetup.suppressDepth);

			return shaderSetup;
		}

		private static void renderGroup(mdlModel theModel, shaderSetup theShader, mdlGroup
		theGroup)
		{
			// Nothing is drawn without a shader or an index buffer; indices are read as 16-bit
			// values, matching the upload in prepareModelViaPlatform.
			if (theShader == null)
				return;

			if (theGroup.indiceBufferID == 0)
				return;

			myShader useShader = theShader.useShader;

			if (theGroup.materialIndex >= 0)
			{
				mdlMaterial theMaterial = theModel.materialArray[theGroup.materialIndex];
				if (theMaterial.culling == mdlMaterial.cullType.noCull)
				{
					GL.Disable(EnableCap.CullFace);
				}
				else if (theMaterial.culling == mdlMaterial.cullType.translucent)
				{
					// Translucent materials draw twice: this call culls front faces, so back faces
					// are drawn first. Then back-face culling is set and the shared draw below
					// adds the front faces over them.
					GL.Enable(EnableCap.CullFace);
					GL.CullFace(CullFaceMode.Front);
					GL.DrawElements(BeginMode.Triangles, theGroup.numIndices, DrawElementsType.UnsignedShort, 0);
					GL.CullFace(CullFaceMode.Back);
				}
				else
				{
					GL.Enable(EnableCap.CullFace);
					if (theMaterial.culling == mdlMaterial.cullType.cullFront)
						GL.CullFace(CullFaceMode.Front);
					else
						GL.CullFace(CullFaceMode.Back);
				}
			}
			else
			{
				// A group with a negative material index gets plain back-face culling.
				GL.Enable(EnableCap.CullFace);
				GL.CullFace(CullFaceMode.Back);
			}

			GL.DrawElements(BeginMode.Triangles, theGroup.numIndices, DrawElementsType.UnsignedShort, 0);

			// Unbinds both buffer targets, so the next setupShader starts without leftover
			// bindings.
			GL.BindBuffer(BufferTarget.ElementArrayBuffer, 0);
			GL.BindBuffer(BufferTarget.ArrayBuffer, 0);
		}

		public static void dispose()
		{
		}

		/// <summary>
		/// Deletes every nonzero buffer ID of each mesh and group and resets it to 0, so a repeat
		/// call deletes nothing twice.
		/// </summary>
		public static void disposeModelBuffers(mdlModel theModel)
		{
			int i = 0;
			for (; i < theModel.numMeshes; i++)
			{
				mdlMesh theMesh = theModel.meshArray[i];
				if (theMesh.verticeBufferID != 0)
				{
					GL.DeleteBuffer(theMesh.verticeBufferID);
					theMesh.verticeBufferID = 0;
				}
				if (theMesh.texCoordBufferID != 0)
				{
					GL.DeleteBuffer(theMesh.texCoordBufferID);
					theMesh.texCoordBufferID = 0;
				}
				if (theMesh.normalBufferID != 0)
				{
					GL.DeleteBuffer(theMesh.normalBufferID);
					theMesh.normalBufferID = 0;
				}
				if (theMesh.colorBufferID != 0)
				{
					GL.DeleteBuffer(theMesh.colorBufferID);
					theMesh.colorBufferID = 0;
				}
			}
			i = 0;
			for (; i < theModel.numGroups; i++)
			{
				if (theModel.groupArray[i].indiceBufferID != 0)
				{
					GL.DeleteBuffer(theModel.groupArray[i].indiceBufferID);
					theModel.groupArray[i].indiceBufferID = 0;
				}
			}
		}

		public static void classInit()
		{
			if (classIsInitialized)
				return;
			// The flag is set before determineCapabilities, so if that throws, later calls return
			// at once without retrying.
			classIsInitialized = true;
			determineCapabilities();
			GL.ClearColor(0f, 0f, 0f, 1f);
			if (enableDepthBuffer)
			{
				GL.Enable(EnableCap.DepthTest); // Enable depth buffer
				// Lequal lets fragments at equal depth pass, such as a second draw of the same
				// triangles.
				GL.DepthFunc(DepthFunction.Lequal);
				GL.ClearDepth(1f);
			}
			GL.Enable(EnableCap.CullFace);
			GL.CullFace(CullFaceMode.Back);

			shaderSetup.createShaders();
		}

		public static int getMaxTextureSize()
		{
			return glMaxTextureSize;
		}

		public static bool getCapability(int capability)
		{
			switch (capability)
			{
				case CAP_NON_POT_TEXTURE: return glCapNonPotTexture;
				case CAP_NON_POT_MIPMAP: return glCapNonPotMipmap;
				case CAP_NON_POT_MIP_REPEAT: return glCapNonPotMipRepeat;
				case CAP_CAN_USE_MIPMAP: return glCapCanUseMipmap;
			}
			return false;
		}

		public static void setViewPort(float[] viewPort)   // bottom-left is 0,0
		{
			// Expects x, y, width and height in that order; each value is truncated to int.
			GL.Viewport((int)viewPort[0], (int)viewPort[1], (int)viewPort[2], (int)viewPort[3]);
		}

		public static void clearDepthBuffer()
		{
			if (enableDepthBuffer)
			{
				// GL.Clear obeys the depth mask, which setupShader may have left false, so writes
				// are re-enabled before clearing.
				GL.DepthMask(true);
				GL.Clear(ClearBufferMask.DepthBufferBit);
			}
		}

		public static void clearScreen(float[] colorRGBA)
		{
			// A null colour keeps the previous clear colour.
			if (colorRGBA != null)
			{
				GL.ClearColor(colorRGBA[0], colorRGBA[1], colorRGBA[2], colorRGBA[3]);
			}

			if (enableDepthBuffer)
			{
				GL.DepthMask(true);
				GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);
			}
			else
			{
				GL.Clear(ClearBufferMask.ColorBufferBit);
			}
		}

		public static void bindTexture(int samplerID, myTexture theTexture)
		{
			// Selects unit Texture0 plus samplerID, unbinds the texture recorded there, binds the
			// new one and records it, even when it is null.
			GL.ActiveTexture(TextureUnit.Texture0 + samplerID);
			if (renderTexture[samplerID] != null)
				renderTexture[samplerID].textureUnbind();
			if (theTexture != null)
				theTexture.textureBind();
			renderTexture[samplerID] = theTexture;
		}

		public static void prepareModelViaPlatform(mdlModel theModel)
		{
			if (theModel == null) return;
			// Only a model in the readyToPrepare state is uploaded.
			if (theModel.getState() != mdlModel.modelState.readyToPrepare)
				return;
			mdlGroup theGroup;
			mdlMesh theMesh;
			int i = 0;
			for (; i < theModel.numGroups; i++)
			{
				theGroup = theModel.groupArray[i];
				if (theGroup.indiceBufferID == 0 && theGroup.indiceArray != null)
				{
					ushort[] usIndiceArray;
					usIndiceArray = new ushort[theGroup.numIndices];
					for (int j = 0; j < theGroup.numIndices; j++)
					{
						// The cast truncates indices above 65535; for example, 70000 becomes 4464.
						usIndiceArray[j] = (ushort)theGroup.indiceArray[j];
					}
					theGroup.indiceBufferID = GL.GenBuffer();
					GL.BindBuffer(BufferTarget.ElementArrayBuffer, theGroup.indiceBufferID);
					// The byte size is numIndices times 2, because each ushort is 2 bytes.
					GL.BufferData(BufferTarget.ElementArrayBuffer, (IntPtr)(theGroup.numIndices * 2), usIndiceArray, BufferUsageHint.StaticDraw);
					usIndiceArray = null;
				}
			}
			i = 0;
			for (; i < theModel.numMeshes; i++)
			{
				theMesh = theModel.meshArray[i];
				if (theMesh.verticeBufferID == 0 && theMesh.verticeArray != null)
				{
					theMesh.verticeBufferID = GL.GenBuffer();
					GL.BindBuffer(BufferTarget.ArrayBuffer, theMesh.verticeBufferID);
					// The byte size is numVertices times 4, the size of a float, so numVertices is
					// treated as a float count. The normal and texture-coordinate sizes follow the
					// same rule.
					GL.BufferData(BufferTarget.ArrayBuffer, (IntPtr)(theMesh.numVertices * 4), theMesh.verticeArray, BufferUsageHint.StaticDraw);
				}
				if (theMesh.normalBufferID == 0 && theMesh.normalArray != null)
				{
					theMesh.normalBufferID = GL.GenBuffer();
					GL.BindBuffer(BufferTarget.ArrayBuffer, theMesh.normalBufferID);
					GL.BufferData(BufferTarget.ArrayBuffer, (IntPtr)(theMesh.numNormals * 4), theMesh.normalArray, BufferUsageHint.StaticDraw);
				}
				if (theMesh.texCoordBufferID == 0 && theMesh.texCoordArray != null)
				{
					// Flips every second value (v) to 1 - v; for example, 0.25 becomes 0.75. The
					// flag is then cleared so a later call does not flip it back.
					if (theMesh.cartesianTexCoords)
					{
						for (int j = 1; j < theMesh.numTexCoords; j += 2)
						{
							theMesh.texCoordArray[j] = 1f - theMesh.texCoordArray[j];
						}
						theMesh.cartesianTexCoords = false;
					}
					theMesh.texCoordBufferID = GL.GenBuffer();
					GL.BindBuffer(BufferTarget.ArrayBuffer, theMesh.texCoordBufferID);
					GL.BufferData(BufferTarget.ArrayBuffer, (IntPtr)(theMesh.numTexCoords * 4), theMesh.texCoordArray, BufferUsageHint.StaticDraw);
				}
			}
			// The CPU arrays are released for every group and mesh, including those whose buffers
			// already existed.
			i = 0;
			for (; i < theModel.numGroups; i++)
			{
				theGroup = theModel.groupArray[i];
				theGroup.indiceArray = null;
			}
			i = 0;
			for (; i < theModel.numMeshes; i++)
			{
				theMesh = theModel.meshArray[i];
				theMesh.verticeArray = null;
				theMesh.normalArray = null;
				theMesh.texCoordArray = null;
			}
		}

		public static void renderModel(renderer renderEngine, mdlModel theModel)
		{
			// Asks the model to prepare itself and draws nothing if it still isn't readyToRender.
			if (theModel.getState() != mdlModel.modelState.readyToRender)
			{
				theModel.prepareForRender();
				if (theModel.getState() != mdlModel.modelState.readyToRender)
					return;
			}
			mdlGroup theGroup;
			shaderSetup theShader;
			int i = 0;
			for (; i < theModel.numGroups; i++)
			{
				theGroup = theModel.groupArray[i];
				// The first pass draws groups whose material writes depth, and groups with a
				// negative material index.
				if (!(theGroup.materialIndex >= 0 && theModel.materialArray[theGroup.materialIndex].suppressDepth))
				{
					theShader = setupShader(renderEngine, theModel, theGroup);
					if (theShader != null)
						renderGroup(theModel, theShader, theGroup);
				}
				else
				{
					// A translucent, fully opaque, diffuse-textured material that suppresses depth
					// is drawn once here with depth writes on and culling off. Its uniform
					// uni_MatMinAlpha is set to 0.8 after setupShader has set the other uniforms.
					// Its settings are then restored so the second pass draws it again as before.
					if (theModel.materialArray[theGroup.materialIndex].culling == mdlMaterial.cullType.translucent &&
					theModel.materialArray[theGroup.materialIndex].materialAlpha == 1f &&
					theModel.materialArray[theGroup.materialIndex].textureIndexDiffuse >= 0)
					{
						theModel.materialArray[theGroup.materialIndex].shader.suppressDepth = theModel.materialArray[theGroup.materialIndex].suppressDepth = false;
						theModel.materialArray[theGroup.materialIndex].culling = mdlMaterial.cullType.noCull;
						theShader = setupShader(renderEngine, theModel, theGroup);
						if (theShader != null)
						{
							theShader.useShader.setVariableFloat("uni_MatMinAlpha", 0.8f);
							renderGroup(theModel, theShader, theGroup);
						}
						theModel.materialArray[theGroup.materialIndex].shader.suppressDepth = theModel.materialArray[theGroup.materialIndex].suppressDepth = true;
						theModel.materialArray[theGroup.materialIndex].culling = mdlMaterial.cullType.translucent;
					}
				}
			}
			// The second pass draws the depth-suppressed groups after the first pass, so they
			// blend over its result without writing depth.
			i = 0;
			for (; i < theModel.numGroups; i++)
			{
				theGroup = theModel.groupArray[i];
				if (theGroup.materialIndex >= 0 && theModel.materialArray[theGroup.materialIndex].suppressDepth)
				{
					theShader = setupShader(renderEngine, theModel, theGroup);
					if (theShader != null)
						renderGroup(theModel, theShader, theGroup);
				}
			}
			// Leaves no program active after the model is drawn.
			myShader.deactivate();
		}
	}
}
