// Stand-in for UnityEngine.Texture, Texture2D and TextureFormat (Unity 4): sizes and a pixel buffer, no images.
namespace UnityEngine
{
	public class Texture : Object
	{
		internal int Width = 64, Height = 64;

		internal Texture()
		{
		}

		public virtual int width
		{
			get { return Width; }
		}

		public virtual int height
		{
			get { return Height; }
		}
	}

	public class Texture2D : Texture
	{
		internal Color[] Pixels;	// Width * Height, row 0 at the bottom (read by the JPEG encoder stand-in)

		internal Texture2D(int width, int height)
		{
			Width = width;
			Height = height;
			Pixels = new Color[width * height];
		}

		public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height)
		{
		}

		// The screen is blank: the read area becomes black.
		public void ReadPixels(Rect source, int destX, int destY)
		{
			for (int y = 0; y < (int)source.height; y++)
				for (int x = 0; x < (int)source.width; x++)
				{
					int px = destX + x, py = destY + y;
					if (px >= 0 && py >= 0 && px < Width && py < Height) Pixels[py * Width + px] = Color.black;
				}
		}

		public void Apply()
		{
		}

		internal override Object CloneAsset()
		{
			Texture2D t = (Texture2D)base.CloneAsset();
			t.Pixels = (Color[])Pixels.Clone();
			return t;
		}
	}

	public enum TextureFormat
	{
		Alpha8 = 1,
		ARGB4444 = 2,
		RGB24 = 3,
		RGBA32 = 4,
		ARGB32 = 5
	}
}
