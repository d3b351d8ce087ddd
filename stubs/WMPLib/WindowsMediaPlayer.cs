namespace WMPLib
{
	public class WindowsMediaPlayer
	{
		public class playerSettings { public int volume; public bool autoStart; public void setMode(string name, bool on) { } }
		public class playerControls { public double currentPosition; public void play() { } public void stop() { } public void pause() { } }
		public class playerMedia { public double duration; }
		public string URL;
		public playerSettings settings = new playerSettings();
		public playerControls controls = new playerControls();
		public playerMedia currentMedia = new playerMedia();
		public event _WMPOCXEvents_PlayStateChangeEventHandler PlayStateChange;
		public event _WMPOCXEvents_MediaErrorEventHandler MediaError;
		public void close() { }
	}
}
