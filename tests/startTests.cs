/*
 * Checks that start-up lands on the title screen and that Form1 maps keys to the game's codes. It
 * also checks that Escape and Enter move between game states, and that myPrefs values survive a
 * write, flush and reread. The start and key tests use gameFixture's shared window and game. The
 * prefs test uses only a temporary file.
 */
using System.IO;
using System.Windows.Forms;
using app.core;
using platform.launch;
using tools.platform;
using Xunit;

namespace game.tests
{
	[Collection("game")]
	public class startTests
	{
		private gameFixture fixture;

		public startTests(gameFixture fixture)
		{
			this.fixture = fixture;
		}

		[Fact]
		public void theWindowStartsOnTheTitleScreen()
		{
			Assert.True(fixture.run(() => appEntry.mainIsDoneStartup()));
			Assert.Equal(asteroids.gameStates.titleScreen, fixture.firstState);
		}

		[Fact]
		public void keysReachTheGameInItsCodes()
		{
			// Control keys map to their ASCII control codes, arrows map to 28–31, and a letter key
			// gives 0.
			Assert.Equal(13, Form1.keyCodeFor(Keys.Enter));
			Assert.Equal(27, Form1.keyCodeFor(Keys.Escape));
			Assert.Equal(9, Form1.keyCodeFor(Keys.Tab));
			Assert.Equal(8, Form1.keyCodeFor(Keys.Back));
			Assert.Equal(127, Form1.keyCodeFor(Keys.Delete));
			Assert.Equal(new[] { 28, 29, 30, 31 }, new[] { Form1.keyCodeFor(Keys.Left), Form1.keyCodeFor(Keys.Right), Form1.keyCodeFor(Keys.Up), Form1.keyCodeFor(Keys.Down) });
			Assert.Equal(0, Form1.keyCodeFor(Keys.A));

			// Escape twice on the title screen must leave it there. Enter then goes to stage
			// select, and Escape comes back.
			fixture.key(Keys.Escape);
			fixture.key(Keys.Escape);
			Assert.Equal(asteroids.gameStates.titleScreen, fixture.game.gameState);
			fixture.key(Keys.Enter);
			Assert.Equal(asteroids.gameStates.stageSelect, fixture.game.gameState);
			fixture.key(Keys.Escape);
			Assert.Equal(asteroids.gameStates.titleScreen, fixture.game.gameState);
		}

		[Fact]
		public void prefsWrittenAndFlushedAreReadBack()
		{
			// GetTempFileName creates an empty file, so the first myPrefs starts from nothing.
			string fileName = Path.GetTempFileName();
			myPrefs prefs = new myPrefs(fileName);
			prefs.writeBoolean("full screen", true);
			prefs.writeInt32("ltime", 1234);
			prefs.flush();

			myPrefs again = new myPrefs(fileName);
			Assert.True(again.readBoolean("full screen", false));
			Assert.Equal(1234, again.readInt32("ltime", -1));
			// Keys never written return the default that is passed in.
			Assert.False(again.readBoolean("help-shown", false));
			Assert.Equal(-1, again.readInt32("absent", -1));
			File.Delete(fileName);

			// a file that can't be written, here a folder of its name, keeps the values for this run
			Directory.CreateDirectory(fileName);
			myPrefs unwritable = new myPrefs(fileName);
			unwritable.writeBoolean("help-shown", true);
			unwritable.flush();
			// Writing to the folder's path cannot succeed, yet this same instance still reads the
			// value back.
			Assert.True(unwritable.readBoolean("help-shown", false));
			Directory.Delete(fileName);
		}
	}
}
