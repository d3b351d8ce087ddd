using System;

namespace rendering.model
{
    class mdlModel
    {
        public enum modelState { busy, notReady, readyToPrepare, readyToRender, failed };

        private modelState currentState;

        public String filePath;     //path for model's folder also used for the textures

        public int numMeshes;       //mdlMesh[ ] meshArray contains the meshes
        public mdlMesh[] meshArray;

        public int numMaterials;    //mdlMaterial[ ] materialArray contains the materials
        public mdlMaterial[] materialArray;

        public int numGroups;       //mdlGroup [ ] groupArray does not contain any verts or normals, only indices for the rendering and smoothing groups
        public mdlGroup[] groupArray;   //that reference relationships between meshes and materials. 

        public float shaderParameter1; //available for shader parameters
        public float shaderParameter2;
        public float shaderParameter3;
        public float shaderParameter4;

        public float minX, maxX, minY, maxY, minZ, maxZ;    //bounds
        public bool boundsAreUpToDate;

        private Action<mdlModel> taskPostProcess;   //if not null, this function gets called when the model has been loaded

        //for deferred file loading

        private rendering.file.importObj objImporter;
        private rendering.file.importDae daeImporter;
        private bool readyToFinishSetup;

        private rendering.file.exportObj objExporter;

        //constructor

        public mdlModel()
        {
            currentState = modelState.notReady;
            filePath = null;
            numMeshes = 0;
            meshArray = null;
            numMaterials = 0;
            materialArray = null;
            numGroups = 0;
            groupArray = null;
            shaderParameter1 = shaderParameter2 = (float)0;
            shaderParameter3 = shaderParameter4 = (float)0;
            minX = maxX = minY = maxY = minZ = maxZ = (float)0;
            boundsAreUpToDate = false;

            // For the deferred loading
            objImporter = null;
            daeImporter = null;

            objExporter = null;
        }

        // support for loading

        private void postProcessImport()
        {
            // Make sure no vertices are shared between meshes
            sortMeshesToSingleIndice(false);

            // Is there a post-import task needed
            if (taskPostProcess != null) taskPostProcess(this);
        }

        /// <summary>
        /// The platform buffers are released first, then groups and meshes. Materials survive when
        /// preserveMaterials is set, and in that case only their textures can be dropped.
        /// </summary>
        public void dispose(bool preserveMaterials, bool disposeTexures)
        {
            // Release the graphics memory
            rendering.core.renderer.disposeModelBuffers(this);

            // Dump the groups
            for (int i = 0; i < numGroups; i++)
            {
                groupArray[i].dispose();
                groupArray[i] = null;
            }

            groupArray = null;
            numGroups = 0;

            // Dump the meshes
            for (int i = 0; i < numMeshes; i++)
            {
                meshArray[i].dispose();
                meshArray[i] = null;
            }

            meshArray = null;
            numMeshes = 0;

            // Dump the materials if desired
            if (!preserveMaterials)
            {
                for (int i = 0; i < numMaterials; i++)
                {
                    materialArray[i].dispose(disposeTexures);
                    materialArray[i] = null;
                }

                materialArray = null;
                numMaterials = 0;
            }
            else
            {
                // Dump any textures
                if (disposeTexures)
                {
                    for (int i = 0; i < numMaterials; i++)
                    {
                        materialArray[i].disposeTexures(true);
                    }
                }
            }
        }

        public void dispose(bool preserveMaterials)
        {
            // Keeping materials also keeps their textures. Discarding materials discards the
            // textures as well.
            dispose(preserveMaterials, !preserveMaterials);
        }

        public void dispose()
        {
            dispose(false, true);
        }

        // Cheap proxies to reveal model state based on what's going on

        public modelState getState()
        {
            // Objs have a special import thread
            if ((currentState == modelState.busy && objImporter != null) && !objImporter.getState())
            {
                objImporter.dispose();
                objImporter = null;
                currentState = modelState.notReady;
            }

            // If still not ready, am I waiting for textures?
            if ((currentState == modelState.notReady) && readyToFinishSetup)
            {
                // Make sure the materials have their textures
                for (int i = 0; i < numMaterials; i++)
                {
                    mdlMaterial theMat = materialArray[i];
                    if (theMat != null) theMat.registerTextures(filePath);
                }

                currentState = modelState.readyToPrepare;
            }


            return currentState;
        }

        public void setReadyState()
        {
            // When a model is using deferred processes (e.g., obj files), this is called 
            // from the getState() proxy
            readyToFinishSetup = true;

            // Should it be notReady again?
            if ((currentState == modelState.readyToRender) || (currentState == modelState.failed))
                currentState = modelState.notReady;

            // Check
            getState();
        }

        public void prepareForRender()
        {
            // Platform buffers are built only from readyToPrepare. Calling this in any other state
            // does nothing.
            if ((getState() == modelState.readyToPrepare))
            {
                rendering.core.renderer.prepareModelViaPlatform(this);
                currentState = modelState.readyToRender;
            }
        }

        public void render(rendering.core.renderer renderEngine)
        {
            renderEngine.renderModel(this);
        }

