// Replacement for JPGEncoder (community C# port of as3corelib's JPEG encoder): hands on to StbImageWriteSharp's ImageWriter.WriteJpg.
using System;
using System.IO;
using StbImageWriteSharp;
using UnityEngine;

/// <summary>Encodes a texture's pixels as a JPEG at once (no thread); GetBytes returns the file.</summary>
public class JPGEncoder
{
	readonly byte[] _bytes;

	public JPGEncoder(Texture2D texture, float quality)
	{
		int width = texture.width;
		int height = texture.height;
		Color[] pixels = texture.Pixels;
		byte[] rgb = new byte[width * height * 3];
		for (int y = 0; y < height; y++)
		{
			// the texture's row 0 is the bottom one, the JPEG's the top one
			int src = (height - 1 - y) * width;
			for (int x = 0; x < width; x++)
			{
				if (pixels == null || src + x >= pixels.Length)
				{
					continue;
				}
				Color c = pixels[src + x];
				int dst = (y * width + x) * 3;
				rgb[dst] = ToByte(c.r);
				rgb[dst + 1] = ToByte(c.g);
				rgb[dst + 2] = ToByte(c.b);
			}
		}
		using (MemoryStream stream = new MemoryStream())
		{
			new ImageWriter().WriteJpg(rgb, width, height, ColorComponents.RedGreenBlue, stream, Math.Clamp((int)quality, 1, 100));
			_bytes = stream.ToArray();
		}
	}

	public byte[] GetBytes()
	{
		return _bytes;
	}

	static byte ToByte(float v)
	{
		return (byte)Math.Round(Math.Clamp(v, 0f, 1f) * 255f);
	}
}
