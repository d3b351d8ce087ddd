using System;
using System.Collections.Generic;
using System.Drawing;
using rendering.model;

namespace rendering.core
{
	/// <summary>
	/// A caption as a model. Each letter is a few boxes made from the set pixels of the letter,
	/// drawn once into a small bitmap by classInit. One line of text is 1 unit high, lines are
	/// centred, and the whole text is centred on the model's origin. The model has one material at
	/// materialArray[0] for the caller to colour.
	/// </summary>
	internal class textModel
	{
		public mdlModel model;

		// text extent in units of the line height: fullWidth is the longest line
		public float halfWidth, fullWidth;

		// free for the caller, e.g. where the text is shown
		public float textValueX, textValueY;

		public bool flagHasNormals;

		private string currentText;
		private bool flagMake3D;
		private bool flagBackFaces;

		// glyphs: characters 32 to 126, in pixels of a line cellHeight pixels high
		private const int firstChar = 32;
		private const int numChars = 95;
		private const int cellHeight = 16;
		private const int letterGap = 2;        // pixels after each letter's ink
		private const int spaceWidth = 5;       // advance of a letter without ink
		private const float textDepth = 0.2f;   // units, for make3D

		private static int[][] glyphBoxes = new int[numChars][];    // left, top, right, bottom per box
		private static int[] glyphAdvance = new int[numChars];

		// make3D gives the glyphs depth, createNormals gives normals for lighting, and
		// closeBack also gives the 3D glyphs back faces, for text that is seen from behind
		public textModel(string text, bool make3D, bool createNormals, bool closeBack)
		{
			model = new mdlModel();
			model.addNewMaterial();
			// Backs show unless a caller culls them
			model.materialArray[0].culling = mdlMaterial.cullType.noCull;

			buildText(text, make3D, createNormals, closeBack);
		}

		// Draw every letter once and keep its set pixels as boxes
		public static void classInit()
		{
			Bitmap bitmap = new Bitmap(cellHeight * 2, cellHeight);
			Graphics graphics = Graphics.FromImage(bitmap);
			Font font = new Font(FontFamily.GenericSansSerif, cellHeight, FontStyle.Bold, GraphicsUnit.Pixel);
			bool[,] ink = new bool[bitmap.Width, bitmap.Height];

			for (int c = 0; c < numChars; c++)
			{
				graphics.Clear(Color.Black);
				// Raised so the line runs from the top of the capitals to the foot of the descenders
				graphics.DrawString(((char)(firstChar + c)).ToString(), font, Brushes.White, cellHeight / 4, -cellHeight / 5, StringFormat.GenericTypographic);

				int minX = bitmap.Width, maxX = -1;
				for (int y = 0; y < bitmap.Height; y++)
				{
					for (int x = 0; x < bitmap.Width; x++)
					{
						ink[x, y] = bitmap.GetPixel(x, y).G > 127;
						if (ink[x, y])
						{
							if (x < minX) minX = x;
							if (x > maxX) maxX = x;
						}
					}
				}

				// Each box takes a run of pixels along a row and grows down while the rows below
				// hold the whole run; its pixels are then cleared
				List<int> boxes = new List<int>();
				for (int y = 0; y < bitmap.Height; y++)
				{
					for (int x = minX; x <= maxX; x++)
					{
						if (!ink[x, y]) continue;

						int right = x;
						while (right < maxX && ink[right + 1, y]) right++;

						int bottom = y;
						bool fullRow = true;
						while (fullRow && bottom + 1 < bitmap.Height)
						{
							for (int i = x; i <= right; i++) fullRow = fullRow && ink[i, bottom + 1];
							if (fullRow) bottom++;
						}

						for (int j = y; j <= bottom; j++)
							for (int i = x; i <= right; i++) ink[i, j] = false;

						boxes.Add(x - minX);
						boxes.Add(y);
						boxes.Add(right + 1 - minX);
						boxes.Add(bottom + 1);
						x = right;
					}
				}

				glyphBoxes[c] = boxes.ToArray();
				glyphAdvance[c] = (maxX < 0) ? spaceWidth : maxX + 1 - minX + letterGap;
			}

			font.Dispose();
			graphics.Dispose();
			bitmap.Dispose();
		}

		// The x step from a's origin to b's, so b's text carries on right after a's
		public static float continuousOffset(textModel a, textModel b)
		{
			return a.halfWidth + b.halfWidth;
		}

		public void render(renderer renderEngine)
		{
			renderEngine.renderText(this);
		}

