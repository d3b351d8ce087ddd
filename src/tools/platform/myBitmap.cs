using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace tools.platform
{
	/// <summary>
	/// Loads an image on a worker thread, then on a second worker thread converts it into raw pixel
	/// bytes for texture upload; callers poll getState to follow progress.
	/// </summary>
	class myBitmap
	{
		//
		// current state variables
		//

		public enum bitmapState
		{
			/// <summary>
			/// Order of states: empty, then loading, then ready or failed, then obtaining, then
			/// obtainable.
			/// </summary>
			empty,
			loading,
			ready,
			obtaining,
			obtainable,
			failed
		}

		// platform-dependent bitmap
		public Bitmap platformBitmap;

		// saved specs
		public int specWidth;
		public int specHeight;
		public bool specHasAlpha;
		public bool specPremultiplied;
		public bool specTileable;

		// saved pixel data (used for textures)
		public byte[] pixelData;
		public int pixelNumChannels;
		public int pixelStride;
		public int pixelPadding;
		public int pixelAlphaChannel;

		// platform-independent state
		private bitmapState currentState;

		// info about the file
		private string filePath;
		private string fileName;

		public myBitmap()
		{
			// platform-independent
			currentState = bitmapState.empty;

			// platform-dependent
			platformBitmap = null;

			// store info about the file
			filePath = null;
			fileName = null;

			// saved specs
			specWidth = 0;
			specHeight = 0;
			specHasAlpha = false;
			// Images without alpha count as premultiplied, since multiplying by an alpha of one
			// changes nothing.
			specPremultiplied = true;
			specTileable = false;

			// saved pixel data (used for textures)
			pixelData = null;
			pixelNumChannels = 0;
			pixelStride = 0;
			pixelPadding = 0;
			pixelAlphaChannel = 0;
		}

		// load a bitmap into the scene (thread task for taskLoad)
		private void taskLoad()
		{
			string theName;

			// The relative "source-data" folder is tried first, then the same path four levels up,
			// so the image is found from either working directory.
			if (filePath == null)
				theName = "source-data/" + fileName;
			else
				theName = "source-data/" + filePath + "/" + fileName;
			try
			{
				platformBitmap = new Bitmap(theName);
			}
			catch
			{
				platformBitmap = null;
			}
			if (platformBitmap == null)
			{
				if (filePath == null)
					theName = "../../../../source-data/" + fileName;
				else
					theName = "../../../../source-data/" + filePath + "/" + fileName;
				try
				{
					platformBitmap = new Bitmap(theName);
				}
				catch
				{
					platformBitmap = null;
				}
			}
			
			// failed
			if (platformBitmap == null)
			{
				// Any exception or null result from both attempts ends in the failed state, which
				// loadFromFile never leaves because it only starts from empty.
				currentState = bitmapState.failed;
				return;
			}

			// GDI+ opens palette and greyscale images in an indexed format, one byte a pixel or
			// less; they are redrawn in 32-bit colour so their pixels have three or more bytes
			if ((platformBitmap.PixelFormat & PixelFormat.Indexed) != 0)
			{
				Bitmap colourBitmap = new Bitmap(platformBitmap.Width, platformBitmap.Height, PixelFormat.Format32bppArgb);
				using (Graphics canvas = Graphics.FromImage(colourBitmap))
					canvas.DrawImage(platformBitmap, new Rectangle(0, 0, colourBitmap.Width, colourBitmap.Height));
				platformBitmap.Dispose();
				platformBitmap = colourBitmap;
			}

			// get new info
			specWidth = platformBitmap.Width;
			specHeight = platformBitmap.Height;
			if ((platformBitmap.PixelFormat == PixelFormat.Format32bppPArgb) ||
				(platformBitmap.PixelFormat == PixelFormat.Format32bppArgb))
			{
				specHasAlpha = true;
				if (platformBitmap.PixelFormat == PixelFormat.Format32bppPArgb)
					specPremultiplied = true;
				else
					specPremultiplied = false;
			}
			else
			{
				specHasAlpha = false;
				specPremultiplied = true;
			}

			// make every bitmap not tileable (user must ensure otherwise, if necessary)
			specTileable = false;

			// bitmap loaded -- does not mean the system is ready to take it yet
			currentState = bitmapState.ready;
		}

		// make obtainable (set another thread to call this method)
		private bool taskByteOrder;
		private bool taskDisposeOriginal;
		private bool taskPowerOfTwo;
		private bool taskPremultiply;
		private int taskMaxSize;
		private void taskMakeObtainable()
		{
			// first, "fix" the image size
			if (taskMaxSize != 0)
			{
				convertSpecs(taskMaxSize, taskPowerOfTwo, taskPremultiply);
			}

			// get the bitmap data
			BitmapData bitmapDefinition = platformBitmap.LockBits(new Rectangle(0, 0, specWidth, specHeight), ImageLockMode.ReadOnly, platformBitmap.PixelFormat);

			// store the pixel data
			pixelData = new byte[bitmapDefinition.Stride * bitmapDefinition.Height];
			Marshal.Copy(bitmapDefinition.Scan0, pixelData, 0, bitmapDefinition.Stride * bitmapDefinition.Height);

			// store bitmap specs
			if ((bitmapDefinition.PixelFormat == PixelFormat.Format32bppArgb) ||
				(bitmapDefinition.PixelFormat == PixelFormat.Format32bppPArgb) ||
				(bitmapDefinition.PixelFormat == PixelFormat.Format32bppRgb))
			{
				pixelNumChannels = 4;
				pixelAlphaChannel = 3;
			}
			else if (bitmapDefinition.PixelFormat == PixelFormat.Format24bppRgb)
			{
				pixelNumChannels = 3;
				pixelAlphaChannel = 0;
			}
			else if ((bitmapDefinition.PixelFormat == PixelFormat.Alpha) ||
				(bitmapDefinition.PixelFormat == PixelFormat.Indexed))
			{
				pixelNumChannels = 1;
				pixelAlphaChannel = 0;
			}
			else
			{
				pixelNumChannels = 1;
				pixelAlphaChannel = 0;
			}
			pixelStride = bitmapDefinition.Stride;
			// Stride is the row length in bytes, including padding: 3 channels at width 10 give 30
			// bytes, and a stride of 32 leaves 2 padding bytes per row.
			pixelPadding = bitmapDefinition.Stride - (bitmapDefinition.Width * pixelNumChannels);

			// swap red and blue if we need to (only pixels of three or four bytes have them)
			if (taskByteOrder && (pixelNumChannels >= 3))
			{
				byte hold;
				int pixelChannel = 0;
				int numPixels = bitmapDefinition.Width * bitmapDefinition.Height;
				int widthCount = 0;
				for (int loop=0;loop<numPixels;loop++)
				{
					hold = pixelData[pixelChannel];
					pixelData[pixelChannel] = pixelData[pixelChannel + 2];
					pixelData[pixelChannel + 2] = hold;
					pixelChannel += pixelNumChannels;
					widthCount++;
					if (widthCount == bitmapDefinition.Width)
					{
						widthCount = 0;
						pixelChannel += pixelPadding;
					}
				}
			}

			// unlock
			platformBitmap.UnlockBits(bitmapDefinition);
			bitmapDefinition = null;
			
			// dispose the system bitmap space
			if (taskDisposeOriginal)
			{
				// Once the pixels are copied into pixelData the GDI+ bitmap is no longer needed,
				// so dropping it is allowed here.
				platformBitmap.Dispose();
				platformBitmap = null;
			}
			
			// bitmap is obtainable
			currentState = bitmapState.obtainable;
		}

		// dispose the bitmap from memory
		public void dispose()
		{
			if (platformBitmap != null)
			{
				platformBitmap.Dispose();
				platformBitmap = null;
			}
		}

		// get the state of the file
		public bitmapState getState()
		{
			return currentState;
		}

		// load a bitmap into the system -- engine thread task waits on the state to be ready
		// before it makes it obtainable
		public void loadFromFile
		(
			string path,
			string file
		)
		{
			// don't do repeats
			if ((platformBitmap != null) || (currentState != myBitmap.bitmapState.empty))
				return;

			// the file is being loaded
			currentState = myBitmap.bitmapState.loading;

			// set the path and file
			filePath = path;
			fileName = file;

			// start a new task
			mySystem.beginTaskInNewThread(taskLoad);
		}

		// save a bitmap to the filesystem
		public void saveToFile
		(
			string fileName
		)
		{
			platformBitmap.Save(fileName);
			return;
		}

		// convert the specs (size mainly)
		public bool convertSpecs
		(
			int maxSize,
			bool powerOfTwo,
			bool premultiply
		)
		{
			// nothing to convert
			if (platformBitmap == null)
				return false;

			int useWidth = specWidth;
			int useHeight = specHeight;

			// make sure the texture is an approved size (power of two, and not too big for the system)
			if (powerOfTwo)
			{
				// Each side is rounded up to the next power of two, with a minimum of 64 and a cap
				// of 16384. For example, 300 becomes 512 and 20 becomes 64.
				if (useWidth <= 64) useWidth = 64; else
				if (useWidth <= 128) useWidth = 128; else
				if (useWidth <= 256) useWidth = 256; else
				if (useWidth <= 512) useWidth = 512; else
				if (useWidth <= 1024) useWidth = 1024; else
				if (useWidth <= 2048) useWidth = 2048; else
				if (useWidth <= 4096) useWidth = 4096; else
				if (useWidth <= 8192) useWidth = 8192; else
				if (useWidth <= 16384) useWidth = 16384; else
					useWidth = 16384;
				if (useHeight <= 64) useHeight = 64; else
				if (useHeight <= 128) useHeight = 128; else
				if (useHeight <= 256) useHeight = 256; else
				if (useHeight <= 512) useHeight = 512; else
				if (useHeight <= 1024) useHeight = 1024; else
				if (useHeight <= 2048) useHeight = 2048; else
				if (useHeight <= 4096) useHeight = 4096; else
				if (useHeight <= 8192) useHeight = 8192; else
				if (useHeight <= 16384) useHeight = 16384; else
					useHeight = 16384;
			}
			// maxSize is applied after rounding and can make the result a size that is not a power
			// of two.
			if (useWidth > maxSize) useWidth = maxSize;
			if (useHeight > maxSize) useHeight = maxSize;

			Graphics Canvas;
			Bitmap tempBitmap;

			// Non-premultiplied 32-bit images are always redrawn, even at the same size, so the
			// result is in premultiplied format.
			if (platformBitmap.PixelFormat == PixelFormat.Format32bppArgb)
			{
				// for 32 bit images, just ensure they are premultiplied;
				// sizing simply means cutting off the unnecessary part because it's unclear what
				// resampling would do to the alpha channel
				tempBitmap = new Bitmap(useWidth, useHeight, PixelFormat.Format32bppPArgb);
				if (tempBitmap == null)
					return false;

				// always make sure it's the top left (size will be same or smaller)
				Canvas = Graphics.FromImage(tempBitmap);
				// DrawImage with a destination rectangle scales the source to fit that rectangle.
				Canvas.DrawImage(platformBitmap, new Rectangle(0, 0, useWidth, useHeight));
				Canvas.Dispose();

				platformBitmap.Dispose();
				platformBitmap = tempBitmap;
			}
			else
			{
				// for all other images, we can resample anything not the right size, becuase any
				// possibly discarded data will be in alpha channel in the training area
				if ((useWidth != platformBitmap.Width) || (useHeight != platformBitmap.Height))
				{
					// create new resized bitmap
					tempBitmap = new Bitmap(useWidth, useHeight, platformBitmap.PixelFormat);
					if (tempBitmap == null)
						return false;

					// render the old image onto the new one
					Canvas = Graphics.FromImage(tempBitmap);

					// if we are throwing away the alpha channel, draw a white background first
					if (platformBitmap.PixelFormat == PixelFormat.Format24bppRgb)
					{
						// SourceCopy writes the white fill straight into the new bitmap.
						// Compositing returns to SourceOver before the image is drawn.
						Canvas.CompositingMode = CompositingMode.SourceCopy;
						using (SolidBrush white = new SolidBrush(Color.FromArgb(255, 255, 255, 255)))
							Canvas.FillRectangle(white, 0, 0, useWidth, useHeight);
						Canvas.CompositingMode = CompositingMode.SourceOver;
					}

					Canvas.DrawImage(platformBitmap, new Rectangle(0, 0, useWidth, useHeight));
					Canvas.Dispose();

					platformBitmap.Dispose();
					platformBitmap = tempBitmap;
				}
			}

			// set new specifications for the canvas
			specWidth = platformBitmap.Width;
			specHeight = platformBitmap.Height;
			if ((platformBitmap.PixelFormat == PixelFormat.Format32bppPArgb) ||
				(platformBitmap.PixelFormat == PixelFormat.Format32bppArgb))
			{
				specHasAlpha = true;
				if (platformBitmap.PixelFormat == PixelFormat.Format32bppPArgb)
					specPremultiplied = true;
				else
					specPremultiplied = false;
			}
			else
			{
				specHasAlpha = false;
				specPremultiplied = true;
			}

			// done
			return true;
		}

		// make obtainable (engine thread task waits on the state to be ready)
		public void makeObtainable
		(
			bool textureByteOrder,
			bool disposeOriginal,
			int maxSize,
			bool powerOfTwo,
			bool premultiply
		)
		{
			// don't do repeats
			if ((platformBitmap == null) || (currentState != myBitmap.bitmapState.ready))
				return;

			// if the bitmap is already set up, don't bother
			if (pixelData != null)
			{
				currentState = myBitmap.bitmapState.obtainable;
				return;
			}

			// this bitmap is being readied
			currentState = myBitmap.bitmapState.obtaining;

			// set variables
			taskByteOrder = textureByteOrder;
			taskDisposeOriginal = disposeOriginal;
			taskMaxSize = maxSize;
			taskPowerOfTwo = powerOfTwo;
			taskPremultiply = premultiply;

			// start a new task
			mySystem.beginTaskInNewThread(taskMakeObtainable);
		}
	}

}
