/*
 * Drives the shared running game to test features beyond basic play: the mouse tracking modes, the
 * sample model's turn, scale and placement, the mute control, full-screen toggling and its saved
 * preference, and ctrl+q. Most tests act through the fixture on the one game and undo what they
 * change in finally blocks or by toggling back. Real window input goes through the xdotool
 * command, which finds the game's window by its title. The last test instead starts game.exe as a
 * process of its own.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using app.core;
using platform.launch;
using rendering.model;
using tools.platform;
using Xunit;
using static game.tests.gameFixture;

namespace game.tests
{
	/// <summary>
	/// The "game" collection makes these tests share one gameFixture and run one after another, so
	/// state a test leaves behind is seen by the next.
	/// </summary>
	[Collection("game")]
	public class extrasTests
	{
		private gameFixture fixture;

		public extrasTests(gameFixture fixture)
		{
			this.fixture = fixture;
		}

		/// <summary>Title, stage select, a new stage and past "Get Ready".</summary>
		private void startStage()
		{
			fixture.startStage();
			// Up to 20 rounds of 30 frames gives the game at most 600 frames to get past "Get
			// Ready" before the assertion fails.
			for (int i = 0; i < 20 && fixture.game.gameState != asteroids.gameStates.playing; i++)
				fixture.frames(30);
			Assert.Equal(asteroids.gameStates.playing, fixture.game.gameState);
		}

		// removes folder, then each folder above it up to source-data that is left empty
		private static void removeFolders(string folder)
		{
			Directory.Delete(folder, true);
			// For a relative path, GetDirectoryName ends at "" after the first segment, which
			// stops the loop. For "source-data/samples/Ornithopter" it checks
			// "source-data/samples" and then "source-data", deleting each only when it is empty.
			for (folder = Path.GetDirectoryName(folder); folder != ""; folder = Path.GetDirectoryName(folder))
				if (Directory.GetFileSystemEntries(folder).Length == 0)
					Directory.Delete(folder);
		}

		// steps frames until the window has handed the game the X events sent
		private void untilStatus(item ship, item.itemStatus status)
		{
			// Up to 100 tries, with a 20 ms sleep before each frame, gives the X events about two
			// seconds to arrive and change the ship's status.
			for (int i = 0; i < 100 && ship.status != status; i++)
			{
				Thread.Sleep(20);
				fixture.frames(1);
			}
			Assert.Equal(status, ship.status);
		}

		[Fact]
		public void mouseExtrasSwitchTrackingAndTurnScaleAndMoveTheSample()
		{
			startStage();
			item ship = ((item[])get(fixture.game, "itemList"))[(int)get(fixture.game, "shipIndex")];
			fixture.key(Keys.Back);
			// real X buttons on the window: a right click while the left is held
			string window = gameWindows().Single();
			// --sync waits until the pointer is at 700,300 inside the game window before the left
			// button goes down, so the press lands on the window.
			xdotool("mousemove --window " + window + " --sync 700 300 mousedown 1");
			untilStatus(ship, item.itemStatus.trackingMove);
			// A right click while the left button is held switches trackingMove to trackingFire,
			// and a second click switches it back; only releasing the left button ends tracking.
			xdotool("mousedown 3 mouseup 3");
			untilStatus(ship, item.itemStatus.trackingFire);
			xdotool("mousedown 3 mouseup 3");
			untilStatus(ship, item.itemStatus.trackingMove);
			xdotool("mouseup 1");
			untilStatus(ship, item.itemStatus.none);

			string folder = "source-data/samples/Ornithopter";
			Directory.CreateDirectory(folder);
			// A single triangle is enough for the sample to load from this folder under the
			// working directory's source-data.
			File.WriteAllText(Path.Combine(folder, "ornithopter.obj"), "v 0 0 0\nv 1 0 0\nv 0 1 0\nf 1 2 3\n");
			try
			{
				fixture.run(() => asteroids.setSampleModel(1));
				mdlModel sample = (mdlModel)get(typeof(asteroids), "sampleModel");
				// The sample does not reach readyToRender at once, so frames are stepped, at most
				// 100 with 20 ms sleeps, until it does.
				for (int i = 0; i < 100 && sample.getState() != mdlModel.modelState.readyToRender; i++)
				{
					Thread.Sleep(20);
					fixture.frames(1);
				}
				Assert.Equal(mdlModel.modelState.readyToRender, sample.getState());

				// right-drag 20 pixels to the right turns it 10 degrees, 400 more wraps 210 to -150
				fixture.press(700, 300, 1, appEntry.mouseButton.right);
				fixture.run(() => appEntry.mainMouseMoved(720, 300));
				fixture.frames(1);
				Assert.Equal(10.0, (double)get(typeof(asteroids), "sampleAngleZ"), 3);
				// At half a degree per pixel, x = 1120 is 420 pixels from the press at 700, so the
				// expected turn is 210 degrees.
				fixture.run(() => appEntry.mainMouseMoved(1120, 300));
				fixture.frames(1);
				Assert.Equal(-150.0, (double)get(typeof(asteroids), "sampleAngleZ"), 3);
				fixture.release(1120, 300, 1, appEntry.mouseButton.right);
				// Releasing the right button ends sample tracking without starting the ship's own
				// tracking, which stays none.
				Assert.False((bool)get(typeof(asteroids), "sampleTracking"));
				Assert.Equal(item.itemStatus.none, ship.status);

				fixture.run(() => appEntry.mainMouseMoved(700, 300));
				// A right double click (click count 2) sets the turn back to exactly zero.
				fixture.click(700, 300, 2, appEntry.mouseButton.right);
				Assert.Equal(0.0, (double)get(typeof(asteroids), "sampleAngleZ"));

				// a notch away from the user enlarges it by 1.1, toward the user shrinks it back
				fixture.run(() => appEntry.mainWheelMoved(-1, 700, 300, false));
				// Four decimal places are compared because a float scaled by 1.1 need not come out
				// exact.
				Assert.Equal(1.1f, (float)get(typeof(asteroids), "sampleScale"), 4);
				fixture.run(() => appEntry.mainWheelMoved(1, 700, 300, false));
				Assert.Equal(1.0f, (float)get(typeof(asteroids), "sampleScale"), 4);

				// The current placement is read first because it depends on earlier tests. One
				// middle press flips it, and a full middle click flips it back.
				bool inUniverse = (bool)get(typeof(asteroids), "sampleInUniverse");
				fixture.run(() => appEntry.mainClickDown(appEntry.mouseButton.middle, 700, 300, 1, false));
				Assert.Equal(!inUniverse, (bool)get(typeof(asteroids), "sampleInUniverse"));
				fixture.click(700, 300, 1, appEntry.mouseButton.middle);
				Assert.Equal(inUniverse, (bool)get(typeof(asteroids), "sampleInUniverse"));
			}
			finally
			{
				// Runs even after a failure. Sample 0 unloads the sample model, the scale goes
				// back to 1 and the temporary folders are removed, so the shared game starts the
				// next test clean.
				fixture.run(() => asteroids.setSampleModel(0));
				set(typeof(asteroids), "sampleScale", 1.0f);
				removeFolders(folder);
			}
		}

		[Fact]
		public void theSoundControlMutesAndUnmutes()
		{
			// The stage-select music player is picked from appAudio's list by its sound-effect
			// index. Enter from the title starts it, so whether it plays shows whether muting took
			// effect.
			mySound music = ((mySound[])get(typeof(appAudio), "playerList"))[(int)appAudio.soundEffect.stageSelect];
			try
			{
				fixture.toTitle();
				fixture.key(Keys.Enter);
				Assert.True(music.isPlaying());

				// Control 2 of the game toggles audioMuted. While muted, reaching stage select
				// again must not start the music.
				fixture.pressControl(fixture.game, 2);
				Assert.True(appAudio.audioMuted);
				Assert.False(music.isPlaying());
				fixture.toTitle();
				fixture.key(Keys.Enter);
				Assert.False(music.isPlaying());

				fixture.pressControl(fixture.game, 2);
				Assert.False(appAudio.audioMuted);
				fixture.toTitle();
				fixture.key(Keys.Enter);
				Assert.True(music.isPlaying());
			}
			finally
			{
				// Unmutes and stops the music directly, so a failure midway still leaves the
				// shared game with sound on and the player stopped.
				appAudio.audioMuted = false;
				music.stop();
			}
		}

		[Fact]
		public void fullScreenTogglesAndIsSaved()
		{
			fixture.run(() => appEntry.mainCommandProcess(specs.commands.toggleFullscreen));
			Assert.True(fixture.form.fsFullScreenOn);
			// mainCommandStatus reports 1 while full screen is on and 0 while it is off, and each
			// toggle writes "full screen" to the preferences at once.
			Assert.Equal(1, fixture.run(() => appEntry.mainCommandStatus(specs.commands.toggleFullscreen)));
			// Each readBoolean default is the opposite of the expected value, so a missing key
			// fails the check instead of passing by chance.
			Assert.True(new myPrefs(Form1.prefsFileName).readBoolean("full screen", false));

			fixture.run(() => appEntry.mainCommandProcess(specs.commands.toggleFullscreen));
			Assert.False(fixture.form.fsFullScreenOn);
			Assert.Equal(0, fixture.run(() => appEntry.mainCommandStatus(specs.commands.toggleFullscreen)));
			Assert.False(new myPrefs(Form1.prefsFileName).readBoolean("full screen", true));
		}

		[Fact]
		public void fullScreenForcedOnOrOffChangesOnlyAnotherState()
		{
			// engineInit forces it on, a launched link forces it off
			Assert.True(fixture.run(() => mySystem.procFullScreen(2)));
			// Passing 2 a second time still yields true, and passing 1 twice yields false, so
			// forcing a state that is already forced leaves it unchanged.
			Assert.True(fixture.run(() => mySystem.procFullScreen(2)));
			Assert.False(fixture.run(() => mySystem.procFullScreen(1)));
			Assert.False(fixture.run(() => mySystem.procFullScreen(1)));
		}

		// The program as a user runs it: game.exe in a folder of its own, keys sent by xdotool.

		private static string xdotool(string arguments)
		{
			// Standard output is read to its end before WaitForExit, so a full pipe cannot stall
			// the tool.
			using (Process tool = Process.Start(new ProcessStartInfo("xdotool", arguments) { UseShellExecute = false, RedirectStandardOutput = true }))
			{
				string output = tool.StandardOutput.ReadToEnd();
				tool.WaitForExit();
				return output;
			}
		}

		private static string[] gameWindows()
		{
			// Window ids come back one per line. Empty entries are dropped, so when no window
			// matches the array is empty.
			return xdotool("search --onlyvisible --name \"NEO Wars\"").Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
		}

		/// <summary>Starts game.exe in folder, sends each key to its window in turn and waits for it to end.</summary>
		private static int runGame(string folder, params string[] keys)
		{
			// The windows already open are noted first, so the game's window is the one that is
			// new.
			string[] before = gameWindows();
			// The game runs under mono from the test's output folder, but with the temporary
			// folder as its working directory, so its preferences file is read and written there.
			ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "game.exe") + "\"") { UseShellExecute = false, WorkingDirectory = folder };
			Process game = Process.Start(start);
			try
			{
				string window = null;
				DateTime limit = DateTime.Now.AddSeconds(15);
				// Polls every 100 ms, for up to 15 seconds, for a window that was not in before.
				while ((window = gameWindows().Except(before).FirstOrDefault()) == null)
				{
					Assert.True(DateTime.Now < limit, "the game's window did not come");
					Thread.Sleep(100);
				}
				foreach (string key in keys)
				{
					// Each key is sent after a synced focus on the window, with 300 ms between
					// keys for the game to act on it.
					xdotool("windowfocus --sync " + window + " key " + key);
					Thread.Sleep(300);
				}
				// The game must exit within 10 seconds after the last key. The finally kills it if
				// it is still running.
				Assert.True(game.WaitForExit(10000), "the game did not end");
				return game.ExitCode;
			}
			finally
			{
				if (!game.HasExited)
					game.Kill();
				game.Dispose();
			}
		}

		[Fact]
		public void ctrlQQuitsAndPreferencesAndFullScreenLastIntoTheNextStart()
		{
			// A random temp folder keeps this run's preferences apart from those of the shared
			// game.
			string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
			string prefsFile = Path.Combine(folder, Form1.prefsFileName);
			try
			{
				// help-shown is written before the first start so the later check shows the game
				// keeps a key it did not change.
				File.WriteAllText(prefsFile, "help-shown=True\n");
				Assert.Equal(0, runGame(folder, "F11", "ctrl+q"));
				Assert.True(new myPrefs(prefsFile).readBoolean("full screen", false));
				Assert.True(new myPrefs(prefsFile).readBoolean("help-shown", false));

				// the second start comes up full screen, so F11 now turns it off
				Assert.Equal(0, runGame(folder, "F11", "ctrl+q"));
				Assert.False(new myPrefs(prefsFile).readBoolean("full screen", true));
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}
	}
}
