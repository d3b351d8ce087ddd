using System;

namespace rendering.model
{
	/// <summary>
	/// Mesh data used by mdlModel groups. Vertex, normal and texture arrays are flat float arrays,
	/// and every count except numSmooths is a float count, not a vertex count. A vertex takes 3
	/// floats of position, 3 of normal and 2 of texture co-ordinate. smoothArray holds one entry
	/// per vertex, so numSmooths equals numVertices / 3.
	/// </summary>
	class mdlMesh
	{
		// -- Public Properties

		/// <summary>
		/// The buffer ID for vertice data
		/// </summary>
		public int verticeBufferID = 0;

		/// <summary>
		/// Vertice count
		/// </summary>
		public int numVertices = 0;

		/// <summary>
		/// Vertice data
		/// </summary>
		public float[] verticeArray = null;

		/// <summary>
		/// The buffer ID for texture co-ordinate data
		/// </summary>
		public int texCoordBufferID = 0;

		/// <summary>
		/// Texture co-ordinate count
		/// </summary>
		public int numTexCoords = 0;

		/// <summary>
		/// Texture co-ordinate data
		/// </summary>
		public float[] texCoordArray = null;

		/// <summary>
		/// The buffer ID for normal data
		/// </summary>
		public int normalBufferID = 0;

		/// <summary>
		/// Normal count
		/// </summary>
		public int numNormals = 0;

		/// <summary>
		/// Normal data
		/// </summary>
		public float[] normalArray = null;

		/// <summary>
		/// The buffer ID for color data
		/// </summary>
		public int colorBufferID = 0;

		/// <summary>
		/// Color count
		/// </summary>
		public int numColors = 0;

		/// <summary>
		/// Color data
		/// </summary>
		public float[] colorArray = null;

		/// <summary>
		/// Number of vertices in the smooth group list
		/// </summary>
		public int numSmooths = 0;

		/// <summary>
		/// Smooth group flag list
		/// </summary>
		public int[] smoothArray = null;

		/// <summary>
		/// Minimum X value of the mesh
		/// </summary>
		public float minX = 0f;

		/// <summary>
		/// Maximum X value of the mesh
		/// </summary>
		public float maxX = 0f;

		/// <summary>
		/// Minimum Y value of the mesh
		/// </summary>
		public float minY = 0f;

		/// <summary>
		/// Maximum Y value of the mesh
		/// </summary>
		public float maxY = 0f;

		/// <summary>
		/// Minimum Z value of the mesh
		/// </summary>
		public float minZ = 0f;

		/// <summary>
		/// Maximum Z value of the mesh
		/// </summary>
		public float maxZ = 0f;

		/// <summary>
		/// State of the mesh's bounding box calculation
		/// </summary>
		public bool boundsAreUpToDate = false;

		/// <summary>
		/// Marked as true if the mesh's texture co-ordinates are cartesian
		/// </summary>
		public bool cartesianTexCoords = false;

		/// <summary>
		/// Marked as true if the mesh is 2-Dimensional (no Z axis)
		/// </summary>
		public bool is2D = false;

		// -- Public Procedures

		/// <summary>
		/// Default constructor
		/// </summary>
		public mdlMesh()
		{
			// The field initialisers already give these values. The constructor sets them again so
			// the starting state reads in one place.
			cartesianTexCoords = false;
			is2D = false;

			verticeBufferID = 0;
			texCoordBufferID = 0;
			normalBufferID = 0;
			colorBufferID = 0;

			numVertices = 0;
			numTexCoords = 0;
			numNormals = 0;
			numColors = 0;

			verticeArray = null;
			texCoordArray = null;
			normalArray = null;
			colorArray = null;
			minX = maxX = minY = maxY = minZ = maxZ = 0.0f;
			boundsAreUpToDate = false;
		}

		/// <summary>
		/// Destroys all arrays and counts in the mesh
		/// </summary>
		public void dispose()
		{
			// Buffer IDs are only reset to 0 here; nothing in this method releases the buffers
			// they name.
			verticeBufferID = 0;
			texCoordBufferID = 0;
			normalBufferID = 0;
			colorBufferID = 0;

			if (verticeArray != null)
			{
				verticeArray = null;
			}
			if (texCoordArray != null)
			{
				texCoordArray = null;
			}
			if (normalArray != null)
			{
				normalArray = null;
			}
			if (colorArray != null)
			{
				colorArray = null;
			}
			numVertices = 0;
			numTexCoords = 0;
			numNormals = 0;
			numColors = 0;
			smoothArray = null;
			numSmooths = 0;
		}