        // Load a model
        public void loadModel(Action<mdlModel> postProcess, String pathName, String fileName)
        {
            // Save for later
            taskPostProcess = postProcess;

            // Save the path to save the textures there
            filePath = pathName;

            // based on file ending, call proper loading function
            String fileNameLower = fileName.ToLower();

            // The match ignores case. An extension other than .obj or .dae loads nothing and
            // leaves the state unchanged. A .dae loads synchronously, so the importer is released
            // as soon as the call returns.
            if (fileNameLower.EndsWith(".obj"))
            {
                objImporter = new rendering.file.importObj();
                objImporter.beginLoadingObj(postProcessImport, pathName, fileName, this);
                currentState = modelState.busy;
            }
            else if (fileNameLower.EndsWith(".dae"))
            {
                // Current approach is unthreaded
                daeImporter = new rendering.file.importDae();
                daeImporter.loadDaeFile(pathName, fileName, this);
                daeImporter = null;
                postProcessImport();
            }
        }

        // Same as above with no post-load function
        public void loadModel(String pathName, String fileName)
        {
            loadModel(null, pathName, fileName);
        }

        //save mesh to an OBJ/ CREATED data layout - uses single indice system
        public void saveObjFile(String pathName, String fileName)
        {
            objExporter = new rendering.file.exportObj();
            objExporter.saveObjFile(pathName, fileName, this);
            objExporter = null;
        }

        // Add a material and return the new array index
        public int addNewMaterial()
        {
            // The add methods grow their array by exactly one and copy the old references across,
            // so each add costs O(n). The returned index is the new last slot.
            mdlMaterial[] newMaterialArray = new mdlMaterial[numMaterials + 1];

            for (int i = 0; i < numMaterials; i++)
            {
                newMaterialArray[i] = materialArray[i];
                materialArray[i] = null;
            }

            materialArray = newMaterialArray;
            newMaterialArray = null;
            materialArray[numMaterials] = new mdlMaterial();
            numMaterials++;
            return numMaterials - 1;

        }

        //add a mesh and return the new array index
        public int addEmptyMesh()
        {
            mdlMesh[] newMeshArray = new mdlMesh[numMeshes + 1];

            for (int i = 0; i < numMeshes; i++)
            {
                newMeshArray[i] = meshArray[i];
                meshArray[i] = null;
            }

            meshArray = newMeshArray;
            newMeshArray = null;
            meshArray[numMeshes] = new mdlMesh();
            numMeshes++;
            return numMeshes - 1;
        }

        //add a group and return the new array index
        public int addEmptyGroup()
        {
            mdlGroup[] newGroupArray = new mdlGroup[numGroups + 1];

            for (int i = 0; i < numGroups; i++)
            {
                newGroupArray[i] = groupArray[i];
                groupArray[i] = null;
            }

            groupArray = newGroupArray;
            newGroupArray = null;
            groupArray[numGroups] = new mdlGroup();
            numGroups++;
            return numGroups - 1;
        }

        // Make sure no vertices are shared between meshes
        public void sortMeshesToSingleIndice(bool forceSort)
        {
            for (int i = 0; i < numMeshes; i++)
            {
                if (meshArray[i] != null) meshArray[i].sortMesh(this, forceSort);
            }
        }

        // Divide up the large meshes so they can have Shorts instead of ints for faceData/indices
        public void splitMeshesTo16Bit()
        {
            // The number is 0xFFFF * 3, i.e. 0xFFFF points of 3 floats each
            int splitThreshold = 196605;

            // If the number of vertices of a mesh are over the threshold, split it into two
            // Due to the way the numbers work out, the groups (separated by materials) will remain in 
            // the same order as they were
            for (int i = 0; i < numMeshes; i++)
            {
                if (meshArray[i] != null && meshArray[i].numVertices > splitThreshold)
                {
                    meshArray[i].splitMesh(this);
                    // Stepping i back re-checks the same slot after splitMesh. A mesh still over
                    // the threshold is split again until every piece fits.
                    i--;
                }
            }

        }

        // Force the group count and mesh count to be the same
        public void splitMeshesByGroup()
        {
            // If the group doesn't correspond to its mesh, extract triangle set to a new mesh 
            for (int i = 0; i < numMeshes; i++)
            {
                mdlMesh oldMesh = meshArray[i];

                int lastAssignment = -1;
                bool effected = false;

                for (int j = 0; j < numGroups; j++)
                {
                    mdlGroup theGroup = groupArray[j];
                    if (theGroup.meshIndex == i)
                    {
                        if (lastAssignment >= 0)
                        {
                            mdlMesh newMesh = oldMesh.newExtractedMesh(groupArray[lastAssignment], true);
                            meshArray[i] = newMesh;

                            for (int k = 0; k < numGroups; k++)
                            {
                                // Every group whose mesh index is at or after i moves up by one,
                                // except the group being extracted. That group keeps index i and
                                // the new slot inserted after it, so the later groups follow their
                                // meshes.
                                if (groupArray[k].meshIndex >= i && k != lastAssignment) groupArray[k].meshIndex++;
                            }

                            mdlMesh[] newMeshArray = new mdlMesh[numMeshes + 1];
                            // i is advanced so the outer loop does not revisit the mesh just split
                            // off. The slot at the new i is left null for the final extraction
                            // below, and the arrays shift everything after it up by one.
                            i++;
                            for (int k = 0; k < i; k++) newMeshArray[k] = meshArray[k];
                            for (int k = i; k < numMeshes; k++) newMeshArray[k + 1] = meshArray[k];
                            newMeshArray[i] = null;
                            numMeshes++;
                            meshArray = newMeshArray;
                            newMeshArray = null;

                            effected = true;
                        }

                        lastAssignment = j;
                    }
                }

                // The last group that used this mesh gets its own extracted copy. Only then is the
                // original mesh disposed, because every earlier extraction read from it.
                if (effected)
                {
                    mdlMesh newMesh = oldMesh.newExtractedMesh(groupArray[lastAssignment], true);
                    meshArray[i] = newMesh;
                    oldMesh.dispose();
                    oldMesh = null;
                }
            }
        }

