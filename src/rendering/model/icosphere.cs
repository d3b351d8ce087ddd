/*
 * Builds a unit sphere mesh by starting from a 20-face icosahedron and splitting every triangle
 * into four at each recursion level, pushing each new vertex out to radius 1. The constructor
 * fills flat vertex, normal and index arrays, with vertex and normal counts measured in floats,
 * three per vertex. Texture coordinates are made only when createTexCoords is called. That method
 * maps longitude and latitude to u and v, then appends duplicate vertices along the seam where u
 * wraps from 1 back to 0. dispose drops all arrays and counts.
 */
using System;

namespace rendering.model
{
	/* builds the geometry of a single sphere */
	internal class icosphere
	{
		/// <summary>
		/// Flat x, y, z triples; sphereNumVertices counts floats written, so the vertex count is a
		/// third of it.
		/// </summary>
		public float[] sphereVertices;
		public float[] sphereNormals;
		public float[] sphereTexCoords;
		public uint[] sphereIndices;
		public int sphereNumVertices;
		public int sphereNumNormals;
		public int sphereNumTexCoords;
		public int sphereNumIndices;

        /// <summary>
        /// Next vertex index to hand out; sphereNumVertices stays at three times this value.
        /// </summary>
        private int index;
        /// <summary>
        /// Pairs of edge key and midpoint vertex index, searched linearly so an edge shared by two
        /// triangles gets a single midpoint vertex; it is not cleared between levels.
        /// </summary>
        private int[] middlePointIndexCache;
        private int middlePointNumValues;

		/// <summary>
		/// Appends p scaled to unit length and returns its vertex index; the midpoint of two unit
		/// vectors lies inside the sphere, so this pushes it back onto the surface.
		/// </summary>
		private int addVertex(Point3D p)
        {
        	double length = Math.Sqrt(p.X * p.X + p.Y * p.Y + p.Z * p.Z);
        	sphereVertices[sphereNumVertices++] = (float)(p.X / length);
        	sphereVertices[sphereNumVertices++] = (float)(p.Y / length);
        	sphereVertices[sphereNumVertices++] = (float)(p.Z / length);
        	return index++;
        }
        
        private int getMiddlePoint(int p1, int p2)
        {
			var firstIsSmaller = p1 < p2;
			var smallerIndex = firstIsSmaller ? p1 : p2;
			var greaterIndex = firstIsSmaller ? p2 : p1;
			// Puts the smaller index in the high 16 bits, so (5, 9) and (9, 5) both give
			// 5×65536+9; this holds while indices stay below 65536, and the most vertices made
			// here is 2562.
			var key = (smallerIndex << 16) + greaterIndex;
			
			for (int i = 0; i < middlePointNumValues; i+=2) {
				if (middlePointIndexCache[i] == key) {
					return middlePointIndexCache[i+1];
				}
			}

			var point1 = new Point3D(sphereVertices[p1*3], sphereVertices[p1*3+1], sphereVertices[p1*3+2]);
			var point2 = new Point3D(sphereVertices[p2*3], sphereVertices[p2*3+1], sphereVertices[p2*3+2]);
			var middle = new Point3D((point1.X + point2.X) / 2.0, (point1.Y + point2.Y) / 2.0, (point1.Z + point2.Z) / 2.0);
			
			var i2 = addVertex(middle);
			
			middlePointIndexCache[middlePointNumValues++] = key;
			middlePointIndexCache[middlePointNumValues++] = i2;
			return i2;
        }
        
