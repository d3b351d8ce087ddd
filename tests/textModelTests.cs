/*
 * Checks textModel's widths and bounds and the rect indices that mdlModel builds. It then renders
 * text into a 64-pixel square view and counts lit pixels to show that changed text and null text
 * draw as expected. Tests that make no GL calls call textModel.classInit and run directly. Only
 * the drawing test uses fixture.run.
 */
using OpenTK.Graphics.OpenGL;
using rendering.core;
using rendering.model;
using Xunit;

namespace game.tests
{
	[Collection("game")]
	public class textModelTests
	{
		private gameFixture fixture;

		public textModelTests(gameFixture fixture)
		{
			this.fixture = fixture;
		}

		[Fact]
		public void widthsGrowWithTheTextAndATwoLineTextIsAsWideAsItsLongestLine()
		{
			textModel.classInit();
			textModel a = new textModel("A", false, false, false);
			textModel ab = new textModel("AB", false, false, false);
			textModel abcd = new textModel("ABCD", false, false, false);
			textModel twoLines = new textModel("AB\r\nABCD", false, false, false);

			Assert.True(a.fullWidth > 0f);
			Assert.True(ab.fullWidth > a.fullWidth);
			Assert.True(abcd.fullWidth > ab.fullWidth);
			// A two-line text is as wide as its longest line, ABCD, and halfWidth is half of
			// fullWidth.
			Assert.Equal(abcd.fullWidth, twoLines.fullWidth);
			Assert.Equal(abcd.fullWidth * 0.5f, twoLines.halfWidth);
		}

		[Fact]
		public void continuousOffsetPlacesTheSecondTextRightAfterTheFirst()
		{
			textModel.classInit();
			mdlModel a = new textModel("A", true, false, false).model;
			mdlModel bc = new textModel("BC", true, false, false).model;
			mdlModel abc = new textModel("ABC", true, false, false).model;
			// The offset is computed on fresh textModels with the same texts as a and bc.
			float offset = textModel.continuousOffset(new textModel("A", true, false, false), new textModel("BC", true, false, false));
			a.calculateBounds();
			bc.calculateBounds();
			abc.calculateBounds();

			// "ABC" placed so that its A lies on the lone A: its C must end where "BC" ends
			float abcOrigin = a.minX - abc.minX;
			Assert.Equal(abc.maxX + abcOrigin, bc.maxX + offset, 4);
		}

		[Fact]
		public void boundsFollowANewTextAfterTheyWereRead()
		{
			textModel.classInit();
			textModel text = new textModel("A", true, false, false);
			text.model.calculateBounds();
			float oneWidth = text.model.maxX - text.model.minX;
			// The longer text must reach the model, so the next calculateBounds covers four
			// glyphs, wider than three single ones.
			text.setText("AAAA");
			text.model.calculateBounds();
			Assert.True(text.model.maxX - text.model.minX > 3 * oneWidth);
		}

		[Fact]
		public void aSecondFlatRectangleInAGroupUsesItsOwnCorners()
		{
			mdlModel model = new mdlModel();
			int group = model.addRect2D(1, 1, 1, -1);
			model.addRect(-1, -1, 1, 1, 0, 0, 1, 1, group, false, false);
			// The first rect uses corners 0–3 and the second uses 4–7. Each rect is the triangles
			// (2,0,3) and (0,2,1), and the second repeats them shifted by 4.
			Assert.Equal(new uint[] { 2, 0, 3, 0, 2, 1, 6, 4, 7, 4, 6, 5 }, model.groupArray[group].indiceArray);
		}

		[Fact]
		public void setTextOnAPreparedModelDrawsTheNewTextAndANullTextDrawsNothing()
		{
			fixture.run(() => {
			renderer renderEngine = startRendering();

			textModel text = new textModel("1", false, false, false);
			text.model.setReadyState();
			Assert.True(renderer.prepareTextForRender(text));
			int onePixels = drawnPixels(renderEngine, text);
			Assert.True(onePixels > 0);

			// setText sends the prepared model back to readyToPrepare, and drawing it through
			// renderText brings it to readyToRender.
			text.setText("1111");
			Assert.Equal(mdlModel.modelState.readyToPrepare, text.model.getState());
			int fourPixels = drawnPixels(renderEngine, text);
			Assert.Equal(mdlModel.modelState.readyToRender, text.model.getState());
			Assert.True(fourPixels > 3 * onePixels);

			// Null text still prepares, but it draws no pixel and has zero width.
			textModel empty = new textModel(null, false, false, false);
			empty.model.setReadyState();
			Assert.True(renderer.prepareTextForRender(empty));
			Assert.Equal(0, drawnPixels(renderEngine, empty));
			Assert.Equal(0f, empty.fullWidth);
			});
		}

		private const int viewSize = 64;

		private static renderer startRendering()
		{
			renderer renderEngine = new renderer(1, 0);
			renderEngine.setViewPort(new float[] { 0, 0, viewSize, viewSize });
			// The orthographic camera spans −3 to 3 in x and y over the 64-pixel viewport.
			renderEngine.activeCamera.matrixOrtho(-3f, 3f, -3f, 3f, -10f, 10f);
			renderEngine.activeCamera.reset(true);
			return renderEngine;
		}

		private static int drawnPixels(renderer renderEngine, textModel text)
		{
			renderEngine.clearScreen(new float[] { 0f, 0f, 0f, 1f });
			renderEngine.renderText(text);
			byte[] pixels = new byte[viewSize * viewSize * 4];
			// Reads the whole viewport as RGBA bytes. A pixel counts as lit when its red byte is
			// above 127, against the black clear colour.
			GL.ReadPixels(0, 0, viewSize, viewSize, PixelFormat.Rgba, PixelType.UnsignedByte, pixels);
			int count = 0;
			for (int i = 0; i < pixels.Length; i += 4)
			{
				if (pixels[i] > 127) count++;
			}
			return count;
		}
	}
}
