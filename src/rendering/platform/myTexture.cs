namespace rendering.platform
{
	internal class myTexture
	{
		public enum textureState { none, loading, readyToPrepare, preparing, prepared, failed }
		public bool specIsCubeMap, specHasAlpha, specPremultiplied;
		public void loadFromFile(string pathName, string fileName) { }
		public textureState getState() { return textureState.failed; }
		public void prepareBitmap() { }
		public void createTexture(bool smooth, bool repeat, bool mipmap) { }
		public void textureBind() { }
		public void textureUnbind() { }
		public void dispose() { }
	}
}
