// Stand-in for the "JSONObject" Unity plug-in (global class JSONObject): a JSON value that parses,
// builds and prints JSON. Only the members the app's code calls are written.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

public class JSONObject
{
	public enum Type { NULL, STRING, NUMBER, OBJECT, ARRAY, BOOL }

	public Type type = Type.NULL;
	// Values of an object or an array; null until the value becomes one of them.
	public List<JSONObject> list;
	// Keys of an object, in the same order as list.
	List<string> keys;
	public string str;
	public float n;
	public long i;
	// Whether the number was an integer (printed from i) rather than a fraction (printed from n).
	bool useInt;
	public bool b;

	public bool IsNull { get { return type == Type.NULL; } }
	public bool IsArray { get { return type == Type.ARRAY; } }
	public float f { get { return n; } }

	public JSONObject() { }

	// maxDepth -2 (no limit), storeExcessLevels false and strict false are the only values the app
	// passes; the text is parsed in full.
	public JSONObject(string str, int maxDepth = -2, bool storeExcessLevels = false, bool strict = false)
	{
		// This stub ignores maxDepth, storeExcessLevels and strict and always parses every level.
		// In the plug-in, a positive maxDepth stops parsing at that depth, and storeExcessLevels
		// keeps the deeper levels as unparsed text.
		Parse(str);
	}

	public JSONObject(Dictionary<string, string> dic)
	{
		type = Type.OBJECT;
		keys = new List<string>();
		list = new List<JSONObject>();
		foreach (KeyValuePair<string, string> kvp in dic)
		{
			keys.Add(kvp.Key);
			list.Add(CreateStringObject(kvp.Value));
		}
	}

	static JSONObject CreateStringObject(string val)
	{
		JSONObject obj = new JSONObject();
		obj.type = Type.STRING;
		obj.str = val;
		return obj;
	}

	static JSONObject Create(long val)
	{
		JSONObject obj = new JSONObject();
		obj.type = Type.NUMBER;
		obj.i = val;
		obj.n = val;
		obj.useInt = true;
		return obj;
	}

	static JSONObject Create(float val)
	{
		JSONObject obj = new JSONObject();
		obj.type = Type.NUMBER;
		obj.n = val;
		obj.i = (long)val;
		return obj;
	}

	static JSONObject Create(bool val)
	{
		JSONObject obj = new JSONObject();
		obj.type = Type.BOOL;
		obj.b = val;
		return obj;
	}

	public JSONObject this[int index]
	{
		get { return list != null && index >= 0 && index < list.Count ? list[index] : null; }
	}

	public JSONObject this[string index]
	{
		get { return GetField(index); }
	}

	public JSONObject GetField(string name)
	{
		if (type == Type.OBJECT)
			for (int k = 0; k < keys.Count; k++)
				if (keys[k] == name)
					return list[k];
		return null;
	}

	public bool HasField(string name)
	{
		return GetField(name) != null;
	}

	// Array: appends. A null value is skipped, as the plug-in does.
	public void Add(JSONObject obj)
	{
		if (obj == null)
			return;
		if (type != Type.ARRAY)
		{
			type = Type.ARRAY;
			if (list == null)
				list = new List<JSONObject>();
		}
		list.Add(obj);
	}
	public void Add(string val) { Add(CreateStringObject(val)); }
	public void Add(int val) { Add(Create((long)val)); }
	public void Add(bool val) { Add(Create(val)); }

	// Object: appends the key (an existing key is not replaced, as in the plug-in).
	public void AddField(string name, JSONObject obj)
	{
		if (obj == null)
			return;
		if (type != Type.OBJECT)
		{
			if (keys == null)
				keys = new List<string>();
			if (type == Type.ARRAY)
			{
				for (int k = 0; k < list.Count; k++)
					keys.Add(k.ToString(CultureInfo.InvariantCulture));
			}
			else if (list == null)
				list = new List<JSONObject>();
			type = Type.OBJECT;
		}
		keys.Add(name);
		list.Add(obj);
	}
	public void AddField(string name, string val) { AddField(name, CreateStringObject(val)); }
	public void AddField(string name, bool val) { AddField(name, Create(val)); }
	public void AddField(string name, int val) { AddField(name, Create((long)val)); }
	public void AddField(string name, float val) { AddField(name, Create(val)); }