		/// <summary>
		/// Sorts the mesh by removing duplicates and generating indice lists for faces and smooth groups
		/// </summary>
		public void sortMesh(mdlModel theModel, bool forceSort)
		{
			// The mesh finds its own index by reference in theModel.meshArray. Groups point at
			// meshes by that index, so a mesh that is not in the model has no groups to sort.
			if (theModel == null)
			{
				return;
			}

			// Any vertex index above this value ends the group's index list at that position when
			// indices are converted back to a plain list.
			int tID = 0x7FFFFFFE;
			int mID = -1, i, j, k;
			for (i = 0; i < theModel.numMeshes && mID == -1; ++i)
			{
				if (theModel.meshArray[i] == this)
				{
					mID = i;
				}
			}
			if (mID == -1)
			{
				return;
			}
			mdlGroup g;

			// Remove faces and indices list if there are no vertice points specified
			for (i = 0; i < theModel.numGroups; ++i)
			{
				// A separate index list is meaningless when its data stream is empty. Dropping it
				// here keeps the later lookups from reading an empty array.
				g = theModel.groupArray[i];
				if(g.meshIndex == mID)
				{
					if(numVertices == 0 && g.indicesVertices != null)
					{
						g.indicesVertices = null;
					}
					if(numTexCoords == 0 && g.indicesTexCoords != null)
					{
						g.indicesTexCoords = null;
					}
					if(numNormals == 0 && g.indicesNormals != null)
					{
						g.indicesNormals = null;
					}
				}
			}

			// needsSort is set when any group of this mesh has per-attribute index lists.
			// canForceSort is set when a group has a plain index list that could be expanded.
			// usesStaticIndices stays true only while no group has separate texture or normal
			// indices.
			bool needsSort = false, canForceSort = false, usesStaticIndices = true;
			for (i = 0; i < theModel.numGroups && usesStaticIndices != false; ++i)
			{
				g = theModel.groupArray[i];
				if (g.meshIndex == mID)
				{
					if (g.indicesVertices != null)
					{
						needsSort = true;
					}
					if (g.indiceArray != null)
					{
						canForceSort = true;
					}
					if (g.indicesTexCoords != null || g.indicesNormals != null)
					{
						usesStaticIndices = false;
					}
				}
			}
			if (needsSort == false)
			{
				// With nothing to sort and no forced sort, the mesh is already in its final
				// indexed form.
				if(forceSort == false || canForceSort == false)
				{
					return;
				}

				// Create faces list from mesh, first pass is simple duplication
				for (i = 0; i < theModel.numGroups && usesStaticIndices != false; ++i)
				{
					// Each attribute list starts as a copy of the one shared index list. The
					// uniquing pass below then treats every stream the same way.
					g = theModel.groupArray[i];
					if (g.meshIndex == mID && g.indiceArray != null)
					{
						g.indicesVertices = new int[g.numIndices];
						for (j = 0; j < g.numIndices; ++j)
						{
							g.indicesVertices[j] = (int)g.indiceArray[j];
						}
						if (numNormals > 0)
						{
							g.indicesNormals = new int[g.numIndices];
							for (j = 0; j < g.numIndices; ++j)
							{
								g.indicesNormals[j] = (int)g.indiceArray[j];
							}
						}
						if(numTexCoords > 0)
						{
							g.indicesTexCoords = new int[g.numIndices];
							for (j = 0; j < g.numIndices; ++j)
							{
								g.indicesTexCoords[j] = (int)g.indiceArray[j];
							}
						}
						g.indiceArray = null;
					}
				}
			}

			// If faces are using static indices we can convert back to using a faces list
			if (usesStaticIndices && forceSort == false)
			{
				// When all attributes share the vertex index, no vertices need to be duplicated.
				// The per-attribute list is turned straight back into indiceArray.
				for (i = 0; i < theModel.numGroups; ++i)
				{
					g = theModel.groupArray[i];
					if (g.meshIndex == mID && g.indicesVertices != null)
					{
						g.indiceArray = new uint[g.numIndices];
						for (j = 0; j < g.numIndices; ++j)
						{
							if (g.indicesVertices[j] > tID)
							{
								g.numIndices = j;
							}
							else
							{
								g.indiceArray[j] = (uint)g.indicesVertices[j];
							}
						}
						g.indicesVertices = null;
					}
				}
				return;
			}

			// Create temporary lists with enough room for all uniques
			float[] tmpVertices = new float[numVertices * 9];
			int oV = 0;
			float[] tmpTexCoords = null;
			if (texCoordArray != null)
			{
				tmpTexCoords = new float[numVertices * 6];
			}
			int oT = 0;
			float[] tmpNormals = null;
			if (normalArray != null)
			{
				tmpNormals = new float[numVertices * 9];
			}
			int oN = 0;
			int oU = 0;

			// Loop through faces and generate uniques list
			int id, iC, idx, oI;
			int[] au, iA;
			float v1, v2, v3;

			for (i = 0; i < theModel.numGroups; ++i)
			{
				g = theModel.groupArray[i];
				if (g.meshIndex == mID && g.indicesVertices != null)
				{
					// Generate a new indices list for this group
					au = null;
					// iA receives the new index for each input index, and au receives the matching
					// smoothing group. Their lengths always match oI.
					iA = new int[g.numIndices * 2];
					oI = 0;

					if (g.smoothGroupArray != null)
					{
						au = new int[g.numIndices * 2];
					}

					for (j = 0; j < g.numIndices; ++j)
					{
						idx = g.indicesVertices[j] * 3;
						v1 = verticeArray[idx];
						v2 = verticeArray[idx + 1];
						v3 = verticeArray[idx + 2];

						// Search for a match in unique verticess
						id = -1;

						// This is a linear search over the uniques found so far, so the pass takes
						// time quadratic in the vertex count. A match needs the same position,
						// texture co-ordinate and normal.
						for (k = 0; k < oV; k += 3)
						{
							if (tmpVertices[k] == v1 &&
								tmpVertices[k + 1] == v2 &&
								tmpVertices[k + 2] == v3)
							{
								// This converts a float offset in the position list to the float
								// offset of the same vertex's texture co-ordinate. For example, k
								// = 6 is vertex 2, which gives iC = 4.
								iC = k / 3 * 2;

								// Without a separate list, the texture co-ordinate and normal share
								// the vertex's index, as where the unique vertex is recorded below.
								if (g.indicesTexCoords != null)
								{
									idx = g.indicesTexCoords[j] * 2;
								}
								else
								{
									idx = g.indicesVertices[j] * 2;
								}
								if (tmpTexCoords == null ||
									(tmpTexCoords[iC] == texCoordArray[idx] &&
									tmpTexCoords[iC + 1] == texCoordArray[idx + 1]))
								{
									if (g.indicesNormals != null)
									{
										idx = g.indicesNormals[j] * 3;
									}
									else
									{
										idx = g.indicesVertices[j] * 3;
									}
									if (tmpNormals == null ||
										(tmpNormals[k] == normalArray[idx] &&
										tmpNormals[k + 1] == normalArray[idx + 1] &&
										tmpNormals[k + 2] == normalArray[idx + 2]))
									{
										id = k / 3;
										// Setting k to oV ends the search at the first match.
										k = oV;
									}
								}
							}
						}

						// Duplicate detected
						if (id != -1)
						{
							// Record smoothing group for duplicate
							if (au != null)
							{
								// Duplicates still keep their own smoothing group entry, because
								// smoothing is stored per index and not per unique vertex.
								au[oI] = g.smoothGroupArray[j];
							}
							iA[oI++] = id;
						}
						// Unique detected
						else
						{
							if (au != null)
							{
								au[oI] = g.smoothGroupArray[j];
							}
							// oU counts unique vertices, so the new index is the position of this
							// entry in tmpVertices divided by 3.
							iA[oI++] = oU++;

							// Record vertex data
							idx = g.indicesVertices[j] * 3;
							tmpVertices[oV++] = verticeArray[idx];
							tmpVertices[oV++] = verticeArray[idx + 1];
							tmpVertices[oV++] = verticeArray[idx + 2];

							// Record texture co-ordinate data
							if (tmpTexCoords != null)
							{
								// Without a separate texture index list, the texture co-ordinate
								// shares the vertex's index. Its offset is therefore index * 2.
								if (g.indicesTexCoords == null)
								{
									idx = g.indicesVertices[j] * 2;
								}
								else
								{
									idx = g.indicesTexCoords[j] * 2;
								}
								tmpTexCoords[oT++] = texCoordArray[idx];
								tmpTexCoords[oT++] = texCoordArray[idx + 1];
							}

							// Record normal data
							if(tmpNormals != null)
							{
								if(g.indicesNormals == null)
								{
									idx = g.indicesVertices[j] * 3;
								}
								else
								{
									idx = g.indicesNormals[j] * 3;
								}
								tmpNormals[oN++] = normalArray[idx];
								tmpNormals[oN++] = normalArray[idx + 1];
								tmpNormals[oN++] = normalArray[idx + 2];
							}
						}
					}

					// Free original data
					if(g.indicesVertices != null)
					{
						// The per-attribute lists are cleared so that a later sort sees this group
						// as already in plain indiceArray form.
						g.indicesVertices = null;
					}
					if (g.indicesTexCoords != null)
					{
						g.indicesTexCoords = null;
					}
					if (g.indicesNormals != null)
					{
						g.indicesNormals = null;
					}

					// Write new smoothing group data
					if (au != null)
					{
						g.smoothGroupArray = new int[oI];
						for (j = 0; j < oI; ++j)
						{
							g.smoothGroupArray[j] = au[j];
						}
						au = null;
					}

					// Write new indice data
					g.indiceArray = new uint[oI];
					for (j = 0; j < oI; ++j)
					{
						g.indiceArray[j] = (uint)iA[j];
					}
					g.numIndices = oI;
					iA = null;
				}
			}

			// Write the new vertex data
			verticeArray = new float[oV];
			for (i = 0; i < oV; ++i)
			{
				verticeArray[i] = tmpVertices[i];
			}
			numVertices = oV;
			tmpVertices = null;

			// Write the new texture co-ordinate data
			if (tmpTexCoords != null)
			{
				texCoordArray = new float[oT];
				for (i = 0; i < oT; ++i)
				{
					texCoordArray[i] = tmpTexCoords[i];
				}
				numTexCoords = oT;
				tmpTexCoords = null;
			}

			// Write the new normal data
			if (tmpNormals != null)
			{
				normalArray = new float[oN];
				for (i = 0; i < oN; ++i)
				{
					normalArray[i] = tmpNormals[i];
				}
				numNormals = oN;
				tmpNormals = null;
			}
		}