        /* constructor, specify the number of recursive steps */
        public icosphere(int recursionLevel)
		{
			// Levels outside 0 to 4 are clamped, since array sizes below exist only for these
			// five.
			if (recursionLevel < 0)
			{
				recursionLevel = 0;
			}
			else if (recursionLevel > 4)
			{
				recursionLevel = 4;
			}
			int intMaxNumVertices;
			int intMaxNumIndices;
			int intMaxMiddlePointIndexCacheSize;
			// Sizes are exact for each level n: vertices take 3×(10×4^n+2) floats, indices take
			// 3×20×4^n, and the cache takes 2 entries per edge split over all levels so far. For
			// level 2 that gives 3×162=486, 3×320=960 and 2×(30+120)=300.
			if (recursionLevel == 4)
			{
				intMaxNumVertices = 7686;
				intMaxNumIndices = 15360;
				intMaxMiddlePointIndexCacheSize = 5100;
			}
			else if (recursionLevel == 3)
			{
				intMaxNumVertices = 1926;
				intMaxNumIndices = 3840;
				intMaxMiddlePointIndexCacheSize = 1260;
			}
			else if (recursionLevel == 2)
			{
				intMaxNumVertices = 486;
				intMaxNumIndices = 960;
				intMaxMiddlePointIndexCacheSize = 300;
			}
			else if (recursionLevel == 1)
			{
				intMaxNumVertices = 126;
				intMaxNumIndices = 240;
				intMaxMiddlePointIndexCacheSize = 60;
			}
			else
			{
				intMaxNumVertices = 36;
				intMaxNumIndices = 60;
				// Level 0 never splits an edge, so no cache is made.
				intMaxMiddlePointIndexCacheSize = 0;
			}
			sphereVertices = new float[intMaxNumVertices];
			sphereIndices = new uint[intMaxNumIndices];
			if (intMaxMiddlePointIndexCacheSize == 0)
            {
				middlePointIndexCache = null;
			}
			else
			{
				middlePointIndexCache = new int[intMaxMiddlePointIndexCacheSize];
			}
			index = 0;
			// Golden ratio; the twelve points (±1, ±t, 0) and their cyclic shifts are the corners
			// of a regular icosahedron.
			var t = (1.0 + Math.Sqrt(5.0)) / 2.0;
			addVertex(new Point3D(-1, t, 0));
			addVertex(new Point3D(1, t, 0));
			addVertex(new Point3D(-1, -t, 0));
			addVertex(new Point3D(1, -t, 0));
			addVertex(new Point3D(0, -1, t));
			addVertex(new Point3D(0, 1, t));
			addVertex(new Point3D(0, -1, -t));
			addVertex(new Point3D(0, 1, -t));
			addVertex(new Point3D(t, 0, -1));
			addVertex(new Point3D(t, 0, 1));
			addVertex(new Point3D(-t, 0, -1));
			addVertex(new Point3D(-t, 0, 1));
			var faces = new FaceList(20);
			faces.Add(new TriangleIndices(0, 11, 5));
			faces.Add(new TriangleIndices(0, 5, 1));
			faces.Add(new TriangleIndices(0, 1, 7));
			faces.Add(new TriangleIndices(0, 7, 10));
			faces.Add(new TriangleIndices(0, 10, 11));
			faces.Add(new TriangleIndices(1, 5, 9));
			faces.Add(new TriangleIndices(5, 11, 4));
			faces.Add(new TriangleIndices(11, 10, 2));
			faces.Add(new TriangleIndices(10, 7, 6));
			faces.Add(new TriangleIndices(7, 1, 8));
			faces.Add(new TriangleIndices(3, 9, 4));
			faces.Add(new TriangleIndices(3, 4, 2));
			faces.Add(new TriangleIndices(3, 2, 6));
			faces.Add(new TriangleIndices(3, 6, 8));
			faces.Add(new TriangleIndices(3, 8, 9));
			faces.Add(new TriangleIndices(4, 9, 5));
			faces.Add(new TriangleIndices(2, 4, 11));
			faces.Add(new TriangleIndices(6, 2, 10));
			faces.Add(new TriangleIndices(8, 6, 7));
			faces.Add(new TriangleIndices(9, 8, 1));
			for (int level = 0; level < recursionLevel; level++)
            {
				// Triangle (v1, v2, v3) becomes three corner triangles and a middle one, using
				// midpoints a on v1–v2, b on v2–v3 and c on v3–v1. Each keeps the vertex order of
				// its parent.
				var newFaces = new FaceList(faces.numTriangles * 4);
				for (int i = 0; i < faces.numTriangles; i++)
                {
					var face = faces.triangles[i];
					var a = getMiddlePoint(face.v1, face.v2);
					var b = getMiddlePoint(face.v2, face.v3);
					var c = getMiddlePoint(face.v3, face.v1);
					newFaces.Add(new TriangleIndices(face.v1, a, c));
					newFaces.Add(new TriangleIndices(face.v2, b, a));
					newFaces.Add(new TriangleIndices(face.v3, c, b));
					newFaces.Add(new TriangleIndices(a, b, c));
				}
				faces = newFaces;
			}
			// Frees the cache once subdivision is done.
			middlePointIndexCache = null;
			// On a unit sphere centred at the origin the outward normal equals the position, so
			// the normals are a straight copy.
			sphereNumNormals = sphereNumVertices;
			sphereNormals = new float[sphereNumNormals];
			for (int i = 0; i < sphereNumNormals; i++)
			{
				sphereNormals[i] = sphereVertices[i];
			}
			for (int i = 0; i < faces.numTriangles; i++)
			{
				var face = faces.triangles[i];
				sphereIndices[sphereNumIndices++] = (uint)face.v1;
				sphereIndices[sphereNumIndices++] = (uint)face.v2;
				sphereIndices[sphereNumIndices++] = (uint)face.v3;
			}
		}
        