	public void RemoveField(string name)
	{
		if (keys == null)
			return;
		int index = keys.IndexOf(name);
		if (index > -1)
		{
			list.RemoveAt(index);
			keys.RemoveAt(index);
		}
	}

	// Strings, numbers and bools of an object as text; other values are left out. Null for a
	// value that is not an object.
	public Dictionary<string, string> ToDictionary()
	{
		if (type != Type.OBJECT)
		{
			UnityEngine.Debug.Log("Tried to turn non-Object JSONObject into a dictionary");
			return null;
		}
		Dictionary<string, string> result = new Dictionary<string, string>();
		for (int k = 0; k < list.Count; k++)
		{
			JSONObject val = list[k];
			switch (val.type)
			{
				case Type.STRING: result.Add(keys[k], val.str); break;
				case Type.NUMBER: result.Add(keys[k], NumberText(val)); break;
				case Type.BOOL: result.Add(keys[k], val.b.ToString()); break;
				default: UnityEngine.Debug.LogWarning("Omitting object: " + keys[k] + " in dictionary conversion"); break;
			}
		}
		return result;
	}

	#region Parsing

	void Parse(string text)
	{
		if (text == null)
			return;
		int pos = 0;
		try
		{
			SkipSpace(text, ref pos);
			if (pos >= text.Length)
				return;
			ParseValue(text, ref pos, this);
			SkipSpace(text, ref pos);
		}
		catch (FormatException)
		{
			UnityEngine.Debug.LogWarning("improper JSON formatting:" + text);
			Reset(this);
		}
	}

	static void Reset(JSONObject o)
	{
		o.type = Type.NULL;
		o.list = null;
		o.keys = null;
		o.str = null;
		o.n = 0;
		o.i = 0;
		o.useInt = false;
		o.b = false;
	}

	static void SkipSpace(string s, ref int pos)
	{
		// A byte-order mark counts as white space, as in the plug-in.
		while (pos < s.Length && (char.IsWhiteSpace(s[pos]) || s[pos] == '\uFEFF'))
			pos++;
	}

	static void Expect(string s, ref int pos, char c)
	{
		SkipSpace(s, ref pos);
		if (pos >= s.Length || s[pos] != c)
			throw new FormatException();
		pos++;
	}

	static void ParseValue(string s, ref int pos, JSONObject into)
	{
		SkipSpace(s, ref pos);
		if (pos >= s.Length)
			throw new FormatException();
		char c = s[pos];
		if (c == '{')
		{
			pos++;
			into.type = Type.OBJECT;
			into.keys = new List<string>();
			into.list = new List<JSONObject>();
			SkipSpace(s, ref pos);
			if (pos < s.Length && s[pos] == '}') { pos++; return; }
			while (true)
			{
				SkipSpace(s, ref pos);
				if (pos >= s.Length || s[pos] != '"')
					throw new FormatException();
				string key = ParseString(s, ref pos);
				Expect(s, ref pos, ':');
				JSONObject val = new JSONObject();
				ParseValue(s, ref pos, val);
				into.keys.Add(key);
				into.list.Add(val);
				SkipSpace(s, ref pos);
				if (pos < s.Length && s[pos] == ',') { pos++; continue; }
				Expect(s, ref pos, '}');
				return;
			}
		}
		if (c == '[')
		{
			pos++;
			into.type = Type.ARRAY;
			into.list = new List<JSONObject>();
			SkipSpace(s, ref pos);
			if (pos < s.Length && s[pos] == ']') { pos++; return; }
			while (true)
			{
				JSONObject val = new JSONObject();
				ParseValue(s, ref pos, val);
				into.list.Add(val);
				SkipSpace(s, ref pos);
				if (pos < s.Length && s[pos] == ',') { pos++; continue; }
				Expect(s, ref pos, ']');
				return;
			}
		}
		if (c == '"')
		{
			into.type = Type.STRING;
			into.str = ParseString(s, ref pos);
			return;
		}
		if (Word(s, ref pos, "true")) { into.type = Type.BOOL; into.b = true; return; }
		if (Word(s, ref pos, "false")) { into.type = Type.BOOL; into.b = false; return; }
		if (Word(s, ref pos, "null")) { into.type = Type.NULL; return; }
		ParseNumber(s, ref pos, into);
	}