		/// <summary>
		/// Splits the mesh in half
		/// </summary>
		public void splitMesh(mdlModel theModel)
		{
			// Skip meshes that are too small to split
			if (numVertices < 18)
			{
				return;
			}

			// Find this mesh in the model
			int mID = -1, i = 0;
			for (i = 0; i < theModel.numMeshes && mID == -1; ++i)
			{
				if (theModel.meshArray[i] == this)
				{
					mID = i;
				}
			}
			if (mID == -1)
			{
				return;
			}

			// Create a new mesh and add it to the model
			int newM = mID + 1;
			// The new mesh is inserted straight after this one. Every group that points at a later
			// mesh must shift its meshIndex up by one to keep pointing at the same data.
			mdlMesh[] tmpA = new mdlMesh[theModel.numMeshes + 1];
			mdlMesh newMesh = new mdlMesh();
			tmpA[newM] = newMesh;
			for (i = 0; i < newM; ++i)
			{
				tmpA[i] = theModel.meshArray[i];
			}
			for (i = newM; i < theModel.numMeshes; ++i)
			{
				tmpA[i + 1] = theModel.meshArray[i];
			}
			theModel.meshArray = tmpA;
			theModel.numMeshes++;

			// Reference the new mesh to existing groups
			for (i = 0; i < theModel.numGroups; ++i)
			{
				if (theModel.groupArray[i].meshIndex >= newM)
				{
					theModel.groupArray[i].meshIndex++;
				}
			}

			// Calculate shift for vertices past the half way point
			int v1Offset = numVertices / 6;
			int v2Offset = numVertices / 3 - v1Offset;

			// Pick out the vertices to be split, and write down where they should go
			int[] v1Array = new int[v2Offset];
			int[] v2Array = new int[v1Offset];
			int v1Write = 0, v2Write = 0, j, k;

			// Weed out faces in the first half
			int[] smoothGroups1 = null;
			int[] smoothGroups2 = null;

			mdlGroup g;
			for (i = 0; i < theModel.numGroups; ++i)
			{
				g = theModel.groupArray[i];
				if (g.meshIndex == mID && g.indiceArray != null)
				{
					// Create a new group for the second mesh
					int newG = i + 1;
					// The new group is inserted at i + 1, and the loop then visits it. Its
					// meshIndex is set to newM, which is never mID, so it is skipped.
					mdlGroup[] tmpG = new mdlGroup[theModel.numGroups + 1];
					mdlGroup newGroup = new mdlGroup();
					tmpG[newG] = newGroup;
					for (j = 0; j < newG; ++j)
					{
						tmpG[j] = theModel.groupArray[j];
					}
					for (j = newG; j < theModel.numGroups; ++j)
					{
						tmpG[j + 1] = theModel.groupArray[j];
					}
					theModel.groupArray = tmpG;
					theModel.numGroups++;

					// Filter out triangles in the first half
					int[] i1 = new int[g.numIndices];
					int[] i2 = new int[g.numIndices];
					int numGroup1 = 0, numGroup2 = 0;

					smoothGroups1 = null;
					smoothGroups2 = null;
					int[] tmpSGA = g.smoothGroupArray;
					if (tmpSGA != null)
					{
						smoothGroups1 = new int[g.numIndices];
						smoothGroups2 = new int[g.numIndices];
					}

					uint[] indiceArray = g.indiceArray;
					for (j = 0; j < g.numIndices; j += 3)
					{
						// Find out if this is a triangle to be split or kept, if all vertices satisfy a test then its valid for the group
						// which means that any triangle that spans the split will be added to both groups
						int matchesMax = 0;

						if (indiceArray[j] < v1Offset) ++matchesMax;
						if (indiceArray[j + 1] < v1Offset) ++matchesMax;
						if (indiceArray[j + 2] < v1Offset) ++matchesMax;

						// A triangle stays in this mesh when at least two of its corners are in
						// the lower half. Otherwise it goes to the new mesh. Corners from the
						// other half are copied across, so both meshes can hold the same vertex.
						if (matchesMax > 1)
						{
							// This is a triangle for the first mesh
							for (k = j; k < j + 3; ++k)
							{
								if (smoothGroups1 != null)
								{
									smoothGroups1[numGroup1] = tmpSGA[k];
								}

								if (indiceArray[k] < v1Offset)
								{
									i1[numGroup1++] = (int)indiceArray[k];
								}
								else
								{
									// Save an index for the new mesh
									int found = v1Write;
									// This searches for an upper vertex already copied, so each
									// copied vertex appears only once. Its new index is after the
									// kept lower half, at v1Offset + found.
									for (int f = 0; f < v1Write && found == v1Write; ++f)
									{
										if (v1Array[f] == (int)indiceArray[k])
										{
											found = f;
										}
									}
									if (found == v1Write)
									{
										v1Array[v1Write++] = (int)indiceArray[k];
									}

									i1[numGroup1++] = v1Offset + found;
								}
							}
						}
						else
						{
							// This is a triangle for the second mesh
							for (k = j; k < j + 3; ++k)
							{
								if (smoothGroups2 != null)
								{
									smoothGroups2[numGroup2] = tmpSGA[k];
								}

								if (indiceArray[k] >= v1Offset)
								{
									// In the new mesh the upper half starts at 0, so indices shift
									// down by v1Offset. For example, with v1Offset 5, index 7
									// becomes 2.
									i2[numGroup2++] = (int)indiceArray[k] - v1Offset;
								}
								else
								{
									// Save an index for the new mesh
									int found = v2Write;
									for (int f = 0; f < v2Write && found == v2Write; ++f)
									{
										if (v2Array[f] == (int)indiceArray[k])
										{
											found = f;
										}
									}
									if (found == v2Write)
									{
										v2Array[v2Write++] = (int)indiceArray[k];
									}
									// Lower-half vertices copied into the new mesh are appended
									// after its own v2Offset vertices.
									i2[numGroup2++] = v2Offset + found;
								}
							}
						}
					}

					// Write the indice lists
					g.indiceArray = new uint[numGroup1];
					g.numIndices = numGroup1;
					for (j = 0; j < numGroup1; ++j)
					{
						g.indiceArray[j] = (uint)i1[j];
					}
					i1 = null;

					if (tmpSGA != null)
					{
						g.smoothGroupArray = new int[numGroup1];
						for (j = 0; j < numGroup1; ++j)
						{
							g.smoothGroupArray[j] = smoothGroups1[j];
						}
						smoothGroups1 = null;
					}

					newGroup.indiceArray = new uint[numGroup2];
					newGroup.numIndices = numGroup2;
					for (j = 0; j < numGroup2; ++j)
					{
						newGroup.indiceArray[j] = (uint)i2[j];
					}
					i2 = null;
					if (tmpSGA != null)
					{
						newGroup.smoothGroupArray = new int[numGroup2];
						for (j = 0; j < numGroup2; ++j)
						{
							newGroup.smoothGroupArray[j] = smoothGroups2[j];
						}
						smoothGroups2 = null;
					}

					// Assign new group to split mesh and set up its details
					newGroup.meshIndex = newM;
					newGroup.materialIndex = g.materialIndex;
					newGroup.materialName = g.materialName;
					newGroup.groupName = g.groupName;
					if (newGroup.groupName != null)
					{
						newGroup.groupName = newGroup.groupName + " (split)";
					}
				}
			}

			// Create new vertex array
			int splitOffset;
			// Each mesh gets its own half plus the vertices copied in for triangles that cross the
			// split. The texture, normal and smoothing arrays below use the same layout, so their
			// indices line up.
			float[] v1Vertices = new float[(v1Offset + v1Write) * 3];
			float[] v2Vertices = new float[(v2Offset + v2Write) * 3];

			// Sort out vertices for original
			splitOffset = v1Offset * 3;
			for (i = 0; i < splitOffset; ++i)
			{
				v1Vertices[i] = verticeArray[i];
			}
			for (i = 0; i < v1Write; ++i)
			{
				j = v1Array[i] * 3;
				v1Vertices[splitOffset++] = verticeArray[j];
				v1Vertices[splitOffset++] = verticeArray[j + 1];
				v1Vertices[splitOffset++] = verticeArray[j + 2];
			}
			splitOffset = 0;
			for (j = v1Offset * 3; j < numVertices; ++j)
			{
				v2Vertices[splitOffset++] = verticeArray[j];
			}
			for (i = 0; i < v2Write; ++i)
			{
				j = v2Array[i] * 3;
				v2Vertices[splitOffset++] = verticeArray[j];
				v2Vertices[splitOffset++] = verticeArray[j + 1];
				v2Vertices[splitOffset++] = verticeArray[j + 2];
			}

			// Sort out texture co-ordinate list
			float[] v1TexCoords = null;
			float[] v2TexCoords = null;
			if (numTexCoords > 0)
			{
				v1TexCoords = new float[(v1Offset + v1Write) * 2];
				v2TexCoords = new float[(v2Offset + v2Write) * 2];

				splitOffset = v1Offset * 2;
				for (i = 0; i < splitOffset; ++i)
				{
					v1TexCoords[i] = texCoordArray[i];
				}
				for (i = 0; i < v1Write; ++i)
				{
					j = v1Array[i] * 2;
					v1TexCoords[splitOffset++] = texCoordArray[j];
					v1TexCoords[splitOffset++] = texCoordArray[j + 1];
				}
				splitOffset = 0;
				for (j = v1Offset * 2; j < numTexCoords; ++j)
				{
					v2TexCoords[splitOffset++] = texCoordArray[j];
				}
				for (i = 0; i < v2Write; ++i)
				{
					j = v2Array[i] * 2;
					v2TexCoords[splitOffset++] = texCoordArray[j];
					v2TexCoords[splitOffset++] = texCoordArray[j + 1];
				}
			}

			// Space for new normals
			float[] v1Normals = null;
			float[] v2Normals = null;
			if (numNormals > 0)
			{
				v1Normals = new float[(v1Offset + v1Write) * 3];
				v2Normals = new float[(v2Offset + v2Write) * 3];

				splitOffset = v1Offset * 3;
				for (i = 0; i < splitOffset; ++i)
				{
					v1Normals[i] = normalArray[i];
				}
				for (i = 0; i < v1Write; ++i)
				{
					j = v1Array[i] * 3;
					v1Normals[splitOffset++] = normalArray[j];
					v1Normals[splitOffset++] = normalArray[j + 1];
					v1Normals[splitOffset++] = normalArray[j + 2];
				}
				splitOffset = 0;
				for (j = v1Offset * 3; j < numNormals; ++j)
				{
					v2Normals[splitOffset++] = normalArray[j];
				}
				for (i = 0; i < v2Write; ++i)
				{
					j = v2Array[i] * 3;
					v2Normals[splitOffset++] = normalArray[j];
					v2Normals[splitOffset++] = normalArray[j + 1];
					v2Normals[splitOffset++] = normalArray[j + 2];
				}
			}

			// Space for smoothing groups
			smoothGroups1 = null;
			smoothGroups2 = null;
			if (numSmooths > 0)
			{
				smoothGroups1 = new int[v1Offset + v1Write];
				smoothGroups2 = new int[v2Offset + v2Write];

				splitOffset = v1Offset;
				for (i = 0; i < splitOffset; ++i)
				{
					smoothGroups1[i] = smoothArray[i];
				}
				for (i = 0; i < v1Write; ++i)
				{
					j = v1Array[i];
					smoothGroups1[splitOffset++] = smoothArray[j];
				}
				splitOffset = 0;
				for (j = v1Offset; j < numSmooths; ++j)
				{
					smoothGroups2[splitOffset++] = smoothArray[j];
				}
				for (i = 0; i < v2Write; ++i)
				{
					j = v2Array[i];
					smoothGroups2[splitOffset++] = smoothArray[j];
				}
			}

			// Write data back into original mesh
			if(verticeArray != null)
			{
				verticeArray = null;
			}
			if (texCoordArray != null)
			{
				texCoordArray = null;
			}
			if (normalArray != null)
			{
				normalArray = null;
			}
			verticeArray = v1Vertices;
			// The counts are float counts, so the vertex totals are multiplied by the floats per
			// vertex.
			numVertices = (v1Offset + v1Write) * 3;
			newMesh.verticeArray = v2Vertices;
			newMesh.numVertices = (v2Offset + v2Write) * 3;

			if (numTexCoords > 0)
			{
				texCoordArray = v1TexCoords;
				numTexCoords = (v1Offset + v1Write) * 2;
				newMesh.texCoordArray = v2TexCoords;
				newMesh.numTexCoords = (v2Offset + v2Write) * 2;
			}

			if (numNormals > 0)
			{
				normalArray = v1Normals;
				numNormals = (v1Offset + v1Write) * 3;
				newMesh.normalArray = v2Normals;
				newMesh.numNormals = (v2Offset + v2Write) * 3;
			}

			if (numSmooths > 0)
			{
				smoothArray = smoothGroups1;
				numSmooths = (v1Offset + v1Write);
				newMesh.smoothArray = smoothGroups2;
				newMesh.numSmooths = (v2Offset + v2Write);
			}
		}

