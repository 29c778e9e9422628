// Replacement for MD5Core (the Silverlight MD5 by Reid Borsuk and Jenny Zheng): hands on to System.Security.Cryptography.MD5.
using System;
using System.Security.Cryptography;
using System.Text;

public static class MD5Core
{
	/// <summary>MD5 of the text's UTF-8 bytes, as 32 upper-case hex digits.</summary>
	public static string GetHashString(string input)
	{
		return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input ?? string.Empty)));
	}
}