		/// <summary>
		/// Clears every array and count; createTexCoords cannot run on the object after this.
		/// </summary>
		public void dispose()
        {
			sphereNumVertices = 0;
			sphereVertices=null;
			sphereNumNormals = 0;
			sphereNormals = null;
			sphereNumTexCoords = 0;
			sphereTexCoords=null;
			sphereNumIndices = 0;
			sphereIndices=null;
		}
		
		/// <summary>
		/// Must follow the constructor. u = atan2(y, x)/(2π) + 0.5 runs 0 to 1 around the z axis,
		/// and v = 1 − acos(z/r)/π is 1 at +z and 0 at −z. For (0, −1, 0), atan2 gives −π/2, so u =
		/// 0.25, and z = 0 gives v = 0.5.
		/// </summary>
		public void createTexCoords(bool squareTexture)
        {
			sphereTexCoords = new float[sphereNumVertices / 3 * 2];
			sphereNumTexCoords = 0;
			for (int i = 0; i < sphereNumVertices; i += 3)
            {
				double x = sphereVertices[i];
				double y = sphereVertices[i+1];
				double z = sphereVertices[i+2];
				var ro = Math.Sqrt(x * x + y * y + z * z);
				var psi = Math.Acos(z / ro);
				var theta = Math.Atan2(y, x);
				psi /= Math.PI;
				theta = (theta / Math.PI) * 0.5 + 0.5;
                sphereTexCoords[sphereNumTexCoords++] = (float)theta;
                sphereTexCoords[sphereNumTexCoords++] = 1f - (float)psi;
            }
			// A triangle with one u below 0.2 and another above 0.8 crosses the seam, where
			// interpolation would sweep nearly the whole texture; such triangles are counted to
			// size the enlarged arrays.
			int unsnap = 0;
			for (int i = 0; i < sphereNumIndices; i += 3)
            {
				if ((sphereTexCoords[sphereIndices[i] * 2] < 0.2f || sphereTexCoords[sphereIndices[i+1] * 2] < 0.2f || sphereTexCoords[sphereIndices[i+2] * 2] < 0.2f)
					&& (sphereTexCoords[sphereIndices[i] * 2] > 0.8f || sphereTexCoords[sphereIndices[i+1] * 2] > 0.8f || sphereTexCoords[sphereIndices[i+2] * 2] > 0.8f))
                {
					unsnap++;
				}
			}
			// Old contents are copied into larger arrays so each crossing triangle can append one
			// vertex.
			var newSphereTexCoords = new float[unsnap * 4 + sphereNumTexCoords];
			for (int i = 0; i < sphereNumTexCoords; i++)
            {
				newSphereTexCoords[i] = sphereTexCoords[i];
			}
			sphereTexCoords = newSphereTexCoords;
			var newSphereVertices = new float[unsnap * 3 + sphereNumVertices];
			for (int i = 0; i < sphereNumVertices; i++)
            {
				newSphereVertices[i] = sphereVertices[i];
			}
			sphereVertices = newSphereVertices;
			var newSphereNormals = new float[unsnap * 3 + sphereNumNormals];
			for (int i = 0; i < sphereNumNormals; i++)
            {
				newSphereNormals[i] = sphereNormals[i];
			}
			sphereNormals = newSphereNormals;
			for (int i = 0; i < sphereNumIndices; i += 3)
            {
				if ((sphereTexCoords[sphereIndices[i] * 2] < 0.2f || sphereTexCoords[sphereIndices[i+1] * 2] < 0.2f || sphereTexCoords[sphereIndices[i+2] * 2] < 0.2f)
					&& (sphereTexCoords[sphereIndices[i] * 2] > 0.8f || sphereTexCoords[sphereIndices[i+1] * 2] > 0.8f || sphereTexCoords[sphereIndices[i+2] * 2] > 0.8f))
                {
					int j;
					float difference;
					// Finds the corner on the far side from the other two. With two corners at u ≤
					// 0.5 the odd one moves down by 1, so 0.9 becomes −0.1 beside 0.05. With two
					// at u ≥ 0.5 it moves up by 1, so 0.1 becomes 1.1.
					if (sphereTexCoords[sphereIndices[i] * 2] <= 0.5f && sphereTexCoords[sphereIndices[i+1] * 2] <= 0.5f) {
						j = i + 2;
						difference = sphereTexCoords[sphereIndices[j] * 2] - 1f;
					}
					else if (sphereTexCoords[sphereIndices[i] * 2] <= 0.5f && sphereTexCoords[sphereIndices[i+2] * 2] <= 0.5f) {
						j = i + 1;
						difference = sphereTexCoords[sphereIndices[j] * 2] - 1f;
					}
					else if (sphereTexCoords[sphereIndices[i+1] * 2] <= 0.5f && sphereTexCoords[sphereIndices[i+2] * 2] <= 0.5f) {
						j = i;
						difference = sphereTexCoords[sphereIndices[j] * 2] - 1f;
					}
					else if (sphereTexCoords[sphereIndices[i] * 2] >= 0.5f && sphereTexCoords[sphereIndices[i+1] * 2] >= 0.5f) {
						j = i + 2;
						difference = sphereTexCoords[sphereIndices[j] * 2] + 1f;
					}
					else if (sphereTexCoords[sphereIndices[i] * 2] >= 0.5f && sphereTexCoords[sphereIndices[i+2] * 2] >= 0.5f) {
						j = i + 1;
						difference = sphereTexCoords[sphereIndices[j] * 2] + 1f;
					}
					else if (sphereTexCoords[sphereIndices[i+1] * 2] >= 0.5f && sphereTexCoords[sphereIndices[i+2] * 2] >= 0.5f) {
						j = i;
						difference = sphereTexCoords[sphereIndices[j] * 2] + 1f;
					}
					else {
						return;
					}
					// The duplicate copies the odd corner's position and normal and keeps its v.
					// Only this triangle's index is redirected to it, so neighbours still use the
					// original u, and each crossing triangle gets its own copy.
					var o = (int)(sphereIndices[j] * 3);
					sphereVertices[sphereNumVertices++] = sphereVertices[o++];
					sphereVertices[sphereNumVertices++] = sphereVertices[o++];
					sphereVertices[sphereNumVertices++] = sphereVertices[o++];
					o = (int)(sphereIndices[j] * 3);
					sphereNormals[sphereNumNormals++] = sphereNormals[o++];
					sphereNormals[sphereNumNormals++] = sphereNormals[o++];
					sphereNormals[sphereNumNormals++] = sphereNormals[o++];
					sphereTexCoords[sphereNumTexCoords++] = difference;
					sphereTexCoords[sphereNumTexCoords++] = sphereTexCoords[sphereIndices[j] * 2 + 1];
					sphereIndices[j] = (uint)(sphereNumVertices / 3 - 1);
				}
			}
			// Doubling u makes it span 0 to 2 while v spans 0 to 1, matching an equator twice as
			// long as the pole-to-pole arc, so a square texture keeps its proportions when the
			// sampler repeats it.
			if (squareTexture)
            {
				for (int i = 0; i < sphereNumTexCoords; i += 2)
				{
					sphereTexCoords[i] *= 2;
				}
			}
		}
		
		private class Point3D
		{
			public double X;
			public double Y;
			public double Z;
			
			public Point3D(double xval, double yval, double zval)
            {
				X = xval;
				Y = yval;
				Z = zval;
			}
		}
		
		private class TriangleIndices
		{
			public int v1;
			public int v2;
			public int v3;
			
		    public TriangleIndices(int v1, int v2, int v3)
			{
				this.v1 = v1;
				this.v2 = v2;
				this.v3 = v3;
			}
		}
		
		/// <summary>
		/// Fixed-capacity triangle list whose caller sizes it exactly: 20 at first, then four times
		/// the previous count. Add past capacity throws.
		/// </summary>
		private class FaceList
		{
			public TriangleIndices[] triangles;
			public int numTriangles;
			
			public FaceList(int maxNumberOfFaces)
			{
				triangles = new TriangleIndices[maxNumberOfFaces];
				numTriangles = 0;
			}
			
			public void Add(TriangleIndices triangle)
            {
				triangles[numTriangles++] = triangle;
			}
		}
	}
}
