/*
 * Pins the wrapping arithmetic of specs and the range of mainSmartRandom using plain values. There
 * is no fixture, so these tests need no window. The values show a field seam at ±140 with period
 * 280, and a universe seam at ±28000 with period 56000.
 */
using app.core;
using Xunit;

namespace game.tests
{
	public class specsTests
	{
		[Fact]
		public void wrapLocationFoldsAcrossTheFieldSeam()
		{
			Assert.Equal(140f, specs.wrapLocation(140f));
			// 141 − 280 = −139, while 140 stays as it is, so the bound is inclusive.
			Assert.Equal(-139f, specs.wrapLocation(141f));
			Assert.Equal(139f, specs.wrapLocation(-141f));
			// the copy nearer the target across the seam
			Assert.Equal(150f, specs.wrapLocation(-130f, 130f));
			Assert.Equal(-150f, specs.wrapLocation(130f, -130f));
			Assert.Equal(10f, specs.wrapLocation(10f, 20f));
		}

		[Fact]
		public void wrapUniverseFoldsAtTheUniverseRadius()
		{
			Assert.Equal(-27999f, specs.wrapUniverse(28001f));
			Assert.Equal(28000f, specs.wrapUniverse(28000f));
			Assert.Equal(28100f, specs.wrapUniverse(-27900f, 27900f));
		}

		[Fact]
		public void adjustUniverseOffsetFollowsTheCameraWrap()
		{
			// A camera moving from 140 to −139 crossed the seam, so the offset changes by −280.
			// The opposite crossing adds 280, and a move with no crossing leaves 5 unchanged.
			Assert.Equal(-280f, specs.adjustUniverseOffset(0f, 140f, -139f));
			Assert.Equal(280f, specs.adjustUniverseOffset(0f, -140f, 139f));
			Assert.Equal(5f, specs.adjustUniverseOffset(5f, 10f, 10f));
			// the offset itself wraps at the universe radius
			Assert.Equal(27720f - 56000f + 280f, specs.adjustUniverseOffset(27720f, -140f, 139f));
		}

		[Fact]
		public void mainSmartRandomStaysWithinMinAndMax()
		{
			for (int i = 0; i < 2000; i++)
			{
				int value = appEntry.mainSmartRandom(1, 6);
				// Both ends are inclusive, and 2000 draws are taken.
				Assert.InRange(value, 1, 6);
			}
		}
	}
}
