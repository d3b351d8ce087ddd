/*
 * rendering platform Texture, CLI version
 */

using System;
using rendering.core;
using tools.platform;
using OpenTK.Graphics.ES20;

namespace rendering.platform
{
	/// <summary>
	/// One OpenGL texture: myBitmap loads the image and turns it into pixel bytes on worker threads,
	/// then createTexture uploads them on the rendering thread, as a 2D texture or a cube map.
	/// </summary>
	internal class myTexture
	{
		public enum textureState { none, loading, readyToPrepare, preparing, prepared, failed }

		// set before loadFromFile
		public bool specIsCubeMap;

		// the bitmap's alpha specs (premultiplied unless the bitmap says otherwise)
		public bool specHasAlpha { get { return textureBitmap != null && textureBitmap.specHasAlpha; } }
		public bool specPremultiplied { get { return textureBitmap == null || textureBitmap.specPremultiplied; } }

		private myBitmap textureBitmap = null;
		private int textureID = 0;
		private TextureTarget textureTarget = TextureTarget.Texture2D;

		// A cube map comes from one image holding the six faces as a horizontal cross, four faces
		// wide and three high:
		//         +Y
		//     -X  +Z  +X  -Z
		//         -Y
		// Column and row of each face, in the order +X, -X, +Y, -Y, +Z, -Z of the GL face targets.
		private static readonly int[] cubeFaceColumn = { 2, 0, 1, 1, 1, 3 };
		private static readonly int[] cubeFaceRow = { 1, 1, 0, 2, 1, 1 };

		// start loading the image (worker thread); getState follows the bitmap
		public void loadFromFile(string pathName, string fileName)
		{
			textureBitmap = new myBitmap();
			textureBitmap.loadFromFile(pathName, fileName);
		}

		public textureState getState()
		{
			if (textureBitmap == null)
				return textureState.none;

			switch (textureBitmap.getState())
			{
				case myBitmap.bitmapState.loading: return textureState.loading;
				case myBitmap.bitmapState.ready: return textureState.readyToPrepare;
				case myBitmap.bitmapState.obtaining: return textureState.preparing;
				case myBitmap.bitmapState.obtainable: return textureState.prepared;
				case myBitmap.bitmapState.failed: return textureState.failed;
			}
			return textureState.none;
		}

		// turn the bitmap into RGB(A) pixel bytes (worker thread), sized for this system; the
		// GDI+ bitmap is dropped once its pixels are copied
		public void prepareBitmap()
		{
			textureBitmap.makeObtainable(true, true, renderer.getMaxTextureSize(),
				!myRender.getCapability(myRender.CAP_NON_POT_TEXTURE), true);
		}

		// upload the pixels as a GL texture (rendering thread)
		public void createTexture(bool smooth, bool repeat, bool mipmap)
		{
			int width = textureBitmap.specWidth;
			int height = textureBitmap.specHeight;
			int numChannels = textureBitmap.pixelNumChannels;

			PixelFormat format = PixelFormat.Luminance;
			PixelInternalFormat internalFormat = PixelInternalFormat.Luminance;
			if (numChannels == 4)
			{
				format = PixelFormat.Rgba;
				internalFormat = PixelInternalFormat.Rgba;
			}
			else if (numChannels == 3)
			{
				format = PixelFormat.Rgb;
				internalFormat = PixelInternalFormat.Rgb;
			}

			// mipmaps on a size that is not a power of two only where the system can make them
			bool powerOfTwo = ((width & (width - 1)) == 0) && ((height & (height - 1)) == 0);
			if (!myRender.getCapability(myRender.CAP_CAN_USE_MIPMAP))
				mipmap = false;
			else if (!powerOfTwo && !myRender.getCapability(repeat ? myRender.CAP_NON_POT_MIP_REPEAT : myRender.CAP_NON_POT_MIPMAP))
				mipmap = false;

			textureTarget = (specIsCubeMap ? TextureTarget.TextureCubeMap : TextureTarget.Texture2D);
			textureID = GL.GenTexture();
			GL.BindTexture(textureTarget, textureID);

			if (specIsCubeMap)
			{
				// each face is copied out of the cross into rows without padding
				int faceSize = Math.Min(width / 4, height / 3);
				int faceStride = faceSize * numChannels;
				byte[] faceData = new byte[faceStride * faceSize];
				GL.PixelStore(PixelStoreParameter.UnpackAlignment, 1);
				for (int face = 0; face < 6; face++)
				{
					int start = cubeFaceRow[face] * faceSize * textureBitmap.pixelStride + cubeFaceColumn[face] * faceStride;
					for (int row = 0; row < faceSize; row++)
						Buffer.BlockCopy(textureBitmap.pixelData, start + row * textureBitmap.pixelStride, faceData, row * faceStride, faceStride);
					GL.TexImage2D(TextureTarget.TextureCubeMapPositiveX + face, 0, internalFormat, faceSize, faceSize, 0, format, PixelType.UnsignedByte, faceData);
				}
				GL.PixelStore(PixelStoreParameter.UnpackAlignment, 4);
			}
			else
			{
				// GDI+ rows are padded to four bytes, which is GL's default unpack alignment
				GL.TexImage2D(TextureTarget.Texture2D, 0, internalFormat, width, height, 0, format, PixelType.UnsignedByte, textureBitmap.pixelData);
			}

			GL.TexParameter(textureTarget, TextureParameterName.TextureMagFilter, (int)(smooth ? TextureMagFilter.Linear : TextureMagFilter.Nearest));
			if (mipmap)
				GL.TexParameter(textureTarget, TextureParameterName.TextureMinFilter, (int)(smooth ? TextureMinFilter.LinearMipmapLinear : TextureMinFilter.NearestMipmapNearest));
			else
				GL.TexParameter(textureTarget, TextureParameterName.TextureMinFilter, (int)(smooth ? TextureMinFilter.Linear : TextureMinFilter.Nearest));

			// cube maps always clamp, so the face edges meet without seams
			TextureWrapMode wrap = ((repeat && !specIsCubeMap) ? TextureWrapMode.Repeat : TextureWrapMode.ClampToEdge);
			GL.TexParameter(textureTarget, TextureParameterName.TextureWrapS, (int)wrap);
			GL.TexParameter(textureTarget, TextureParameterName.TextureWrapT, (int)wrap);

			if (mipmap)
				GL.GenerateMipmap(textureTarget);

			GL.BindTexture(textureTarget, 0);
		}

		// bind to / unbind from the active texture unit
		public void textureBind()
		{
			GL.BindTexture(textureTarget, textureID);
		}

		public void textureUnbind()
		{
			GL.BindTexture(textureTarget, 0);
		}

		public void dispose()
		{
			if (textureID != 0)
			{
				GL.DeleteTexture(textureID);
				textureID = 0;
			}
			if (textureBitmap != null)
			{
				textureBitmap.dispose();
				textureBitmap = null;
			}
		}
	}
}
