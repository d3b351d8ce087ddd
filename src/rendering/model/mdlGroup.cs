namespace rendering.model {
  // a simple indexed triangle group
  // a 3D model stores a list of these groups
  // each group is stored as vertex array indices for triangles
  // texture coords and normals are optional in each group
  // each group is typically a limited number of vertices that a video chip supports
  // typically about 1500 per group for current video chips
  // this limit could be much higher for newer cards
  // normals and texture coords could be attributes but we are in a multi-vertex list mode
  // conventions / gotchas :
  //   - first element (integer 0)  in one of the vertexArray  through normalArray refers to the first element (01,01,01)
  //   - a vertex used for multiple triangles is stored once in the vertex array and multiple times in the group arrays
  internal class mdlGroup {
    // support
    public string groupName;
    public string materialName;
    public int meshIndex; // index of the mesh that created this
    public int materialIndex;

    public int indiceBufferID; // for vbo
    public int numIndices;

    // obsolete (used only by loaders)
    public int[] indicesVertices;
    public int[] indicesTexCoords;
    public int[] indicesNormals;

    // used
    public uint[] indiceArray;
    public int[] smoothGroupArray;

    // bounds, use calculateBounds() or model.calculateBounds() to set
    public float minX, maxX, minY, maxY, minZ, maxZ;
    public bool boundsAreUpToDate;

    // a hint for the system to ommit the whole group from processing
    public bool disabled;

    public mdlGroup() {
      groupName = null;
      indiceBufferID = 0;
      meshIndex = -1;
      materialIndex = -1;
      numIndices = 0;
      indicesVertices = null;
      indicesTexCoords = null;
      indicesNormals = null;
      indiceArray = null;
      smoothGroupArray = null;
      disabled = false;
    }

    public void dispose() {
      groupName = null;
      indiceBufferID = 0;
      numIndices = 0;
      indiceArray = null;
      smoothGroupArray = null;
    }

    /// <summary>
    /// Leaves the bounds untouched when there is no model, no owning mesh or no indices, so callers
    /// may see stale or zero bounds.
    /// </summary>
    public void calculateBounds(mdlModel theModel) {
      if (theModel == null || meshIndex < 0 || numIndices == 0)
        return;

      var mesh = theModel.meshArray[meshIndex];
      if (mesh == null || mesh.numVertices == 0 || mesh.is2D)
        return;

      // A rebuilt mesh forces this group to recompute too, since its cached box may describe old
      // vertex data.
      if (!mesh.boundsAreUpToDate) {
        mesh.calculateBounds();
        boundsAreUpToDate = false; // uf indices change
      }

      if (boundsAreUpToDate)
        return;
      // Set before the scan, so the cache is only rebuilt when the mesh bounds change or a caller
      // clears this flag.
      boundsAreUpToDate = true;

      float[] vAry = mesh.verticeArray;
      // Vertices are packed as x,y,z floats, so index 5 starts at float 15; seeding from the first
      // index avoids sentinel values.
      uint vi = indiceArray[0] * 3;
      minX = maxX = vAry[vi];
      minY = maxY = vAry[vi + 1];
      minZ = maxZ = vAry[vi + 2];

      for (int i = 1; i < numIndices; i++) {
        vi = indiceArray[i] * 3;

        if (vAry[vi] < minX)
          minX = vAry[vi];
        if (vAry[vi] > maxX)
          maxX = vAry[vi];

        if (vAry[vi + 1] < minY)
          minY = vAry[vi + 1];
        if (vAry[vi + 1] > maxY)
          maxY = vAry[vi + 1];

        if (vAry[vi + 2] < minZ)
          minZ = vAry[vi + 2];
        if (vAry[vi + 2] > maxZ)
          maxZ = vAry[vi + 2];
      }
    }
  }
}
