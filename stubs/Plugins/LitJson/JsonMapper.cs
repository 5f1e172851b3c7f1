// Stand-in for the LitJson library's JsonMapper (library not available here): ToObject reads JSON text into a
// JsonData tree (a number without fraction or exponent is an int, or a long if too big; else a double), and
// Write turns a JsonData tree back into JSON text (used by JsonData.ToJson).
using System;
using System.Globalization;
using System.Text;

namespace LitJson
{
	public static class JsonMapper
	{
		public static JsonData ToObject(string json)
		{
			if (json == null) throw new ArgumentNullException("json");
			// No text at all (a request that got no answer): an empty value, which the scripts' error paths read with defaults.
			if (json.Trim().Length == 0) return new JsonData();
			int pos = 0;
			JsonData data = ReadValue(json, ref pos);
			SkipSpace(json, ref pos);
			if (pos != json.Length) throw Error(json, pos, "text after the value");
			return data;
		}

		static FormatException Error(string s, int pos, string what)
		{
			return new FormatException("Invalid JSON at " + pos + ": " + what);
		}

		static void SkipSpace(string s, ref int pos)
		{
			while (pos < s.Length && (s[pos] == ' ' || s[pos] == '\t' || s[pos] == '\n' || s[pos] == '\r')) pos++;
		}

		static void Expect(string s, ref int pos, char c)
		{
			SkipSpace(s, ref pos);
			if (pos >= s.Length || s[pos] != c) throw Error(s, pos, "'" + c + "' expected");
			pos++;
		}

		static JsonData ReadValue(string s, ref int pos)
		{
			SkipSpace(s, ref pos);
			if (pos >= s.Length) throw Error(s, pos, "value expected");
			char c = s[pos];
			if (c == '{')
			{
				var data = new JsonData(JsonType.Object);
				pos++;
				SkipSpace(s, ref pos);
				if (pos < s.Length && s[pos] == '}') { pos++; return data; }
				while (true)
				{
					SkipSpace(s, ref pos);
					if (pos >= s.Length || s[pos] != '"') throw Error(s, pos, "member name expected");
					string key = ReadString(s, ref pos);
					Expect(s, ref pos, ':');
					data[key] = ReadValue(s, ref pos);
					SkipSpace(s, ref pos);
					if (pos < s.Length && s[pos] == ',') { pos++; continue; }
					Expect(s, ref pos, '}');
					return data;
				}
			}
			if (c == '[')
			{
				var data = new JsonData(JsonType.Array);
				pos++;
				SkipSpace(s, ref pos);
				if (pos < s.Length && s[pos] == ']') { pos++; return data; }
				while (true)
				{
					data.Add(ReadValue(s, ref pos));
					SkipSpace(s, ref pos);
					if (pos < s.Length && s[pos] == ',') { pos++; continue; }
					Expect(s, ref pos, ']');
					return data;
				}
			}
			if (c == '"') return new JsonData(ReadString(s, ref pos));
			if (Word(s, ref pos, "true")) return new JsonData(true);
			if (Word(s, ref pos, "false")) return new JsonData(false);
			if (Word(s, ref pos, "null")) return null;
			return ReadNumber(s, ref pos);
		}

		static bool Word(string s, ref int pos, string word)
		{
			if (string.CompareOrdinal(s, pos, word, 0, word.Length) != 0) return false;
			pos += word.Length;
			return true;
		}

		static string ReadString(string s, ref int pos)
		{
			var sb = new StringBuilder();
			pos++; // opening quote
			while (true)
			{
				if (pos >= s.Length) throw Error(s, pos, "unterminated string");
				char c = s[pos++];
				if (c == '"') return sb.ToString();
				if (c != '\\') { sb.Append(c); continue; }
				if (pos >= s.Length) throw Error(s, pos, "unterminated string");
				char e = s[pos++];
				switch (e)
				{
					case '"': sb.Append('"'); break;
					case '\\': sb.Append('\\'); break;
					case '/': sb.Append('/'); break;
					case 'b': sb.Append('\b'); break;
					case 'f': sb.Append('\f'); break;
					case 'n': sb.Append('\n'); break;
					case 'r': sb.Append('\r'); break;
					case 't': sb.Append('\t'); break;
					case 'u':
						if (pos + 4 > s.Length || !int.TryParse(s.Substring(pos, 4), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out int code))
							throw Error(s, pos, "bad \\u escape");
						sb.Append((char)code);
						pos += 4;
						break;
					default: throw Error(s, pos - 1, "bad escape");
				}
			}
		}

		static JsonData ReadNumber(string s, ref int pos)
		{
			int start = pos;
			bool real = false;
			if (pos < s.Length && s[pos] == '-') pos++;
			while (pos < s.Length)
			{
				char c = s[pos];
				if (c == '.' || c == 'e' || c == 'E' || c == '+' || (c == '-' && pos > start)) real = true;
				else if (c < '0' || c > '9') break;
				pos++;
			}
			string text = s.Substring(start, pos - start);
			if (!real && int.TryParse(text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out int i)) return new JsonData(i);
			if (!real && long.TryParse(text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out long l)) return new JsonData(l);
			if (text.Length > 0 && text != "-" && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double d)) return new JsonData(d);
			throw Error(s, start, "value expected");
		}

		internal static string Write(JsonData data)
		{
			var sb = new StringBuilder();
			Write(data, sb);
			return sb.ToString();
		}

		static void Write(JsonData data, StringBuilder sb)
		{
			if (data == null) { sb.Append("null"); return; }
			switch (data.GetJsonType())
			{
				case JsonType.Object:
					sb.Append('{');
					bool first = true;
					foreach (var member in data.Members)
					{
						if (!first) sb.Append(',');
						first = false;
						WriteString(member.Key, sb);
						sb.Append(':');
						Write(member.Value, sb);
					}
					sb.Append('}');
					break;
				case JsonType.Array:
					sb.Append('[');
					bool firstItem = true;
					foreach (var item in data.Items)
					{
						if (!firstItem) sb.Append(',');
						firstItem = false;
						Write(item, sb);
					}
					sb.Append(']');
					break;
				case JsonType.String: WriteString((string)data.Value, sb); break;
				case JsonType.Boolean: sb.Append((bool)data.Value ? "true" : "false"); break;
				case JsonType.Double:
					string d = ((double)data.Value).ToString("R", CultureInfo.InvariantCulture);
					sb.Append(d.IndexOfAny(new[] { '.', 'E' }) < 0 ? d + ".0" : d);
					break;
				case JsonType.None: sb.Append("null"); break;
				default: sb.Append(Convert.ToString(data.Value, CultureInfo.InvariantCulture)); break;
			}
		}

		static void WriteString(string s, StringBuilder sb)
		{
			sb.Append('"');
			foreach (char c in s)
			{
				switch (c)
				{
					case '"': sb.Append("\\\""); break;
					case '\\': sb.Append("\\\\"); break;
					case '\n': sb.Append("\\n"); break;
					case '\r': sb.Append("\\r"); break;
					case '\t': sb.Append("\\t"); break;
					case '\b': sb.Append("\\b"); break;
					case '\f': sb.Append("\\f"); break;
					default:
						if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4")); else sb.Append(c);
						break;
				}
			}
			sb.Append('"');
		}
	}
}
