/*
 * Loads a Wavefront OBJ model, and any MTL material library it names, into an mdlModel from text
 * that myFile reads. beginLoadingObj starts the read with taskParseObjData as callback. That
 * method normalises whitespace and then walks the lines in alternating mesh and group blocks, each
 * scanned twice: analyzeMesh or analyzeGroup counts entries and sizes arrays, then parseLines
 * fills them. An mtllib line calls beginLoadingMtl on this same instance, whose callback
 * taskParseMtlData appends materials. getState disposes finished files and, once neither load is
 * busy, resolves each group's material name to a material index.
 */
using System;
using rendering.model;
using tools.platform;

namespace rendering.file {
	class importObj {
		/// <summary>
		/// analyzeMesh and analyzeGroup store one of these in nextParse to tell taskParseObjData
		/// which block comes next, or that the lines ran out.
		/// </summary>
		private enum parseType {
			inProgress,
			mesh,
			group,
			endOfFile
		}

		/// <summary>
		/// Faces with more vertices are cut to their first 64, both when counting and when parsing.
		/// </summary>
		const int maxIndicesPerFace = 64;
		/// <summary>
		/// Busy flag for each kind of file, cleared by getState when that file finishes or by the
		/// begin methods when the file cannot be opened.
		/// </summary>
		bool isBusyObj;
		bool isBusyMtl;

		/// <summary>
		/// Callback, target model and file for each load; for an MTL named by an mtllib line,
		/// taskModelMtl is the OBJ's model.
		/// </summary>
		Action taskPostProcessObj;
		mdlModel taskModelObj;
		myFile taskFileObj;
		Action taskPostProcessMtl;
		mdlModel taskModelMtl;
		myFile taskFileMtl;

		/// <summary>
		/// Parse state shared by the methods below during one taskParseObjData run.
		/// </summary>
		parseType nextParse;
		/// <summary>
		/// 1-based offsets of the current mesh's first vertex, texCoord and normal within the whole
		/// file; they turn face indices into mesh-local ones.
		/// </summary>
		int meshStartVertice;
		int meshStartTexCoord;
		int meshStartNormal;
		/// <summary>
		/// Set when any face in the current group has a texCoord or normal index different from its
		/// vertex index.
		/// </summary>
		bool uniqueTexCoords;
		bool uniqueNormals;
		string groupName;
		string materialName;
		int smoothingGroup;

		/// <summary>
		/// Scratch buffers reused for every line; floatArray uses at most 3 of its 4 slots.
		/// </summary>
		float[] floatArray = new float[4];
		int[] indiceVArray = new int[maxIndicesPerFace];
		int[] indiceTArray = new int[maxIndicesPerFace];
		int[] indiceNArray = new int[maxIndicesPerFace];

		public importObj() {
			isBusyObj = false;
			isBusyMtl = false;
			taskModelObj = null;
			taskFileObj = null;
		}

