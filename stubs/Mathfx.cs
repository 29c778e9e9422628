// Replacement for Mathfx (the Unify-wiki interpolation helpers): the three functions the game calls.
using System;

public static class Mathfx
{
	/// <summary>True when val lies closer than range to about.</summary>
	public static bool Approx(float val, float about, float range)
	{
		return Math.Abs(val - about) < range;
	}

	/// <summary>Eases out: from..to along a quarter sine of t (clamped to 0..1).</summary>
	public static float Sinerp(float from, float to, float t)
	{
		return Lerp(from, to, MathF.Sin(t * MathF.PI * 0.5f));
	}

	/// <summary>Eases in: from..to along one minus a quarter cosine of t (clamped to 0..1).</summary>
	public static float Coserp(float from, float to, float t)
	{
		return Lerp(from, to, 1f - MathF.Cos(t * MathF.PI * 0.5f));
	}

	static float Lerp(float from, float to, float t)
	{
		return from + (to - from) * Math.Clamp(t, 0f, 1f);
	}
}
