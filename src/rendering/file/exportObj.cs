/*
 * Writes a model as Wavefront OBJ text. The file starts with a header naming a material library.
 * Then, for each mesh, come its vertex, texture-coordinate and normal lines, followed by the faces
 * of every group assigned to that mesh. Text is built in a string buffer and passed to
 * myFile.writeString in chunks of about 8 KB. Numbers use the invariant culture, so decimals keep
 * a dot on any locale.
 */
using System;
using System.Globalization;
using rendering.model;
using tools.platform;

namespace rendering.file
{
	class exportObj
	{
		//
		// constructor/destructor
		//

		public exportObj()
		{

		}

		//
		// methods to save files
		//

		public void saveObjFile
		(
			string pathName,
			string fileName,
			mdlModel theModel
		)
		{
			// Text waiting to be written; it is flushed whenever it grows past maxBuffer and after
			// each section, so a large mesh is never held as one string.
			string buffer;

			//
			// open the file
			//

			myFile theFile = new myFile(pathName, fileName);

			//
			// header
			//

			buffer = 
				"#" + "\r\n" + 
				"# Wavefront OBJ file" + "\r\n";
			theFile.writeString(buffer);
			buffer = null;

			// The material library name is the file name with every ".obj" replaced by ".mtl",
			// e.g. "car.obj" becomes "car.mtl"; a name without ".obj" is used unchanged.
			buffer =
				"#" + "\r\n" +
				"\r\n" +
				"mtllib " + fileName.Replace(".obj",".mtl") + "\r\n" +
				"\r\n";
			theFile.writeString(buffer);
			buffer = null;

			//
			// create each part of the model
			//

			const int maxBuffer = 8192;
			int pastVertices = 0;
			for (int loop1 = 0; loop1 < theModel.numMeshes; loop1++)
			{
				mdlMesh theMesh = theModel.meshArray[loop1];
				// numVertices counts floats, three per vertex, so 12 values give 4 vertices; this
				// count also turns face indices into relative ones below.
				int numVerticesInMesh = theMesh.numVertices / 3;

				//
				// write the vertice array
				//

				int loop2;

				if (theMesh.verticeArray != null)
				{
					buffer =
						"#" + "\r\n" +
						"# " + numVerticesInMesh + " vertices (" + theMesh.numVertices + " values)" + "\r\n" +
						"#" + "\r\n";

					for (loop2 = 0; loop2 < theMesh.numVertices; loop2 += 3)
					{
						// The length is checked before appending, so a flushed chunk can pass 8192
						// characters by one line.
						if (buffer.Length > maxBuffer)
						{
							theFile.writeString(buffer);
							buffer = "";
						}
						buffer = buffer +
							"v " +
							theMesh.verticeArray[loop2 + 0].ToString("0.############", CultureInfo.InvariantCulture) + " " +
							theMesh.verticeArray[loop2 + 1].ToString("0.############", CultureInfo.InvariantCulture) + " " +
							theMesh.verticeArray[loop2 + 2].ToString("0.############", CultureInfo.InvariantCulture) +
							"\r\n";
					}
					theFile.writeString(buffer);
					buffer = null;
				}

				//
				// write the texture coordinates
				//

				if (theMesh.texCoordArray != null)
				{
					buffer =
						"#" + "\r\n" +
						"# " + numVerticesInMesh + " texCoords (" + theMesh.numTexCoords + " values)" + "\r\n" +
						"#" + "\r\n";

					for (loop2 = 0; loop2 < theMesh.numTexCoords; loop2 += 2)
					{
						if (buffer.Length > maxBuffer)
						{
							theFile.writeString(buffer);
							buffer = "";
						}
						buffer = buffer +
							"vt " +
							theMesh.texCoordArray[loop2 + 0].ToString("0.############", CultureInfo.InvariantCulture) + " " +
							theMesh.texCoordArray[loop2 + 1].ToString("0.############", CultureInfo.InvariantCulture) +
							"\r\n";
					}
					theFile.writeString(buffer);
					buffer = null;
				}

				//
				// write the normals
				//

				if (theMesh.normalArray != null)
				{
					buffer =
						"#" + "\r\n" +
						"# " + numVerticesInMesh + " normals (" + theMesh.numNormals + " values)" + "\r\n" +
						"#" + "\r\n";

					for (loop2 = 0; loop2 < theMesh.numNormals; loop2 += 3)
					{
						if (buffer.Length > maxBuffer)
						{
							theFile.writeString(buffer);
							buffer = "";
						}
						buffer = buffer +
							"vn " +
							theMesh.normalArray[loop2 + 0].ToString("0.############", CultureInfo.InvariantCulture) + " " +
							theMesh.normalArray[loop2 + 1].ToString("0.############", CultureInfo.InvariantCulture) + " " +
							theMesh.normalArray[loop2 + 2].ToString("0.############", CultureInfo.InvariantCulture) +
							"\r\n";
					}
					theFile.writeString(buffer);
					buffer = null;
				}

				//
				// write the faces
				//

				int curSmoothGroup = -1;

				// loop per group
				for (int loop3 = 0; loop3 < theModel.numGroups; loop3++)
				{
					mdlGroup theGroup = theModel.groupArray[loop3];

					// Only groups assigned to this mesh are written here, straight after its
					// vertex data, so relative face indices land on this mesh's vertices.
					if (theGroup.meshIndex != loop1)
						continue;

					// get variables
					uint[] indiceArray = theGroup.indiceArray;
					int[] smoothArray = theGroup.smoothGroupArray;

					if (indiceArray != null)
					{
						buffer =
							"#" + "\r\n" +
							"# mesh with " + (theGroup.numIndices / 3) + " faces (" + theGroup.numIndices + " indices)" + "\r\n" +
							"#" + "\r\n";

						// name the group
						buffer = buffer +
							"g " + theGroup.groupName + "\r\n";

						// name the material
						if (theGroup.materialIndex >= 0)
						{
							// An index of zero or more picks the model's material name; otherwise
							// the group's own name is used, and with neither no usemtl line is
							// written.
							buffer = buffer +
								"usemtl " + theModel.materialArray[theGroup.materialIndex].materialName + "\r\n";
						}
						else if (theGroup.materialName != null)
						{
							buffer = buffer +
								"usemtl " + theGroup.materialName + "\r\n";
						}

						// default smooth group
						curSmoothGroup = -1;

						// output the group
						for (loop2 = 0; loop2 < theGroup.numIndices; loop2 += 3)
						{
							// the .obj model has smooth groups by face, but rendering.model has it by vertex;
							// so grab the first vertex of this face, and figure out which smooth group it is in
							int newSmoothGroup;
							// Per-vertex smooth groups on the mesh win, looked up by the face's
							// first vertex; next comes the group's array, read at the face's first
							// index position; with neither, the current group carries on.
							if (theMesh.smoothArray != null)
							{
								newSmoothGroup = theMesh.smoothArray[(int)indiceArray[loop2 + 0]];
							}
							else if (smoothArray != null)
							{
								newSmoothGroup = smoothArray[loop2 + 0];
							}
							else
							{
								newSmoothGroup = curSmoothGroup;
							}

							// An "s" line appears only when the group changes and is not -1, e.g.
							// faces in groups 2, 2, 0 give "s 2" before the first face and "s off"
							// before the third.
							if ((newSmoothGroup != curSmoothGroup) && (newSmoothGroup != -1))
							{
								curSmoothGroup = newSmoothGroup;

								if (curSmoothGroup == 0)
								{
									buffer = buffer +
										"s off" + "\r\n";
								}
								else
								{
									buffer = buffer +
										"s " + curSmoothGroup + "\r\n";
								}
							}

							// break it up
							if (buffer.Length > maxBuffer)
							{
								theFile.writeString(buffer);
								buffer = "";
							}

							// Each index is a uint, so subtracting the int count gives a signed
							// long, a negative OBJ index counted back from the last vertex
							// written; with 4 vertices, index 0 becomes -4 and index 3 becomes -1.
							buffer = buffer +
								"f " +
								(indiceArray[loop2 + 0] - numVerticesInMesh) + " " +
								(indiceArray[loop2 + 1] - numVerticesInMesh) + " " +
								(indiceArray[loop2 + 2] - numVerticesInMesh) +
								"\r\n";
						}
						theFile.writeString(buffer);
						buffer = null;
					}

					pastVertices += numVerticesInMesh;
				}
			}

			//
			// close the file
			//

			theFile.close();
			theFile.dispose();
			theFile = null;
		}
	}
}