		/// <summary>
		/// Merges or adds a mesh into the current mesh
		/// </summary>
		public void addMesh(float[] theVertices, int verticeCount, float[] theTexCoords, int texCoordCount, float[] theNormals, int normalCount)
		{
			int i;
			// The counts are float counts. Each stream is grown by copying into a new array, so
			// existing references to the old arrays keep the old data.
			if (theVertices != null && verticeCount > 0)
			{
				float[] tmpA = new float[numVertices + verticeCount];
				for (i = 0; i < numVertices; ++i)
				{
					tmpA[i] = verticeArray[i];
				}
				verticeArray = tmpA;
				tmpA = null;
				for (i = 0; i < verticeCount; ++i)
				{
					verticeArray[numVertices + i] = theVertices[i];
				}
				numVertices += verticeCount;
				boundsAreUpToDate = false;
			}
			// When the mesh already has texture co-ordinates but none are given, the same number
			// of vertices get zero co-ordinates. This keeps the streams aligned. For example, 9
			// vertex floats gives 6 texture floats.
			if (texCoordCount == 0 && numTexCoords > 0)
			{
				texCoordCount = (verticeCount / 3) * 2;
			}
			if (texCoordCount > 0)
			{
				float[] tmpA = new float[numTexCoords + texCoordCount];
				for (i = 0; i < numTexCoords; ++i)
				{
					tmpA[i] = texCoordArray[i];
				}
				texCoordArray = tmpA;
				tmpA = null;
				if (theTexCoords != null)
				{
					for (i = 0; i < texCoordCount; ++i)
					{
						texCoordArray[numTexCoords + i] = theTexCoords[i];
					}
				}
				else
				{
					for (i = 0; i < texCoordCount; ++i)
					{
						texCoordArray[numTexCoords + i] = 0.0f;
					}
				}
				numTexCoords += texCoordCount;
			}
			// Missing normals are padded with zeros for the same reason. The normal count equals
			// the vertex float count because both use 3 floats per vertex.
			if (normalCount == 0 && numNormals > 0)
			{
				normalCount = verticeCount;
			}
			if (normalCount > 0)
			{
				float[] tmpA = new float[numNormals + normalCount];
				for (i = 0; i < numNormals; ++i)
				{
					tmpA[i] = normalArray[i];
				}
				normalArray = tmpA;
				tmpA = null;
				if (theNormals != null)
				{
					for (i = 0; i < normalCount; ++i)
					{
						normalArray[numNormals + i] = theNormals[i];
					}
				}
				else
				{
					for (i = 0; i < normalCount; ++i)
					{
						normalArray[numNormals + i] = 0.0f;
					}
				}
				numNormals += normalCount;
			}
		}

