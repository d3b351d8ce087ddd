/*
 * Exercises appAudio's sound effects and a separate mySound, reaching their private player lists
 * through gameFixture.get. Tests that go through appAudio run inside fixture.run. Each passes
 * playSound a time at its own offset past fixture.now, because playSound holds back repeats of an
 * effect within its interval. Most tests stop what they start, since appAudio's state is static
 * and shared by every test in the collection.
 */
using System;
using app.core;
using tools.platform;
using Xunit;

namespace game.tests
{
	// The game's own appAudio, with the silent sound files that gameFixture writes.
	[Collection("game")]
	public class soundTests
	{
		private gameFixture fixture;

		public soundTests(gameFixture fixture)
		{
			this.fixture = fixture;
		}

		static mySound sound(appAudio.soundEffect which)
		{
			// Indexes appAudio's private playerList by the effect's enum value, so the list order
			// must follow soundEffect.
			return ((mySound[])gameFixture.get(typeof(appAudio), "playerList"))[(int)which];
		}

		static WMPLib.WindowsMediaPlayer firstPlayer(mySound theSound)
		{
			// Takes the first entry of the mySound's own playerList and returns the
			// WindowsMediaPlayer it holds.
			object one = ((Array)gameFixture.get(theSound, "playerList")).GetValue(0);
			return (WMPLib.WindowsMediaPlayer)gameFixture.get(one, "thePlayer");
		}

		[Fact]
		public void aSoundPlaysUntilStopped()
		{
			fixture.run(() =>
			{
				appAudio.playSound(appAudio.soundEffect.getReady, 1.0f, fixture.now);
				Assert.True(sound(appAudio.soundEffect.getReady).isPlaying());
				appAudio.stopSound(appAudio.soundEffect.getReady);
				Assert.False(sound(appAudio.soundEffect.getReady).isPlaying());
			});
		}

		[Fact]
		public void aSoundPlayedAgainWithinItsRepeatIntervalDoesNotRestart()
		{
			fixture.run(() =>
			{
				// click may repeat after 4 steps of 1/60 s
				double t = fixture.now + 10.0;
				appAudio.playSound(appAudio.soundEffect.click, 1.0f, t);
				appAudio.stopSound(appAudio.soundEffect.click);
				// Trace: the first play is at t. At t + 2/60 only 2 of the 4 steps have passed, so
				// the call is ignored and the sound stays stopped. At t + 5/60 it plays again.
				appAudio.playSound(appAudio.soundEffect.click, 1.0f, t + 2.0 / 60.0);
				Assert.False(sound(appAudio.soundEffect.click).isPlaying());
				appAudio.playSound(appAudio.soundEffect.click, 1.0f, t + 5.0 / 60.0);
				Assert.True(sound(appAudio.soundEffect.click).isPlaying());
				appAudio.stopSound(appAudio.soundEffect.click);
			});
		}

		[Fact]
		public void aNewFilePlaysWithItsOwnLength()
		{
			// Builds and disposes its own mySound and does not touch appAudio, so it runs outside
			// fixture.run.
			mySound theSound = new mySound("sounds", "click.wav", 1, 0);
			theSound.play(1.0f);
			// the stand-in decodes nothing, so each file's length is set as the player would read it
			firstPlayer(theSound).currentMedia.duration = 2.5;
			// timeTotal counts 1/60 s steps: 2.5 s × 60 = 150, and later 1.0 s × 60 = 60.
			Assert.Equal(150, theSound.timeTotal());
			// After setNewFile, the next play must load the new file into the first player, which
			// the URL check shows.
			theSound.setNewFile("sounds", "laser.wav");
			theSound.play(1.0f);
			Assert.EndsWith("laser.wav", firstPlayer(theSound).URL);
			firstPlayer(theSound).currentMedia.duration = 1.0;
			Assert.Equal(60, theSound.timeTotal());
			theSound.dispose();
		}

		[Fact]
		public void aMissingFileLeavesTheSoundNotPlaying()
		{
			// the player's error arrives through the window's message loop, before the next call
			fixture.run(() => appAudio.playSound(appAudio.soundEffect.shipDie, 1.0f, fixture.now + 20.0));
			fixture.run(() =>
			{
				Assert.False(sound(appAudio.soundEffect.shipDie).isPlaying());
				// Stopping, setting a volume and playing again on the failed effect must not
				// throw, and the effect stays not playing.
				appAudio.stopSound(appAudio.soundEffect.shipDie);
				appAudio.setVolume(appAudio.soundEffect.shipDie, 0.5f);
				appAudio.playSound(appAudio.soundEffect.shipDie, 1.0f, fixture.now + 30.0);
				Assert.False(sound(appAudio.soundEffect.shipDie).isPlaying());
			});
		}

		[Fact]
		public void theAsteroidBumpStopsAndTakesAVolumeBeforeAnyBumpHasPlayed()
		{
			fixture.run(() =>
			{
				// no variant picked yet, as classInit leaves it
				gameFixture.set(typeof(appAudio), "prevAsteroidBump1", -1);
				// With no bump variant chosen, setVolume and stopSound on asteroidBump must still
				// work.
				appAudio.setVolume(appAudio.soundEffect.asteroidBump, 0.5f);
				appAudio.stopSound(appAudio.soundEffect.asteroidBump);
				Assert.False(sound(appAudio.soundEffect.asteroidBump).isPlaying());
			});
		}

		[Fact]
		public void loopingSoundsSetThePlayersLoopMode()
		{
			fixture.run(() =>
			{
				// Both loops play at volume 0; only the player's loop setting is checked.
				appAudio.playSound(appAudio.soundEffect.thrustLoop, 0.0f, fixture.now + 40.0);
				appAudio.playSound(appAudio.soundEffect.ufoLoop, 0.0f, fixture.now + 40.0);
				Assert.True(firstPlayer(sound(appAudio.soundEffect.thrustLoop)).settings.loop);
				Assert.True(firstPlayer(sound(appAudio.soundEffect.ufoLoop)).settings.loop);
				appAudio.stopSound(appAudio.soundEffect.thrustLoop);
				appAudio.stopSound(appAudio.soundEffect.ufoLoop);
			});
		}

		[Fact]
		public void mutedAudioPlaysNothing()
		{
			fixture.run(() =>
			{
				appAudio.audioMuted = true;
				try
				{
					appAudio.playSound(appAudio.soundEffect.getReady, 1.0f, fixture.now + 50.0);
					Assert.False(sound(appAudio.soundEffect.getReady).isPlaying());
				}
				finally
				{
					appAudio.audioMuted = false;
				}
			});
		}
	}
}
