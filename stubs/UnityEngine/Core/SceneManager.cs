// Stand-in for the game engine's UnityEngine.SceneManagement: scenes are builders registered by the start
// (StandIn.RegisterScene); LoadScene takes effect at the next frame, destroying the roots not kept with
// DontDestroyOnLoad and running the builder with Awake deferred until it returns.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		readonly string m_Name;
		readonly int m_BuildIndex;
		readonly bool m_Valid;

		internal Scene(string name, int buildIndex) { m_Name = name; m_BuildIndex = buildIndex; m_Valid = true; }

		public string name { get { return m_Name; } }
		public int buildIndex { get { return m_BuildIndex; } }
		public bool IsValid() { return m_Valid; }

		public GameObject[] GetRootGameObjects()
		{
			List<GameObject> l = new List<GameObject>();
			if (!m_Valid) return l.ToArray();
			bool ddol = m_BuildIndex == -1;
			foreach (Transform t in Engine.SceneRoots())
				if (t.gameObject.m_DontDestroyOnLoad == ddol) l.Add(t.gameObject);
			return l.ToArray();
		}

		public static bool operator ==(Scene lhs, Scene rhs) { return lhs.m_Name == rhs.m_Name && lhs.m_BuildIndex == rhs.m_BuildIndex && lhs.m_Valid == rhs.m_Valid; }
		public static bool operator !=(Scene lhs, Scene rhs) { return !(lhs == rhs); }
		public override bool Equals(object other) { return other is Scene && this == (Scene)other; }
		public override int GetHashCode() { return (m_Name ?? "").GetHashCode() ^ m_BuildIndex; }
	}

	public static class SceneManager
	{
		static readonly List<KeyValuePair<string, Action>> s_Scenes = new List<KeyValuePair<string, Action>>();
		static Scene s_Active;
		static int s_Pending = -1;

		internal static void Register(string name, Action build)
		{
			for (int i = 0; i < s_Scenes.Count; i++)
				if (s_Scenes[i].Key == name) { s_Scenes[i] = new KeyValuePair<string, Action>(name, build); return; }
			s_Scenes.Add(new KeyValuePair<string, Action>(name, build));
		}

		internal static void Reset()
		{
			s_Scenes.Clear();
			s_Active = default(Scene);
			s_Pending = -1;
		}

		/// <summary>
		/// Before the first load is processed, this returns default(Scene), which is invalid and
		/// has a null name, unlike Unity, where the startup scene is always active.
		/// </summary>
		public static Scene GetActiveScene() { return s_Active; }

		public static void LoadScene(string sceneName)
		{
			int i = IndexOf(sceneName);
			if (i < 0) { Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded."); return; }
			s_Pending = i;
		}

		public static void LoadScene(int sceneBuildIndex)
		{
			if (sceneBuildIndex < 0 || sceneBuildIndex >= s_Scenes.Count) { Debug.LogError("Scene with build index: " + sceneBuildIndex + " couldn't be loaded because it has not been added to the build settings"); return; }
			s_Pending = sceneBuildIndex;
		}

		static int IndexOf(string name)
		{
			for (int i = 0; i < s_Scenes.Count; i++) if (s_Scenes[i].Key == name) return i;
			return -1;
		}

		internal static void ProcessPendingLoad()
		{
			if (s_Pending < 0) return;
			int index = s_Pending;
			s_Pending = -1;

			foreach (Transform root in Engine.SceneRoots())
				if (!root.gameObject.m_DontDestroyOnLoad) Engine.DestroyNow(root.gameObject);

			s_Active = new Scene(s_Scenes[index].Key, index);
			Action build = s_Scenes[index].Value;
			// a failing builder is logged; what it built still gets Awake/OnEnable
			Engine.Deferred(() =>
			{
				try { if (build != null) build(); }
				catch (Exception e) { Debug.LogException(e); }
			});
		}
	}
}