		/// <summary>
		/// Creates a new mesh containing vertice data from only the triangles in this mesh referenced by theGroup. Optionally
		/// adjusts the indices in theGroup to match the indices of the new mesh
		/// </summary>
		public mdlMesh newExtractedMesh(mdlGroup theGroup, bool adjustIndices)
		{
			// iA is the group's own array, so adjustIndices changes theGroup in place.
			uint[] iA = theGroup.indiceArray;
			int i, j, k, max = numVertices / 3;
			int[] verticeList = new int[max];
			int[] verticeLookup = new int[max];
			for (i = 0; i < max; ++i)
			{
				verticeLookup[i] = 0;
			}
			// The first pass marks the vertices that are used. The second pass numbers them in
			// their original order, so the extracted mesh keeps the source ordering.
			for (i = 0; i < theGroup.numIndices; ++i)
			{
				verticeLookup[ iA[i] ] = 1;
			}
			int numFound = 0;
			for (i = 0; i < max; ++i)
			{
				if (verticeLookup[i] != 0)
				{
					verticeLookup[i] = numFound;
					verticeList[numFound++] = i;
				}
			}
			// A group with no indices yields null instead of an empty mesh.
			if (numFound == 0)
			{
				return null;
			}
			mdlMesh nuMesh = new mdlMesh();
			nuMesh.numVertices = numFound * 3;
			nuMesh.verticeArray = new float[nuMesh.numVertices];
			k = 0;
			for (i = 0; i < numFound; ++i)
			{
				j = verticeList[i] * 3;
				nuMesh.verticeArray[k++] = verticeArray[j];
				nuMesh.verticeArray[k++] = verticeArray[j + 1];
				nuMesh.verticeArray[k++] = verticeArray[j + 2];
			}
			if (numTexCoords > 0 && texCoordArray != null)
			{
				nuMesh.numTexCoords = numFound * 2;
				nuMesh.texCoordArray = new float[nuMesh.numTexCoords];
				k = 0;
				for (i = 0; i < numFound; ++i)
				{
					j = verticeList[i] * 2;
					nuMesh.texCoordArray[k++] = texCoordArray[j];
					nuMesh.texCoordArray[k++] = texCoordArray[j + 1];
				}
			}
			if (numNormals > 0 && normalArray != null)
			{
				nuMesh.numNormals = numFound * 3;
				nuMesh.normalArray = new float[nuMesh.numNormals];
				k = 0;
				for (i = 0; i < numFound; ++i)
				{
					j = verticeList[i] * 3;
					nuMesh.normalArray[k++] = normalArray[j];
					nuMesh.normalArray[k++] = normalArray[j + 1];
					nuMesh.normalArray[k++] = normalArray[j + 2];
				}
			}
			if (numSmooths > 0 && smoothArray != null)
			{
				nuMesh.numSmooths = numFound;
				nuMesh.smoothArray = new int[nuMesh.numSmooths];
				k = 0;
				for (i = 0; i < numFound; ++i)
				{
					j = verticeList[i];
					nuMesh.smoothArray[k++] = smoothArray[j];
				}
			}

			// Adjust indices
			if(adjustIndices)
			{
				for (i = 0; i < theGroup.numIndices; ++i)
				{
					iA[i] = (uint)verticeLookup[iA[i]];
				}
			}

			return nuMesh;
		}

