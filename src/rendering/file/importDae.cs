/*
 * Reads a COLLADA (.dae) text resource by plain string searching, not by an XML parser, and adds
 * one mesh and one group to a model. The text is normalized to single '\r' line ends and single
 * spaces and then lowercased. The first triangles element supplies the triangle count and, through
 * its input elements, the offset and source id of positions, texture coordinates and normals. Each
 * source id leads to a float_array that fills the matching mesh array. The interleaved <p> index
 * list is then split into separate per-corner index arrays for the group.
 */
using System;
using OpenTK;
using rendering.model;
using tools.platform;
using System.Globalization; // allow support for internationalization

namespace rendering.file
{
    /// <summary>
    /// Holds no state. All the work of loadDaeFile lives in its local variables.
    /// </summary>
    class importDae
    { // begin class importDae

        /// <summary>
        /// Tags the attribute an &lt;input&gt; element describes. The value none marks an input
        /// with any other semantic, or the end of the scan, and the loop ignores it.
        /// </summary>
        private enum dataType
        {
            none,
            vertice,
            texCoord,
            normal
        }




        /*############################################################*/
        public importDae() {
        }


        /// <summary>
        /// Returns false only when the resource cannot be opened, its text is null, no complete
        /// triangles element exists, or the triangle count is missing or zero. Nothing is added to
        /// theModel in those cases. Past that point, missing sources just leave the mesh arrays
        /// null and their counts zero.
        /// </summary>
        public bool loadDaeFile(String pathName, String fileName, mdlModel theModel) {

            // note: this algorithm will only work for files which have:
            // - a single data structure "mesh";
            // - the mesh is composed entirely of a list of Triangles;
            // - all triangles share the same inputs and ordering;
            // - the input data is composed of verticies, texCoords and normals,
            //   but does not include any other kind of inputs;
            // - the input data is of type float which is structure in list form;
            // - all structures use <float_array> except indices which are ints;
            // - the mesh is composed of just a single group;
            // - the mesh uses the current input indices for rendering information.
            // these assumptions allow us to make many simplifications 
            // which may or may not be applicable to other dae files.


            String searchName;
            int searchIndex, searchIndex2, stringEnd;
            String subString;
            String[] subSplit;
            int tempInt, tempIndex;

            float[] tempFloatArray;
            int stride;


            // The file is released right after its text is read, and all later work uses the
            // string.
            myFile daeFile = mySystem.newFileFromResource(pathName, fileName);
            if (daeFile == null) {
                return false;
            }

            daeFile.loadTextFromFile(true);
            String document = daeFile.fileText;
            daeFile.dispose(); daeFile = null;
            if (document == null) {
                return false;
            }

            // Every line ending becomes a single '\r' and tabs become spaces, so the value lists
            // later split on ' ' and '\r' only, as they may run over several lines.
            document = document.Replace("\r\n", "\r");
            document = document.Replace("\n\r", "\r");
            document = document.Replace("\n", "\r");
            document = document.Replace("\t", " ");

            // Each pass halves runs of spaces until the length stops shrinking. Five spaces become
            // three, then two, then one, and a fourth pass sees no change and stops.
            for (; ; ) {
                subString = document;
                document = subString.Replace("  ", " ");
                if (document.Length >= subString.Length) {
                    break;
                }
            }
            subString = null;

            // Lowercasing makes tag, attribute and semantic matches case-insensitive. Ids copied
            // from source attributes come from the lowercased text too, so the later id="..."
            // lookups still match.
            document = document.ToLower();

            int meshIndex, groupIndex;
            mdlMesh theMesh;

            // Source ids and offsets gathered from the inputs. An offset of -1 means no input of
            // that kind was seen.
            String vSource = null;
            String uvSource = null;
            String nSource = null;
            int vOffset = -1;
            int uvOffset = -1;
            int nOffset = -1;


            int triStart, triEnd;
            searchName = "<triangles";
            // Only the first triangles element is used. Its closing tag bounds the later searches
            // for count, inputs and <p>, so those are all taken from this element.
            triStart = document.IndexOf(searchName);
            if (triStart < 0) {
                triEnd = -1;
            }
            else {
                triEnd = document.IndexOf("</triangles", triStart);
            }
            if (triEnd < 0) {
                return false;
            }

            int triCount;
            dataType tempType;

            triCount = 0;
            searchName = "count=\"";
            // Takes the first count=" found inside the triangles region. A value that fails to
            // parse is treated as zero.
            searchIndex = document.IndexOf(searchName, triStart, triEnd - triStart);
            if (searchIndex >= 0) {
                searchIndex += searchName.Length;
                stringEnd = document.IndexOf("\"", searchIndex, triEnd - searchIndex);
                if (stringEnd >= 0) {
                    subString = document.Substring(searchIndex, stringEnd - searchIndex);
                    if (!int.TryParse(subString, NumberStyles.Integer,
                                      CultureInfo.InvariantCulture,
                                      out triCount)) {
                        triCount = 0;
                    }
                }
            }
            if (triCount == 0) {
                return false;
            }

            // The mesh is added only after the checks above have passed.
            meshIndex = theModel.addEmptyMesh();
            theMesh = theModel.meshArray[meshIndex];
            theMesh.cartesianTexCoords = true;

            searchIndex = triStart;
            for (; ; ) {

                tempType = dataType.none;
                // Moving one character ahead makes each search start past the input found last
                // time. The semantic, offset and source searches then run from that tag up to
                // triEnd.
                searchIndex++;
                searchIndex = document.IndexOf("<input", searchIndex, triEnd - searchIndex);
                if (searchIndex >= 0) {

                    subString = null;
                    searchName = "semantic=\"";
                    searchIndex2 = document.IndexOf(searchName, searchIndex, triEnd - searchIndex);
                    if (searchIndex2 >= 0) {
                        searchIndex2 += searchName.Length;
                        stringEnd = document.IndexOf("\"", searchIndex2, triEnd - searchIndex2);
                        if (stringEnd >= 0) {
                            subString = document.Substring(searchIndex2, stringEnd - searchIndex2);
                        }
                    }

                    if (subString != null) {
                        // If a semantic appears more than once, the later input overwrites the
                        // earlier values.
                        if (subString.Equals("vertex")) {
                            tempType = dataType.vertice;
                        }
                        else if (subString.Equals("texcoord")) {
                            tempType = dataType.texCoord;
                        }
                        else if (subString.Equals("normal")) {
                            tempType = dataType.normal;
                        }
                    }
                }

                if (tempType != dataType.none) {

                    tempIndex = -1;
                    searchName = "offset=\"";
                    searchIndex2 = document.IndexOf(searchName, searchIndex, triEnd - searchIndex);
                    if (searchIndex2 >= 0) {
                        searchIndex2 += searchName.Length;
                        stringEnd = document.IndexOf("\"", searchIndex2, triEnd - searchIndex2);
                        if (stringEnd >= 0) {
                            subString = document.Substring(searchIndex2, stringEnd - searchIndex2);
                            if (!int.TryParse(subString, NumberStyles.Integer,
                                              CultureInfo.InvariantCulture,
                                              out tempIndex)) {
                                tempIndex = -1;
                            }
                        }
                    }

                    if (tempIndex >= 0) {
                        if (tempType == dataType.vertice) {
                            vOffset = tempIndex;
                        }
                        else if (tempType == dataType.texCoord) {
                            uvOffset = tempIndex;
                        }
                        else if (tempType == dataType.normal) {
                            nOffset = tempIndex;
                        }
                    }
                }

                if (tempType != dataType.none) {

                    subString = null;
                    searchName = "source=\"";
                    searchIndex2 = document.IndexOf(searchName, searchIndex, triEnd - searchIndex);
                    if (searchIndex2 >= 0) {
                        searchIndex2 += searchName.Length;
                        // A leading '#' marks an in-document reference. It is stripped so that
                        // "#name" becomes "name", which the later id="name" lookup needs.
                        if (document[searchIndex2] == '#') {
                            searchIndex2++;
                        }
                        stringEnd = document.IndexOf("\"", searchIndex2, triEnd - searchIndex2);
                        if (stringEnd >= 0) {
                            subString = document.Substring(searchIndex2, stringEnd - searchIndex2);
                        }
                    }

                    if (subString != null) {
                        if (tempType == dataType.vertice) {
                            vSource = subString;
                        }
                        else if (tempType == dataType.texCoord) {
                            uvSource = subString;
                        }
                        else if (tempType == dataType.normal) {
                            nSource = subString;
                        }
                    }
                }

                // The loop ends on the pass that finds no more inputs. That pass records nothing,
                // because tempType is still none.
                if (searchIndex < 0) {
                    break;
                }
            } // end indefinite for loop



            int k;
            int[] indicesInt;
            int indexCount, unrolledCount;
            int[] indices1, indices2, indices3;
            mdlGroup theGroup;

            // The VERTEX input points to an element by id. The first source=" after that id gives
            // the float source that actually holds the positions. Unlike the triangle searches,
            // this one runs to the end of the document. If any step is missing, vSource becomes
            // null and no positions are loaded.
            if (vSource != null) {
                vSource = "id=\"" + vSource + "\"";
                subString = null;
                searchIndex = document.IndexOf(vSource);
                if (searchIndex >= 0) {
                    searchName = "source=\"";
                    searchIndex2 = document.IndexOf(searchName, searchIndex);
                    if (searchIndex2 >= 0) {
                        searchIndex2 += searchName.Length;
                        if (document[searchIndex2] == '#') {
                            searchIndex2++;
                        }
                        stringEnd = document.IndexOf("\"", searchIndex2);
                        if (stringEnd >= 0) {
                            subString = document.Substring(searchIndex2, stringEnd - searchIndex2);
                        }
                    }
                }
                vSource = subString;
            }

            if (vSource != null) {

                vSource = "id=\"" + vSource + "\"";
                searchIndex = document.IndexOf(vSource);
                if (searchIndex >= 0) {
                    searchIndex = document.IndexOf("<float_array", searchIndex);
                }

                // The count is a number of floats, not of vertices. For example, 8 xyz positions
                // give 24.
                theMesh.numVertices = 0;
                searchName = "count=\"";
                searchIndex2 = (searchIndex < 0) ? -1 : document.IndexOf(searchName, searchIndex);
                if (searchIndex2 >= 0) {
                    searchIndex2 += searchName.Length;
                    stringEnd = document.IndexOf("\"", searchIndex2);
                    if (stringEnd >= 0) {
                        subString = document.Substring(searchIndex2, stringEnd - searchIndex2);
                        if (!int.TryParse(subString, NumberStyles.Integer,
                                          CultureInfo.InvariantCulture,
                                          out theMesh.numVertices)) {
                            theMesh.numVertices = 0;
                        }
                    }
                }

                subString = null;
                // The values are taken from the text between the float_array tag's '>' and the
                // next '<'.
                if (theMesh.numVertices > 0) {
                    searchName = ">";
                    searchIndex2 = document.IndexOf(searchName, searchIndex);
                    if (searchIndex2 >= 0) {
                        searchIndex2 += searchName.Length;
                        stringEnd = document.IndexOf("<", searchIndex2);
                        if (stringEnd >= 0) {
                            subString = document.Substring(searchIndex2, stringEnd - searchIndex2);
                        }
                    }
                }

                if (subString != null) {
                    // The array is sized from the count, not from the tokens. With fewer tokens,
                    // the trailing entries stay zero; extra tokens are ignored; a token that fails
                    // to parse becomes 0.
                    theMesh.verticeArray = new float[theMesh.numVertices];
                    subSplit = subString.Split(new char[] { ' ', '\r' }, StringSplitOptions.RemoveEmptyEntries);
                    for (k = 0; (k < subSplit.Length) && (k < theMesh.numVertices); k++) {
                        if (!float.TryParse(subSplit[k], NumberStyles.Float,
                                            CultureInfo.InvariantCulture,
                                            out theMesh.verticeArray[k])) {
                            theMesh.verticeArray[k] = 0.0f;
                        }
                    }
                    subSplit = null;
                    subString = null;
                }
            }

            // Texture coordinates follow the same lookup and parse steps as the positions, but
            // without the vertices indirection.
            if (uvSource != null) {

                uvSource = "id=\"" + uvSource + "\"";
                searchIndex = document.IndexOf(uvSource);
                if (searchIndex >= 0) {
                    searchIndex = document.IndexOf("<float_array", searchIndex);
                }

                theMesh.numTexCoords = 0;
                searchName = "count=\"";
                searchIndex2 = (searchIndex < 0) ? -1 : document.IndexOf(searchName, searchIndex);
                if (searchIndex2 >= 0) {
                    searchIndex2 += searchName.Length;
                    stringEnd = document.IndexOf("\"", searchIndex2);
                    if (stringEnd >= 0) {
                        subString = document.Substring(searchIndex2, stringEnd - searchIndex2);
                        if (!int.TryParse(subString, NumberStyles.Integer,
                                          CultureInfo.InvariantCulture,
                                          out theMesh.numTexCoords)) {
                            theMesh.numTexCoords = 0;
                        }
                    }
                }

                subString = null;
                if (theMesh.numTexCoords > 0) {
                    searchName = ">";
                    searchIndex2 = document.IndexOf(searchName, searchIndex);
                    if (searchIndex2 >= 0) {
                        searchIndex2 += searchName.Length;
                        stringEnd = document.IndexOf("<", searchIndex2);
                        if (stringEnd >= 0) {
                            subString = document.Substring(searchIndex2, stringEnd - searchIndex2);
                        }
                    }
                }

                if (subString != null) {
                    theMesh.texCoordArray = new float[theMesh.numTexCoords];
                    subSplit = subString.Split(new char[] { ' ', '\r' }, StringSplitOptions.RemoveEmptyEntries);
                    for (k = 0; (k < subSplit.Length) && (k < theMesh.numTexCoords); k++) {
                        if (!float.TryParse(subSplit[k], NumberStyles.Float,
                                            CultureInfo.InvariantCulture,
                                            out theMesh.texCoordArray[k])) {
                            theMesh.texCoordArray[k] = 0.0f;
                        }
                    }
                    subSplit = null;
                    subString = null;
                }
            }

            if (theMesh.texCoordArray != null) {

                stride = 0;
                searchName = "stride=\"";
                // The search begins at the texture-coordinate float_array, so it finds the first
                // stride=" after it.
                searchIndex2 = document.IndexOf(searchName, searchIndex);
                if (searchIndex2 >= 0) {
                    searchIndex2 += searchName.Length;
                    stringEnd = document.IndexOf("\"", searchIndex2);
                    if (stringEnd >= 0) {
                        subString = document.Substring(searchIndex2, stringEnd - searchIndex2);
                        if (!int.TryParse(subString, NumberStyles.Integer,
                                          CultureInfo.InvariantCulture,
                                          out stride)) {
                            stride = 0;
                        }
                    }
                }

                // With a stride of 3, every third float is dropped and only (u, v) pairs are kept.
                // For example, 12 floats become 8, and numTexCoords is updated to match. Any other
                // stride leaves the array as read.
                if (stride == 3) {
                    tempFloatArray = new float[theMesh.numTexCoords / 3 * 2];
                    searchIndex = 0;
                    for (k = 0; k < theMesh.numTexCoords; k += 3) {
                        tempFloatArray[searchIndex++] = theMesh.texCoordArray[k];
                        tempFloatArray[searchIndex++] = theMesh.texCoordArray[k + 1];
                    }
                    theMesh.numTexCoords = searchIndex;
                    theMesh.texCoordArray = tempFloatArray;
                    tempFloatArray = null;
                }
            }

            // Normals are read the same way. No stride reduction is applied to them.
            if (nSource != null) {

                nSource = "id=\"" + nSource + "\"";
                searchIndex = document.IndexOf(nSource);
                if (searchIndex >= 0) {
                    searchIndex = document.IndexOf("<float_array", searchIndex);
                }
                theMesh.numNormals = 0;
                searchName = "count=\"";
                searchIndex2 = (searchIndex < 0) ? -1 : document.IndexOf(searchName, searchIndex);
                if (searchIndex2 >= 0) {
                    searchIndex2 += searchName.Length;
                    stringEnd = document.IndexOf("\"", searchIndex2);
                    if (stringEnd >= 0) {
                        subString = document.Substring(searchIndex2, stringEnd - searchIndex2);
                        if (!int.TryParse(subString, NumberStyles.Integer,
                                          CultureInfo.InvariantCulture,
                                          out theMesh.numNormals)) {
                            theMesh.numNormals = 0;
                        }
                    }
                }

                subString = null;
                if (theMesh.numNormals > 0) {
                    searchName = ">";
                    searchIndex2 = document.IndexOf(searchName, searchIndex);
                    if (searchIndex2 >= 0) {
                        searchIndex2 += searchName.Length;
                        stringEnd = document.IndexOf("<", searchIndex2);
                        if (stringEnd >= 0) {
                            subString = document.Substring(searchIndex2, stringEnd - searchIndex2);
                        }
                    }
                }

                if (subString != null) {
                    theMesh.normalArray = new float[theMesh.numNormals];
                    subSplit = subString.Split(new char[] { ' ', '\r' }, StringSplitOptions.RemoveEmptyEntries);
                    for (k = 0; (k < subSplit.Length) && (k < theMesh.numNormals); k++) {
                        if (!float.TryParse(subSplit[k], NumberStyles.Float,
                                            CultureInfo.InvariantCulture,
                                            out theMesh.normalArray[k])) {
                            theMesh.normalArray[k] = 0.0f;
                        }
                    }
                    subSplit = null;
                    subString = null;
                }
            }

            subString = null;
            // The index list is the first <p> inside the triangles region. Every token is parsed
            // as an int, and any token that fails becomes 0.
            searchName = "<p>";
            searchIndex2 = document.IndexOf(searchName, triStart, triEnd - triStart);
            if (searchIndex2 >= 0) {
                searchIndex2 += searchName.Length;
                stringEnd = document.IndexOf("<", searchIndex2);
                if (stringEnd >= 0) {
                    subString = document.Substring(searchIndex2, stringEnd - searchIndex2);
                }
            }

            indicesInt = null;
            indexCount = 0;
            if (subString != null) {
                subSplit = subString.Split(new char[] { ' ', '\r' }, StringSplitOptions.RemoveEmptyEntries);
                indexCount = subSplit.Length;
                indicesInt = new int[indexCount];
                for (k = 0; k < indexCount; k++) {
                    if (!int.TryParse(subSplit[k], NumberStyles.Integer,
                                      CultureInfo.InvariantCulture,
                                      out indicesInt[k])) {
                        indicesInt[k] = 0;
                    }
                }
                subSplit = null;
                subString = null;
            }

            // stride is the number of interleaved indices per triangle corner. For example, 12
            // triangles with 108 indices give 108 / 36 = 3.
            stride = indexCount / (triCount * 3);

            // 3 vertices at a time
            // 3 data elements per vertex (if vertice, texcoord, normal)
            // take the offset element for each element meaning each 3rd different element

            indices1 = indicesInt;
            indices2 = null;
            indices3 = null;

            unrolledCount = triCount * 3;
            indicesInt = new int[unrolledCount];
            // A separate texture-coordinate or normal index array is built only when that data
            // exists and its offset differs from the vertex offset. Otherwise the group carries
            // null for it.
            if (theMesh.texCoordArray != null && uvOffset != vOffset) {
                indices2 = new int[unrolledCount];
            }
            if (theMesh.normalArray != null && nOffset != vOffset) {
                indices3 = new int[unrolledCount];
            }

            // Each corner k reads from base k × stride plus each offset. With stride 3 and offsets
            // vertex 0, normal 1, uv 2, corner 1 takes its vertex index from position 3, its
            // normal from 4 and its uv from 5.
            k = 0;
            tempInt = 0;
            while (k < unrolledCount) {
                indicesInt[k] = indices1[tempInt + vOffset];
                if (indices2 != null) {
                    indices2[k] = indices1[tempInt + uvOffset];
                }
                if (indices3 != null) {
                    indices3[k] = indices1[tempInt + nOffset];
                }
                k++;
                tempInt += stride;
            }

            // One group covers the whole mesh and is given the material index -1. Marking the
            // bounds as stale tells the model that the new geometry is not yet reflected in them.
            groupIndex = theModel.addEmptyGroup();
            theGroup = theModel.groupArray[groupIndex];
            theGroup.groupName = "dae-model";
            theGroup.materialIndex = -1;
            theGroup.meshIndex = meshIndex;
            theGroup.numIndices = unrolledCount;
            theGroup.indicesVertices = indicesInt;
            theGroup.indicesTexCoords = indices2;
            theGroup.indicesNormals = indices3;

            theModel.boundsAreUpToDate = false;
            return true;
        }
    } // end class importDae
} // end namespace rendering.file
