namespace WMPLib
{
    // =================================================
    // WindowsMediaPlayer -- stand-in for the Windows Media Player
    // control (a host program and a sound device), which no machine
    // here has. it keeps the state that mySound sets and raises the
    // player's events, but it decodes nothing and plays nothing aloud.
    // only the members that mySound calls are here
    // =================================================
    public class WindowsMediaPlayer
    {
        // play-state codes of the player (WMPPlayState)
        private const int wmppsUndefined = 0;
        private const int wmppsStopped = 1;
        private const int wmppsPaused = 2;
        private const int wmppsPlaying = 3;
        private const int wmppsTransitioning = 9;
        public class playerSettings
        {
            public int volume;
            public bool autoStart = true;
            public bool loop;
            public void setMode(string name, bool on) {
                if (name == "loop") {
                    loop = on;
                }
            }
        }
        public class playerControls
        {
            private WindowsMediaPlayer thePlayer;
            public double currentPosition;
            public playerControls(WindowsMediaPlayer player) {
                thePlayer = player;
            }
            public void play() {
                if (thePlayer.mediaOpen) {
                    thePlayer.changeState(wmppsPlaying);
                }
            }
            public void stop() {
                currentPosition = 0.0;
                if (thePlayer.mediaOpen) {
                    thePlayer.changeState(wmppsStopped);
                }
            }
            public void pause() {
                if (thePlayer.playState == wmppsPlaying) {
                    thePlayer.changeState(wmppsPaused);
                }
            }
        }
        public class playerMedia
        {
            // in seconds. the stand-in decodes no audio, so it is unknown (0)
            public double duration;
        }
        // ==========
        private string theURL = "";
        private bool mediaOpen;
        private int playState = wmppsUndefined;
        public playerSettings settings = new playerSettings();
        public playerControls controls;
        public playerMedia currentMedia = new playerMedia();
        public event _WMPOCXEvents_PlayStateChangeEventHandler PlayStateChange;
        public event _WMPOCXEvents_MediaErrorEventHandler MediaError;
        // ==========
        public WindowsMediaPlayer() {
            controls = new playerControls(this);
        }
        private void changeState(int newState) {
            if (playState != newState) {
                playState = newState;
                if (PlayStateChange != null) {
                    PlayStateChange(newState);
                }
            }
        }
        /// <summary>
        /// Setting it opens the named file: MediaError when there is no such file, otherwise
        /// playing starts when autoStart is on.
        /// </summary>
        public string URL {
            get { return theURL; }
            set {
                theURL = value;
                mediaOpen = false;
                changeState(wmppsTransitioning);
                if (!System.IO.File.Exists(value)) {
                    // like the control, the error comes later through the thread's message loop
                    System.Threading.SynchronizationContext loop = System.Threading.SynchronizationContext.Current;
                    if (loop != null) {
                        loop.Post(state => raiseMediaError(), null);
                    }
                    else {
                        raiseMediaError();
                    }
                    return;
                }
                mediaOpen = true;
                if (settings.autoStart) {
                    controls.play();
                }
            }
        }
        private void raiseMediaError() {
            if (MediaError != null) {
                MediaError(currentMedia);
            }
        }
        public void close() {
            theURL = "";
            mediaOpen = false;
            playState = wmppsUndefined;
        }
    }
}