		public void setText(string text)
		{
			setText(text, flagMake3D, flagHasNormals, flagBackFaces);
		}

		// Rebuild the geometry when anything changes; the material stays and the next render
		// prepares the new geometry
		public void setText(string text, bool make3D, bool createNormals, bool closeBack)
		{
			if (text == currentText && make3D == flagMake3D && createNormals == flagHasNormals && closeBack == flagBackFaces) return;

			model.dispose(true);
			buildText(text, make3D, createNormals, closeBack);
			model.setReadyState();
		}

		public void dispose()
		{
			model.dispose();
		}

		private static int glyphIndex(char c)
		{
			// Characters outside the table show as spaces
			return (c >= firstChar && c < firstChar + numChars) ? c - firstChar : 0;
		}

		private void buildText(string text, bool make3D, bool createNormals, bool closeBack)
		{
			currentText = text;
			flagMake3D = make3D;
			flagHasNormals = createNormals;
			flagBackFaces = closeBack;
			halfWidth = fullWidth = 0f;

			if (text == null) return;

			string[] lines = text.Split(new string[] { "\r\n" }, StringSplitOptions.None);
			int[] lineWidth = new int[lines.Length];
			int maxWidth = 0;
			for (int i = 0; i < lines.Length; i++)
			{
				foreach (char c in lines[i]) lineWidth[i] += glyphAdvance[glyphIndex(c)];
				if (lineWidth[i] > maxWidth) maxWidth = lineWidth[i];
			}

			float pixel = 1f / cellHeight;
			fullWidth = maxWidth * pixel;
			halfWidth = fullWidth * 0.5f;

			List<float> vertices = new List<float>();
			List<float> normals = new List<float>();
			List<uint> indices = new List<uint>();
			float front = make3D ? textDepth * 0.5f : 0f;
			float back = -front;

			for (int i = 0; i < lines.Length; i++)
			{
				float penX = -lineWidth[i] * 0.5f * pixel;
				float top = lines.Length * 0.5f - i;

				foreach (char c in lines[i])
				{
					int[] boxes = glyphBoxes[glyphIndex(c)];
					for (int b = 0; b < boxes.Length; b += 4)
					{
						float l = penX + boxes[b] * pixel;
						float t = top - boxes[b + 1] * pixel;
						float r = penX + boxes[b + 2] * pixel;
						float d = top - boxes[b + 3] * pixel;

						// corners 0-3 front, 4-7 back; each face goes counter-clockwise seen from outside
						float[] corner = {
							l, t, front,	l, d, front,	r, d, front,	r, t, front,
							l, t, back,		l, d, back,		r, d, back,		r, t, back };

						addFace(vertices, normals, indices, corner, 0, 1, 2, 3, 0, 0, 1);
						if (make3D)
						{
							addFace(vertices, normals, indices, corner, 4, 5, 1, 0, -1, 0, 0);
							addFace(vertices, normals, indices, corner, 3, 2, 6, 7, 1, 0, 0);
							addFace(vertices, normals, indices, corner, 4, 0, 3, 7, 0, 1, 0);
							addFace(vertices, normals, indices, corner, 1, 5, 6, 2, 0, -1, 0);
							if (closeBack) addFace(vertices, normals, indices, corner, 7, 6, 5, 4, 0, 0, -1);
						}
					}
					penX += glyphAdvance[glyphIndex(c)] * pixel;
				}
			}

			if (indices.Count == 0) return;

			int groupIndex = model.addMesh(vertices.ToArray(), vertices.Count,
					null, 0,
					createNormals ? normals.ToArray() : null, createNormals ? normals.Count : 0,
					indices.ToArray(), indices.Count,
					null, 0, -1);
			model.groupArray[groupIndex].materialIndex = 0;
		}

		private static void addFace(List<float> vertices, List<float> normals, List<uint> indices, float[] corner,
					int c0, int c1, int c2, int c3, float nX, float nY, float nZ)
		{
			uint first = (uint)(vertices.Count / 3);
			foreach (int c in new int[] { c0, c1, c2, c3 })
			{
				vertices.Add(corner[c * 3]);
				vertices.Add(corner[c * 3 + 1]);
				vertices.Add(corner[c * 3 + 2]);
				normals.Add(nX);
				normals.Add(nY);
				normals.Add(nZ);
			}
			indices.Add(first);
			indices.Add(first + 1);
			indices.Add(first + 2);
			indices.Add(first);
			indices.Add(first + 2);
			indices.Add(first + 3);
		}
	}
}
