/*
 * Plays one sound file through a small ring of WMPLib players so that quick repeats can overlap.
 * Each play call that passes the minimum repeat time moves round-robin to the next player; pause,
 * stop, status, timing and looping calls then act on the player started last. A player loads
 * lazily with auto-start on its first play and loads again after setNewFile marks it changed.
 * Times are integers supplied by the caller; the sound's length is cached in playDuration in 60ths
 * of a second and shared by all players.
 */
using System;

namespace tools.platform
{
    // =================================================
    // mySound -- wrapper around windows media player that can
    // contain multiple objects to improve theworkflow of
    // short sounds that can stack up
    // based on...
    // https://msdn.microsoft.com/en-us/library/dd564085.aspx
    // =================================================
    partial class mySound
    {
        // *************************************************
        // ==========
        // OK, so, for whatever reason, there are cases in which
        // Microsoft Media Player simply stops playing sounds after
        // about 100-ih sounds. despite attempts to recycle the
        // player, it doesn't end up working. BUT if we start TWO
        // or FOUR (whatever) of them and trash the older ones.
        // well, anyway, it seems that the system is pretty stable
        // if you just keep the sounds REALLY simple. CAUTION!!!
        // CAUTION: i'm still worried about this thingie, so consider
        // it a problem just waiting to happen someday
        // ==========
        private enum playerState
        {
            STATE_NIL,
            STATE_FAILED,
            STATE_LOADED,
            STATE_PLAYING,
            STATE_STOPPED,
            STATE_PAUSED
        }
        private partial class onePlayer
        {
            /// <summary>
            /// Back reference used to read the shared path, volume, looping flag and cached
            /// duration.
            /// </summary>
            public mySound theParent;
            public WMPLib.WindowsMediaPlayer thePlayer;
            /// <summary>
            /// The caller's time when playback began; the timing methods subtract it from the
            /// current time, and timePlayed and setPosition treat -1 as not started.
            /// </summary>
            public int playStartTime;
            /// <summary>
            /// The offset into the sound, in the caller's time units, at which playback was paused.
            /// </summary>
            public int pauseTime;
            public playerState theState;
            /// <summary>
            /// Set by setNewFile; it makes the next load close the player and try again, and it
            /// keeps play from reusing the old file.
            /// </summary>
            public bool fileChanged;
            /// <summary>
            /// Together with succeeded, this caches the load result, so a file is loaded at most
            /// once until fileChanged is set.
            /// </summary>
            public bool attemptedToLoad;
            public bool succeeded;
            // ==========
            private void handlerError(object pMediaObject) {
                // After an error the player is closed and dropped, and succeeded is false, so the
                // parent's methods that check succeeded skip this player from then on.
                theState = playerState.STATE_FAILED;
                succeeded = false;
                dispose();
            }
            private void handlerStateChange(int NewState) {
                // even if we don't use this, it HAS to be provided
                if (NewState == 9) { // official value for when the system is ready/transitioning
                    // The volume is pushed again when state 9 is reported, scaled to the player's
                    // 0 to 100 range, so 0.65 becomes 65.
                    thePlayer.settings.volume = (int)(theParent.volumeLevel * 100.0f);
                }
            }
            // ==========
            public void dispose() {
                // ==========
                if (thePlayer != null) {
                    // Because thePlayer is set to null, a second dispose call does nothing.
                    thePlayer.close();
                    thePlayer = null;
                }
                // ==========
            }
            /// <summary>
            /// Returns the cached result unless the file changed; a first attempt reads the
            /// parent's path and applies its volume and looping settings to the player.
            /// </summary>
            public bool load(bool autoStart) {
                // ==========
                if (fileChanged) {
                    if (thePlayer != null) {
                        thePlayer.close();
                    }
                    attemptedToLoad = false;
                    succeeded = false;
                    fileChanged = false;
                }
                // ==========
                if (attemptedToLoad) {
                    return succeeded;
                }
                // ==========
                theState = playerState.STATE_FAILED;
                attemptedToLoad = true;
                succeeded = false;
                if ((thePlayer != null) && (theParent.fullPathName != null)) {
                    // ==========
                    string path = System.IO.Path.GetFullPath(theParent.fullPathName);
                    // When the path relative to the working directory does not exist, the same
                    // name four directories up is used instead, without checking it again.
                    if (!System.IO.File.Exists(path)) {
                        // see if we're in release mode, which has a different relative path
                        path = System.IO.Path.GetFullPath("../../../../" + theParent.fullPathName);
                    }
                    // ==========
                    theState = playerState.STATE_LOADED;
                    succeeded = true;
                    // With autoStart true, which is what play passes, setting the URL below starts
                    // playback with no separate play call.
                    thePlayer.settings.autoStart = autoStart;
                    thePlayer.URL = path;
                    thePlayer.settings.volume = (int)(theParent.volumeLevel * 100.0f);
                    thePlayer.settings.setMode("loop", theParent.loopingOn);
                    return true;
                }
                // ==========
                return false;
            }
            /// <summary>
            /// Records the start time and clears any pause offset, then restarts a loaded player
            /// from the beginning or loads one that has not been loaded yet.
            /// </summary>
            public void play(int currentTime, int duration) {
                // ==========
                playStartTime = currentTime;
                pauseTime = 0;
                // ==========
                if (succeeded && !fileChanged) {
                    theState = playerState.STATE_PLAYING;
                    // ==========
                    // i hate this, but i haven't found a different way to make it work...
                    thePlayer.controls.stop();
                    thePlayer.controls.play();
                    // this MUST come after .controls.play(), otherwise it gets reset to 100,
                    // i think because .controls.play() is async?
                    thePlayer.settings.volume = (int)(theParent.volumeLevel * 100.0f);
                    // ==========
                }
                else {
                    // On first use, or after setNewFile, this loads with autoStart, which starts
                    // playback without a play call.
                    if (load(true)) {
                        theState = playerState.STATE_PLAYING;
                    }
                }
            }
            /// <summary>
            /// Toggles between paused and playing. Resuming does not touch playStartTime, because
            /// timePlayed and timeRemaining rebase it from pauseTime while paused: started at 100
            /// and paused at 160 gives pauseTime 60, and a query at 300 sets the start to 240, so
            /// 60 reads as played.
            /// </summary>
            public void pause(int currentTime) {
                // ==========
                if (succeeded) {
                    if (theState == playerState.STATE_PAUSED) {
                        theState = playerState.STATE_PLAYING;
                        thePlayer.controls.play();
                    }
                    else {
                        theState = playerState.STATE_PAUSED;
                        pauseTime = currentTime - playStartTime;
                        thePlayer.controls.pause();
                    }
                }
                // ==========
            }
            public void stop() {
                // ==========
                if (succeeded) {
                    theState = playerState.STATE_STOPPED;
                    thePlayer.controls.stop();
                    // Moves the start time back by one full duration so elapsed time is at least
                    // the length; with start 100 and duration 120 the start becomes -20, and at
                    // time 150 timePlayed clamps 170 down to 120.
                    playStartTime = playStartTime - theParent.playDuration;
                }
                // ==========
            }
        }
        // ==========
        private onePlayer[] playerList;
        /// <summary>
        /// numPlayers is fixed by the constructor and sets the size of the round-robin.
        /// </summary>
        private int numPlayers;
        /// <summary>
        /// The player started most recently; pause, stop, status and timing all act on it.
        /// </summary>
        private int curPlayer;
        /// <summary>
        /// The player that the next play will use; load also works on this one, so a preload here
        /// is used by that play.
        /// </summary>
        private int nextPlayer;
        // ==========
        public float volumeLevel;
        public bool loopingOn;
        private string fullPathName;
        /// <summary>
        /// Two play calls closer together than this, in the caller's units, are merged into one.
        /// </summary>
        private int minimumRepeatTime;
        private int lastPlayTime;
        // ==========
        private int playDuration;
        // *************************************************
        public mySound(string pathName, string fileName, int numberOfPlayers, int minRepeatTime) {
            // ==========
            if (fileName == null) {
                fullPathName = null;
            }
            else if (pathName == null) {
                // A null file name leaves the path null, and every load then fails.
                fullPathName = "source-data/" + fileName;
            }
            else {
                fullPathName = "source-data/" + pathName + "/" + fileName;
            }
            minimumRepeatTime = minRepeatTime;
            // Starting at minus the limit lets a first play at time 0 pass, because 0 - (-m)
            // equals m, which is not less than m.
            lastPlayTime = -(minimumRepeatTime);
            // ==========
            playDuration = 0;
            volumeLevel = 1.0f;
            loopingOn = false;
            // ==========
            curPlayer = 0;
            nextPlayer = 0;
            numPlayers = numberOfPlayers;
            playerList = new onePlayer[numPlayers];
            for (int i = 0; i < numPlayers; i++) {
                playerList[i] = new onePlayer(this);
            }
            // ==========
        }
        public static void disposeClass() {
            // ==========
        }
        public static void appSuspend() {
            // ==========
        }
        /// <summary>
        /// Disposes each player, then drops the list.
        /// </summary>
        public void dispose() {
            // ==========
            if (playerList != null) {
                for (int i = 0; i < numPlayers; i++) {
                    playerList[i].dispose();
                    playerList[i] = null;
                }
                playerList = null;
            }
            // ==========
        }
        /// <summary>
        /// A same-named file is ignored. Otherwise every player is marked for reload on its next
        /// load or play, and the length is read again from the new file.
        /// </summary>
        public void setNewFile(string pathName, string fileName) {
            // ==========
            // just forget everything if there's a new file
            string testName;
            // Builds the path in the same format as the constructor, so an unchanged file compares
            // equal and is ignored.
            if (pathName == null) {
                testName = "source-data/" + fileName;
            }
            else {
                testName = "source-data/" + pathName + "/" + fileName;
            }
            if ((fullPathName != null) && testName.Equals(fullPathName)) {
                return;
            }
            fullPathName = testName;
            // Clearing the cached length makes the next timing call read it from the new file.
            playDuration = 0;
            for (int i = 0; i < numPlayers; i++) {
                playerList[i].fileChanged = true;
            }
            // ==========
        }
        /// <summary>
        /// Loads the player at nextPlayer without moving the index, so the next play reuses that
        /// loaded player.
        /// </summary>
        public bool load(bool autoStart) {
            return playerList[nextPlayer].load(autoStart);
        }
        /// <summary>
        /// Calls closer together than minimumRepeatTime are dropped and may only raise the volume;
        /// with a limit of 10 and a last play at 100, a call at 105 is skipped and a call at 110
        /// plays.
        /// </summary>
        public void play(int currentTime, int duration, float volume) {
            // ==========
            if (currentTime - lastPlayTime < minimumRepeatTime) {
                // well, give the volume a chance to go higher
                // not bulletproof, but hey
                if (volume > volumeLevel) {
                    setVolume(volume);
                }
                return;
            }
            // ==========
            lastPlayTime = currentTime;
            // Round-robin: with three players the calls use indices 0, 1, 2, 0 and so on, so a new
            // play can start while the previous one still sounds.
            curPlayer = nextPlayer;
            nextPlayer++;
            if (nextPlayer >= numPlayers) {
                nextPlayer = 0;
            }
            // ==========
            volumeLevel = volume;
            playerList[curPlayer].play(currentTime, duration);
            // ==========
        }
        /// <summary>
        /// Passes 0 as both the current time and the duration.
        /// </summary>
        public void play(float volume) {
            play(0, 0, volume);
        }
        public void pause(int currentTime) {
            // ==========
            playerList[curPlayer].pause(currentTime);
        }
        public void stop() {
            // ==========
            playerList[curPlayer].stop();
            // ==========
        }
        /// <summary>
        /// Reports the state this class last set, not what the player itself is doing, so a sound
        /// that ended on its own still counts as playing.
        /// </summary>
        public bool isPlaying() {
            if (!playerList[curPlayer].succeeded) {
                return false;
            }
            if (playerList[curPlayer].theState != playerState.STATE_PLAYING) {
                return false;
            }
            return true;
        }
        public bool isPaused() {
            // ==========
            if (!playerList[curPlayer].succeeded) {
                return false;
            }
            if (playerList[curPlayer].theState != playerState.STATE_PAUSED) {
                return false;
            }
            return true;
            // ==========
        }
        /// <summary>
        /// Returns 0 when the current player has not loaded; otherwise the media length in seconds
        /// times 60 is cached, so 2.5 s gives 150.
        /// </summary>
        public int timeTotal() {
            // ==========
            // probably more efficient like this...
            if (playDuration != 0) {
                return playDuration;
            }
            // ==========
            if (!playerList[curPlayer].succeeded) {
                return 0;
            }
            // ==========
            if (playDuration == 0) {
                // The cached value is shared by all players and is cleared only by setNewFile.
                playDuration = (int)(playerList[curPlayer].thePlayer.currentMedia.duration * 60.0);   // in 60ths of a second
            }
            return playDuration;
            // ==========
        }
        /// <summary>
        /// Returns 0 when the sound is not loaded, not started or its length is unknown; otherwise
        /// it returns elapsed time capped at the length.
        /// </summary>
        public int timePlayed(int currentTime) {
            // ==========
            if (!playerList[curPlayer].succeeded) {
                return 0;
            }
            // ==========
            if (playerList[curPlayer].playStartTime == -1) {
                return 0;
            }
            if (playDuration == 0) {
                playDuration = (int)(playerList[curPlayer].thePlayer.currentMedia.duration * 60.0);
                if (playDuration == 0) {
                    return 0;
                }
            }
            // the pause function changes this...
            if (playerList[curPlayer].theState == playerState.STATE_PAUSED) {
                // While paused, the start is moved so that current time minus start equals the
                // paused offset, which holds the reading still.
                playerList[curPlayer].playStartTime = currentTime - playerList[curPlayer].pauseTime;
            }
            // ==========
            int playTime = currentTime - playerList[curPlayer].playStartTime;
            // The cap applies only at the top; after stop, any later time reads as the full
            // length.
            if (playTime > playDuration) {
                playTime = playDuration;
            }
            return playTime;
            // ==========
        }
        /// <summary>
        /// Unlike timePlayed there is no cap: with start 100, duration 150 and time 300 the result
        /// is 150 - 200 = -50.
        /// </summary>
        public int timeRemaining(int currentTime) {
            // ==========
            if (!playerList[curPlayer].succeeded) {
                return 0;
            }
            // ==========
            if (playDuration == 0) {
                playDuration = (int)(playerList[curPlayer].thePlayer.currentMedia.duration * 60.0);          // in 60ths of a second
            }
            // the pause function changes this...
            if (playerList[curPlayer].theState == playerState.STATE_PAUSED) {
                playerList[curPlayer].playStartTime = currentTime - playerList[curPlayer].pauseTime;
            }
            // ==========
            int timeRemaining = currentTime - playerList[curPlayer].playStartTime;
            // The remaining time is the cached length minus elapsed caller time, both in 60ths of
            // a second.
            timeRemaining = playDuration - timeRemaining;
            return timeRemaining;
            // ==========
        }
        /// <summary>
        /// Clamps the position into the range 0 to the duration, seeks the player in seconds and
        /// rebases the start time; position 90 at time 500 seeks to 1.5 s and sets the start to
        /// 410.
        /// </summary>
        public void setPosition(int position, int currentTime) {
            // ==========
            // fails if sound failed to load
            if (!playerList[curPlayer].succeeded) {
                return;
            }
            // ==========
            if (playerList[curPlayer].playStartTime == -1) {
                return;
            }
            if (playDuration == 0) {
                playDuration = (int)(playerList[curPlayer].thePlayer.currentMedia.duration * 60.0);
                if (playDuration == 0) {
                    return;
                }
            }
            // ==========
            if (position < 0) {
                position = 0;
            }
            else if (position > playDuration) {
                position = playDuration;
            }
            playerList[curPlayer].thePlayer.controls.currentPosition = position / 60.0;
            // If the player is paused, the offset is also set below so the later rebasing in the
            // timing methods keeps the new position.
            playerList[curPlayer].playStartTime = currentTime - position;
            // the pause function changes this...
            if (playerList[curPlayer].theState == playerState.STATE_PAUSED) {
                playerList[curPlayer].pauseTime = position;
            }
            // ==========
        }
        /// <summary>
        /// The flag is stored for players that load later; only the current player, if it loaded,
        /// changes at once.
        /// </summary>
        public void setLooping(bool loop) {
            loopingOn = loop;
            if (playerList[curPlayer].succeeded) {
                playerList[curPlayer].thePlayer.settings.setMode("loop", loop);
            }
        }
        /// <summary>
        /// Clamps the volume into the range 0 to 1 and returns early when it is unchanged; 1.3
        /// becomes 1.0.
        /// </summary>
        public void setVolume(float volume) {
            // ==========
            if (volume < 0.0f) {
                volume = 0.0f;
            }
            else if (volume > 1.0f) {
                volume = 1.0f;
            }
            // ==========
            // no need to change it
            if (volumeLevel == volume) {
                return;
            }
            // ==========
            volumeLevel = volume;
            // Only the current player is changed here; the others take volumeLevel when they next
            // load or play.
            if (playerList[curPlayer].succeeded) {
                playerList[curPlayer].thePlayer.settings.volume = (int)(volumeLevel * 100.0f);
            }
            // ==========
        }
    }
}
