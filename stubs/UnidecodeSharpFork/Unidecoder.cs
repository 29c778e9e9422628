// Replacement for UnidecodeSharpFork.Unidecoder (Unicode to ASCII transliteration): folds accents, a few letters and Cyrillic to ASCII.
using System.Globalization;
using System.Text;

namespace UnidecodeSharpFork
{
	public static class Unidecoder
	{
		// а..я (U+0430..U+044F)
		static readonly string[] Cyrillic =
		{
			"a", "b", "v", "g", "d", "e", "zh", "z", "i", "y", "k", "l", "m", "n", "o", "p",
			"r", "s", "t", "u", "f", "kh", "ts", "ch", "sh", "shch", "", "y", "", "e", "yu", "ya"
		};

		/// <summary>The text in ASCII: accents dropped, letters transliterated, anything else as '?'.</summary>
		public static string Unidecode(this string input)
		{
			if (string.IsNullOrEmpty(input))
			{
				return string.Empty;
			}
			StringBuilder sb = new StringBuilder(input.Length);
			for (int i = 0; i < input.Length; i++)
			{
				char c = input[i];
				if (c < 0x80)
				{
					sb.Append(c);
					continue;
				}
				if (char.IsHighSurrogate(c) && i + 1 < input.Length && char.IsLowSurrogate(input[i + 1]))
				{
					i++;
					sb.Append('?');
					continue;
				}
				string mapped = Letter(char.ToLowerInvariant(c));
				if (mapped != null)
				{
					if (char.IsUpper(c) && mapped.Length > 0)
					{
						mapped = char.ToUpperInvariant(mapped[0]) + mapped.Substring(1);
					}
					sb.Append(mapped);
					continue;
				}
				bool any = false;
				foreach (char d in c.ToString().Normalize(NormalizationForm.FormD))
				{
					if (d < 0x80)
					{
						sb.Append(d);
						any = true;
					}
					else if (CharUnicodeInfo.GetUnicodeCategory(d) == UnicodeCategory.NonSpacingMark)
					{
						any = true;
					}
				}
				if (!any)
				{
					// Anything with no mapping or ASCII decomposition becomes '?' here. This
					// includes CJK ideographs. The library's own tables transliterate such
					// characters, turning CJK into romanized syllables.
					sb.Append(char.IsWhiteSpace(c) ? ' ' : '?');
				}
			}
			return sb.ToString();
		}

		/// <summary>The ASCII of a lower-case letter that does not decompose, or null.</summary>
		static string Letter(char c)
		{
			if (c >= '\u0430' && c <= '\u044F')
			{
				return Cyrillic[c - '\u0430'];
			}
			switch (c)
			{
				case 'ß': return "ss";
				case 'æ': return "ae";
				case 'œ': return "oe";
				case 'ø': return "o";
				case 'đ': return "d";
				case 'ð': return "d";
				case 'ł': return "l";
				case 'þ': return "th";
				case 'ı': return "i";
				case 'ё': return "yo";
				case 'є': return "ye";
				case 'і': return "i";
				case 'ї': return "yi";
				case 'ґ': return "g";
				case '‘': case '’': return "'";
				case '“': case '”': case '«': case '»': return "\"";
				case '–': case '—': return "-";
				case '…': return "...";
				default: return null;
			}
		}
	}
}
