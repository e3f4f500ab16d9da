// Hooks of the engine stand-in used only by the console start and the tests (not part of the engine's API):
// running frames, registering scene builders and prefabs, pressing keys, listing roots, posting to the main thread,
// the device's folders.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class StandIn
	{
		// Runs one frame: 1/30 s of simulated time (Time.deltaTime), paced in real time: it returns 1/30 s of real
		// time after it began, so background work (threads, HTTP, sockets) progresses as on a device.
		public static void Frame() { Engine.Frame(); }

		// Runs frames for the given seconds (at least one frame); takes about that long in real time.
		public static void RunFor(float seconds)
		{
			int n = Math.Max(1, (int)Math.Ceiling(seconds / Time.FrameDelta - 1e-4));
			for (int i = 0; i < n; i++) Engine.Frame();
		}

		// The builder SceneManager.LoadScene(name) runs; build indices follow registration order (0, 1, ...).
		// Everything created inside build gets Awake/OnEnable only after build returns.
		public static void RegisterScene(string name, Action build) { SceneManagement.SceneManager.Register(name, build); }

		// A prefab for Resources.Load(resourcesPath): it is taken out of the scene (no messages, no Update).
		public static void RegisterPrefab(string resourcesPath, GameObject prefab)
		{
			MakePrefab(prefab);
			Resources.RegisterPrefab(resourcesPath, prefab);
		}

		// Builds a prefab with Awake deferred (never run while it stays a prefab) and registers it.
		public static GameObject RegisterPrefab(string resourcesPath, Func<GameObject> build)
		{
			GameObject go = BuildPrefab(build);
			RegisterPrefab(resourcesPath, go);
			return go;
		}

		// Takes an object tree out of the scene so that it serves as a prefab (e.g. for an inspector field).
		public static GameObject MakePrefab(GameObject prefab)
		{
			if (prefab != null) Engine.MakePrefab(prefab);
			return prefab;
		}

		// Builds an object tree with Awake deferred and takes it out of the scene at once (a prefab).
		public static GameObject BuildPrefab(Func<GameObject> build)
		{
			GameObject go = null;
			Engine.s_DeferDepth++;
			try
			{
				go = build();
				if (go != null) Engine.MakePrefab(go);
			}
			finally { Engine.s_DeferDepth--; }
			Engine.ActivateAll();
			return go;
		}

		// Runs build with Awake/OnEnable of what it creates deferred until it returns.
		public static void Build(Action build) { Engine.Deferred(build); }

		// Input.GetKeyDown(key) is true during the next frame (and Input.GetKey during it).
		public static void PressKey(KeyCode key) { Input.Press(key); }

		// The scene's root objects in order (including those kept with DontDestroyOnLoad).
		public static List<GameObject> RootObjects()
		{
			List<GameObject> l = new List<GameObject>();
			foreach (Transform t in Engine.SceneRoots()) l.Add(t.gameObject);
			return l;
		}

		// A folder of the device, outside the app's data as a device's storage is ("gallery", "camera", "external"; ""
		// for the device folder itself): env AAC_DEVICE_DIR (read on each use), by default the data folder's path with
		// "-device" added, beside it; created on use.
		public static string DeviceFolder(string name)
		{
			string dir = Environment.GetEnvironmentVariable("AAC_DEVICE_DIR");
			if (string.IsNullOrEmpty(dir)) dir = Application.persistentDataPath + "-device";
			dir = System.IO.Path.Combine(System.IO.Path.GetFullPath(dir), name);
			System.IO.Directory.CreateDirectory(dir);
			return dir;
		}

		// Queues a call to run on the main thread at the start of the next frame (safe from any thread).
		public static void Post(Action action) { if (action != null) Engine.s_Posted.Enqueue(action); }

		// For tests: destroys every object (OnDisable/OnDestroy run), forgets scenes, prefabs, coroutines, queued
		// calls and keys. Simulated time keeps running.
		public static void Reset()
		{
			Engine.Reset();
			SceneManagement.SceneManager.Reset();
			Resources.Reset();
			Input.Reset();
		}

		// Sends OnApplicationPause(paused) / OnApplicationFocus(focus) to every live behaviour.
		public static void ApplicationPause(bool paused) { Engine.Broadcast("OnApplicationPause", paused); }
		public static void ApplicationFocus(bool focus) { Engine.Broadcast("OnApplicationFocus", focus); }

		// Raised by Application.Quit(); the start ends the program.
		public static event Action QuitRequested;
		internal static void RaiseQuit()
		{
			Action a = QuitRequested;
			if (a != null) a();
		}

		// Raised for every exception the engine logs (from life-cycle messages, coroutines, Debug.LogException).
		public static event Action<Exception> ExceptionLogged;
		internal static void RaiseException(Exception e)
		{
			Action<Exception> a = ExceptionLogged;
			if (a != null) a(e);
		}

		// Battery level reported by SystemInfo.batteryLevel (env AAC_BATTERY overrides at start; -1 = unknown).
		public static float BatteryLevel = ReadBattery();
		static float ReadBattery()
		{
			string s = Environment.GetEnvironmentVariable("AAC_BATTERY");
			float f;
			if (!string.IsNullOrEmpty(s) && float.TryParse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out f)) return f;
			return 1f;
		}

		// Screen size seen by Screen.width/height and root canvases.
		public static int ScreenWidth = 1920;
		public static int ScreenHeight = 1080;

		// Pointer state seen by Input.mousePosition / GetMouseButton* (the console's click sets it).
		public static void SetMouse(Vector3 position, bool down) { Input.SetMouse(position, down); }
	}
}
