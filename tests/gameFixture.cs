using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using app.core;
using app.ui;
using platform.launch;
using tools.platform;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace game.tests
{
	/// <summary>
	/// Starts the program's own window, Form1, on a thread of its own under Xvfb, the way
	/// Program.Main does, and waits for the title screen. The frame timer is then stopped so
	/// that tests step frames at a fixed 60 per second; every call runs on the window's thread,
	/// where its GL context is current.
	/// </summary>
	public class gameFixture : IDisposable
	{
		internal Form1 form;
		public const string soundFolder = "source-data/sounds";
		public double now;
		internal asteroids.gameStates firstState;
		private Thread windowThread;

		public gameFixture()
		{
			File.Delete(Form1.prefsFileName);
			// The stand-in player only looks for a sound's file, so every sound but ship-die gets
			// an empty one before the game first plays it; ship-die stays missing.
			appAudio.classInit();
			Directory.CreateDirectory(soundFolder);
			foreach (mySound sound in (mySound[])get(typeof(appAudio), "playerList"))
			{
				string fileName = (string)get(sound, "fullPathName");
				if (!fileName.EndsWith("ship-die.wav"))
					File.WriteAllBytes(fileName, new byte[0]);
			}
			windowThread = new Thread(() =>
			{
				form = new Form1();
				Application.Run(form);
			});
			windowThread.SetApartmentState(ApartmentState.STA);
			windowThread.Start();
			DateTime limit = DateTime.Now.AddSeconds(120);
			while (!(form != null && form.IsHandleCreated && run(() => appEntry.mainIsDoneStartup())))
			{
				Assert.True(DateTime.Now < limit, "the title screen did not come");
				Thread.Sleep(100);
			}
			firstState = game.gameState;
			run(() =>
			{
				((System.Windows.Forms.Timer)get(form, "frameTimer")).Stop();
				now = 1000;
			});
		}

		public static FieldInfo member(Type type, string name)
		{
			return type.GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance);
		}

		/// <summary>A field of owner, or a static one when owner is a Type.</summary>
		public static object get(object owner, string name)
		{
			return owner is Type ? member((Type)owner, name).GetValue(null) : member(owner.GetType(), name).GetValue(owner);
		}

		public static void set(object owner, string name, object value)
		{
			if (owner is Type)
				member((Type)owner, name).SetValue(null, value);
			else
				member(owner.GetType(), name).SetValue(owner, value);
		}

		public T run<T>(Func<T> work)
		{
			return (T)form.Invoke(work);
		}

		public void run(Action work)
		{
			form.Invoke(work);
		}

		internal asteroids game
		{
			get { return (asteroids)get(typeof(appEntry), "gameInstance"); }
		}

		internal static asteroids helpInstance
		{
			get { return (asteroids)get(typeof(asteroids), "helpInstance"); }
		}

		/// <summary>Draws count frames, a sixtieth of a second apart.</summary>
		public void frames(int count)
		{
			run(() =>
			{
				for (int i = 0; i < count; i++)
				{
					now += 1.0 / 60.0;
					appEntry.mainDrawScreen(now);
				}
			});
		}

		/// <summary>A key as Form1 sends it: one that types no character through its code, others as their character.</summary>
		public void key(Keys key, char typed = '\0')
		{
			run(() =>
			{
				int code = Form1.keyCodeFor(key);
				if (code != 0)
					appEntry.mainKeyDown(code, (char)code, false);
				else
					appEntry.mainKeyDown(typed, typed, false);
			});
			frames(1);
		}

		// Window pixels (y down) of a point given in an instance's 2D UI space, as its UI camera maps it.
		internal static int[] uiPoint(asteroids instance, float x, float y)
		{
			float[] bounds = (float[])get(instance, "gameBounds");
			float left = (float)get(instance, "nearPlaneL"), right = (float)get(instance, "nearPlaneR");
			float bottom = (float)get(instance, "nearPlaneB"), top = (float)get(instance, "nearPlaneT");
			return new int[] { (int)(bounds[0] + (x - left) / (right - left) * bounds[2]), (int)(bounds[3] - (y - bottom) / (top - bottom) * bounds[3]) };
		}

		// A press and a release at window pixels as Form1 sends them, each read by the game on the next frame.
		internal void press(int x, int y, int clicks = 1, appEntry.mouseButton button = appEntry.mouseButton.left)
		{
			run(() => appEntry.mainClickDown(button, x, y, clicks, false));
			frames(1);
		}

		internal void release(int x, int y, int clicks = 1, appEntry.mouseButton button = appEntry.mouseButton.left)
		{
			run(() => appEntry.mainClickUp(button, x, y, clicks, false));
			frames(1);
		}

		internal void click(int x, int y, int clicks = 1, appEntry.mouseButton button = appEntry.mouseButton.left)
		{
			press(x, y, clicks, button);
			release(x, y, clicks, button);
		}

		// Presses one of an instance's on-screen controls at its place.
		internal void pressControl(asteroids instance, int index)
		{
			control theControl = ((control[])get(instance, "controlList"))[index];
			Assert.True(theControl.visible);
			int[] point = uiPoint(instance, theControl.locX, theControl.locY);
			click(point[0], point[1]);
		}

		// The help pages come the first time a stage starts: next, next, then the checkmark closes them.
		public void closeHelp()
		{
			for (int ii = 0; ii < 3 && (bool)get(game, "helpIsActive"); ii++)
				pressControl(helpInstance, 1);
			Assert.False((bool)get(game, "helpIsActive"));
		}

		public void toTitle()
		{
			closeHelp();
			if ((bool)get(game, "cockpitView"))
				key(Keys.Oemtilde, '`');
			key(Keys.Escape);
			if (game.gameState != asteroids.gameStates.titleScreen)
				key(Keys.Escape);
		}

		// Title, stage select, start; the first time, the help pages are closed. Leaves "Get Ready".
		public void startStage()
		{
			toTitle();
			key(Keys.Enter);
			key(Keys.Enter);
			closeHelp();
		}

		public void Dispose()
		{
			run(() => form.Close());
			windowThread.Join(10000);
			Directory.Delete(soundFolder, true);
			if (Directory.GetFileSystemEntries("source-data").Length == 0)
				Directory.Delete("source-data");
		}
	}

	[CollectionDefinition("game")]
	public class gameCollection : ICollectionFixture<gameFixture>
	{
	}
}
