using System;
using System.IO;
using System.Reflection;
using app.core;
using tools.platform;
using Xunit;

namespace game.tests
{
	public class soundTests : IDisposable
	{
		// the stand-in player only checks that the file exists, so empty files will do
		static readonly string[] files = { "click.wav", "get-ready.mp3", "thrust-loop.wav", "ufo-loop.wav" };
		const string dir = "source-data/sounds";

		public soundTests()
		{
			Directory.CreateDirectory(dir);
			foreach (string name in files) File.WriteAllBytes(Path.Combine(dir, name), new byte[0]);
			appAudio.classInit();
		}

		public void Dispose()
		{
			foreach (string name in files) File.Delete(Path.Combine(dir, name));
			foreach (string folder in new[] { dir, "source-data" })
				if (Directory.GetFileSystemEntries(folder).Length == 0) Directory.Delete(folder);
		}

		static mySound sound(appAudio.soundEffect which)
		{
			var list = (mySound[])typeof(appAudio).GetField("playerList", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
			return list[(int)which];
		}

		static WMPLib.WindowsMediaPlayer firstPlayer(mySound theSound)
		{
			var list = (Array)typeof(mySound).GetField("playerList", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(theSound);
			object one = list.GetValue(0);
			return (WMPLib.WindowsMediaPlayer)one.GetType().GetField("thePlayer").GetValue(one);
		}

		[Fact]
		public void aSoundPlaysUntilStopped()
		{
			appAudio.playSound(appAudio.soundEffect.getReady, 1.0f, 1.0);
			Assert.True(sound(appAudio.soundEffect.getReady).isPlaying());
			appAudio.stopSound(appAudio.soundEffect.getReady);
			Assert.False(sound(appAudio.soundEffect.getReady).isPlaying());
		}

		[Fact]
		public void aSoundPlayedAgainWithinItsRepeatIntervalDoesNotRestart()
		{
			// click may repeat after 4 steps of 1/60 s
			appAudio.playSound(appAudio.soundEffect.click, 1.0f, 10.0);
			appAudio.stopSound(appAudio.soundEffect.click);
			appAudio.playSound(appAudio.soundEffect.click, 1.0f, 10.0 + 2.0 / 60.0);
			Assert.False(sound(appAudio.soundEffect.click).isPlaying());
			appAudio.playSound(appAudio.soundEffect.click, 1.0f, 10.0 + 5.0 / 60.0);
			Assert.True(sound(appAudio.soundEffect.click).isPlaying());
		}

		[Fact]
		public void aMissingFileLeavesTheSoundNotPlaying()
		{
			appAudio.playSound(appAudio.soundEffect.shipDie, 1.0f, 1.0);
			Assert.False(sound(appAudio.soundEffect.shipDie).isPlaying());
			appAudio.stopSound(appAudio.soundEffect.shipDie);
			appAudio.setVolume(appAudio.soundEffect.shipDie, 0.5f);
			appAudio.playSound(appAudio.soundEffect.shipDie, 1.0f, 5.0);
			Assert.False(sound(appAudio.soundEffect.shipDie).isPlaying());
		}

		[Fact]
		public void loopingSoundsSetThePlayersLoopMode()
		{
			appAudio.playSound(appAudio.soundEffect.thrustLoop, 0.0f, 1.0);
			appAudio.playSound(appAudio.soundEffect.ufoLoop, 0.0f, 1.0);
			Assert.True(firstPlayer(sound(appAudio.soundEffect.thrustLoop)).settings.loop);
			Assert.True(firstPlayer(sound(appAudio.soundEffect.ufoLoop)).settings.loop);
			appAudio.stopSound(appAudio.soundEffect.thrustLoop);
			appAudio.stopSound(appAudio.soundEffect.ufoLoop);
		}

		[Fact]
		public void mutedAudioPlaysNothing()
		{
			appAudio.audioMuted = true;
			try
			{
				appAudio.playSound(appAudio.soundEffect.getReady, 1.0f, 20.0);
				Assert.False(sound(appAudio.soundEffect.getReady).isPlaying());
			}
			finally
			{
				appAudio.audioMuted = false;
			}
		}
	}
}
