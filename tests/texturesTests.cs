/*
 * The test writes small images in several pixel formats into a scratch folder, has the textures
 * module load them, and checks both the load states and the exact bytes that reach OpenGL. Loading
 * runs in two passes: process with multiThreadSafe set stops at prepared, and a plain process call
 * then uploads, moving textures to readyToRender while the unwritten file stays failed. Two
 * helpers read a bound texture back and build the expected bytes. Everything runs inside
 * fixture.run, and the scratch folder is removed at the end.
 */
using System.Drawing;
using System.IO;
using System.Threading;
using OpenTK.Graphics.OpenGL;
using rendering.core;
using Xunit;

namespace game.tests
{
	[Collection("game")]
	public class texturesTests
	{
		private gameFixture fixture;

		public texturesTests(gameFixture fixture)
		{
			this.fixture = fixture;
		}

		// writes a PNG of one colour under source-data/texturesTests/, with the cell at (column,
		// row) of a four by three grid in another colour
		private static void writeImage(string fileName, int width, int height, System.Drawing.Imaging.PixelFormat format,
			Color color, int column, int row, Color cellColor)
		{
			using (Bitmap image = new Bitmap(width, height, format))
			{
				using (Graphics canvas = Graphics.FromImage(image))
				{
					canvas.Clear(color);
					// Integer division places the cell. For cross.png, which is 8 by 6, column 1
					// and row 0 give a 2 by 2 square at x 2, y 0, which is the +Y face of the
					// cross.
					canvas.FillRectangle(new SolidBrush(cellColor), column * width / 4, row * height / 3, width / 4, height / 3);
				}
				image.Save("source-data/texturesTests/" + fileName, System.Drawing.Imaging.ImageFormat.Png);
			}
		}

		/// <summary>
		/// The buffer holds size × size × 4 bytes, so the texture is read as a square of that side.
		/// Level 0 is read back as RGBA unsigned bytes.
		/// </summary>
		private static byte[] readTexture(TextureTarget target, int size)
		{
			byte[] pixels = new byte[size * size * 4];
			GL.GetTexImage(target, 0, OpenTK.Graphics.OpenGL.PixelFormat.Rgba, PixelType.UnsignedByte, pixels);
			return pixels;
		}

		/// <summary>
		/// i % 4 picks the channel, so the pixel needs at least four bytes. For example,
		/// repeatPixel(9, 255, 0, 0, 255) gives 36 bytes of opaque red.
		/// </summary>
		private static byte[] repeatPixel(int count, params byte[] pixel)
		{
			byte[] pixels = new byte[count * 4];
			for (int i = 0; i < pixels.Length; i++)
				pixels[i] = pixel[i % 4];
			return pixels;
		}

