namespace tools.platform
{
	partial class mySound
	{
		private partial class onePlayer
		{
			public onePlayer(mySound parent) { theParent = parent; }
		}
	}
}