		/// <summary>
		/// Updates the vertice bounding box of the mesh
		/// </summary>
		public void calculateBounds()
		{
			// The cached bounds stay valid until applyMatrix clears the flag. 2D meshes have no Z
			// values, so the 3-float scan does not apply to them.
			if (boundsAreUpToDate || numVertices == 0 || is2D)
			{
				return;
			}
			boundsAreUpToDate = true;

			// The first vertex seeds all six limits, which works for meshes that are entirely
			// negative. numVertices is non-zero here.
			minX = verticeArray[0];
			maxX = verticeArray[0];
			minY = verticeArray[1];
			maxY = verticeArray[1];
			minZ = verticeArray[2];
			maxZ = verticeArray[2];
			for (int i = 3; i < numVertices; i += 3)
			{
				if (verticeArray[i] < minX)
				{
					minX = verticeArray[i];
				}
				if (verticeArray[i] > maxX)
				{
					maxX = verticeArray[i];
				}
				if (verticeArray[i + 1] < minY)
				{
					minY = verticeArray[i + 1];
				}
				if (verticeArray[i + 1] > maxY)
				{
					maxY = verticeArray[i + 1];
				}
				if (verticeArray[i + 2] < minZ)
				{
					minZ = verticeArray[i + 2];
				}
				if (verticeArray[i + 2] > maxZ)
				{
					maxZ = verticeArray[i + 2];
				}
			}
		}

		/// <summary>
		/// Performs a 4x4 matrix transformation on the vertices and normals of the mesh
		/// </summary>
		public void applyMatrix(float[] theMatrix, bool transformNormals)
		{
			// theMatrix is a column-major 4x4 matrix with the translation in elements 12 to 14.
			// The normal matrix is a column-major 3x3 matrix.
			int i;
			float oX, oY, oZ;

			// Calculate normal matrix
			if(transformNormals && numNormals > 0)
			{
				float[] nMatrix = new float[9];
				core.matrix4x4.createNormalMatrix(nMatrix, theMatrix);
				// The normals are not renormalised afterwards, so a scaling matrix changes their
				// length.
				for (i = 0; i < numNormals; i += 3)
				{
					oX = normalArray[i];
					oY = normalArray[i + 1];
					oZ = normalArray[i + 2];
					normalArray[i] = (nMatrix[0] * oX) + (nMatrix[3] * oY) + (nMatrix[6] * oZ);
					normalArray[i + 1] = (nMatrix[1] * oX) + (nMatrix[4] * oY) + (nMatrix[7] * oZ);
					normalArray[i + 2] = (nMatrix[2] * oX) + (nMatrix[5] * oY) + (nMatrix[8] * oZ);
				}
			}

			// Transform vertices
			if (is2D)
			{
				// 2D vertices use 2 floats each and only the XY part of the matrix.
				for (i = 0; i < numVertices; i += 2)
				{
					oX = verticeArray[i];
					oY = verticeArray[i + 1];
					verticeArray[i] = (theMatrix[0] * oX) + (theMatrix[4] * oY) + theMatrix[12];
					verticeArray[i + 1] = (theMatrix[1] * oX) + (theMatrix[5] * oY) + theMatrix[13];
				}
			}
			else
			{
				for (i = 0; i < numVertices; i += 3)
				{
					oX = verticeArray[i];
					oY = verticeArray[i + 1];
					oZ = verticeArray[i + 2];
					verticeArray[i] = (theMatrix[0] * oX) + (theMatrix[4] * oY) + (theMatrix[8] * oZ) + theMatrix[12];
					verticeArray[i + 1] = (theMatrix[1] * oX) + (theMatrix[5] * oY) + (theMatrix[9] * oZ) + theMatrix[13];
					verticeArray[i + 2] = (theMatrix[2] * oX) + (theMatrix[6] * oY) + (theMatrix[10] * oZ) + theMatrix[14];
				}
			}

			// The vertices have moved, so calculateBounds must run again.
			boundsAreUpToDate = false;
		}

