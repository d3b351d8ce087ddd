namespace platform.launch
{
	partial class Form1
	{
		public bool isInBackground, cursorInApp, fsFullScreenOn;
		public void toggleFullScreen() { }
		private void InitializeComponent() { }
	}
}
