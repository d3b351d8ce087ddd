/*
 * Checks the model loader and myFile against small files written by each test. These cover OBJ
 * with an MTL library, COLLADA triangles in several layouts, an OBJ saved and loaded again, a save
 * under a comma-decimal culture, raw byte and data writes, and missing files. Each instance gets a
 * fresh folder under both roots, made in the constructor and deleted in Dispose, so tests never
 * see each other's files. The load helper fails the test if the model is not readyToPrepare within
 * about five seconds.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using rendering.model;
using tools.platform;
using Xunit;

namespace game.tests
{
	// Tests run in tests/bin/Debug/net48: myFile reads source-data/<path>/<file> there first, then
	// ../../../../source-data/<path>/<file> (the repository root's source-data/), where it also writes.
	// Each test's files go in a folder of their own under both, removed after.
	public class modelFileTests : IDisposable
	{
		/// <summary>
		/// Two triangles over the four corners of a unit square share one normal. The groups front
		/// and back each pick a material from two.mtl.
		/// </summary>
		const string objText =
			"mtllib two.mtl\n" +
			"v 0 0 0\nv 1 0 0\nv 1 1 0\nv 0 1 0\n" +
			"vt 0 0\nvt 1 0\nvt 1 1\nvt 0 1\n" +
			"vn 0 0 1\n" +
			"g front\nusemtl red\nf 1/1/1 2/2/1 3/3/1\n" +
			"g back\nusemtl blue\nf 1/1/1 3/3/1 4/4/1\n";
		/// <summary>
		/// red carries a diffuse texture name as well as a colour; blue has only a colour.
		/// </summary>
		const string mtlText =
			"newmtl red\nKd 1 0 0\nmap_Kd red.png\n" +
			"newmtl blue\nKd 0 0 1\n";
		/// <summary>
		/// A minimal COLLADA triangle: nine floats for three positions, a vertices element naming
		/// them, and one triangle indexing 0 1 2 through a single VERTEX input.
		/// </summary>
		const string daeText =
			"<COLLADA><library_geometries><geometry id=\"tri\"><mesh>\n" +
			"<source id=\"tri-pos\"><float_array id=\"tri-pos-array\" count=\"9\">0 0 0 1 0 0 0 1 0</float_array>\n" +
			"<technique_common><accessor source=\"#tri-pos-array\" count=\"3\" stride=\"3\"/></technique_common></source>\n" +
			"<vertices id=\"tri-vtx\"><input semantic=\"POSITION\" source=\"#tri-pos\"/></vertices>\n" +
			"<triangles count=\"1\"><input semantic=\"VERTEX\" source=\"#tri-vtx\" offset=\"0\"/><p>0 1 2</p></triangles>\n" +
			"</mesh></geometry></library_geometries></COLLADA>\n";

		/// <summary>
		/// A GUID in "N" form (32 hex digits, no hyphens) keeps each instance's folder name unique.
		/// </summary>
		string folder = "modelFileTests-" + Guid.NewGuid().ToString("N");
		string readRoot = "source-data", writeRoot = "../../../../source-data";
		bool readRootMade, writeRootMade;

		public modelFileTests()
		{
			// Records whether each root was missing, so Dispose removes a root only if this test
			// made it and it is left empty.
			readRootMade = !Directory.Exists(readRoot);
			writeRootMade = !Directory.Exists(writeRoot);
			Directory.CreateDirectory(Path.Combine(readRoot, folder));
			Directory.CreateDirectory(Path.Combine(writeRoot, folder));
		}

		public void Dispose()
		{
			// The recursive deletes remove this test's files under both roots. A root itself goes
			// only when made here and empty, so roots other code uses stay in place.
			Directory.Delete(Path.Combine(readRoot, folder), true);
			Directory.Delete(Path.Combine(writeRoot, folder), true);
			if (readRootMade && Directory.GetFileSystemEntries(readRoot).Length == 0) Directory.Delete(readRoot);
			if (writeRootMade && Directory.GetFileSystemEntries(writeRoot).Length == 0) Directory.Delete(writeRoot);
		}

		void write(string fileName, string text)
		{
			// Files go under the read root, where myFile looks first.
			File.WriteAllText(Path.Combine(readRoot, folder, fileName), text);
		}

		// the way the game loads: loadModel, setReadyState, then getState each frame until ready
		static mdlModel load(Action<mdlModel> postProcess, string pathName, string fileName)
		{
			// postProcess is handed to loadModel; the OBJ test counts calls to check that it runs
			// once per load.
			mdlModel theModel = new mdlModel();
			theModel.loadModel(postProcess, pathName, fileName);
			theModel.setReadyState();
			// Polls every 10 ms, up to 500 times, because the model reaches readyToPrepare only
			// once loading has finished.
			for (int i = 0; i < 500 && theModel.getState() != mdlModel.modelState.readyToPrepare; i++) Thread.Sleep(10);
			Assert.Equal(mdlModel.modelState.readyToPrepare, theModel.getState());
			return theModel;
		}

		[Fact]
		public void objWithMtlLoadsMeshGroupsAndMaterials()
		{
			write("two.obj", objText);
			write("two.mtl", mtlText);
			int calls = 0;
			mdlModel theModel = load(m => calls++, folder, "two.obj");

			Assert.Equal(1, calls);
			Assert.Equal(1, theModel.numMeshes);
			// four corners, each with its own position, texture coordinate and the shared normal
			mdlMesh theMesh = theModel.meshArray[0];
			Assert.Equal(new float[] { 0, 0, 0, 1, 0, 0, 1, 1, 0, 0, 1, 0 }, theMesh.verticeArray);
			Assert.Equal(new float[] { 0, 0, 1, 0, 1, 1, 0, 1 }, theMesh.texCoordArray);
			// Twelve normal floats are four corners times three, so the one shared normal is
			// copied to every corner.
			Assert.Equal(12, theMesh.numNormals);
			Assert.Equal(2, theModel.numGroups);
			Assert.Equal("front", theModel.groupArray[0].groupName);
			// Both groups index the single mesh's corners: back reuses corners 0 and 2 from front
			// and adds corner 3.
			Assert.Equal(new uint[] { 0, 1, 2 }, theModel.groupArray[0].indiceArray);
			Assert.Equal("back", theModel.groupArray[1].groupName);
			Assert.Equal(new uint[] { 0, 2, 3 }, theModel.groupArray[1].indiceArray);

			// Groups refer to materials by index into materialArray, so the lookup goes through
			// each group's materialIndex instead of assuming an order.
			mdlMaterial red = theModel.materialArray[theModel.groupArray[0].materialIndex];
			mdlMaterial blue = theModel.materialArray[theModel.groupArray[1].materialIndex];
			Assert.Equal("red", red.materialName);
			Assert.Equal(new float[] { 1, 0, 0 }, red.materialDiffuse);
			Assert.Equal("red.png", red.textureNameDiffuse);
			Assert.Equal("blue", blue.materialName);
			Assert.Equal(new float[] { 0, 0, 1 }, blue.materialDiffuse);
		}

		[Fact]
		public void daeTriangleLoadsVerticesAndIndices()
		{
			write("tri.dae", daeText);
			mdlModel theModel = load(null, folder, "tri.dae");

			Assert.Equal(1, theModel.numMeshes);
			Assert.Equal(new float[] { 0, 0, 0, 1, 0, 0, 0, 1, 0 }, theModel.meshArray[0].verticeArray);
			Assert.Equal(1, theModel.numGroups);
			Assert.Equal(new uint[] { 0, 1, 2 }, theModel.groupArray[0].indiceArray);
		}

		[Fact]
		public void daeValuesSpreadOverLinesLoadInOrder()
		{
			// Puts three floats per line and splits the triangle's indices across a line break;
			// the result must equal that of the single-line file.
			write("tri.dae", daeText.Replace(">0 0 0 1 0 0 0 1 0<", ">\n0 0 0\n1 0 0\n0 1 0\n<").Replace("<p>0 1 2</p>", "<p>0 1\n2</p>"));
			mdlModel theModel = load(null, folder, "tri.dae");

			Assert.Equal(new float[] { 0, 0, 0, 1, 0, 0, 0, 1, 0 }, theModel.meshArray[0].verticeArray);
			Assert.Equal(new uint[] { 0, 1, 2 }, theModel.groupArray[0].indiceArray);
		}

		[Fact]
		public void daeWithANormalSourceNotInTheFileLoadsItsTriangle()
		{
			// Adds a NORMAL input that points at a source id absent from the file; the triangle's
			// vertices must still load.
			write("tri.dae", daeText.Replace("offset=\"0\"/>", "offset=\"0\"/><input semantic=\"NORMAL\" source=\"#tri-nrm\" offset=\"0\"/>"));
			mdlModel theModel = load(null, folder, "tri.dae");

			Assert.Equal(new float[] { 0, 0, 0, 1, 0, 0, 0, 1, 0 }, theModel.meshArray[0].verticeArray);
		}

		[Fact]
		public void daeCornersAtOnePlaceWithTwoTexCoordsStayApart()
		{
			// texture co-ordinates follow the vertex index, normals have their own; corners 0 and 3 share a place
			write("seam.dae", "<COLLADA><mesh>\n" +
				"<source id=\"pos\"><float_array count=\"12\">0 0 0 1 0 0 0 1 0 0 0 0</float_array></source>\n" +
				"<source id=\"uv\"><float_array count=\"8\">0 0 1 0 0 1 1 1</float_array><accessor stride=\"2\"/></source>\n" +
				"<source id=\"nrm\"><float_array count=\"3\">0 0 1</float_array></source>\n" +
				"<vertices id=\"vtx\"><input semantic=\"POSITION\" source=\"#pos\"/></vertices>\n" +
				"<triangles count=\"2\"><input semantic=\"VERTEX\" source=\"#vtx\" offset=\"0\"/>" +
				"<input semantic=\"TEXCOORD\" source=\"#uv\" offset=\"0\"/><input semantic=\"NORMAL\" source=\"#nrm\" offset=\"1\"/>" +
				"<p>0 0 1 0 2 0 3 0 1 0 2 0</p></triangles></mesh></COLLADA>\n");
			mdlModel theModel = load(null, folder, "seam.dae");

			Assert.Equal(new float[] { 0, 0, 1, 0, 0, 1, 1, 1 }, theModel.meshArray[0].texCoordArray);
			// Corner 3 sits where corner 0 does but has texture coordinate (1,1) instead of (0,0).
			// It therefore keeps its own index 3 instead of merging with 0, giving indices 0 1 2 3
			// 1 2.
			Assert.Equal(new uint[] { 0, 1, 2, 3, 1, 2 }, theModel.groupArray[0].indiceArray);
		}

		[Fact]
		public void savedObjLoadsAgainWithTheSameCounts()
		{
			// a second mesh after the two groups of the first
			write("two.obj", objText + "v 0 0 1\nv 1 0 1\nv 0 1 1\ng lid\nf 5 6 7\n");
			write("two.mtl", mtlText);
			mdlModel theModel = load(null, folder, "two.obj");
			theModel.saveObjFile(folder, "saved.obj");
			// saveObjFile writes under the write root, so the file is checked there, and the
			// reload finds it through myFile's second search path.
			Assert.True(File.Exists(Path.Combine(writeRoot, folder, "saved.obj")));

			mdlModel savedModel = load(null, folder, "saved.obj");
			// The reload must give back two meshes and three groups, with the same vertices for
			// each mesh and the same indices for each group.
			Assert.Equal(2, savedModel.numMeshes);
			Assert.Equal(3, savedModel.numGroups);
			for (int i = 0; i < 2; i++)
			{
				Assert.Equal(theModel.meshArray[i].verticeArray, savedModel.meshArray[i].verticeArray);
			}
			for (int i = 0; i < 3; i++)
			{
				Assert.Equal(theModel.groupArray[i].indiceArray, savedModel.groupArray[i].indiceArray);
			}
		}

		[Fact]
		public void savedObjKeepsFractionsUnderACommaCulture()
		{
			mdlModel theModel = new mdlModel();
			theModel.addRect3D(0.5f, 0.5f, 0.5f, -1, true);
			mdlMesh theMesh = theModel.meshArray[0];
			// Setting two normal entries to 0.6 and 0.8 makes the normals hold fractions as well
			// as the positions and texture coordinates.
			theMesh.normalArray[1] = 0.6f;
			theMesh.normalArray[2] = 0.8f;
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			// Under de-DE, 0.5 formats as "0,5". The save must still write numbers that the
			// reload, under the restored culture, reads back as the same values.
			Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				theModel.saveObjFile(folder, "saved.obj");
			}
			finally
			{
				// The culture is restored before loading, so only the save runs under de-DE.
				Thread.CurrentThread.CurrentCulture = culture;
			}

			mdlMesh savedMesh = load(null, folder, "saved.obj").meshArray[0];
			Assert.Equal(theMesh.verticeArray, savedMesh.verticeArray);
			Assert.Equal(theMesh.texCoordArray, savedMesh.texCoordArray);
			Assert.Equal(theMesh.normalArray, savedMesh.normalArray);
		}

		[Fact]
		public void bytesAreWrittenAndReadAsBytes()
		{
			// a UTF-16 (LE) byte-order mark, written where myFile writes and read back from there
			myFile theFile = new myFile(folder, "bom.txt");
			theFile.writeByte(0xff);
			theFile.writeByte(0xfe);
			theFile.close();
			// The bytes are read back from the write root, where myFile writes.
			Assert.Equal(new byte[] { 0xff, 0xfe }, File.ReadAllBytes(Path.Combine(writeRoot, folder, "bom.txt")));
			theFile = new myFile(folder, "bom.txt");
			// readBOM recognises this pair and returns encodeTypeUTF16LE.
			Assert.Equal(myFile.encodeTypeUTF16LE, theFile.readBOM(null));
			theFile.close();
		}

		[Fact]
		public void dataWrittenReplacesTheFileOnClose()
		{
			// Eight bytes are written first so the result shows the file is replaced, not
			// overwritten in place: only the four data bytes remain.
			write("data.bin", "12345678");
			myFile theFile = new myFile(folder, "data.bin");
			Assert.True(theFile.createDataWriter(true));
			// 0x01020304 comes back as 1,2,3,4, so writeDataInt32 writes the most significant byte
			// first.
			theFile.writeDataInt32(0x01020304);
			theFile.close();
			Assert.Equal(new byte[] { 1, 2, 3, 4 }, File.ReadAllBytes(Path.Combine(readRoot, folder, "data.bin")));
		}

		[Fact]
		public void missingFileLeavesAnEmptyModel()
		{
			mdlModel objModel = load(null, folder, "missing.obj");
			mdlModel daeModel = load(null, folder, "missing.dae");

			// A missing file still reaches readyToPrepare in load, but with no meshes, groups or
			// materials.
			Assert.Equal(0, objModel.numMeshes + objModel.numGroups + objModel.numMaterials);
			Assert.Equal(0, daeModel.numMeshes + daeModel.numGroups + daeModel.numMaterials);
		}
	}
}
