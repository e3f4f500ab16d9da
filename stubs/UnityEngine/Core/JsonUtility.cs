// Stand-in for the game engine's JsonUtility, following its serializer's rules: public fields and
// [SerializeField] private fields (not [NonSerialized], static or readonly) of [Serializable] classes and
// structs; arrays and List<T>; enums as numbers; no properties, dictionaries or null class fields; Object
// references as {"instanceID":n}; the top level must be an object (a List serializes to "{}").
// Reading uses System.Text.Json; fields missing from the JSON keep their values.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine
{
	public static class JsonUtility
	{
		const int MaxDepth = 10;

		public static string ToJson(object obj) { return ToJson(obj, false); }

		public static string ToJson(object obj, bool prettyPrint)
		{
			if (obj == null) return "";
			Type t = obj.GetType();
			// This stub writes engine objects other than MonoBehaviour and ScriptableObject field
			// by field, while Unity's ToJson throws an ArgumentException for them.
			if (t.IsPrimitive || obj is string || t.IsEnum || t.IsArray)
				throw new ArgumentException("JSON must represent an object type.");
			StringBuilder sb = new StringBuilder();
			WriteObject(sb, obj, t, prettyPrint, 0);
			return sb.ToString();
		}

		public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }

		public static object FromJson(string json, Type type)
		{
			if (string.IsNullOrEmpty(json)) return null;
			if (type == null) throw new ArgumentNullException("type");
			if (typeof(Object).IsAssignableFrom(type))
				throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
			if (type.IsAbstract || type.IsPrimitive || type == typeof(string) || type.IsArray || type.IsEnum)
				throw new ArgumentException("JSON must represent an object type.");
			object obj = NewInstance(type);
			Overwrite(json, ref obj, type);
			return obj;
		}

		public static void FromJsonOverwrite(string json, object objectToOverwrite)
		{
			if (string.IsNullOrEmpty(json)) return;
			if (objectToOverwrite == null) throw new ArgumentNullException("objectToOverwrite");
			Type t = objectToOverwrite.GetType();
			// This stub overwrites engine objects other than MonoBehaviour and ScriptableObject
			// like any other class, while Unity throws an ArgumentException for them outside the
			// Editor.
			if (t.IsValueType) throw new ArgumentException("Cannot overwrite a value type; box it or use FromJson.");
			Overwrite(json, ref objectToOverwrite, t);
		}

		static void Overwrite(string json, ref object obj, Type type)
		{
			JsonDocument doc;
			try { doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip }); }
			catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message); }
			using (doc)
			{
				if (doc.RootElement.ValueKind != JsonValueKind.Object) throw new ArgumentException("JSON must represent an object type.");
				ReadInto(doc.RootElement, obj, type, 0);
			}
		}

		// ---------------- field rules ----------------

		static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();

		static FieldInfo[] SerializedFields(Type type)
		{
			lock (s_Fields)
			{
				FieldInfo[] r;
				if (s_Fields.TryGetValue(type, out r)) return r;
				List<Type> chain = new List<Type>();
				for (Type t = type; t != null && t != typeof(object) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(ValueType); t = t.BaseType)
					chain.Insert(0, t);
				List<FieldInfo> list = new List<FieldInfo>();
				foreach (Type t in chain)
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
						if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
						if (!IsSerializableType(f.FieldType, 0)) continue;
						list.Add(f);
					}
				r = list.ToArray();
				s_Fields[type] = r;
				return r;
			}
		}

		static bool IsEngineStruct(Type t)
		{
			return t == typeof(Vector2) || t == typeof(Vector3) || t == typeof(Vector4) || t == typeof(Vector2Int) || t == typeof(Quaternion)
				|| t == typeof(Color) || t == typeof(Color32) || t == typeof(Rect) || t == typeof(Bounds);
		}

		static bool IsSerializableType(Type t, int depth)
		{
			if (depth > 2) return true;
			if (t.IsPrimitive || t == typeof(string) || t.IsEnum) return t != typeof(IntPtr) && t != typeof(UIntPtr);
			if (typeof(Object).IsAssignableFrom(t)) return true;
			if (IsEngineStruct(t)) return true;
			if (t.IsArray) return t.GetArrayRank() == 1 && !IsCollection(t.GetElementType()) && IsSerializableType(t.GetElementType(), depth + 1);
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				Type e = t.GetGenericArguments()[0];
				return !IsCollection(e) && IsSerializableType(e, depth + 1);
			}
			if (t.IsAbstract || t.IsInterface || t == typeof(object) || typeof(Delegate).IsAssignableFrom(t)) return false;
			if (t.IsGenericTypeDefinition) return false;
			return t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != typeof(object).Assembly && !typeof(IDictionary).IsAssignableFrom(t);
		}

		static bool IsCollection(Type t) { return t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)); }

		static object NewInstance(Type t)
		{
			if (t.IsValueType) return Activator.CreateInstance(t);
			ConstructorInfo c = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			if (c != null) return c.Invoke(null);
			return System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
		}

		// ---------------- writing ----------------

		static void Indent(StringBuilder sb, bool pretty, int level)
		{
			if (!pretty) return;
			sb.Append('\n');
			sb.Append(' ', level * 4);
		}

		static void WriteObject(StringBuilder sb, object obj, Type type, bool pretty, int depth)
		{
			sb.Append('{');
			bool first = true;
			foreach (FieldInfo f in SerializedFields(type))
			{
				if (!first) sb.Append(',');
				first = false;
				Indent(sb, pretty, depth + 1);
				WriteString(sb, f.Name);
				sb.Append(pretty ? ": " : ":");
				WriteValue(sb, f.GetValue(obj), f.FieldType, pretty, depth + 1);
			}
			if (!first) Indent(sb, pretty, depth);
			sb.Append('}');
		}

		static void WriteValue(StringBuilder sb, object v, Type type, bool pretty, int depth)
		{
			CultureInfo inv = CultureInfo.InvariantCulture;
			if (type == typeof(string)) { WriteString(sb, (string)v ?? ""); return; }
			if (type == typeof(bool)) { sb.Append((bool)v ? "true" : "false"); return; }
			if (type == typeof(float)) { sb.Append(FormatFloat((float)v)); return; }
			if (type == typeof(double)) { sb.Append(((double)v).ToString("R", inv)); return; }
			if (type == typeof(char)) { sb.Append((int)(char)v); return; }
			if (type.IsEnum) { sb.Append(Convert.ToInt64(v, inv).ToString(inv)); return; }
			if (type.IsPrimitive) { sb.Append(Convert.ToString(v, inv)); return; }
			if (typeof(Object).IsAssignableFrom(type))
			{
				Object o = v as Object;
				sb.Append("{\"instanceID\":").Append(o != null ? o.GetInstanceID() : 0).Append('}');
				return;
			}
			if (type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)))
			{
				Type et = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
				sb.Append('[');
				IList list = v as IList;
				bool first = true;
				if (list != null && depth < MaxDepth)
					foreach (object item in list)
					{
						if (!first) sb.Append(',');
						first = false;
						Indent(sb, pretty, depth + 1);
						WriteValue(sb, item, et, pretty, depth + 1);
					}
				if (!first) Indent(sb, pretty, depth);
				sb.Append(']');
				return;
			}
			if (v == null)
			{
				if (depth >= MaxDepth) { sb.Append("{}"); return; }
				v = NewInstance(type);
			}
			if (depth >= MaxDepth) { sb.Append("{}"); return; }
			WriteObject(sb, v, type, pretty, depth);
		}

		static string FormatFloat(float f)
		{
			if (float.IsNaN(f)) return "NaN";
			if (float.IsPositiveInfinity(f)) return "Infinity";
			if (float.IsNegativeInfinity(f)) return "-Infinity";
			return f.ToString("R", CultureInfo.InvariantCulture);
		}

		static void WriteString(StringBuilder sb, string s)
		{
			sb.Append('"').Append(JsonEncodedText.Encode(s, JavaScriptEncoder.UnsafeRelaxedJsonEscaping).Value).Append('"');
		}

		// ---------------- reading ----------------

		static void ReadInto(JsonElement el, object obj, Type type, int depth)
		{
			if (depth > MaxDepth) return;
			foreach (FieldInfo f in SerializedFields(type))
			{
				JsonElement v;
				if (!el.TryGetProperty(f.Name, out v)) continue;
				object current = f.GetValue(obj);
				bool ok;
				object nv = ReadValue(v, f.FieldType, current, depth + 1, out ok);
				if (ok) f.SetValue(obj, nv);
			}
		}

		static object ReadValue(JsonElement v, Type type, object current, int depth, out bool ok)
		{
			ok = true;
			CultureInfo inv = CultureInfo.InvariantCulture;
			try
			{
				if (type == typeof(string))
				{
					if (v.ValueKind == JsonValueKind.String) return v.GetString();
					if (v.ValueKind == JsonValueKind.Number || v.ValueKind == JsonValueKind.True || v.ValueKind == JsonValueKind.False) return v.GetRawText();
					ok = false; return null;
				}
				if (type == typeof(bool))
				{
					if (v.ValueKind == JsonValueKind.True) return true;
					if (v.ValueKind == JsonValueKind.False) return false;
					if (v.ValueKind == JsonValueKind.Number) return v.GetDouble() != 0;
					ok = false; return null;
				}
				if (type.IsEnum)
				{
					if (v.ValueKind == JsonValueKind.Number) return Enum.ToObject(type, (long)v.GetDouble());
					if (v.ValueKind == JsonValueKind.String) return Enum.Parse(type, v.GetString(), true);
					ok = false; return null;
				}
				if (type.IsPrimitive)
				{
					double d;
					if (v.ValueKind == JsonValueKind.Number) d = v.GetDouble();
					else if (v.ValueKind == JsonValueKind.String && double.TryParse(v.GetString(), NumberStyles.Float, inv, out d)) { }
					else if (v.ValueKind == JsonValueKind.True) d = 1;
					else if (v.ValueKind == JsonValueKind.False) d = 0;
					else { ok = false; return null; }
					if (type == typeof(float)) return (float)d;
					if (type == typeof(double)) return d;
					if (type == typeof(long) && v.ValueKind == JsonValueKind.Number && v.TryGetInt64(out long l)) return l;
					if (type == typeof(ulong) && v.ValueKind == JsonValueKind.Number && v.TryGetUInt64(out ulong ul)) return ul;
					if (type == typeof(char)) return (char)(int)d;
					return Convert.ChangeType(Math.Truncate(d), type, inv);
				}
				if (typeof(Object).IsAssignableFrom(type)) { ok = false; return null; }
				if (type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)))
				{
					if (v.ValueKind != JsonValueKind.Array) { ok = false; return null; }
					Type et = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
					List<object> items = new List<object>();
					foreach (JsonElement e in v.EnumerateArray())
					{
						bool eok;
						object item = ReadValue(e, et, null, depth + 1, out eok);
						if (!eok) item = et.IsValueType ? Activator.CreateInstance(et) : (et == typeof(string) ? "" : null);
						items.Add(item);
					}
					if (type.IsArray)
					{
						Array a = Array.CreateInstance(et, items.Count);
						for (int i = 0; i < items.Count; i++) a.SetValue(items[i], i);
						return a;
					}
					IList list = (IList)Activator.CreateInstance(type);
					foreach (object item in items) list.Add(item);
					return list;
				}
				if (v.ValueKind != JsonValueKind.Object) { ok = false; return null; }
				object target = current ?? NewInstance(type);
				if (type.IsValueType)
				{
					object box = target;
					ReadInto(v, box, type, depth);
					return box;
				}
				ReadInto(v, target, type, depth);
				return target;
			}
			catch (Exception) { ok = false; return null; }
		}
	}
}