        //////////////////////////
        // Add mesh and vertices

        // Add to a mesh group, always creating a new mesh / group
        public int addMesh(float[] theVertices, int verticeCount,
                            float[] theTexCoords, int texCoordCount,
                            float[] theNormals, int normalCount,
                            uint[] theIndices, int indiceCount,
                            int[] smoothingGroup, int smoothingIndex, int addToGroup, bool meshIs2D)
        {
            // Figure out which group to put it in
            int groupIndex;

            if (addToGroup >= 0 && addToGroup < numGroups) groupIndex = addToGroup;
            else groupIndex = addEmptyGroup();


            // Which mesh?
            if ((groupArray[groupIndex].meshIndex < 0) || (numMeshes == 0))
                groupArray[groupIndex].meshIndex = addEmptyMesh();


            // Add to mesh -- vertices and tex coords as floats
            mdlMesh theMesh = meshArray[groupArray[groupIndex].meshIndex];
            boundsAreUpToDate = false;

            // Update
            theMesh.is2D = meshIs2D;

            // Index offset is the count of points already in the mesh, not floats: 2D meshes store
            // 2 floats per point and 3D meshes store 3, so 12 existing floats give offset 4 in 3D
            // or 6 in 2D. is2D is set just above so the divisor matches this call's data.
            int indexOffset = theMesh.numVertices / (theMesh.is2D ? 2 : 3);
            theMesh.addMesh(theVertices, verticeCount,
                            theTexCoords, texCoordCount,
                            theNormals, normalCount);

            // Deal with the indices
            if (theIndices != null && indiceCount > 0)
            {
                mdlGroup theGroup = groupArray[groupIndex];

                // Indice smoothing
                if ((smoothingGroup != null) ||
                    (smoothingIndex != 0) ||
                    (theGroup.smoothGroupArray != null))
                {
                    // Once any smoothing data exists, the smoothing array is kept the same length
                    // as the index array. Older indices with no smoothing array get 0, and new
                    // ones get either the per-index array or the single smoothingIndex.
                    int[] newSmoothGroup = new int[theGroup.numIndices + indiceCount];

                    // original
                    if (theGroup.smoothGroupArray != null)
                    {
                        for (int i = 0; i < theGroup.numIndices; i++) newSmoothGroup[i] = theGroup.smoothGroupArray[i];
                    }
                    else
                    {
                        for (int i = 0; i < theGroup.numIndices; i++) newSmoothGroup[i] = 0;
                    }

                    // new
                    if (smoothingGroup != null)
                    {
                        for (int i = 0; i < indiceCount; i++) newSmoothGroup[theGroup.numIndices + i] = smoothingGroup[i];
                    }
                    else
                    {
                        for (int i = 0; i < indiceCount; i++) newSmoothGroup[theGroup.numIndices + i] = smoothingIndex;
                    }

                    theGroup.smoothGroupArray = newSmoothGroup;
                    newSmoothGroup = null;
                }

                // again with the indices
                uint[] newIndices = new uint[theGroup.numIndices + indiceCount];
                for (int i = 0; i < theGroup.numIndices; i++) newIndices[i] = theGroup.indiceArray[i];
                for (int i = 0; i < indiceCount; i++)
                {
                    // Each incoming index is rebased by indexOffset so it points at the vertices
                    // just appended rather than the mesh's first ones. numIndices grows here
                    // inside the loop, so the group count is only correct once the loop ends.
                    newIndices[theGroup.numIndices++] = theIndices[i] + (uint)indexOffset;

                }
                theGroup.indiceArray = newIndices;
                newIndices = null;
            }

            return groupIndex;
        }

        public int addMesh(float[] theVertices, int verticeCount,
                    float[] theTexCoords, int texCoordCount,
                    float[] theNormals, int normalCount,
                    uint[] theIndices, int indiceCount,
                    int[] smoothingGroup, int smoothingIndex, int addToGroup)
        {
            return addMesh(theVertices, verticeCount,
                    theTexCoords, texCoordCount,
                    theNormals, normalCount,
                    theIndices, indiceCount,
                    smoothingGroup, smoothingIndex, addToGroup, false);
        }

        //////////////////////////
        // Create Model Elements