		[Fact]
		public void texturesLoadPrepareAndUploadOrFail()
		{
			fixture.run(() => {
			// This is checked before CreateDirectory, so the finally block deletes source-data
			// only if the test made it.
			bool hadSourceData = Directory.Exists("source-data");
			Directory.CreateDirectory("source-data/texturesTests");
			try
			{
				writeImage("opaque.png", 3, 3, System.Drawing.Imaging.PixelFormat.Format24bppRgb, Color.Red, 0, 0, Color.Red);
				writeImage("alpha.png", 4, 4, System.Drawing.Imaging.PixelFormat.Format32bppArgb, Color.FromArgb(128, 0, 0, 255), 0, 0, Color.Blue);
				// a cube map cross of 2 x 2 faces: +Y (column 1, row 0) green, the rest blue
				writeImage("cross.png", 8, 6, System.Drawing.Imaging.PixelFormat.Format24bppRgb, Color.Blue, 1, 0, Color.Lime);

				// a palette image, which GDI+ opens in an indexed format, all of its one red entry
				using (Bitmap image = new Bitmap(4, 4, System.Drawing.Imaging.PixelFormat.Format8bppIndexed))
				{
					System.Drawing.Imaging.ColorPalette palette = image.Palette;
					palette.Entries[0] = Color.Red;
					image.Palette = palette;
					image.Save("source-data/texturesTests/palette.png", System.Drawing.Imaging.ImageFormat.Png);
				}

				// a 32-bit BMP with no alpha, which GDI+ opens as Format32bppRgb
				using (Bitmap image = new Bitmap(4, 4, System.Drawing.Imaging.PixelFormat.Format32bppRgb))
				{
					using (Graphics canvas = Graphics.FromImage(image))
						canvas.Clear(Color.Red);
					image.Save("source-data/texturesTests/rgb.bmp", System.Drawing.Imaging.ImageFormat.Bmp);
				}

				int opaque = textures.getIndex("texturesTests", "opaque.png", false, false, false, false);
				int alpha = textures.getIndex("texturesTests", "alpha.png", false, true, true, true);
				int cube = textures.getIndex("texturesTests", "cross.png", true, true, false, false);
				// missing.png is never written, so this index is expected to end in the failed
				// state.
				int missing = textures.getIndex("texturesTests", "missing.png", false, true, false, false);
				int indexed = textures.getIndex("texturesTests", "palette.png", false, false, false, false);
				int rgb = textures.getIndex("texturesTests", "rgb.bmp", false, false, false, false);

				// with multiThreadSafe set, process stops at prepared and leaves the GL work
				bool done = false;
				// Polls up to 5000 times with a 1 ms sleep between calls, until process reports
				// that every queued texture is done.
				for (int tries = 0; tries < 5000 && !done; tries++)
				{
					done = textures.process(0, true);
					Thread.Sleep(1);
				}
				Assert.True(done);
				Assert.Equal(textures.textureState.prepared, textures.getState(opaque));
				Assert.Equal(textures.textureState.failed, textures.getState(missing));
				// A prepared texture has no GL object yet, so getTexture returns null.
				Assert.Null(textures.getTexture(opaque));
				Assert.True(textures.textureHasAlpha(alpha));
				Assert.False(textures.textureHasAlpha(opaque));

				Assert.True(textures.process(0));
				Assert.Equal(textures.textureState.readyToRender, textures.getState(opaque));
				Assert.Equal(textures.textureState.readyToRender, textures.getState(alpha));
				Assert.Equal(textures.textureState.failed, textures.getState(missing));

				// the padded 3 x 3 rows go up as red in RGBA order
				textures.getTexture(opaque).textureBind();
				int opaqueID = GL.GetInteger(GetPName.TextureBinding2D);
				Assert.NotEqual(0, opaqueID);
				// The 24-bit 3 by 3 bitmap pads each 9-byte row to 12 bytes. A match with nine
				// tight red RGBA pixels shows the padding was dropped and alpha set to 255.
				Assert.Equal(repeatPixel(9, 255, 0, 0, 255), readTexture(TextureTarget.Texture2D, 3));
				textures.getTexture(opaque).textureUnbind();

				// the palette image goes up in colour
				Assert.Equal(textures.textureState.readyToRender, textures.getState(indexed));
				textures.getTexture(indexed).textureBind();
				Assert.Equal(repeatPixel(16, 255, 0, 0, 255), readTexture(TextureTarget.Texture2D, 4));
				textures.getTexture(indexed).textureUnbind();
				textures.disposeTexture(indexed);

				// the 32-bit BMP goes up as red, four bytes a pixel
				textures.getTexture(rgb).textureBind();
				Assert.Equal(repeatPixel(16, 255, 0, 0, 255), readTexture(TextureTarget.Texture2D, 4));
				textures.getTexture(rgb).textureUnbind();
				textures.disposeTexture(rgb);

				textures.getTexture(cube).textureBind();
				Assert.NotEqual(0, GL.GetInteger(GetPName.TextureBindingCubeMap));
				// The 8 by 6 cross on a four by three grid gives 2 by 2 faces, hence size 2.
				Assert.Equal(repeatPixel(4, 0, 255, 0, 255), readTexture(TextureTarget.TextureCubeMapPositiveY, 2));
				Assert.Equal(repeatPixel(4, 0, 0, 255, 255), readTexture(TextureTarget.TextureCubeMapPositiveX, 2));
				textures.getTexture(cube).textureUnbind();

				textures.disposeTexture(opaque);
				// The texture name saved before disposal is no longer a GL texture, so disposing
				// deleted it.
				Assert.False(GL.IsTexture(opaqueID));
				textures.disposeTexture(alpha);
				textures.disposeTexture(cube);
			}
			finally
			{
				Directory.Delete("source-data/texturesTests", true);
				if (!hadSourceData)
					Directory.Delete("source-data");
			}
			});
		}
	}
}