		/// <summary>
		/// Transfers smoothing group data from triangle containers into the model and mesh level
		/// </summary>
		public void transferSmoothingGroups(mdlModel theModel)
		{
			// This moves per-index smoothing groups from the groups into one per-vertex array on
			// the mesh. The group arrays are cleared afterwards, so the transfer happens only
			// once.
			if (numVertices == 0)
			{
				return;
			}

			// Find this mesh in the model
			int mID = -1;
			for (int i = 0; i < theModel.numMeshes && mID == -1; ++i)
			{
				if (theModel.meshArray[i] == this)
				{
					mID = i;
				}
			}
			if (mID == -1)
			{
				return;
			}

			// Filter out this mesh's groups
			bool hasSmoothingGroups = false;
			for (int i = 0; i < theModel.numGroups; ++i)
			{
				mdlGroup g = theModel.groupArray[i];
				if (g.meshIndex == mID && g.smoothGroupArray != null)
				{
					hasSmoothingGroups = true;
					i = theModel.numGroups;
				}
			}
			if(hasSmoothingGroups == false)
			{
				return;
			}

			// Create the mesh level smoothing group array
			numSmooths = numVertices / 3;
			smoothArray = new int[numSmooths];
			for (int i = 0; i < numSmooths; ++i)
			{
				// Vertices that no group references keep -1.
				smoothArray[i] = -1;
			}

			// Record mapping back into the mesh level
			for (int i = 0; i < theModel.numGroups; ++i)
			{
				mdlGroup g = theModel.groupArray[i];
				if (g.meshIndex == mID && g.smoothGroupArray != null)
				{
					for (int j = 0; j < g.numIndices; ++j)
					{
						int iA = (int)g.indiceArray[j];
						// A vertex shared by indices with different groups keeps the group of the
						// last index written.
						smoothArray[iA] = g.smoothGroupArray[j];
					}
					g.smoothGroupArray = null;
				}
			}
		}

		/// <summary>
		/// Generates a new normal array by averaging vertices in smoothing groups and generating a matching normal for all triangles
		/// </summary>
		public void createNewNormals(mdlModel theModel, float smoothingThreshold)
		{
			if(numVertices == 0)
			{
				return;
			}
			// This must run first, because the smoothing below reads the per-vertex smoothArray.
			transferSmoothingGroups(theModel);
			mdlGroup g;
			int i, j, k, a, b, c;
			int mID = -1;
			for (i = 0; i < theModel.numMeshes && mID == -1; ++i)
			{
				if (theModel.meshArray[i] == this)
				{
					mID = i;
				}
			}
			if (mID == -1)
			{
				return;
			}
			if (normalArray == null)
			{
				// One normal per vertex uses the same float count as the positions.
				normalArray = new float[numVertices];
				numNormals = numVertices;
			}
			for (i = 0; i < numNormals; ++i)
			{
				normalArray[i] = 0f;
			}
			for (j = 0; j < theModel.numGroups; j++)
			{
				g = theModel.groupArray[j];
				if (g.meshIndex == mID)
				{
					// The cross product is added without normalising, so larger triangles weigh
					// more in a vertex normal. Its length is twice the triangle's area.
					for (i = 0; i < g.numIndices; i = i + 3)
					{
						a = (int)g.indiceArray[i] * 3;
						b = (int)g.indiceArray[i + 1] * 3;
						c = (int)g.indiceArray[i + 2] * 3;
						float Ax = verticeArray[b] - verticeArray[a];
						float Ay = verticeArray[b + 1] - verticeArray[a + 1];
						float Az = verticeArray[b + 2] - verticeArray[a + 2];
						float Bx = verticeArray[c] - verticeArray[a];
						float By = verticeArray[c + 1] - verticeArray[a + 1];
						float Bz = verticeArray[c + 2] - verticeArray[a + 2];
						float X = Ay * Bz - Az * By;
						float Y = Az * Bx - Ax * Bz;
						float Z = Ax * By - Ay * Bx;
						normalArray[a] = normalArray[a] + X;
						normalArray[a + 1] = normalArray[a + 1] + Y;
						normalArray[a + 2] = normalArray[a + 2] + Z;
						normalArray[b] = normalArray[b] + X;
						normalArray[b + 1] = normalArray[b + 1] + Y;
						normalArray[b + 2] = normalArray[b + 2] + Z;
						normalArray[c] = normalArray[c] + X;
						normalArray[c + 1] = normalArray[c + 1] + Y;
						normalArray[c + 2] = normalArray[c + 2] + Z;
					}
				}
			}
			if (smoothArray != null)
			{
				// naCopy keeps the face sums from before smoothing. Each pair then adds only
				// unsmoothed values, whatever the order in which pairs are visited.
				float[] naCopy = new float[numNormals];
				for (i = 0; i < numNormals; ++i)
				{
					naCopy[i] = normalArray[i];
				}
				for (i = 0, k = 0; i < numSmooths; i++, k += 3)
				{
					// Smoothing group 0 means the vertex is not smoothed with others.
					if (smoothArray[i] != 0)
					{
						float vX, vY, vZ;
						vX = verticeArray[k];
						vY = verticeArray[k + 1];
						vZ = verticeArray[k + 2];
						// Each pair is visited once, with j < i, and both vertices receive the
						// other's normal. Vertices must share an exact position and a smoothing
						// group.
						for (j = 0, a = 0; j < i; j++, a += 3)
						{
							if (vX == verticeArray[a]
								&& vY == verticeArray[a + 1]
								&& vZ == verticeArray[a + 2])
							{
								if (smoothArray[i] == smoothArray[j])
								{
									float myHypotenuse = (float)Math.Sqrt((naCopy[k] * naCopy[k]) + (naCopy[k + 1] * naCopy[k + 1]) + (naCopy[k + 2] * naCopy[k + 2]));
									float oHypotenuse = (float)Math.Sqrt((naCopy[a] * naCopy[a]) + (naCopy[a + 1] * naCopy[a + 1]) + (naCopy[a + 2] * naCopy[a + 2]));
									// This is the cosine of the angle between the two unit
									// normals. For example, a threshold of 0.5 merges normals less
									// than 60 degrees apart.
									float cosine = (naCopy[k] / myHypotenuse * (naCopy[a] / oHypotenuse))
										+ (naCopy[k + 1] / myHypotenuse * (naCopy[a + 1] / oHypotenuse))
										+ (naCopy[k + 2] / myHypotenuse * (naCopy[a + 2] / oHypotenuse));
									if (cosine > smoothingThreshold)
									{
										normalArray[k] = normalArray[k] + naCopy[a];
										normalArray[k + 1] = normalArray[k + 1] + naCopy[a + 1];
										normalArray[k + 2] = normalArray[k + 2] + naCopy[a + 2];
										normalArray[a] = normalArray[a] + naCopy[k];
										normalArray[a + 1] = normalArray[a + 1] + naCopy[k + 1];
										normalArray[a + 2] = normalArray[a + 2] + naCopy[k + 2];
									}
								}
							}
						}
					}
				}
				naCopy = null;
			}
			for (i = 0; i < numNormals; i = i + 3)
			{
				float norm = (float)Math.Sqrt((normalArray[i] * normalArray[i]) + (normalArray[i + 1] * normalArray[i + 1]) + (normalArray[i + 2] * normalArray[i + 2]));
				if (norm == 0f)
				{
					// A zero-length normal stays zero instead of dividing by zero.
					norm = 0.000001f;
				}
				normalArray[i] = normalArray[i] / norm;
				normalArray[i + 1] = normalArray[i + 1] / norm;
				normalArray[i + 2] = normalArray[i + 2] / norm;
			}
		}