        // Add an origin-centered rectangle: create: mesh, normals, texcoords, indices
        public int addRect(float bottom, float left, float top, float right,
                    float texCoordT, float texCoordL, float texCoordB, float texCoordR,
                    int addToGroup, bool make3D, bool createNormals)
        {
            int numVertices;
            float[] theVertices;
            if (make3D)
            {
                numVertices = 12;
                theVertices = new float[]{
			        left, 	top,	0,
			        right,	top,	0,
			        right,	bottom,	0,
			        left,	bottom,	0 };
            }
            else
            {
                numVertices = 8;
                theVertices = new float[]{
			        left, 	top,	
			        right,	top,	
			        right,	bottom,
			        left,	bottom };
            }

            int numNormals = 12;
            float[] theNormals = new float[]{
				    0,	0,	1,
				    0,	0,	1,
				    0,	0,	1,
				    0,	0,	1 };

            if (!createNormals)
            {
                numNormals = 0;
                theNormals = null;
            }

            int numTexCoords = 8;
            float[] theTexCoords = new float[]{
			    texCoordL,	texCoordT,
			    texCoordR,	texCoordT,
			    texCoordR,	texCoordB,
			    texCoordL,	texCoordB };

            // A zero-width texture range means no tex coords are sent at all. Normals are dropped
            // entirely when createNormals is false.
            if (texCoordR - texCoordL == 0)
            {
                numTexCoords = 0;
                theTexCoords = null;
            }

            int numIndices = 6;
            uint[] theIndices = new uint[]{
			        2, 0, 3,
			        0, 2, 1 };

            int groupIndex = addMesh(theVertices, numVertices,
                    theTexCoords, numTexCoords,
                    theNormals, numNormals,
                    theIndices, numIndices,
                    null, 0, addToGroup, !make3D);

            // addMesh is given is2D before it reckons the index offset, so a rectangle added to a
            // mesh of 2D points counts 2 floats per point; the line below sets the same value.
            meshArray[groupArray[groupIndex].meshIndex].is2D = !make3D;

            return groupIndex;
        }

        public int addRect3D(float radiusX, float radiusY,
                    float texCoordSize, int addToGroup, bool createNormals)
        {
            // A radius r gives a rectangle from -r to r, with UVs running from 0 to texCoordSize.
            return addRect(-radiusY, -radiusX, radiusY, radiusX,
                            0, 0, texCoordSize, texCoordSize, addToGroup, true, createNormals);
        }

        public int addRect2D(float radiusX, float radiusY,
                    float texCoordSize, int addToGroup)
        {
            return addRect(-radiusY, -radiusX, radiusY, radiusX,
                            0, 0, texCoordSize, texCoordSize, addToGroup, false, false);
        }


        // add a cube with 8 shared corner points and 6 faces using 36 indices
        public int addCube(float radiusX, float radiusY, float radiusZ, int addToGroup)
        {
            // 24 floats = 8 verteces
            int numVertices = 24;
            float[] theVertices = new float[]{
			        -radiusX, -radiusY,  radiusZ,
			         radiusX, -radiusY,  radiusZ,
			         radiusX,  radiusY,  radiusZ,
			        -radiusX,  radiusY,  radiusZ,
			 	
			        -radiusX, -radiusY, -radiusZ,
			         radiusX, -radiusY, -radiusZ,
			         radiusX,  radiusY, -radiusZ,
			        -radiusX,  radiusY, -radiusZ };

            // 36 indices = 2 triangles for each face
            int numIndices = 36;
            uint[] theIndices = new uint[]{
			        2, 1, 0,
			        0, 3, 2,

 			        4, 5, 6,
			        6, 7, 4,

			        4, 0, 1,
			        1, 5, 4,

			        6, 2, 3,
			        3, 7, 6,

			        7, 3, 0,
			        0, 4, 7,

			        5, 1, 2,
			        2, 6, 5 };

            int groupIndex = addMesh(theVertices, numVertices,
                    null, 0,
                    null, 0,
                    theIndices, numIndices,
                    null, 0, addToGroup);

            return groupIndex;
        }

