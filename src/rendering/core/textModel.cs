using rendering.model;
namespace rendering.core
{
	internal class textModel
	{
		public mdlModel model = new mdlModel();
		public float halfWidth, fullWidth, textValueX, textValueY;
		public bool flagHasNormals;
		public textModel(string text, bool make3D, bool createNormals, bool x) { }
		public static void classInit() { }
		public static float continuousOffset(textModel a, textModel b) { return 0; }
		public void render(renderer renderEngine) { }
		public void setText(string text) { }
		public void setText(string text, bool make3D, bool createNormals, bool x) { }
		public void dispose() { }
	}
}