		/// <summary>
		/// Fills values[0..numTokens) from tokens 1..numTokens, skipping the keyword at token 0; an
		/// unparsable number becomes 0.
		/// </summary>
		private static void parseTokensFloat(string[] tokenArray, int numTokens, float[] values) {
			for (int i = 0; i < numTokens; i++) {
				if (!float.TryParse(tokenArray[i + 1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out values[i])) {
					values[i] = 0.0f;
				}
			}
		}

		/// <summary>
		/// Searches materials from the last one backwards, so with duplicate names the later
		/// material wins, and no match leaves index -1. Clearing materialName stops a later call
		/// from searching that group again.
		/// </summary>
		private static void findMaterialIndexes(mdlModel theModel) {
			if (theModel == null) {
				return;
			}

			for (int g = 0; g < theModel.numGroups; g++) {
				mdlGroup tGroup = theModel.groupArray[g];
				if (tGroup.materialName != null) {
					tGroup.materialIndex = theModel.numMaterials - 1;
					while (tGroup.materialIndex >= 0 && (theModel.materialArray[tGroup.materialIndex].materialName == null || !theModel.materialArray[tGroup.materialIndex].materialName.Equals(tGroup.materialName))) {
						tGroup.materialIndex--;
					}
					tGroup.materialName = null;
				}
			}
		}

		/// <summary>
		/// Parses face entries of the form v, v/t, v//n or v/t/n; a missing t or n reuses the raw
		/// vertex index. Each index then becomes 0-based within theMesh: positive ones subtract the
		/// mesh start offset, and negative ones count back from the mesh's current count.
		/// </summary>
		private void parseTokensIndices(string[] tokenArray, int numTokens, int[] vertice, int[] texCoord, int[] normal, mdlGroup theGroup, mdlMesh theMesh) {
			for (int i = 0; i < numTokens; i++) {
				if (tokenArray[i + 1].Contains("/")) {
					string[] tsubarray = tokenArray[i + 1].Split('/');

					if (!int.TryParse(tsubarray[0], System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out vertice[i])) {
						vertice[i] = 0;
					}
					if (tsubarray.Length > 1 && tsubarray[1].Length > 0) {
						if (!int.TryParse(tsubarray[1], System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out texCoord[i])) {
							texCoord[i] = 0;
						} else if (texCoord[i] != vertice[i]) {
							uniqueTexCoords = true;
						}
					} else {
						// no texCoord specified, use same index as the vertex
						texCoord[i] = vertice[i];
					}
					if (tsubarray.Length > 2 && tsubarray[2].Length > 0) {
						if (!int.TryParse(tsubarray[2], System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out normal[i])) {
							normal[i] = 0;
						} else if (normal[i] != vertice[i]) {
							uniqueNormals = true;
						}
					} else {
						// no normal specified, use same index as the vertex
						normal[i] = vertice[i];
					}
				} else {
					// no texCoord/normal specified
					if (!int.TryParse(tokenArray[i + 1], System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out vertice[i])) {
						vertice[i] = 0;
					}
					texCoord[i] = vertice[i];
					normal[i] = vertice[i];
				}

				// numVertices counts floats, three per vertex, so /3 gives vertices: with 12
				// floats, -1 becomes 3 (the last vertex); with meshStartVertice 3, index 5 becomes
				// 2.
				if (vertice[i] < 0) {
					vertice[i] += (theMesh.numVertices / 3);
				} else {
					vertice[i] -= meshStartVertice;
				}

				if (texCoord[i] < 0) {
					// Two floats per texCoord, matching the cap of 2 in analyzeMesh.
					texCoord[i] += (theMesh.numTexCoords / 2);
				} else {
					texCoord[i] -= meshStartTexCoord;
				}

				if (normal[i] < 0) {
					normal[i] += (theMesh.numNormals / 3);
				} else {
					normal[i] -= meshStartNormal;
				}
			}
		}

		/// <summary>
		/// First pass over a mesh block: counts the floats of v, vt and vn lines until the first f
		/// or l line, which starts a group, or the end of the lines. Returns the stopping line, so
		/// parseLines then covers parseStart up to it.
		/// </summary>
		private int analyzeMesh(mdlMesh theMesh, string[] lineArray, int numLines, int parseStart) {
			int l = parseStart;

			nextParse = parseType.inProgress;
			while (nextParse == parseType.inProgress) {
				int numTokens;

				if (lineArray[l].StartsWith("v ")) {
					// Counts spaces, which after the whitespace clean-up equals the number of
					// values: "v 1 2 3" gives 3, and a fourth value is dropped.
					numTokens = lineArray[l].Length - lineArray[l].Replace(" ", "").Length;
					if (numTokens > 3) {
						numTokens = 3;
					}
					theMesh.numVertices += numTokens;

				} else if (lineArray[l].StartsWith("vt ")) {
					numTokens = lineArray[l].Length - lineArray[l].Replace(" ", "").Length;
					if (numTokens > 2) {
						numTokens = 2;
					}
					theMesh.numTexCoords += numTokens;

				} else if (lineArray[l].StartsWith("vn ")) {
					numTokens = lineArray[l].Length - lineArray[l].Replace(" ", "").Length;
					if (numTokens > 3) {
						numTokens = 3;
					}
					theMesh.numNormals += numTokens;

				} else if (lineArray[l].StartsWith("f ")) {
					nextParse = parseType.group;

				} else if (lineArray[l].StartsWith("l ")) {
					nextParse = parseType.group;
				}

				if (nextParse == parseType.inProgress) {
					l++;
					if (l >= numLines) {
						nextParse = parseType.endOfFile;
					}
				}
			}

			// Arrays are sized to the counted floats; the caller then resets the counts to 0 and
			// reuses them as write cursors.
			if (theMesh.numVertices > 0) {
				theMesh.verticeArray = new float[theMesh.numVertices];
			}
			if (theMesh.numTexCoords > 0) {
				theMesh.texCoordArray = new float[theMesh.numTexCoords];
			}
			if (theMesh.numNormals > 0) {
				theMesh.normalArray = new float[theMesh.numNormals];
			}

			return l;
		}

		/// <summary>
		/// First pass over a group block: counts triangle indices for its faces. It stops at a v,
		/// vt or vn line, or at the first face after a g or usemtl line that follows this group's
		/// faces. Those g/usemtl lines stay in range, so parseLines records the next group's name
		/// and material before that group is created.
		/// </summary>
		private int analyzeGroup(mdlGroup theGroup, string[] lineArray, int numLines, int parseStart) {
			int l = parseStart;
			int numTokens;
			bool newGroupNext = false;

			nextParse = parseType.inProgress;
			while (nextParse == parseType.inProgress) {
				if (lineArray[l].StartsWith("f ")) {
					if (newGroupNext) {
						nextParse = parseType.group;
					} else {
						numTokens = lineArray[l].Length - lineArray[l].Replace(" ", "").Length;
						if (numTokens > maxIndicesPerFace) {
							numTokens = maxIndicesPerFace;
						}
						// A face of n vertices fans into n-2 triangles: a quad gives 6 indices, a
						// pentagon 9.
						theGroup.numIndices += (numTokens - 2) * 3;
					}

				} else if (lineArray[l].StartsWith("v ")) {
					nextParse = parseType.mesh;

				} else if (lineArray[l].StartsWith("vt ")) {
					nextParse = parseType.mesh;

				} else if (lineArray[l].StartsWith("vn ")) {
					nextParse = parseType.mesh;

				} else if (lineArray[l].StartsWith("g ") && theGroup.numIndices > 0) {
					newGroupNext = true;

				} else if (lineArray[l].StartsWith("usemtl ") && theGroup.numIndices > 0) {
					newGroupNext = true;
				}

				if (nextParse == parseType.inProgress) {
					l++;
					if (l >= numLines) {
						nextParse = parseType.endOfFile;
					}
				}
			}

			if (theGroup.numIndices > 0) {
				theGroup.indicesVertices = new int[theGroup.numIndices];
				theGroup.indicesTexCoords = new int[theGroup.numIndices];
				theGroup.indicesNormals = new int[theGroup.numIndices];
				theGroup.smoothGroupArray = new int[theGroup.numIndices];
			}

			return l;
		}

		/// <summary>
		/// Second pass over lines parseStart..parseEnd-1: appends to the model's last mesh and last
		/// group, and updates the shared groupName, materialName and smoothingGroup for groups
		/// created later.
		/// </summary>
		private void parseLines(mdlModel theModel, string[] lineArray, int parseStart, int parseEnd) {
			mdlMesh thisMesh = null;
			mdlGroup thisGroup = null;
			string[] tokenArray;
			int l, i, numTokens;

			if (theModel.numMeshes > 0) {
				thisMesh = theModel.meshArray[theModel.numMeshes - 1];
			}
			if (theModel.numGroups > 0) {
				thisGroup = theModel.groupArray[theModel.numGroups - 1];
			}

			for (l = parseStart; l < parseEnd; l++) {
				// Splitting on single spaces gives one token per value only because
				// taskParseObjData collapsed repeated spaces.
				tokenArray = lineArray[l].Split(' ');
				numTokens = tokenArray.Length - 1;

				if (lineArray[l].StartsWith("v ") && thisMesh != null) {
					if (numTokens > 3) {
						numTokens = 3;
					}

					parseTokensFloat(tokenArray, numTokens, floatArray);

					for (i = 0; i < numTokens; i++) {
						thisMesh.verticeArray[thisMesh.numVertices++] = floatArray[i];
					}
				} else if (lineArray[l].StartsWith("vt ") && thisMesh != null) {
					if (numTokens > 2) {
						numTokens = 2;
					}

					parseTokensFloat(tokenArray, numTokens, floatArray);

					for (i = 0; i < numTokens; i++) {
						thisMesh.texCoordArray[thisMesh.numTexCoords++] = floatArray[i];
					}
				} else if (lineArray[l].StartsWith("vn ") && thisMesh != null) {
					if (numTokens > 3) {
						numTokens = 3;
					}

					parseTokensFloat(tokenArray, numTokens, floatArray);

					for (i = 0; i < numTokens; i++) {
						thisMesh.normalArray[thisMesh.numNormals++] = floatArray[i];
					}
				} else if (lineArray[l].StartsWith("f ") && thisGroup != null) {
					if (numTokens > maxIndicesPerFace) {
						numTokens = maxIndicesPerFace;
					}

					parseTokensIndices(tokenArray, numTokens, indiceVArray, indiceTArray, indiceNArray, thisGroup, thisMesh);

					// Fan triangulation matching analyzeGroup's count: for vertices 0,1,2,3 it
					// writes 0,1,2 then 3,0,2, that is triangles (0,1,2) and (3,0,2).
					for (i = 0; i < numTokens; i++) {
						thisGroup.indicesVertices[thisGroup.numIndices] = indiceVArray[i];
						thisGroup.indicesTexCoords[thisGroup.numIndices] = indiceTArray[i];
						thisGroup.indicesNormals[thisGroup.numIndices] = indiceNArray[i];
						thisGroup.smoothGroupArray[thisGroup.numIndices] = smoothingGroup;
						thisGroup.numIndices++;

						if (i >= 3) {
							thisGroup.indicesVertices[thisGroup.numIndices] = indiceVArray[0];
							thisGroup.indicesTexCoords[thisGroup.numIndices] = indiceTArray[0];
							thisGroup.indicesNormals[thisGroup.numIndices] = indiceNArray[0];
							thisGroup.smoothGroupArray[thisGroup.numIndices] = smoothingGroup;
							thisGroup.numIndices++;

							thisGroup.indicesVertices[thisGroup.numIndices] = indiceVArray[i - 1];
							thisGroup.indicesTexCoords[thisGroup.numIndices] = indiceTArray[i - 1];
							thisGroup.indicesNormals[thisGroup.numIndices] = indiceNArray[i - 1];
							thisGroup.smoothGroupArray[thisGroup.numIndices] = smoothingGroup;
							thisGroup.numIndices++;
						}
					}
				} else if (lineArray[l].StartsWith("g ")) {
					groupName = lineArray[l].Substring(2);
				} else if (lineArray[l].StartsWith("s ")) {
					// "s off" gives 0, a number gives that group, and anything else gives -1, the
					// same as the value at the start of a parse.
					string sValue = lineArray[l].Substring(2);
					if (sValue.ToLower().Equals("off")) {
						smoothingGroup = 0;
					} else if (!int.TryParse(sValue, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out smoothingGroup)) {
						smoothingGroup = -1;
					}
				} else if (lineArray[l].StartsWith("usemtl ")) {
					materialName = lineArray[l].Substring(7);
				} else if (lineArray[l].StartsWith("mtllib ")) {
					string fileName = lineArray[l].Substring(7);
					// Starts the MTL load on this instance with no callback, using the model's
					// filePath; its lines are parsed by taskParseMtlData.
					beginLoadingMtl(null, theModel.filePath, fileName, theModel);
				}
			}
		}

		/// <summary>
		/// Callback for the OBJ text; with no file, text or model it only runs the post-process
		/// callback.
		/// </summary>
		private void taskParseObjData() {
			if (taskFileObj == null || taskFileObj.fileText == null || taskModelObj == null) {
				if (taskPostProcessObj != null) {
					taskPostProcessObj();
				}
				return;
			}

			// Clean up line breaks and extra whitespace
			string fileData = taskFileObj.fileText.Replace("\r\n", "\r");
			fileData = fileData.Replace("\n\r", "\r");
			fileData = fileData.Replace("\n", "\r");
			fileData = fileData.Replace("\t", " ");
			string previousData;
			do {
				previousData = fileData;
				fileData = previousData.Replace("  ", " ");
			} while (fileData.Length < previousData.Length);
			previousData = null;
			fileData = fileData.Replace(" \r", "\r");
			fileData = fileData.Replace("\r ", "\r");
			// A bare g line gets the name no-name so the "g " prefix test still matches it.
			fileData = fileData.Replace("\rg\r", "\rg no-name\r");

			string[] lineArray = fileData.Split('\r');
			int numLines = lineArray.Length;
			int meshIndex;
			mdlMesh thisMesh;
			int groupIndex;
			mdlGroup thisGroup;
			int parseStart;
			int parseEnd;

			fileData = null;

			// Lines have been split and each content has been trimmed
			thisMesh = null;
			thisGroup = null;
			meshIndex = -1;
			parseStart = 0;
			groupName = null;
			materialName = null;
			smoothingGroup = -1;
			// OBJ indices are 1-based, so the first mesh's offsets start at 1.
			meshStartVertice = 1;
			meshStartTexCoord = 1;
			meshStartNormal = 1;

			// Scout file by parsing information into lists.  We need this because we cannot
			// add new elements to the array... we need to create a new bigger array. :-/
			nextParse = parseType.mesh;
			while (nextParse != parseType.endOfFile && parseStart < numLines) {
				if (nextParse == parseType.mesh) {
					if (thisMesh != null) {
						// Moves the offsets past the previous mesh's vertices, texCoords and
						// normals so face indices in the new mesh become local.
						meshStartVertice += (thisMesh.numVertices / 3);
						meshStartTexCoord += (thisMesh.numTexCoords / 2);
						meshStartNormal += (thisMesh.numNormals / 3);
					}

					meshIndex = taskModelObj.addEmptyMesh();
					thisMesh = taskModelObj.meshArray[meshIndex];
					thisMesh.cartesianTexCoords = true;

					parseEnd = analyzeMesh(thisMesh, lineArray, numLines, parseStart);

					// Counts are reset here to serve as write positions for parseLines.
					thisMesh.numVertices = 0;
					thisMesh.numTexCoords = 0;
					thisMesh.numNormals = 0;
					parseLines(taskModelObj, lineArray, parseStart, parseEnd);
					parseStart = parseEnd;

				} else if (nextParse == parseType.group) {
					groupIndex = taskModelObj.addEmptyGroup();
					thisGroup = taskModelObj.groupArray[groupIndex];
					thisGroup.groupName = groupName;
					thisGroup.materialName = materialName;
					// A group refers to the most recent mesh.
					thisGroup.meshIndex = meshIndex;
					uniqueTexCoords = uniqueNormals = false;

					parseEnd = analyzeGroup(thisGroup, lineArray, numLines, parseStart);

					thisGroup.numIndices = 0;
					parseLines(taskModelObj, lineArray, parseStart, parseEnd);
					parseStart = parseEnd;

					// get rid of texCoords if they duplicate vertices.
					if (!uniqueTexCoords && !uniqueNormals) {
						if (thisGroup.indicesTexCoords != null) {
							thisGroup.indicesTexCoords = null;
						}
						if (thisGroup.indicesNormals != null) {
							thisGroup.indicesNormals = null;
						}
					}
				}
			}

			// Bounds are marked stale after new vertices were added.
			taskModelObj.boundsAreUpToDate = false;

			if (taskPostProcessObj != null) {
				// Before the callback, polls getState until the MTL load started by an mtllib line
				// is no longer busy, so the materials are in place when the callback runs.
				while (isBusyMtl) {
					getState();
				}
				taskPostProcessObj();
			}
        }

		/// <summary>
		/// Callback for the MTL text: appends one material per newmtl line to the target model and
		/// fills it from the lines after that newmtl.
		/// </summary>
		private void taskParseMtlData() {
			if (taskFileMtl == null || taskFileMtl.fileText == null || taskModelMtl == null) {
				if (taskPostProcessMtl != null) {
					taskPostProcessMtl();
				}
				return;
			}

			// Clean up line breaks and extra whitespace
			string fileData = taskFileMtl.fileText.Replace("\r\n", "\r");
			fileData = fileData.Replace("\n\r", "\r");
			fileData = fileData.Replace("\n", "\r");
			fileData = fileData.Replace("\t", " ");
			string previousData;
			do {
				previousData = fileData;
				fileData = previousData.Replace("  ", " ");
			} while (fileData.Length < previousData.Length);
			previousData = null;
			fileData = fileData.Replace(" \r", "\r");
			fileData = fileData.Replace("\r ", "\r");

			string[] lineArray = fileData.Split('\r');
			int numLines = lineArray.Length;
			string[] tokenArray;
			float[] floatArray;
			int i, l, numTokens;
			mdlModel thisModel;
			mdlMaterial materialCurrentPtr;
			int materialIndex;
			mdlMaterial[] materialArray;
			mtlTag nextTag;
			int materialCount;

			fileData = null;
			floatArray = new float[4];

			// First pass counts newmtl lines so the material array is grown once: 2 existing and 3
			// new give 5 slots, with the new materials at 2..4.
			materialCount = 0;
			for (l = 0; l < numLines; l++) {
				if (lineArray[l].StartsWith("newmtl ")) {
					materialCount++;
				}
			}

			thisModel = taskModelMtl;
			// Starts one below the first new slot; each newmtl line moves it up by one.
			materialIndex = thisModel.numMaterials - 1;
			materialArray = new mdlMaterial[thisModel.numMaterials + materialCount];
	
			for (i = 0; i < thisModel.numMaterials; i++) {
				materialArray[i] = thisModel.materialArray[i];
			}
			for (i = 0; i < materialCount; i++) {
				materialArray[thisModel.numMaterials++] = new mdlMaterial();
			}
			thisModel.materialArray = materialArray;
			materialCurrentPtr = null; 

			// Lines have been split and each content has been trimmed
			for (l = 0; l < numLines; l++) {
				nextTag = mtlTag.none;

				if (lineArray[l].StartsWith("newmtl ")) {
					// Parse new material name
					materialIndex++;
					materialCurrentPtr = thisModel.materialArray[materialIndex];
					materialCurrentPtr.materialName = lineArray[l].Substring(7);

				} else if (lineArray[l].StartsWith("map_Ka ")) {
					// Parse texture name from MTL file
					materialCurrentPtr.textureNameAmbient = lineArray[l].Substring(7);

				} else if (lineArray[l].StartsWith("map_Kd ")) {
					// Parse texture name from MTL file
					materialCurrentPtr.textureNameDiffuse = lineArray[l].Substring(7);

				} else if (lineArray[l].StartsWith("map_Ks ")) {
					// Parse texture name from MTL file
					materialCurrentPtr.textureNameSpecular = lineArray[l].Substring(7);

				} else if (lineArray[l].StartsWith("map_Ns ")) {
					// Specular Exponent (shininess)
					materialCurrentPtr.textureNameShininess = lineArray[l].Substring(7);

				} else if (lineArray[l].StartsWith("map_Normal ") || lineArray[l].StartsWith("map_normal ")) {
					// 11 and 9 are the lengths of "map_Normal " and "map_Bump "; both set the
					// normal map name.
					materialCurrentPtr.textureNameNormals = lineArray[l].Substring(11);

				} else if (lineArray[l].StartsWith("map_Bump ") || lineArray[l].StartsWith("map_bump ")) {
					materialCurrentPtr.textureNameNormals = lineArray[l].Substring(9);

				} else if (lineArray[l].StartsWith("illum ")) {
					// Illumination Model Number
					nextTag = mtlTag.illum;

				} else if (lineArray[l].StartsWith("d ") || lineArray[l].StartsWith("tr ")) {
					// Dissolve (transparency) - can be single number, or xyz tZ
					nextTag = mtlTag.translucence;

				} else if (lineArray[l].StartsWith("Ns ")) {
					// Specular Exponent (shininess)
					nextTag = mtlTag.shininess;

				} else if (lineArray[l].StartsWith("Ka ")) {
					// Ambient Color
					nextTag = mtlTag.colorAmbient;

				} else if (lineArray[l].StartsWith("Kd ")) {
					// Diffuse Color
					nextTag = mtlTag.colorDiffuse;

				} else if (lineArray[l].StartsWith("Ks ")) {
					// Specular Color
					nextTag = mtlTag.colorSpecular;

				} else if (lineArray[l].StartsWith("Ke ")) {
					// Emissive Color
					nextTag = mtlTag.colorEmmision;
				}

				// illum and d/tr take one value, colours and Ns up to three; unparsable values
				// become 0.
				if (nextTag != mtlTag.none) {
					tokenArray = lineArray[l].Split(' ');
					numTokens = tokenArray.Length - 1;

					if (nextTag == mtlTag.illum || nextTag == mtlTag.translucence) {
						if (numTokens > 1) {
							numTokens = 1;
						}
					} else {
						if (numTokens > 3) {
							numTokens = 3;
						}
					}

					for (i = 0; i < numTokens; i++) {
						if (!float.TryParse(tokenArray[i + 1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out floatArray[i])) {
							floatArray[i] = 0.0f;
						}
					}

					for (i = 0; i < numTokens; i++) {
						if (nextTag == mtlTag.illum) {
							// The illum number is cast straight to the illumination enum.
							materialCurrentPtr.materialIllumination = (mdlMaterial.illumination)((int)floatArray[i]);
						} else if (nextTag == mtlTag.translucence) {
							materialCurrentPtr.materialAlpha = floatArray[i];
						} else if (nextTag == mtlTag.shininess) {
							// Ns is scaled by 0.128: 1000 becomes 128.
							materialCurrentPtr.materialShininess = floatArray[i] * 0.128f;
						} else if (nextTag == mtlTag.colorAmbient) {
							// Colour channel i takes the i-th value; channels with no value keep
							// what they had.
							materialCurrentPtr.materialAmbient[i] = floatArray[i];
						} else if (nextTag == mtlTag.colorDiffuse) {
							materialCurrentPtr.materialDiffuse[i] = floatArray[i];
						} else if (nextTag == mtlTag.colorSpecular) {
							materialCurrentPtr.materialSpecular[i] = floatArray[i];
						} else if (nextTag == mtlTag.colorEmmision) {
							materialCurrentPtr.materialEmission[i] = floatArray[i];
						}
					}
				}
			}

			lineArray = null;
			tokenArray = null;
			floatArray = null;

			if (taskPostProcessMtl != null) {
				taskPostProcessMtl();
			}
		}

		public void dispose() {
		}

		// The loader thread polls it while a material file loads, and the window thread each frame.
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		public bool getState() {
			//files get disposed by finish() & flushed by setState().
			if (!isBusyObj && !isBusyMtl) {
				return false;
			}

			// When the OBJ file is done or failed it is disposed and the OBJ flag cleared;
			// material names are resolved here only if the MTL load is not busy.
			if (taskFileObj != null) {
				myFile.fileState state = taskFileObj.getState();
				if (state == myFile.fileState.done || state == myFile.fileState.failed) {
					taskFileObj.dispose();
					taskFileObj = null;
					isBusyObj = false;
					if (!isBusyMtl) {
						findMaterialIndexes(taskModelObj);
					}
				}
			}

			// Same for the MTL file; isBusyMtl is cleared after the check, so whichever load
			// finishes last does the resolving.
			if (taskFileMtl != null) {
				myFile.fileState state = taskFileMtl.getState();
				if (state == myFile.fileState.done || state == myFile.fileState.failed) {
					taskFileMtl.dispose();
					taskFileMtl = null;
					if (!isBusyObj) {
						findMaterialIndexes(taskModelMtl);
					}
					isBusyMtl = false;
				}
			}
			        
			// True while either load is still busy.
			return isBusyObj || isBusyMtl;
		}

		/// <summary>
		/// Sets the busy flag before opening the file; if the resource cannot be opened the flag is
		/// cleared again and postProcess is never called.
		/// </summary>
		public void beginLoadingMtl(Action postProcess, string pathName, string fileName, mdlModel theModel) {
			isBusyMtl = true;
			taskPostProcessMtl = postProcess;
			taskModelMtl = theModel;
			taskFileMtl = mySystem.newFileFromResource(pathName, fileName);
			if (taskFileMtl == null) {
				isBusyMtl = false;
				return;
			}
			taskFileMtl.beginLoadingText(taskParseMtlData, true);
		}

		/// <summary>
		/// Selects which numeric property the values on an MTL line go to.
		/// </summary>
		private enum mtlTag {
			none,
			illum,
			translucence,
			shininess,
			colorAmbient,
			colorDiffuse,
			colorSpecular,
			colorEmmision
		}

		/// <summary>
		/// Works like beginLoadingMtl for the OBJ file, with taskParseObjData as the callback.
		/// </summary>
		public void beginLoadingObj(Action postProcess, string pathName, string fileName, mdlModel theModel) {
			isBusyObj = true;
			taskPostProcessObj = postProcess;
			taskModelObj = theModel;
			taskFileObj = mySystem.newFileFromResource(pathName, fileName);
			if (taskFileObj == null) {
				isBusyObj = false;
				return;
			}
			taskFileObj.beginLoadingText(taskParseObjData, true);
		}
	}
}