        // Option to create a cube with texCoords and/or normals
        public int addCube(float radiusX, float radiusY, float radiusZ, int addToGroup,
            bool createUVs, bool createNormals)
        {
            // Quick check
            if (!createUVs && !createNormals) return addCube(radiusX, radiusY, radiusZ, addToGroup);
            
             // 72 floats = 24 verteces, 4 per face
            int numVertices = 72;
            float[] theVertices = new float[]{
			         radiusX,  radiusY,  radiusZ,     //0
			         radiusX,  radiusY, -radiusZ,     //1
			         radiusX, -radiusY, -radiusZ,     //2
			         radiusX, -radiusY,  radiusZ,     //3

			        -radiusX,  radiusY,  radiusZ,     //4
			        -radiusX, -radiusY,  radiusZ,     //5
			        -radiusX, -radiusY, -radiusZ,     //6
			        -radiusX,  radiusY, -radiusZ,     //7

			        -radiusX,  radiusY, -radiusZ,     //8
			         radiusX,  radiusY, -radiusZ,     //9
			         radiusX,  radiusY,  radiusZ,     //10
			        -radiusX,  radiusY,  radiusZ,     //11

			        -radiusX, -radiusY, -radiusZ,     //12
			        -radiusX, -radiusY,  radiusZ,     //13
			         radiusX, -radiusY,  radiusZ,     //14
			         radiusX, -radiusY, -radiusZ,     //15

			        -radiusX,  radiusY,  radiusZ,     //16
			         radiusX,  radiusY,  radiusZ,     //17
			         radiusX, -radiusY,  radiusZ,     //18
			        -radiusX, -radiusY,  radiusZ,     //19

			        -radiusX,  radiusY, -radiusZ,     //20
			        -radiusX, -radiusY, -radiusZ,     //21
			         radiusX, -radiusY, -radiusZ,     //22
			         radiusX,  radiusY, -radiusZ      //23
                    };


            float[] theNormals = new float[]{
			         1, 0, 0,
			         1, 0, 0,
			         1, 0, 0,
			         1, 0, 0,

			        -1, 0, 0,
			        -1, 0, 0,
			        -1, 0, 0,
			        -1, 0, 0,

			         0, 1, 0,
			         0, 1, 0,
			         0, 1, 0,
			         0, 1, 0,

			         0,-1, 0,
			         0,-1, 0,
			         0,-1, 0,
			         0,-1, 0,

			         0, 0, 1,
			         0, 0, 1,
			         0, 0, 1,
			         0, 0, 1,

			         0, 0,-1,
			         0, 0,-1,
			         0, 0,-1,
			         0, 0,-1 };

            // 6 faces at 4 corners each = 24 points, * 2 = 48 floats
            int numTexCoords = 48;
            float[] theTexCoords = new float[]{
			    0,					0,
			    0.333f,				0,
			    0.333f,				0.5f,
			    0,					0.5f,

			    0.333f,				0.5f,
			    0.333f,				1,
			    0,					1,
			    0,					0.5f,

			    0.333f,				0,
			    0.667f,				0,
			    0.667f,				0.5f,
			    0.333f,				0.5f,

			    0.333f,				0.5f,
			    0.333f,				1,
			    0.667f,				1,
			    0.667f,				0.5f,
			
			    0.667f,				0,
			    1,					0,
			    1,					0.5f,
			    0.667f,				0.5f,

			    1,					0.5f,
			    1,					1,
			    0.667f,				1,
			    0.667f,				0.5f };

            // 36 indices = 6 for each face
            int numIndices = 36;
            uint[] theIndices = new uint[]{
			        2, 1, 0,
			        0, 3, 2,

 			        6, 5, 4,
			        4, 7, 6,

			        10, 9, 8,
			        8, 11, 10,

			        14, 13, 12,
			        12, 15, 14,

			        18, 17, 16,
			        16, 19, 18,

			        22, 21, 20,
			        20, 23, 22 };

            // The normal count reuses numVertices (72), which matches the 72 normal floats, one
            // normal per vertex.
            int groupIndex = addMesh(theVertices, numVertices,
                    createUVs ? theTexCoords : null, createUVs ? numTexCoords : 0,
                    createNormals ? theNormals : null, createNormals ? numVertices : 0,
                    theIndices, numIndices,
                    null, 0, addToGroup);

            return groupIndex;
        }

        // Create a cone mesh
        public int addCone(float centerX, float centerY, float centerZ, float length, float radius, int numPoints, int addToGroup)
        {
            // numPoints vertices will be generated (1/2 that length on either side of the central position)
            // Create points around a circle on theta
            int i;
            // numPoints rim points plus one tip, 3 floats each: 8 points give 27 floats. The rim
            // sits at +length/2 along X and the tip at -length/2.
            int numVertices = (numPoints * 3) + 3;
            float[] theVertices = new float[numVertices];
            length *= 0.5f;

            for (i = 0; i < numPoints; i++)
            {
                double theta = (2.0 * Math.PI * i) / (double)numPoints;
                theVertices[i * 3 + 2] = centerZ + (float)Math.Cos(theta) * radius;
                theVertices[i * 3 + 1] = centerY + (float)Math.Sin(theta) * radius;
                theVertices[i * 3] = centerX + length;
            }

            // One more point: the tip
            theVertices[numPoints * 3 + 2] = centerZ;
            theVertices[numPoints * 3 + 1] = centerY;
            theVertices[numPoints * 3] = centerX - length;


            // Triangles for all the points (3 per)
            int numIndices = numPoints * 3;
            uint[] theIndices = new uint[numIndices];

            // all the points
            for (i = 0; i < numPoints; i++)
            {
                theIndices[(i * 3)] = (uint)i;
                theIndices[(i * 3) + 1] = (uint)numPoints;
                // Each triangle joins rim point i, the tip (index numPoints) and the next rim
                // point. The modulo wraps the last one back to 0.
                theIndices[(i * 3) + 2] = (uint)((i + 1) % numPoints);
            }

            // There are no normals or tex coords

            int groupIndex = addMesh(theVertices, numVertices,
                    null, 0,
                    null, 0,
                    theIndices, numIndices,
                    null, 0, addToGroup);

            return groupIndex;
        }

        // Same as above with no center position
        public int addCone(float length, float radius, int numPoints, int addToGroup)
        {
            return addCone(0, 0, 0, length, radius, numPoints, addToGroup);
        }

