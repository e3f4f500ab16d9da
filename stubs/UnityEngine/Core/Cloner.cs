// Stand-in for the game engine's Object.Instantiate: a deep copy of a GameObject tree. Components are new
// instances whose serialized fields (engine stand-in types: all fields) are copied; lists, arrays and
// [Serializable] objects are copied; a reference to an Object inside the copied tree points at its copy,
// other references are kept; delegates (runtime listeners) are not copied, as the engine does not serialize
// them. Awake/OnEnable of the copy run at once when it is active in the scene.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class Cloner
	{
		static readonly Assembly s_EngineAssembly = typeof(Object).Assembly;
		static readonly Dictionary<Type, FieldInfo[]> s_FieldCache = new Dictionary<Type, FieldInfo[]>();

		internal static Object Instantiate(Object original, Transform parent, bool worldSpace, bool hasPose, Vector3 position, Quaternion rotation)
		{
			if ((object)original == null || original.m_Destroyed)
				throw new ArgumentException("The Object you want to instantiate is null.");
			if ((object)parent != null && parent.m_Destroyed) parent = null;

			GameObject srcRoot = original as GameObject;
			if (srcRoot == null && original is Component) srcRoot = ((Component)original).m_GameObject;
			if (srcRoot == null)
			{
				Object copy = original.CloneShallow();
				copy.name = original.name + "(Clone)";
				copy.OnCloned(original);
				return copy;
			}

			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
			Engine.s_DeferDepth++;
			GameObject cloneRoot;
			try
			{
				cloneRoot = CloneShell(srcRoot, null, map, pairs);
				foreach (var kv in pairs) CopyComponent(kv.Key, kv.Value, map);
				cloneRoot.name = srcRoot.name + "(Clone)";

				Transform src = srcRoot.m_Transform, dst = cloneRoot.m_Transform;
				Vector3 wp = src.position; Quaternion wr = src.rotation; Vector3 ws = src.lossyScale;
				if (parent != null)
				{
					dst.m_Parent = parent;
					parent.m_Children.Add(dst);
					if (hasPose) { dst.position = position; dst.rotation = rotation; }
					else if (worldSpace)
					{
						dst.rotation = wr;
						Vector3 ps = parent.lossyScale;
						dst.localScale = new Vector3(ps.x != 0f ? ws.x / ps.x : 0f, ps.y != 0f ? ws.y / ps.y : 0f, ps.z != 0f ? ws.z / ps.z : 0f);
						dst.position = wp;
					}
				}
				else
				{
					Engine.AddRoot(dst);
					if (hasPose) { dst.position = position; dst.rotation = rotation; }
					else if (src.m_Parent != null) { dst.localRotation = wr; dst.localScale = ws; dst.localPosition = wp; }
				}
			}
			finally { Engine.s_DeferDepth--; }
			Engine.ActivateTree(cloneRoot);
			return (Object)map[original];
		}

		static GameObject CloneShell(GameObject src, Transform parent, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
		{
			GameObject go = new GameObject(true);
			go.m_GOName = src.m_GOName;
			go.m_ActiveSelf = src.m_ActiveSelf;
			go.m_Tag = src.m_Tag;
			go.layer = src.layer;
			map[src] = go;
			foreach (Component c in src.m_Components)
			{
				Component copy;
				if (c is Transform)
				{
					Transform t = c is RectTransform ? new RectTransform() : new Transform();
					((Transform)c).CopyTo(t);
					t.m_Parent = parent;
					go.m_Transform = t;
					copy = t;
				}
				else
				{
					try { copy = (Component)Activator.CreateInstance(c.GetType(), true); }
					catch (TargetInvocationException e) { throw e.InnerException ?? e; }
					Behaviour b = c as Behaviour;
					if (b != null) ((Behaviour)copy).m_Enabled = b.m_Enabled;
					pairs.Add(new KeyValuePair<Component, Component>(c, copy));
				}
				copy.m_GameObject = go;
				go.m_Components.Add(copy);
				map[c] = copy;
			}
			foreach (Transform child in src.m_Transform.m_Children)
			{
				if (child.m_Destroyed) continue;
				GameObject cc = CloneShell(child.m_GameObject, go.m_Transform, map, pairs);
				go.m_Transform.m_Children.Add(cc.m_Transform);
			}
			return go;
		}

		static bool IsEngineType(Type t) { return t.Assembly == s_EngineAssembly; }

		static bool IsCoreBase(Type t)
		{
			return t == typeof(MonoBehaviour) || t == typeof(Behaviour) || t == typeof(Component) || t == typeof(Object) || t == typeof(object);
		}

		// The fields the engine would serialize: public or [SerializeField], not [NonSerialized], not readonly;
		// for types of the engine stand-in itself every instance field.
		static FieldInfo[] FieldsOf(Type type)
		{
			FieldInfo[] result;
			lock (s_FieldCache)
				if (s_FieldCache.TryGetValue(type, out result)) return result;
			List<FieldInfo> list = new List<FieldInfo>();
			for (Type t = type; t != null && !IsCoreBase(t); t = t.BaseType)
			{
				bool engine = IsEngineType(t);
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (engine) { list.Add(f); continue; }
					if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
					if (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) list.Add(f);
				}
			}
			result = list.ToArray();
			lock (s_FieldCache) s_FieldCache[type] = result;
			return result;
		}

		static void CopyComponent(Component src, Component dst, Dictionary<object, object> map)
		{
			CopyFields(src, dst, src.GetType(), map);
		}

		static void CopyFields(object src, object dst, Type type, Dictionary<object, object> map)
		{
			foreach (FieldInfo f in FieldsOf(type))
			{
				bool engine = IsEngineType(f.DeclaringType);
				object value;
				if (CopyValue(f.GetValue(src), f.FieldType, engine, map, 0, out value)) f.SetValue(dst, value);
			}
		}

		// Returns false when the engine would not serialize the value (the copy keeps its constructor's value).
		static bool CopyValue(object v, Type declared, bool engine, Dictionary<object, object> map, int depth, out object result)
		{
			result = v;
			// A null field stays null in the copy. Unity's serializer instead gives a null field
			// of a custom [Serializable] class a new default instance in the clone.
			if (v == null) return !typeof(Delegate).IsAssignableFrom(declared) && !IsDelegateCollection(declared);
			Type t = v.GetType();
			if (t.IsPrimitive || t.IsEnum || v is string || v is decimal) return true;
			Object uo = v as Object;
			if ((object)uo != null)
			{
				object mapped;
				if (map.TryGetValue(uo, out mapped)) result = mapped;
				return true;
			}

			// delegates (runtime listeners) are never serialized: the copy keeps its constructor's value
			if (v is Delegate || IsDelegateCollection(t)) return false;
			if (depth > 10) return engine;
			if (t.IsValueType)
			{
				if (IsEngineType(t) || t.IsPrimitive) return true;
				object box = RuntimeHelpers.GetObjectValue(v);
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				{
					object fv;
					if (CopyValue(f.GetValue(box), f.FieldType, engine || IsEngineType(t), map, depth + 1, out fv)) f.SetValue(box, fv);
				}
				result = box;
				return true;
			}
			object seen;
			// A plain object reached twice shares one copy through map. Unity's serializer writes
			// a [Serializable] class inline at each place, so two fields holding one object get
			// two separate copies in a Unity clone.
			if (map.TryGetValue(v, out seen)) { result = seen; return true; }
			if (t.IsArray)
			{
				Array a = (Array)v;
				if (a.Rank != 1) return engine;
				Array copy = Array.CreateInstance(t.GetElementType(), a.Length);
				map[v] = copy;
				for (int i = 0; i < a.Length; i++)
				{
					object e;
					if (CopyValue(a.GetValue(i), t.GetElementType(), engine, map, depth + 1, out e)) copy.SetValue(e, i);
				}
				result = copy;
				return true;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList src = (IList)v;
				IList copy = (IList)Activator.CreateInstance(t, src.Count);
				map[v] = copy;
				Type et = t.GetGenericArguments()[0];
				foreach (object item in src)
				{
					object e;
					if (CopyValue(item, et, engine, map, depth + 1, out e)) copy.Add(e);
					else copy.Add(null);
				}
				result = copy;
				return true;
			}
			if (engine && v is IDictionary && t.GetConstructor(Type.EmptyTypes) != null)
			{
				IDictionary src = (IDictionary)v;
				IDictionary copy = (IDictionary)Activator.CreateInstance(t);
				map[v] = copy;
				foreach (DictionaryEntry de in src)
				{
					object val;
					if (!CopyValue(de.Value, typeof(object), true, map, depth + 1, out val)) val = de.Value;
					copy[de.Key] = val;
				}
				result = copy;
				return true;
			}
			bool system = t.Assembly == typeof(object).Assembly || (t.Namespace != null && t.Namespace.StartsWith("System"));
			if (!system && t.IsDefined(typeof(SerializableAttribute), false))
			{
				if (t.IsAbstract) return engine;
				object copy;
				ConstructorInfo ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
				try { copy = ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(t); }
				catch (Exception) { return engine; }
				map[v] = copy;
				for (Type bt = t; bt != null && bt != typeof(object); bt = bt.BaseType)
				{
					bool eng = IsEngineType(bt);
					foreach (FieldInfo f in bt.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (!eng && (f.IsDefined(typeof(NonSerializedAttribute), false) || (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)))) continue;
						object fv;
						if (CopyValue(f.GetValue(v), f.FieldType, eng, map, depth + 1, out fv)) f.SetValue(copy, fv);
					}
				}
				result = copy;
				return true;
			}
			return engine;
		}

		static bool IsDelegateCollection(Type t)
		{
			if (t.IsArray) return typeof(Delegate).IsAssignableFrom(t.GetElementType());
			if (t.IsGenericType)
				foreach (Type a in t.GetGenericArguments()) if (typeof(Delegate).IsAssignableFrom(a)) return true;
			return false;
		}
	}
}
