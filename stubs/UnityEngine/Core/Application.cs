// Stand-in for the game engine's Application, SystemInfo, QualitySettings and Handheld, and the SystemLanguage,
// RuntimePlatform and related enums. persistentDataPath is env AAC_DATA_DIR (default ./data), created on use.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
		LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17
	}

	public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }

	public enum SystemLanguage
	{
		Afrikaans = 0, Arabic = 1, Basque = 2, Belarusian = 3, Bulgarian = 4, Catalan = 5, Chinese = 6, Czech = 7, Danish = 8,
		Dutch = 9, English = 10, Estonian = 11, Faroese = 12, Finnish = 13, French = 14, German = 15, Greek = 16, Hebrew = 17,
		Hugarian = 18, Icelandic = 19, Indonesian = 20, Italian = 21, Japanese = 22, Korean = 23, Latvian = 24, Lithuanian = 25,
		Norwegian = 26, Polish = 27, Portuguese = 28, Romanian = 29, Russian = 30, SerboCroatian = 31, Slovak = 32, Slovenian = 33,
		Spanish = 34, Swedish = 35, Thai = 36, Turkish = 37, Ukrainian = 38, Vietnamese = 39, ChineseSimplified = 40,
		ChineseTraditional = 41, Unknown = 42, Hungarian = 18
	}

	public enum DeviceType { Unknown = 0, Handheld = 1, Console = 2, Desktop = 3 }

	public enum FullScreenMovieControlMode { Full = 0, Minimal = 1, CancelOnInput = 2, Hidden = 3 }

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		public static event LogCallback logMessageReceived;

		internal static void CallLog(string condition, string stackTrace, LogType type)
		{
			LogCallback main = logMessageReceived;
			if (main != null && System.Threading.Thread.CurrentThread == Engine.s_MainThread) main(condition, stackTrace, type);
		}

		// env AAC_DATA_DIR (read on each use), default ./data under the current directory; created on use.
		public static string persistentDataPath
		{
			get
			{
				string dir = Environment.GetEnvironmentVariable("AAC_DATA_DIR");
				if (string.IsNullOrEmpty(dir)) dir = Path.Combine(Directory.GetCurrentDirectory(), "data");
				dir = Path.GetFullPath(dir).TrimEnd('/', '\\');
				Directory.CreateDirectory(dir);
				return dir;
			}
		}

		public static string dataPath { get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); } }

		/// <summary>
		/// The platform is always Android here, and isMobilePlatform is always true, unlike Unity,
		/// which reports the platform actually running.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static bool isMobilePlatform { get { return true; } }
		public static string version { get { return "1.0"; } }
		/// <summary>
		/// The language is always Polish here, whatever the host system's language is.
		/// </summary>
		public static SystemLanguage systemLanguage { get { return SystemLanguage.Polish; } }
		public static NetworkReachability internetReachability
		{
			// Reachability depends only on whether the AAC_SERVER variable is set, not on any real
			// network state.
			get { return string.IsNullOrEmpty(Environment.GetEnvironmentVariable("AAC_SERVER")) ? NetworkReachability.NotReachable : NetworkReachability.ReachableViaLocalAreaNetwork; }
		}

		public static int targetFrameRate { get; set; } = -1;

		public static void OpenURL(string url) { Console.Out.WriteLine("[open url] " + url); }

		// Raises StandIn.QuitRequested; the start ends the program.
		public static void Quit() { StandIn.RaiseQuit(); }

		[Obsolete("Use SceneManager.LoadScene")]
		public static void LoadLevel(int index) { SceneManagement.SceneManager.LoadScene(index); }
	}

	public static class SystemInfo
	{
		// Stable per data folder, so two data folders are two devices.
		public static string deviceUniqueIdentifier
		{
			get
			{
				using (MD5 md5 = MD5.Create())
				{
					byte[] h = md5.ComputeHash(Encoding.UTF8.GetBytes(Application.persistentDataPath));
					StringBuilder sb = new StringBuilder();
					foreach (byte b in h) sb.Append(b.ToString("x2"));
					return sb.ToString();
				}
			}
		}

		public static string deviceModel { get { return "Stand-in Tablet"; } }
		public static string deviceName { get { return "stand-in"; } }
		public static DeviceType deviceType { get { return DeviceType.Handheld; } }
		public static string operatingSystem { get { return "Android OS 10 / API-29"; } }
		public static string processorType { get { return "ARMv8"; } }
		public static int systemMemorySize { get { return 4096; } }
		public static int graphicsMemorySize { get { return 1024; } }
		public static float batteryLevel { get { return StandIn.BatteryLevel; } }
	}

	public static class QualitySettings
	{
		public static int vSyncCount { get; set; } = 1;
	}

	public static class Handheld
	{
		public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode)
		{
			// No video is played here: the path is printed and true is returned.
			Console.Out.WriteLine("[video] " + path);
			return true;
		}
	}
}