        // Create a torus mesh
        public int addTorus(float torusRadius, float tubeRadius, int numTorusIntervals, int numTubeIntervals, int addToGroup, bool createTexCoords)
        {
            double torusIter = (Math.PI * 2.0) / (double)numTorusIntervals;
            double tubeIter = (Math.PI * 2.0) / (double)numTubeIntervals;

            // Calculate the sizes for our arrays

            // For the verteces, for every segment around the torus, you need to create the same number of vertices along the radius
            // Normally, this would produce 360 / 10 verts for the tube circle, 360 / 10 verts for the torus, but the last one comes around again at 360
            // The result is that there are N+1 verts for any 360 traversal 
            // The total number of indices is (# stacks in the torus) * (# of stacks in the tube) * (3 indices per triangle) * (2 triangles per thing)
            int numVertices = (numTorusIntervals + 1) * (numTubeIntervals + 1) * 3;
            float[] theVertices = new float[numVertices];
            int numNormals = (numTorusIntervals + 1) * (numTubeIntervals + 1) * 3;
            float[] theNormals = new float[numNormals];
            int numTexCoords = 0;
            float[] theTexCoords = null;
            if (createTexCoords)
            {
                numTexCoords = (numTorusIntervals + 1) * (numTubeIntervals + 1) * 2;
                theTexCoords = new float[numTexCoords];
            }
            int numIndices = numTorusIntervals * numTubeIntervals * 6;
            uint[] theIndices = new uint[numIndices];

            // Fill the vertex list for the torus
            numVertices = 0;
            numNormals = 0;
            numTexCoords = 0;
            for (int torusLoop = 0; torusLoop <= numTorusIntervals; torusLoop++)
            {
                //3D rotations lend themselves to prestoring the cosine, sine
                double torusFactor = torusIter * torusLoop;
                float torusCos = (float)Math.Cos(torusFactor);
                float torusSin = (float)Math.Sin(torusFactor);

                // Vertices within the tube
                for (int tubeLoop = 0; tubeLoop <= numTubeIntervals; tubeLoop++)
                {
                    // First we create the vertex per spec, and only then rotate the sucker into position
                    double tubeFactor = tubeIter * tubeLoop;

                    theVertices[numVertices] = ((float)Math.Cos(tubeFactor) * tubeRadius);
                    theVertices[numVertices + 2] = ((float)Math.Sin(tubeFactor) * tubeRadius);

                    theNormals[numNormals] = (float)Math.Cos(tubeFactor);
                    theNormals[numNormals + 2] = (float)Math.Sin(tubeFactor);

                    // The tube circle is first built in the XZ plane around the origin, then
                    // pushed out by torusRadius and rotated about Z. The normal is rotated the
                    // same way but not moved.
                    float src = (torusRadius + theVertices[numVertices]);
                    theVertices[numVertices] = torusCos * src;
                    theVertices[numVertices + 1] = torusSin * src;

                    src = theNormals[numNormals];
                    theNormals[numNormals] = torusCos * src;
                    theNormals[numNormals + 1] = torusSin * src;

                    if (createTexCoords)
                    {
                        theTexCoords[numTexCoords++] = (float)torusLoop / (float)numTorusIntervals;
                        theTexCoords[numTexCoords++] = (float)tubeLoop / (float)numTubeIntervals;
                    }

                    numVertices += 3;
                    numNormals += 3;
                }
            }

            /* Now the indice loop on 27 elements.
                vert:                    0     |    1     |   2      |   3
                rot:                     0-------------------------------
                vert index:              0     |    3     |   6      |   9
                next loop start index:  10     |   13     |  16      |  19
                tri start (+1):          0     |    3     |   6      |   9

                       0------1-------2------3
                vert:  |    /       /       /
                       |   /       /       /
                       0  3   6   9  12  15
                       | /       /       /
                       |/       /       /
                vert:  0------1-------2------3
                rot:
                       0------1-------2------3
                vert:  |    /       /       /
                       |   /       /       /
                       0  3   6   9  12  15
                       | /       /       /
                       |/       /       /
                vert:  0------1-------2------3

                //4 = numTubeIntervals
                for torusLoop = 0 until numTorusIntervals
                  for tubeLoop = 0 until numTubeIntervals
                     indice(i++) = Vert(nextLoopIndex + tubeLoop + 1)
                     indice(i++) = Vert(Loop + tubeLoop + 1)
                     indice(i++) = Vert(Loop + tubeLoop)

                     indice(i++) = Vert(Loop + tubeLoop)
                     indice(i++) = Vert(nextLoopIndex + tubeLoop)
                     indice(i++) = Vert(nextLoopIndex + tubeLoop + 1)

                  Loop = nextLoopIndex + 1
                  nextLoopIndex = Loop + numTubeIntervals + 1      

            */

            numIndices = 0;

            int nextLoopIndex = 0;
            // thisLoop is always one ring (numTubeIntervals+1 points) ahead of nextLoopIndex. Each
            // quad splits into two triangles across the two rings.
            int thisLoop = numTubeIntervals + 1;

            // for every loop around the torus
            for (int torusLoop = 0; torusLoop < numTorusIntervals; torusLoop++)
            {
                // just one loop around the torus
                for (int tubeLoop = 0; tubeLoop < numTubeIntervals; tubeLoop++)
                {
                    theIndices[numIndices++] = (uint)(thisLoop + tubeLoop + 1);
                    theIndices[numIndices++] = (uint)(nextLoopIndex + tubeLoop + 1);
                    theIndices[numIndices++] = (uint)(nextLoopIndex + tubeLoop);

                    theIndices[numIndices++] = (uint)(nextLoopIndex + tubeLoop);
                    theIndices[numIndices++] = (uint)(thisLoop + tubeLoop);
                    theIndices[numIndices++] = (uint)(thisLoop + tubeLoop + 1);
                }

                // Do the next loop
                nextLoopIndex += numTubeIntervals + 1;
                thisLoop += numTubeIntervals + 1;
            }

            int groupIndex;
            mdlGroup theGroup;

            // On an empty model the arrays are handed to a new mesh and group directly rather than
            // copied. Otherwise addMesh copies them, with smoothing index 1.
            if (numMeshes == 0 && numGroups == 0)
            {
                int meshIndex = addEmptyMesh();
                mdlMesh theMesh = meshArray[meshIndex];

                theMesh.cartesianTexCoords = true;

                theMesh.numVertices = numVertices;
                theMesh.verticeArray = theVertices;
                numVertices = 0;
                theVertices = null;

                theMesh.numNormals = numNormals;
                theMesh.normalArray = theNormals;
                numNormals = 0;
                theNormals = null;

                theMesh.numTexCoords = numTexCoords;
                theMesh.texCoordArray = theTexCoords;
                numTexCoords = 0;
                theTexCoords = null;

                // the group
                groupIndex = addEmptyGroup();
                theGroup = groupArray[groupIndex];

                theGroup.meshIndex = meshIndex;
                theGroup.numIndices = numIndices;
                theGroup.indiceArray = theIndices;
                numIndices = 0;
                theIndices = null;
            }
            else
            {
                groupIndex = addMesh(theVertices, numVertices,
                        theTexCoords, numTexCoords,
                        theNormals, numNormals,
                        theIndices, numIndices,
                        null, 1, addToGroup);
                theGroup = groupArray[groupIndex];
            }

            return groupIndex;
        }

