// Stand-in for UnityEngine.TextMesh, TextAnchor and Font (Unity 4): holds the text, draws nothing.
namespace UnityEngine
{
	[RequireComponent(typeof(MeshRenderer))]
	public sealed class TextMesh : Component
	{
		public string text { get; set; } = "";
		public Font font { get; set; }
		public TextAnchor anchor { get; set; }
		public float characterSize { get; set; } = 1f;
	}

	public enum TextAnchor
	{
		UpperLeft,
		UpperCenter,
		UpperRight,
		MiddleLeft,
		MiddleCenter,
		MiddleRight,
		LowerLeft,
		LowerCenter,
		LowerRight
	}

	public sealed class Font : Object
	{
		public Material material { get; set; }

		Font()
		{
			material = new Material(Shader.Find("GUI/Text Shader")) { Name = "Font Material", IsAsset = true };
		}
	}
}
