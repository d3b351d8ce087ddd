using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using app.core;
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
			foreach (mySound sound in (mySound[])member(typeof(appAudio), "playerList").GetValue(null))
			{
				string fileName = (string)member(typeof(mySound), "fullPathName").GetValue(sound);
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
				((System.Windows.Forms.Timer)member(typeof(Form1), "frameTimer").GetValue(form)).Stop();
				now = 1000;
			});
		}

		public static FieldInfo member(Type type, string name)
		{
			return type.GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance);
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
			get { return (asteroids)member(typeof(appEntry), "gameInstance").GetValue(null); }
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