        public int addIcosphere(icosphere theSphere, int smoothingGroup, int addToGroup)
        {
            int groupIndex;
            mdlGroup theGroup;

            // On an empty model the sphere's arrays are moved into the model and cleared on the
            // sphere before dispose. Otherwise addMesh copies them while the sphere still holds
            // them.
            if (numMeshes == 0 && numGroups == 0)
            {
                int meshIndex = addEmptyMesh();
                mdlMesh theMesh = meshArray[meshIndex];

                theMesh.cartesianTexCoords = true;

                theMesh.numVertices = theSphere.sphereNumVertices;
                theMesh.verticeArray = theSphere.sphereVertices;
                theSphere.sphereNumVertices = 0;
                theSphere.sphereVertices = null;

                theMesh.numNormals = theSphere.sphereNumNormals;
                theMesh.normalArray = theSphere.sphereNormals;
                theSphere.sphereNumNormals = 0;
                theSphere.sphereNormals = null;

                theMesh.numTexCoords = theSphere.sphereNumTexCoords;
                theMesh.texCoordArray = theSphere.sphereTexCoords;
                theSphere.sphereNumTexCoords = 0;
                theSphere.sphereTexCoords = null;

                // the group
                groupIndex = addEmptyGroup();
                theGroup = groupArray[groupIndex];

                theGroup.meshIndex = meshIndex;
                theGroup.numIndices = theSphere.sphereNumIndices;
                theGroup.indiceArray = theSphere.sphereIndices;
                theSphere.sphereNumIndices = 0;
                theSphere.sphereIndices = null;

                // smoothing group(s)
                if (smoothingGroup != 0)
                {
                    // A nonzero smoothing group is stamped on every index. Zero leaves the
                    // smoothing array null.
                    theGroup.smoothGroupArray = new int[theGroup.numIndices];
                    for (int i = 0; i < theGroup.numIndices; i++)
                    {
                        theGroup.smoothGroupArray[i] = smoothingGroup;
                    }
                }
            }
            else
            {
                groupIndex = addMesh(theSphere.sphereVertices, theSphere.sphereNumVertices,
                                theSphere.sphereTexCoords, theSphere.sphereNumTexCoords,
                                theSphere.sphereNormals, theSphere.sphereNumNormals,
                                theSphere.sphereIndices, theSphere.sphereNumIndices,
                                null, smoothingGroup, addToGroup);
                theGroup = groupArray[groupIndex];
            }

            theSphere.dispose();
            theSphere = null;

            return groupIndex;
        }

        public int addIcosphere(int recursionLevel, int smoothingGroup, int addToGroup, bool createTexCoords, bool squareTexture)
        {
            int groupIndex;
            icosphere theSphere;

            // Create the geometry
            theSphere = new icosphere(recursionLevel);

            // Texture
            if (createTexCoords)
            {
                theSphere.createTexCoords(squareTexture);
            }

            // Add to the model
            groupIndex = addIcosphere(theSphere, smoothingGroup, addToGroup);

            return groupIndex;
        }

        ///////////////////////////////
        // Transformation functions