		/// <summary>
		/// Expands the mesh so that every index refers to its own copy of the vertex data
		/// </summary>
		public void makeUniqueVertices(mdlModel theModel, bool facetedNormals)
		{
			// After this method runs, each index gets its own copy of the vertex data, and the
			// indices run 0, 1, 2 and so on across all groups of this mesh.
			if (verticeArray == null)
			{
				return;
			}

			int mID = -1;
			int i;
			for (i = 0; i < theModel.numMeshes && mID == -1; ++i)
			{
				if (theModel.meshArray[i] == this)
				{
					mID = i;
				}
			}
			if (mID == -1)
			{
				return;
			}
			mdlGroup g;

			// Create new buffers
			float[] nVertice = null, nNormal = null, nTexCoord = null;
			int verticeOut = 0, normalOut = 0, texCoordOut = 0;
			int c, k, kk;
			int j = 0;

			// Find out how many indices there are in total
			for (i = 0; i < theModel.numGroups; ++i)
			{
				g = theModel.groupArray[i];
				if (g.meshIndex == mID)
				{
					j += g.numIndices;
				}
			}
			nVertice = new float[j * 3];
			if (normalArray != null)
			{
				nNormal = new float[j * 3];
			}
			if (texCoordArray != null)
			{
				nTexCoord = new float[j * 2];
			}

			j = 0;
			for (i = 0; i < theModel.numGroups; ++i)
			{
				g = theModel.groupArray[i];
				if (g.meshIndex == mID)
				{
					for (k = 0; k < g.numIndices; ++k)
					{
						c = (int)g.indiceArray[k];
						// kk is the texture float offset, 2 * c, and rkk is the position and
						// normal float offset, 3 * c. For example, c = 4 gives kk = 8 and rkk =
						// 12.
						kk = c + c;
						int rkk = kk + c;

						// Record vertice data
						nVertice[verticeOut++] = verticeArray[rkk];
						nVertice[verticeOut++] = verticeArray[rkk + 1];
						nVertice[verticeOut++] = verticeArray[rkk + 2];

						// Record normal data
						if (nNormal != null)
						{
							nNormal[normalOut++] = normalArray[rkk];
							nNormal[normalOut++] = normalArray[rkk + 1];
							nNormal[normalOut++] = normalArray[rkk + 2];

						}

						// Record texture co-ordinate data
						if (nTexCoord != null)
						{
							nTexCoord[texCoordOut++] = texCoordArray[kk];
							nTexCoord[texCoordOut++] = texCoordArray[kk + 1];
						}

						g.indiceArray[k] = (uint)j++;
					}
				}
			}

			// Overwrite old arrays with new ones
			verticeArray = nVertice;
			numVertices = verticeOut;
			normalArray = nNormal;
			numNormals = normalOut;
			texCoordArray = nTexCoord;
			numTexCoords = texCoordOut;

			// Generate faceted normals
			if( facetedNormals && normalArray != null )
			{
				// Remove smoothing groups from the model
				for (i = 0; i < theModel.numGroups; ++i)
				{
					g = theModel.groupArray[i];
					if (g.meshIndex == mID)
					{
						g.smoothGroupArray = null;
					}
				}

				// Generate a normal for each triangle
				c = 0;
				// After expansion, each triangle is three consecutive vertices, or 9 floats, so c
				// steps by 9 and j is the total index count.
				for (k = 0; k < j; k += 3)
				{
					float Ax = verticeArray[c + 3] - verticeArray[c];
					float Ay = verticeArray[c + 4] - verticeArray[c + 1];
					float Az = verticeArray[c + 5] - verticeArray[c + 2];
					float Bx = verticeArray[c + 6] - verticeArray[c];
					float By = verticeArray[c + 7] - verticeArray[c + 1];
					float Bz = verticeArray[c + 8] - verticeArray[c + 2];
					float X = Ay * Bz - Az * By;
					float Y = Az * Bx - Ax * Bz;
					float Z = Ax * By - Ay * Bx;
					float n = (float)Math.Sqrt((X * X) + (Y * Y) + (Z * Z));
					if (n == 0f)
					{
						n = 0.000001f;
					}
					X = X / n;
					Y = Y / n;
					Z = Z / n;

					normalArray[c] = normalArray[c + 3] = normalArray[c + 6] = X;
					normalArray[c + 1] = normalArray[c + 4] = normalArray[c + 7] = Y;
					normalArray[c + 2] = normalArray[c + 5] = normalArray[c + 8] = Z;
					c += 9;
				}
			}
		}
	}
}
