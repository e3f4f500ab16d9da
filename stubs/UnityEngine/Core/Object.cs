// Stand-in for the game engine's UnityEngine.Object: instance ids, names, the engine's null rules
// (a destroyed object compares equal to null and converts to false), Destroy/Instantiate/Find helpers.
using System;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine
{
	public class Object
	{
		static int s_NextInstanceID;
		internal int m_InstanceID;
		string m_Name = "";
		internal volatile bool m_Destroyed;

		public Object() { m_InstanceID = Interlocked.Increment(ref s_NextInstanceID); }

		public string name
		{
			get { return GetName(); }
			set { SetName(value); }
		}

		internal virtual string GetName() { return m_Name; }
		internal virtual void SetName(string value) { m_Name = value; }

		public int GetInstanceID() { return m_InstanceID; }

		public override int GetHashCode() { return m_InstanceID; }

		public override bool Equals(object other)
		{
			Object obj = other as Object;
			if (obj == null && other != null && !(other is Object)) return false;
			return CompareBaseObjects(this, obj);
		}

		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		static bool CompareBaseObjects(Object lhs, Object rhs)
		{
			bool lhsNull = (object)lhs == null, rhsNull = (object)rhs == null;
			if (lhsNull && rhsNull) return true;
			if (rhsNull) return lhs.m_Destroyed;
			if (lhsNull) return rhs.m_Destroyed;
			return ReferenceEquals(lhs, rhs);
		}

		public static bool operator ==(Object x, Object y) { return CompareBaseObjects(x, y); }
		public static bool operator !=(Object x, Object y) { return !CompareBaseObjects(x, y); }
		public static implicit operator bool(Object exists) { return !CompareBaseObjects(exists, null); }

		// Called when a non-component object (texture, clip, ...) is destroyed.
		internal virtual void OnDestroyed() { }
		// Called on a shallow copy made by Instantiate of a non-GameObject object (texture, material, ...).
		internal virtual void OnCloned(Object original) { }

		internal Object CloneShallow() { Object o = (Object)MemberwiseClone(); o.m_InstanceID = Interlocked.Increment(ref s_NextInstanceID); o.m_Destroyed = false; return o; }

		// --- destruction ---
		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t) { if ((object)obj == null) return; Engine.ScheduleDestroy(obj, t); }
		public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }
		/// <summary>
		/// allowDestroyingAssets is ignored in this stub, so any object is destroyed at once,
		/// unlike Unity, which refuses to destroy an asset unless that flag is true.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) { if ((object)obj == null) return; Engine.DestroyNow(obj); }
		public static void DontDestroyOnLoad(Object target) { Engine.DontDestroyOnLoad(target); }

		// --- instantiation ---
		public static Object Instantiate(Object original) { return Cloner.Instantiate(original, null, false, false, Vector3.zero, Quaternion.identity); }
		public static Object Instantiate(Object original, Transform parent) { return Cloner.Instantiate(original, parent, false, false, Vector3.zero, Quaternion.identity); }
		public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) { return Cloner.Instantiate(original, parent, instantiateInWorldSpace, false, Vector3.zero, Quaternion.identity); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Cloner.Instantiate(original, null, true, true, position, rotation); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) { return Cloner.Instantiate(original, parent, true, true, position, rotation); }
		public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
		public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Instantiate((Object)original, parent); }
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Instantiate((Object)original, parent, worldPositionStays); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Instantiate((Object)original, position, rotation); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)Instantiate((Object)original, position, rotation, parent); }

		// --- finding (active scene objects only, as the engine does) ---
		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
		public static Object FindObjectOfType(Type type)
		{
			foreach (Object o in Engine.FindObjects(type, false, false)) return o;
			return null;
		}
	}

	/// <summary>
	/// This derives straight from Exception here, while Unity's UnityException derives from
	/// SystemException, so a catch of SystemException does not catch it in this stub.
	/// </summary>
	public class UnityException : Exception
	{
		public UnityException() { }
		public UnityException(string message) : base(message) { }
	}

	/// <summary>
	/// This also derives from Exception here rather than from SystemException as in Unity.
	/// </summary>
	public class MissingReferenceException : Exception
	{
		public MissingReferenceException() { }
		public MissingReferenceException(string message) : base(message) { }
	}
}