        // Bounds
        public void calculateBounds()
        {
            // Already calculated?
            if (boundsAreUpToDate || numMeshes == 0) return;

            // Initialize
            boundsAreUpToDate = true;

            meshArray[0].calculateBounds();
            minX = meshArray[0].minX;
            maxX = meshArray[0].maxX;
            minY = meshArray[0].minY;
            maxY = meshArray[0].maxY;
            minZ = meshArray[0].minZ;
            maxZ = meshArray[0].maxZ;

            //  Go thru each mesh getting bounds per mesh
            for (int i = 1; i < numMeshes; i++)
            {
                meshArray[i].calculateBounds();

                if (meshArray[i].minX < minX) minX = meshArray[i].minX;
                if (meshArray[i].maxX > maxX) maxX = meshArray[i].maxX;
                if (meshArray[i].minY < minY) minY = meshArray[i].minY;
                if (meshArray[i].maxY > maxY) maxY = meshArray[i].maxY;
                if (meshArray[i].minZ < minZ) minZ = meshArray[i].minZ;
                if (meshArray[i].maxZ > maxZ) maxZ = meshArray[i].maxZ;
            }

            // Update groups
            for (int i = 0; i < numGroups; i++)
            {
                // Group bounds are forced to recompute from the mesh bounds just refreshed.
                groupArray[i].boundsAreUpToDate = false;
                groupArray[i].calculateBounds(this);
            }
        }

        //Other transforms
        public void applyMatrix(float[] theMatrix, bool transformNormals)
        {
            for (int i = 0; i < numMeshes; i++)
            {
                meshArray[i].applyMatrix(theMatrix, transformNormals);
            }
            boundsAreUpToDate = false;
        }

        public void offsetCenterToZero(float newRadius)
        {
            // Sanity
            if (numMeshes == 0) return;

            float xCenter, yCenter, zCenter;
            float xBound, yBound, zBound;

            // Calculate current bounds
            calculateBounds();
            xCenter = (minX + maxX) * 0.5f;
            yCenter = (minY + maxY) * 0.5f;
            zCenter = (minZ + maxZ) * 0.5f;

            // Create the transform matrix
            float[] tempMatrix = new float[16];
            rendering.core.matrix4x4.loadIdentity(tempMatrix);

            // Scale?
            if (newRadius != 0)
            {
                // biggest radius axis..to scale
                xBound = maxX - minX;
                yBound = maxY - minY;
                zBound = maxZ - minZ;
                float radius = xBound;
                if (yBound > radius) radius = yBound;
                if (zBound > radius) radius = zBound;
                radius /= 2.0f;

                float scaleFactor = newRadius / radius;
                rendering.core.matrix4x4.scaleMatrix(tempMatrix, scaleFactor, scaleFactor, scaleFactor);
            }

            // The scale and translate are combined in one matrix and applied in a single pass over
            // the vertices. Normals are left unchanged.
            rendering.core.matrix4x4.translateMatrix(tempMatrix, -xCenter, -yCenter, -zCenter);

            // Apply it
            applyMatrix(tempMatrix, false);
        }

        public void offset(float offsetX, float offsetY, float offsetZ)
        {
            // Sanity
            if (numMeshes == 0) return;

            // Create the transform matrix
            float[] tempMatrix = new float[16];
            rendering.core.matrix4x4.loadIdentity(tempMatrix);
            rendering.core.matrix4x4.translateMatrix(tempMatrix, offsetX, offsetY, offsetZ);

            // Apply it
            applyMatrix(tempMatrix, false);
        }

        public void scale(float scaleX, float scaleY, float scaleZ, bool scaleNormals)
        {
            // Sanity
            if (numMeshes == 0) return;

            // Create the transform matrix
            float[] tempMatrix = new float[16];
            rendering.core.matrix4x4.loadIdentity(tempMatrix);
            rendering.core.matrix4x4.scaleMatrix(tempMatrix, scaleX, scaleY, scaleZ);

            // Apply it
            applyMatrix(tempMatrix, scaleNormals);
        }

        public void scale(float scaleFactor)
        {
            scale(scaleFactor, scaleFactor, scaleFactor, false);
        }

        public void rotate(double angle, float x, float y, float z)
        {
            // Sanity
            if (numMeshes == 0) return;

            // Create the transform matrix
            float[] tempMatrix = new float[16];
            rendering.core.matrix4x4.createRotateMatrix(tempMatrix, angle, x, y, z);

            // Apply it
            applyMatrix(tempMatrix, true);
        }

        ///////////////////////////////
        // Mesh content functions

        // (re)create smoothed vertex normals
        public void createNewNormals(float smoothingThreshold)
        {
            for (int i = 0; i < numMeshes; i++)
            {
                meshArray[i].createNewNormals(this, smoothingThreshold);
            }
        }

        // make each indice have a coresponding unique vertex with normals and texcoords
        public void makeUniqueVertices(bool facetedNormals)
        {
            for (int i = 0; i < numMeshes; i++)
            {
                meshArray[i].makeUniqueVertices(this, facetedNormals);
            }
        }

        //////////////////////////////////

        public void adjustTranslucentMaterials(bool textureAlphaAlso)
        {
            // Alpha
            for (int i = 0; i < numMaterials; i++)
            {
                // Materials with alpha below 1 are switched to translucent culling with depth
                // suppressed. Textures are flagged for an alpha check only on opaque materials.
                if (materialArray[i].materialAlpha < 1)
                {
                    materialArray[i].culling = mdlMaterial.cullType.translucent;
                    materialArray[i].suppressDepth = true;
                }
                else if (textureAlphaAlso) materialArray[i].checkTextureForAlpha = true;
            }
        }

    }
}
