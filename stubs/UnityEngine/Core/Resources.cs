// Stand-in for the game engine's Resources and TextAsset: TextAssets are read from the files in
// <AppContext.BaseDirectory>/Resources (a name without extension matches any extension); prefabs are the
// GameObjects the start registers (StandIn.RegisterPrefab).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		readonly byte[] m_Bytes;

		public TextAsset() : this("") { }
		public TextAsset(string text) { m_Bytes = Encoding.UTF8.GetBytes(text ?? ""); }
		internal TextAsset(string name, byte[] bytes) { this.name = name; m_Bytes = bytes; }

		public string text
		{
			get
			{
				int skip = m_Bytes.Length >= 3 && m_Bytes[0] == 0xEF && m_Bytes[1] == 0xBB && m_Bytes[2] == 0xBF ? 3 : 0;
				return Encoding.UTF8.GetString(m_Bytes, skip, m_Bytes.Length - skip);
			}
		}

		public byte[] bytes { get { return m_Bytes; } }
		public override string ToString() { return text; }
	}

	public static class Resources
	{
		static readonly Dictionary<string, GameObject> s_Prefabs = new Dictionary<string, GameObject>(StringComparer.Ordinal);

		internal static void Reset() { s_Prefabs.Clear(); }

		internal static void RegisterPrefab(string path, GameObject prefab) { s_Prefabs[Normalize(path)] = prefab; }

		static string Normalize(string path) { return (path ?? "").Replace('\\', '/').Trim('/'); }

		static string Root { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

		static string FindFile(string path)
		{
			string p = Normalize(path);
			string dir = Path.Combine(Root, Path.GetDirectoryName(p) ?? "");
			string name = Path.GetFileName(p);
			if (!Directory.Exists(dir)) return null;
			foreach (string f in Directory.GetFiles(dir))
			{
				if (f.EndsWith(".meta", StringComparison.OrdinalIgnoreCase)) continue;
				if (Path.GetFileNameWithoutExtension(f) == name) return f;
			}
			return null;
		}

		static Object LoadFile(string file)
		{
			if (file == null) return null;
			return new TextAsset(Path.GetFileNameWithoutExtension(file), File.ReadAllBytes(file));
		}

		public static Object Load(string path)
		{
			GameObject prefab;
			if (s_Prefabs.TryGetValue(Normalize(path), out prefab) && prefab) return prefab;
			return LoadFile(FindFile(path));
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			Object o = Load(path);
			return o != null && systemTypeInstance.IsInstanceOfType(o) ? o : null;
		}

		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

		public static Object[] LoadAll(string path) { return LoadAll(path, typeof(Object)); }

		public static Object[] LoadAll(string path, Type systemTypeInstance)
		{
			List<Object> list = new List<Object>();
			string p = Normalize(path);
			foreach (KeyValuePair<string, GameObject> kv in s_Prefabs)
				if ((p.Length == 0 || kv.Key == p || kv.Key.StartsWith(p + "/")) && kv.Value && systemTypeInstance.IsInstanceOfType(kv.Value)) list.Add(kv.Value);
			string dir = Path.Combine(Root, p);
			if (Directory.Exists(dir) && systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
			{
				List<string> files = new List<string>(Directory.GetFiles(dir, "*", SearchOption.AllDirectories));
				files.Sort(StringComparer.Ordinal);
				foreach (string f in files)
					if (!f.EndsWith(".meta", StringComparison.OrdinalIgnoreCase)) list.Add(LoadFile(f));
			}
			return list.ToArray();
		}

		public static T[] LoadAll<T>(string path) where T : Object
		{
			List<T> list = new List<T>();
			foreach (Object o in LoadAll(path, typeof(T))) list.Add((T)o);
			return list.ToArray();
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			// Nothing is freed in this stub: the operation comes back already done, whereas Unity
			// unloads unreferenced assets over later frames.
			AsyncOperation op = new AsyncOperation();
			op.m_IsDone = true;
			return op;
		}

		// Every loaded object of the type: scene objects (inactive ones too), then registered prefabs.
		public static Object[] FindObjectsOfTypeAll(Type type)
		{
			// as the engine: an array of the asked type, so callers may cast it (`as Text[]`)
			List<Object> found = new List<Object>(Engine.FindObjects(type, true, true));
			if (!typeof(Object).IsAssignableFrom(type)) return found.ToArray();
			Object[] typed = (Object[])Array.CreateInstance(type, found.Count);
			found.CopyTo(typed);
			return typed;
		}

		public static T[] FindObjectsOfTypeAll<T>() where T : Object
		{
			List<T> list = new List<T>();
			foreach (Object o in Engine.FindObjects(typeof(T), true, true)) list.Add((T)o);
			return list.ToArray();
		}
	}
}
