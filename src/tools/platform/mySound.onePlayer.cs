/*
 * Wraps one Windows Media Player object for a mySound parent. The constructor hooks the player's
 * state-change and error handlers before any file is given. It then clears the load flags so
 * nothing counts as changed, attempted or succeeded.
 */
namespace tools.platform
{
    partial class mySound
    {
        private partial class onePlayer
        {
            public onePlayer(mySound parent) {
                // ==========
                theParent = parent;
                thePlayer = new WMPLib.WindowsMediaPlayer();
                thePlayer.PlayStateChange += handlerStateChange;
                thePlayer.MediaError += handlerError;
                // ==========
                // nothing loaded or played yet; timePlayed and setPosition read -1 as not started
                playStartTime = -1;
                pauseTime = 0;
                theState = playerState.STATE_NIL;
                fileChanged = false;
                attemptedToLoad = false;
                succeeded = false;
                // ==========
            }
        }
    }
}