	static bool Word(string s, ref int pos, string word)
	{
		if (string.CompareOrdinal(s, pos, word, 0, word.Length) != 0)
			return false;
		pos += word.Length;
		return true;
	}

	static void ParseNumber(string s, ref int pos, JSONObject into)
	{
		int start = pos;
		bool fraction = false;
		while (pos < s.Length)
		{
			char c = s[pos];
			if (c >= '0' && c <= '9' || c == '-' || c == '+') { pos++; continue; }
			if (c == '.' || c == 'e' || c == 'E') { fraction = true; pos++; continue; }
			break;
		}
		string text = s.Substring(start, pos - start);
		into.type = Type.NUMBER;
		long l;
		double d;
		if (!fraction && long.TryParse(text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out l))
		{
			into.i = l;
			into.n = l;
			into.useInt = true;
		}
		else if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
		{
			into.n = (float)d;
			into.i = (long)d;
		}
		else
			throw new FormatException();
	}

	static string ParseString(string s, ref int pos)
	{
		pos++; // opening quote
		StringBuilder sb = new StringBuilder();
		while (true)
		{
			if (pos >= s.Length)
				throw new FormatException();
			char c = s[pos++];
			if (c == '"')
				return sb.ToString();
			if (c != '\\')
			{
				sb.Append(c);
				continue;
			}
			if (pos >= s.Length)
				throw new FormatException();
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
					int code;
					if (pos + 4 > s.Length || !int.TryParse(s.Substring(pos, 4), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out code))
						throw new FormatException();
					sb.Append((char)code);
					pos += 4;
					break;
				default: throw new FormatException();
			}
		}
	}

	#endregion

	#region Printing

	public override string ToString()
	{
		StringBuilder sb = new StringBuilder();
		Stringify(sb);
		return sb.ToString();
	}

	static string NumberText(JSONObject o)
	{
		return o.useInt ? o.i.ToString(CultureInfo.InvariantCulture) : o.n.ToString("R", CultureInfo.InvariantCulture);
	}

	void Stringify(StringBuilder sb)
	{
		switch (type)
		{
			case Type.STRING: WriteString(sb, str); break;
			case Type.NUMBER: sb.Append(NumberText(this)); break;
			case Type.BOOL: sb.Append(b ? "true" : "false"); break;
			case Type.NULL: sb.Append("null"); break;
			case Type.OBJECT:
				sb.Append('{');
				for (int k = 0; k < list.Count; k++)
				{
					if (k > 0) sb.Append(',');
					WriteString(sb, keys[k]);
					sb.Append(':');
					list[k].Stringify(sb);
				}
				sb.Append('}');
				break;
			case Type.ARRAY:
				sb.Append('[');
				for (int k = 0; k < list.Count; k++)
				{
					if (k > 0) sb.Append(',');
					list[k].Stringify(sb);
				}
				sb.Append(']');
				break;
		}
	}

	// as JSON: quotes, backslashes and control characters escaped; letters of every language kept
	static void WriteString(StringBuilder sb, string s)
	{
		sb.Append('"').Append(s == null ? "" : JsonEncodedText.Encode(s, JavaScriptEncoder.UnsafeRelaxedJsonEscaping).Value).Append('"');
	}

	#endregion
}
