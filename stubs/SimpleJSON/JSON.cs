// Stand-in for SimpleJSON's JSON.Parse: reads JSON text into JSONClass, JSONArray and JSONData nodes.
using System;
using System.Globalization;
using System.Text;

namespace SimpleJSON
{
	public static class JSON
	{
		/// <summary>
		/// Every scalar becomes a JSONData holding its text (numbers, true, false and null too).
		/// Text that is not JSON throws FormatException.
		/// </summary>
		public static JSONNode Parse(string aJSON)
		{
			int pos = 0;
			JSONNode node = ParseValue(aJSON, ref pos);
			SkipSpace(aJSON, ref pos);
			// SimpleJSON's own parser ignores most malformed text and throws only on unbalanced
			// quotes. This stub throws instead, for trailing text after the first value and for
			// any broken structure.
			if (pos != aJSON.Length)
				throw new FormatException("JSON Parse: unexpected text at " + pos);
			return node;
		}

		private static JSONNode ParseValue(string s, ref int pos)
		{
			SkipSpace(s, ref pos);
			if (pos >= s.Length)
				throw new FormatException("JSON Parse: unexpected end");
			char c = s[pos];
			if (c == '{')
			{
				JSONClass obj = new JSONClass();
				pos++;
				if (Next(s, ref pos) == '}') { pos++; return obj; }
				while (true)
				{
					SkipSpace(s, ref pos);
					string key = ParseString(s, ref pos);
					if (Next(s, ref pos) != ':')
						throw new FormatException("JSON Parse: ':' expected at " + pos);
					pos++;
					obj.Add(key, ParseValue(s, ref pos));
					if (Close(s, ref pos, '}'))
						return obj;
				}
			}
			if (c == '[')
			{
				JSONArray arr = new JSONArray();
				pos++;
				if (Next(s, ref pos) == ']') { pos++; return arr; }
				while (true)
				{
					arr.Add(ParseValue(s, ref pos));
					if (Close(s, ref pos, ']'))
						return arr;
				}
			}
			if (c == '"')
				return new JSONData(ParseString(s, ref pos));
			int start = pos;
			while (pos < s.Length && ",]} \t\r\n".IndexOf(s[pos]) < 0)
				pos++;
			if (pos == start)
				throw new FormatException("JSON Parse: value expected at " + pos);
			return new JSONData(s.Substring(start, pos - start));
		}

		/// <summary>
		/// After an item: true at the closing bracket, false at a comma, else the text is broken.
		/// </summary>
		private static bool Close(string s, ref int pos, char close)
		{
			char c = Next(s, ref pos);
			pos++;
			if (c == close)
				return true;
			if (c != ',')
				throw new FormatException("JSON Parse: ',' or '" + close + "' expected at " + (pos - 1));
			return false;
		}

		private static string ParseString(string s, ref int pos)
		{
			if (pos >= s.Length || s[pos] != '"')
				throw new FormatException("JSON Parse: string expected at " + pos);
			StringBuilder sb = new StringBuilder();
			pos++;
			while (pos < s.Length && s[pos] != '"')
			{
				char c = s[pos++];
				if (c == '\\' && pos < s.Length)
				{
					c = s[pos++];
					switch (c)
					{
						case 'n': c = '\n'; break;
						case 'r': c = '\r'; break;
						case 't': c = '\t'; break;
						case 'b': c = '\b'; break;
						case 'f': c = '\f'; break;
						case 'u':
							c = (char)int.Parse(s.Substring(pos, 4), NumberStyles.AllowHexSpecifier);
							pos += 4;
							break;
					}
				}
				sb.Append(c);
			}
			if (pos >= s.Length)
				throw new FormatException("JSON Parse: unterminated string");
			pos++;
			return sb.ToString();
		}

		private static char Next(string s, ref int pos)
		{
			SkipSpace(s, ref pos);
			if (pos >= s.Length)
				throw new FormatException("JSON Parse: unexpected end");
			return s[pos];
		}

		private static void SkipSpace(string s, ref int pos)
		{
			while (pos < s.Length && char.IsWhiteSpace(s[pos]))
				pos++;
		}
	}
}
