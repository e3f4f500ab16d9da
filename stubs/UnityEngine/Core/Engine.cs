// Stand-in for the game engine's player loop: scene roots, life-cycle messages (called by reflection as the
// engine calls them), activation rules, coroutines, deferred Destroy and scene loading.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	internal static class Engine
	{
		internal static readonly List<Transform> s_Roots = new List<Transform>();
		internal static readonly List<Transform> s_PrefabRoots = new List<Transform>();
		internal static int s_DeferDepth;
		internal static bool s_InFrame;
		internal static readonly ConcurrentQueue<Action> s_Posted = new ConcurrentQueue<Action>();
		internal static Thread s_MainThread = Thread.CurrentThread;

		static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
		static readonly List<KeyValuePair<Object, float>> s_PendingDestroy = new List<KeyValuePair<Object, float>>();

		// ---------------- scene membership ----------------

		internal static void AddRoot(Transform t)
		{
			s_Roots.Add(t);
		}

		internal static bool InScene(GameObject go)
		{
			if (go == null || go.m_Destroyed || go.m_Transform == null) return false;
			return !go.m_Transform.root.m_GameObject.m_IsPrefab;
		}

		internal static bool IsLive(GameObject go)
		{
			return go != null && !go.m_Destroyed && go.activeInHierarchy && InScene(go);
		}

		internal static List<Transform> SiblingList(Transform t)
		{
			if (t.m_Parent != null) return t.m_Parent.m_Children;
			return t.m_GameObject.m_IsPrefab ? s_PrefabRoots : s_Roots;
		}

		internal static List<Transform> SceneRoots()
		{
			List<Transform> l = new List<Transform>();
			foreach (Transform t in s_Roots) if (!t.m_Destroyed) l.Add(t);
			return l;
		}

		internal static IEnumerable<Transform> Descendants(Transform t, bool includeInactive)
		{
			if (t == null || t.m_Destroyed) yield break;
			if (!includeInactive && !t.m_GameObject.activeInHierarchy) yield break;
			Stack<Transform> stack = new Stack<Transform>();
			stack.Push(t);
			while (stack.Count > 0)
			{
				Transform cur = stack.Pop();
				if (cur.m_Destroyed) continue;
				if (!includeInactive && !cur.m_GameObject.m_ActiveSelf) continue;
				yield return cur;
				for (int i = cur.m_Children.Count - 1; i >= 0; i--) stack.Push(cur.m_Children[i]);
			}
		}

		internal static IEnumerable<Transform> AllSceneTransforms(bool includeInactive)
		{
			foreach (Transform r in SceneRoots())
				foreach (Transform t in Descendants(r, includeInactive)) yield return t;
		}

		internal static IEnumerable<Component> ComponentsInChildren(GameObject go, Type type, bool includeInactive)
		{
			foreach (Transform t in Descendants(go.m_Transform, includeInactive))
				foreach (Component c in t.m_GameObject.m_Components.ToArray())
					if (type.IsInstanceOfType(c)) yield return c;
		}

		internal static IEnumerable<Component> ComponentsInParent(GameObject go, Type type, bool includeInactive)
		{
			if (!includeInactive && !go.activeInHierarchy) yield break;
			for (Transform t = go.m_Transform; t != null; t = t.m_Parent)
			{
				if (!includeInactive && !t.m_GameObject.activeInHierarchy) continue;
				foreach (Component c in t.m_GameObject.m_Components.ToArray())
					if (type.IsInstanceOfType(c)) yield return c;
			}
		}

		internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive, bool includePrefabs)
		{
			List<Transform> roots = SceneRoots();
			if (includePrefabs) roots.AddRange(s_PrefabRoots);
			foreach (Transform r in roots)
				foreach (Transform t in Descendants(r, includeInactive))
				{
					GameObject go = t.m_GameObject;
					if (type.IsInstanceOfType(go)) yield return go;
					foreach (Component c in go.m_Components.ToArray())
						if (type.IsInstanceOfType(c)) yield return c;
				}
		}

		internal static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject;
			if (go == null && target is Component) go = ((Component)target).m_GameObject;
			if (go == null) return;
			if (go.m_Transform.m_Parent != null)
			{
				Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
				return;
			}
			go.m_DontDestroyOnLoad = true;
		}

		// Moves a tree out of the scene: it keeps its state but gets no messages (a prefab asset).
		internal static void MakePrefab(GameObject go)
		{
			bool wasLive = IsLive(go);
			Transform t = go.m_Transform;
			if (t.m_Parent != null) { t.m_Parent.m_Children.Remove(t); t.m_Parent = null; }
			s_Roots.Remove(t);
			if (!s_PrefabRoots.Contains(t)) s_PrefabRoots.Add(t);
			go.m_IsPrefab = true;
			if (wasLive) DeactivateTree(go);
		}

		// ---------------- hierarchy ----------------

		internal static void SetParent(Transform t, Transform p, bool worldPositionStays)
		{
			if ((object)p != null && p.m_Destroyed) p = null;
			if (p == t.m_Parent) return;
			if (p != null && p.IsChildOf(t))
			{
				Debug.LogError("Cannot make '" + t.name + "' a child of its own descendant '" + p.name + "'.");
				return;
			}
			GameObject go = t.m_GameObject;
			bool wasLive = IsLive(go);
			Vector3 wp = Vector3.zero, ws = Vector3.one;
			Quaternion wr = Quaternion.identity;
			if (worldPositionStays) { wp = t.position; wr = t.rotation; ws = t.lossyScale; }

			if (t.m_Parent != null) t.m_Parent.m_Children.Remove(t);
			else { s_Roots.Remove(t); s_PrefabRoots.Remove(t); }
			t.m_Parent = p;
			if (p != null) p.m_Children.Add(t);
			else
			{
				go.m_IsPrefab = false;
				s_Roots.Add(t);
			}

			if (worldPositionStays)
			{
				t.rotation = wr;
				Vector3 ps = p != null ? p.lossyScale : Vector3.one;
				t.localScale = new Vector3(ps.x != 0f ? ws.x / ps.x : 0f, ps.y != 0f ? ws.y / ps.y : 0f, ps.z != 0f ? ws.z / ps.z : 0f);
				t.position = wp;
			}
			LiveChanged(go, wasLive);
		}

		internal static void ReplaceTransformWithRect(GameObject go)
		{
			Transform old = go.m_Transform;
			RectTransform rt = new RectTransform();
			rt.m_GameObject = go;
			rt.m_LocalPosition = old.m_LocalPosition;
			rt.m_LocalRotation = old.m_LocalRotation;
			rt.m_LocalScale = old.m_LocalScale;
			rt.m_Parent = old.m_Parent;
			List<Transform> siblings = SiblingList(old);
			int idx = siblings.IndexOf(old);
			if (idx >= 0) siblings[idx] = rt;
			foreach (Transform c in old.m_Children) { c.m_Parent = rt; rt.m_Children.Add(c); }
			old.m_Children.Clear();
			go.m_Components[0] = rt;
			go.m_Transform = rt;
			old.m_Destroyed = true;
		}

		// ---------------- components & life cycle ----------------

		internal static Component AddComponent(GameObject go, Type type)
		{
			if (go == null || go.m_Destroyed) throw new MissingReferenceException("The object of type 'GameObject' has been destroyed but you are still trying to access it.");
			if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type.IsInterface)
			{
				Debug.LogError("AddComponent asking for invalid type " + (type == null ? "null" : type.FullName));
				return null;
			}
			if (type == typeof(Transform)) return null;
			if (type == typeof(RectTransform))
			{
				if (!(go.m_Transform is RectTransform)) ReplaceTransformWithRect(go);
				return go.m_Transform;
			}
			foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
					if (req != null && go.GetComponent(req) == null) AddComponent(go, req);

			Component c;
			try { c = (Component)Activator.CreateInstance(type, true); }
			catch (TargetInvocationException e) { throw e.InnerException ?? e; }
			c.m_GameObject = go;
			go.m_Components.Add(c);
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null && s_DeferDepth == 0 && IsLive(go))
			{
				mb.m_Awoken = true;
				SendLifecycle(mb, "Awake");
				if (mb.m_Enabled && !mb.m_OnEnableCalled && !mb.m_Destroyed && IsLive(go))
				{
					mb.m_OnEnableCalled = true;
					SendLifecycle(mb, "OnEnable");
				}
				AfterFirstAwake(mb);
			}
			return c;
		}

		internal static void LiveChanged(GameObject go, bool wasLive)
		{
			bool now = IsLive(go);
			if (!wasLive && now) ActivateTree(go);
			else if (wasLive && !now) DeactivateTree(go);
		}

		internal static void ActivateTree(GameObject go)
		{
			if (s_DeferDepth > 0) return;
			AwakeAndEnable(go);
		}

		static void AwakeAndEnable(GameObject go)
		{
			if (!IsLive(go)) return;
			foreach (Component c in go.m_Components.ToArray())
			{
				if (!IsLive(go)) return;
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null || mb.m_Destroyed || mb.m_GameObject != go) continue;
				bool first = !mb.m_Awoken;
				if (first)
				{
					mb.m_Awoken = true;
					SendLifecycle(mb, "Awake");
				}
				if (mb.m_Enabled && !mb.m_OnEnableCalled && !mb.m_Destroyed && IsLive(go))
				{
					mb.m_OnEnableCalled = true;
					SendLifecycle(mb, "OnEnable");
				}
				if (first) AfterFirstAwake(mb);
			}
			foreach (Transform child in go.m_Transform.m_Children.ToArray())
				if (child.m_Parent == go.m_Transform && !child.m_Destroyed) AwakeAndEnable(child.m_GameObject);
		}

		// The engine sends OnApplicationFocus(true) and OnApplicationPause(false) to a behaviour as it starts, after Awake.
		static void AfterFirstAwake(MonoBehaviour mb)
		{
			if (mb.m_Destroyed) return;
			SendLifecycle(mb, "OnApplicationFocus", true);
			if (!mb.m_Destroyed) SendLifecycle(mb, "OnApplicationPause", false);
		}

		static void DeactivateTree(GameObject go)
		{
			foreach (Component c in go.m_Components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null) continue;
				if (mb.m_OnEnableCalled)
				{
					mb.m_OnEnableCalled = false;
					SendLifecycle(mb, "OnDisable");
				}
				StopCoroutines(mb, null);
			}
			foreach (Transform child in go.m_Transform.m_Children.ToArray())
				if (!child.m_Destroyed) DeactivateTree(child.m_GameObject);
		}

		internal static void EnabledChanged(MonoBehaviour mb)
		{
			if (mb.m_Destroyed) return;
			if (mb.m_Enabled)
			{
				if (s_DeferDepth == 0 && IsLive(mb.m_GameObject))
				{
					if (!mb.m_Awoken) { mb.m_Awoken = true; SendLifecycle(mb, "Awake"); }
					if (!mb.m_OnEnableCalled && mb.m_Enabled && !mb.m_Destroyed)
					{
						mb.m_OnEnableCalled = true;
						SendLifecycle(mb, "OnEnable");
					}
				}
			}
			else if (mb.m_OnEnableCalled)
			{
				mb.m_OnEnableCalled = false;
				SendLifecycle(mb, "OnDisable");
			}
		}

		// Runs build with Awake/OnEnable deferred until it returns (as the engine deserialises a scene or prefab first).
		internal static void Deferred(Action build)
		{
			s_DeferDepth++;
			try { build(); }
			finally { s_DeferDepth--; }
			ActivateAll();
		}

		internal static void ActivateAll()
		{
			if (s_DeferDepth > 0) return;
			foreach (Transform r in SceneRoots()) ActivateTree(r.m_GameObject);
		}

		// ---------------- destruction ----------------

		internal static void ScheduleDestroy(Object obj, float t)
		{
			if (obj.m_Destroyed) return;
			lock (s_PendingDestroy) s_PendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + Math.Max(0f, t)));
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj == null || obj.m_Destroyed) return;
			if (obj is GameObject) { DestroyGameObject((GameObject)obj); return; }
			if (obj is Transform)
			{
				Debug.LogError("Can't destroy Transform component of '" + obj.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead. Destroying the transform component is not allowed.");
				return;
			}
			Component c = obj as Component;
			if (c != null)
			{
				NotifyDestroy(c);
				if (c.m_GameObject != null) c.m_GameObject.m_Components.Remove(c);
				c.m_Destroyed = true;
				return;
			}
			obj.m_Destroyed = true;
			obj.OnDestroyed();
		}

		static void NotifyDestroy(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb == null) return;
			if (mb.m_OnEnableCalled)
			{
				mb.m_OnEnableCalled = false;
				SendLifecycle(mb, "OnDisable");
			}
			StopCoroutines(mb, null);
			if (mb.m_Awoken)
			{
				mb.m_Awoken = false;
				SendLifecycle(mb, "OnDestroy");
			}
		}

		static void DestroyGameObject(GameObject go)
		{
			List<Transform> all = new List<Transform>(Descendants(go.m_Transform, true));
			foreach (Transform t in all)
				foreach (Component c in t.m_GameObject.m_Components.ToArray())
				{
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb != null && mb.m_OnEnableCalled)
					{
						mb.m_OnEnableCalled = false;
						SendLifecycle(mb, "OnDisable");
					}
				}
			foreach (Transform t in all)
				foreach (Component c in t.m_GameObject.m_Components.ToArray())
					NotifyDestroy(c);
			Transform root = go.m_Transform;
			if (root.m_Parent != null) root.m_Parent.m_Children.Remove(root);
			else { s_Roots.Remove(root); s_PrefabRoots.Remove(root); }
			foreach (Transform t in all)
			{
				// descendants added during OnDestroy are destroyed too
				foreach (Transform extra in t.m_Children.ToArray()) if (!all.Contains(extra) && !extra.m_Destroyed) DestroyGameObject(extra.m_GameObject);
				t.m_GameObject.m_Destroyed = true;
				foreach (Component c in t.m_GameObject.m_Components) c.m_Destroyed = true;
			}
		}

		static void RunPendingDestroys()
		{
			List<KeyValuePair<Object, float>> due = new List<KeyValuePair<Object, float>>();
			lock (s_PendingDestroy)
			{
				for (int i = 0; i < s_PendingDestroy.Count; i++)
					if (s_PendingDestroy[i].Value <= Time.time) { due.Add(s_PendingDestroy[i]); s_PendingDestroy.RemoveAt(i); i--; }
			}
			foreach (var kv in due) DestroyNow(kv.Key);
		}

		// ---------------- messages ----------------

		static readonly Dictionary<Type, Dictionary<string, MethodInfo>> s_MessageCache = new Dictionary<Type, Dictionary<string, MethodInfo>>();

		// Life-cycle messages take no argument, except OnApplicationPause/OnApplicationFocus (bool); methods named
		// by StartCoroutine(string[, value]) take none or one.
		internal static MethodInfo FindMessage(Type type, string name)
		{
			Dictionary<string, MethodInfo> byName;
			lock (s_MessageCache)
			{
				if (!s_MessageCache.TryGetValue(type, out byName)) { byName = new Dictionary<string, MethodInfo>(); s_MessageCache[type] = byName; }
				MethodInfo cached;
				if (byName.TryGetValue(name, out cached)) return cached;
			}
			bool boolArg = name == "OnApplicationPause" || name == "OnApplicationFocus";
			MethodInfo mi = null;
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name != name || m.IsGenericMethodDefinition) continue;
					ParameterInfo[] ps = m.GetParameters();
					if (boolArg) { if (ps.Length == 1 && ps[0].ParameterType == typeof(bool)) mi = m; }
					else if (ps.Length == 0) mi = m;
					else if (ps.Length == 1 && mi == null && !s_LifeCycle.Contains(name)) mi = m;
				}
				if (mi != null) break;
			}
			lock (s_MessageCache) byName[name] = mi;
			return mi;
		}

		static readonly HashSet<string> s_LifeCycle = new HashSet<string> { "Awake", "OnEnable", "Start", "Update", "LateUpdate", "OnDisable", "OnDestroy" };

		static object Call(MethodInfo mi, object target, object arg)
		{
			object[] args = mi.GetParameters().Length == 0 ? null : new object[] { arg };
			if (args != null && arg == null && mi.GetParameters()[0].ParameterType.IsValueType)
				args[0] = Activator.CreateInstance(mi.GetParameters()[0].ParameterType);
			try { return mi.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null); }
			catch (Exception e) { Debug.LogException(e); return null; }
		}

		internal static void SendLifecycle(MonoBehaviour mb, string message, object arg = null)
		{
			MethodInfo mi = FindMessage(mb.GetType(), message);
			if (mi == null) return;
			object r = Call(mi, mb, arg);
			IEnumerator e = r as IEnumerator;
			// Any message whose method returns an IEnumerator is run as a coroutine here, Awake,
			// Update and LateUpdate included. Unity runs Start and event messages as coroutines
			// but refuses Awake, Update and LateUpdate as coroutines.
			if (e != null && !mb.m_Destroyed) StartCoroutine(mb, e, null);
		}

		internal static IEnumerator CallForEnumerator(MonoBehaviour mb, string name, object value)
		{
			MethodInfo mi = FindMessage(mb.GetType(), name);
			if (mi == null) return null;
			return Call(mi, mb, value) as IEnumerator;
		}

		// Sends a message (e.g. OnApplicationPause) to every live behaviour of the scene.
		internal static void Broadcast(string message, object arg)
		{
			foreach (MonoBehaviour mb in CollectLive())
				if (!mb.m_Destroyed && mb.m_OnEnableCalled) SendLifecycle(mb, message, arg);
		}

		// ---------------- coroutines ----------------

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (owner.m_Destroyed || !IsLive(owner.m_GameObject))
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine co = new Coroutine();
			co.m_Owner = owner;
			co.m_Routine = routine;
			co.m_MethodName = methodName;
			co.m_Stack.Push(routine);
			s_Coroutines.Add(co);
			Step(co);
			return co;
		}

		internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> match)
		{
			foreach (Coroutine co in s_Coroutines)
				if (co.m_Owner == (object)owner && !co.m_Done && (match == null || match(co))) co.m_Done = true;
		}

		static void Step(Coroutine co)
		{
			while (!co.m_Done)
			{
				if (co.m_Owner.m_Destroyed) { co.m_Done = true; return; }
				IEnumerator top = co.m_Stack.Peek();
				bool moved;
				try { moved = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e); co.m_Done = true; return; }
				if (co.m_Done) return;
				if (!moved)
				{
					co.m_Stack.Pop();
					if (co.m_Stack.Count == 0) { co.m_Done = true; return; }
					continue;
				}
				object y = top.Current;
				co.m_WaitFrame = Time.frameCount + 1;
				co.m_WaitCo = null;
				co.m_WaitOp = null;
				if (y == null) { co.m_WaitKind = Coroutine.WaitNextFrame; return; }
				WaitForSeconds ws = y as WaitForSeconds;
				if (ws != null) { co.m_WaitKind = Coroutine.WaitSeconds; co.m_WaitTime = Time.time + ws.m_Seconds; return; }
				if (y is WaitForEndOfFrame) { co.m_WaitKind = Coroutine.WaitEndOfFrame; return; }
				Coroutine other = y as Coroutine;
				if (other != null)
				{
					if (other.m_Done) continue;
					co.m_WaitKind = Coroutine.WaitCoroutine; co.m_WaitCo = other; return;
				}
				AsyncOperation op = y as AsyncOperation;
				if (op != null) { co.m_WaitKind = Coroutine.WaitAsync; co.m_WaitOp = op; return; }
				IEnumerator inner = y as IEnumerator;
				if (inner != null) { co.m_Stack.Push(inner); continue; }
				co.m_WaitKind = Coroutine.WaitNextFrame;
				return;
			}
		}

		static void RunCoroutines(bool endOfFrame)
		{
			foreach (Coroutine co in s_Coroutines.ToArray())
			{
				if (co.m_Done) continue;
				if (co.m_Owner.m_Destroyed) { co.m_Done = true; continue; }
				bool ready;
				switch (co.m_WaitKind)
				{
					case Coroutine.WaitEndOfFrame: ready = endOfFrame; break;
					case Coroutine.WaitNextFrame: ready = !endOfFrame && Time.frameCount >= co.m_WaitFrame; break;
					case Coroutine.WaitSeconds: ready = !endOfFrame && Time.frameCount >= co.m_WaitFrame && Time.time >= co.m_WaitTime; break;
					case Coroutine.WaitCoroutine: ready = !endOfFrame && (co.m_WaitCo == null || co.m_WaitCo.m_Done); break;
					case Coroutine.WaitAsync: ready = !endOfFrame && Time.frameCount >= co.m_WaitFrame && IsDone(co.m_WaitOp); break;
					default: ready = false; break;
				}
				if (ready) Step(co);
			}
			s_Coroutines.RemoveAll(c => c.m_Done);
		}

		static bool IsDone(AsyncOperation op)
		{
			try { return op.isDone; }
			catch (Exception e) { Debug.LogException(e); return true; }
		}

		// Destroys every object (scene, kept and prefab roots) and forgets queued work.
		internal static void Reset()
		{
			foreach (Transform r in SceneRoots()) DestroyNow(r.m_GameObject);
			foreach (Transform r in s_PrefabRoots.ToArray()) DestroyNow(r.m_GameObject);
			s_Roots.Clear();
			s_PrefabRoots.Clear();
			s_Coroutines.Clear();
			lock (s_PendingDestroy) s_PendingDestroy.Clear();
			Action a;
			while (s_Posted.TryDequeue(out a)) { }
			s_DeferDepth = 0;
		}

		// ---------------- frame loop ----------------

		static List<MonoBehaviour> CollectLive()
		{
			List<MonoBehaviour> l = new List<MonoBehaviour>();
			foreach (Transform t in AllSceneTransforms(false))
				foreach (Component c in t.m_GameObject.m_Components)
				{
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb != null && mb.m_OnEnableCalled) l.Add(mb);
				}
			return l;
		}

		static bool Runs(MonoBehaviour mb)
		{
			return !mb.m_Destroyed && mb.m_Enabled && mb.m_OnEnableCalled && IsLive(mb.m_GameObject);
		}

		internal static void Frame()
		{
			if (s_InFrame) throw new InvalidOperationException("StandIn.Frame() called from inside a frame.");
			s_InFrame = true;
			s_FrameStart = System.Diagnostics.Stopwatch.GetTimestamp();
			s_MainThread = Thread.CurrentThread;
			if (!(SynchronizationContext.Current is FrameContext)) SynchronizationContext.SetSynchronizationContext(new FrameContext());
			try
			{
				Time.Advance();
				Input.BeginFrame();
				// only what was queued before this frame: a Post made now runs at the next frame
				Action posted;
				for (int n = s_Posted.Count; n > 0 && s_Posted.TryDequeue(out posted); n--)
				{
					try { posted(); } catch (Exception e) { Debug.LogException(e); }
				}
				SceneManager.ProcessPendingLoad();

				foreach (MonoBehaviour mb in CollectLive())
					if (!mb.m_Started && Runs(mb))
					{
						mb.m_Started = true;
						SendLifecycle(mb, "Start");
					}
				// Runs one physics step per frame with the frame's deltaTime and sends no
				// FixedUpdate. Unity runs zero or more fixed steps of Time.fixedDeltaTime per
				// frame and sends FixedUpdate before each one.
				Physics2D.Step(Time.deltaTime);   // as the engine's physics step, before Update
				List<MonoBehaviour> live = CollectLive();
				foreach (MonoBehaviour mb in live)
					if (mb.m_Started && Runs(mb)) SendLifecycle(mb, "Update");
				RunCoroutines(false);
				foreach (MonoBehaviour mb in live)
					if (mb.m_Started && Runs(mb)) SendLifecycle(mb, "LateUpdate");
				RunPendingDestroys();
				RunCoroutines(true);
				Input.EndFrame();
			}
			finally { s_InFrame = false; }
			// frames are paced in real time: the next one begins 1/30 s after this one began
			long due = s_FrameStart + (long)(Time.FrameDelta * System.Diagnostics.Stopwatch.Frequency);
			long now = System.Diagnostics.Stopwatch.GetTimestamp();
			if (due > now) Thread.Sleep(TimeSpan.FromTicks((due - now) * TimeSpan.TicksPerSecond / System.Diagnostics.Stopwatch.Frequency));
		}

		static long s_FrameStart;
	}

	// The engine's context on its main thread: what is posted to it (e.g. a BackgroundWorker's completion) runs in the
	// frame loop at the start of the next frame.
	internal sealed class FrameContext : SynchronizationContext
	{
		public override void Post(SendOrPostCallback d, object state) { StandIn.Post(() => d(state)); }
		public override SynchronizationContext CreateCopy() { return this; }
	}
}
