// Stand-in for the game engine's Android bridge (AndroidJavaClass/AndroidJavaObject): a plain device that answers
// the calls the app makes (current activity, external storage folder StandIn.DeviceFolder("external"), SDK level, battery
// intent, share intents printing `[share] ...`); any other call prints `[android] ...` and returns a default.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		internal readonly string m_Class;
		internal readonly Dictionary<string, object> m_Values = new Dictionary<string, object>();
		internal readonly object[] m_Args;

		public AndroidJavaObject(string className, params object[] args)
		{
			m_Class = className;
			m_Args = args ?? new object[0];
		}

		internal AndroidJavaObject(string className, bool internalMarker, object[] args)
		{
			m_Class = className;
			m_Args = args ?? new object[0];
		}

		/// <summary>
		/// Dispose releases nothing in this stub, unlike Unity, where it frees the reference to the
		/// Java object.
		/// </summary>
		public virtual void Dispose() { }

		public void Call(string methodName, params object[] args) { Device.Call(this, methodName, args, typeof(void)); }
		public T Call<T>(string methodName, params object[] args) { return Device.Convert<T>(Device.Call(this, methodName, args, typeof(T))); }
		public T GetStatic<T>(string fieldName) { return Device.Convert<T>(Device.Field(m_Class, fieldName, typeof(T))); }
		public T CallStatic<T>(string methodName, params object[] args) { return Device.Convert<T>(Device.CallStatic(m_Class, methodName, args, typeof(T))); }
		public override string ToString() { return m_Class; }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		/// <summary>
		/// Any class name is accepted here, unlike Unity, which throws when the Java class can't be
		/// found.
		/// </summary>
		public AndroidJavaClass(string className) : base(className, true, null) { }
	}

	internal static class Device
	{
		static AndroidJavaObject s_Activity;

		static AndroidJavaObject Activity
		{
			get { if (s_Activity == null) s_Activity = new AndroidJavaObject("com.unity3d.player.UnityPlayerActivity"); return s_Activity; }
		}

		internal static string ExternalStorage
		{
			get { return StandIn.DeviceFolder("external"); }
		}

		internal static T Convert<T>(object v)
		{
			if (v is T) return (T)v;
			if (v == null) return default(T);
			try { return (T)System.Convert.ChangeType(v, typeof(T), System.Globalization.CultureInfo.InvariantCulture); }
			catch (Exception) { return default(T); }
		}

		static string Describe(string cls, string method, object[] args)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(cls).Append('.').Append(method).Append('(');
			for (int i = 0; args != null && i < args.Length; i++)
			{
				if (i > 0) sb.Append(", ");
				sb.Append(args[i] == null ? "null" : args[i].ToString());
			}
			return sb.Append(')').ToString();
		}

		/// <summary>
		/// Unknown fields and methods print a line and return null or a placeholder object here,
		/// unlike Unity, which throws an AndroidJavaException when the Java member doesn't exist.
		/// </summary>
		static object Default(string cls, string method, object[] args, Type ret)
		{
			Console.Out.WriteLine("[android] " + Describe(cls, method, args));
			if (ret == typeof(AndroidJavaObject)) return new AndroidJavaObject(cls + "." + method + "()");
			return null;
		}

		internal static object Field(string cls, string field, Type ret)
		{
			switch (cls + "." + field)
			{
				case "com.unity3d.player.UnityPlayer.currentActivity": return Activity;
				case "android.os.Build$VERSION.SDK_INT": return 29;
				case "android.os.Build$VERSION.RELEASE": return "10";
				case "android.content.Intent.ACTION_SEND": return "android.intent.action.SEND";
				case "android.content.Intent.ACTION_VIEW": return "android.intent.action.VIEW";
				case "android.content.Intent.EXTRA_STREAM": return "android.intent.extra.STREAM";
				case "android.content.Intent.EXTRA_TEXT": return "android.intent.extra.TEXT";
				case "android.content.Intent.EXTRA_SUBJECT": return "android.intent.extra.SUBJECT";
				case "android.content.Intent.FLAG_GRANT_READ_URI_PERMISSION": return 1;
				case "android.content.Intent.FLAG_ACTIVITY_NEW_TASK": return 0x10000000;
			}
			return Default(cls, field, null, ret);
		}

		internal static object CallStatic(string cls, string method, object[] args, Type ret)
		{
			args = args ?? new object[0];
			switch (cls + "." + method)
			{
				case "android.os.Environment.getExternalStorageDirectory":
					return new AndroidJavaObject("java.io.File", ExternalStorage);
				// The Uri here holds the file's plain path, so its toString gives that path rather
				// than the content URI that Android's FileProvider builds.
				case "android.support.v4.content.FileProvider.getUriForFile":
				case "androidx.core.content.FileProvider.getUriForFile":
				{
					AndroidJavaObject file = args.Length > 2 ? args[2] as AndroidJavaObject : null;
					string path = file != null && file.m_Args.Length > 0 ? file.m_Args[0] as string : "";
					AndroidJavaObject uri = new AndroidJavaObject("android.net.Uri");
					uri.m_Values["path"] = path;
					return uri;
				}
				case "android.net.Uri.parse":
				{
					AndroidJavaObject uri = new AndroidJavaObject("android.net.Uri");
					uri.m_Values["path"] = args.Length > 0 ? args[0] as string : "";
					return uri;
				}
				case "android.content.Intent.createChooser":
				{
					AndroidJavaObject chooser = new AndroidJavaObject("android.content.Intent");
					chooser.m_Values["chooser"] = args.Length > 0 ? args[0] : null;
					chooser.m_Values["title"] = args.Length > 1 ? args[1] : null;
					return chooser;
				}
			}
			return Default(cls, method, args, ret);
		}

		internal static object Call(AndroidJavaObject obj, string method, object[] args, Type ret)
		{
			args = args ?? new object[0];
			string cls = obj.m_Class;
			if (cls == "java.io.File" && (method == "getAbsolutePath" || method == "getPath" || method == "toString"))
				return obj.m_Args.Length > 0 ? obj.m_Args[0] as string : "";
			if (cls == "android.net.Uri" && method == "toString")
			{
				object p; obj.m_Values.TryGetValue("path", out p);
				return p as string;
			}
			if (cls == "android.content.Intent")
			{
				switch (method)
				{
					case "setAction": obj.m_Values["action"] = args.Length > 0 ? args[0] : null; return obj;
					case "setType": obj.m_Values["type"] = args.Length > 0 ? args[0] : null; return obj;
					// Flags are ignored here, unlike Android, which keeps them on the intent.
					case "addFlags":
					case "setFlags": return obj;
					case "putExtra": if (args.Length > 1) obj.m_Values["extra:" + args[0]] = args[1]; return obj;
					case "setData": obj.m_Values["data"] = args.Length > 0 ? args[0] : null; return obj;
					case "getIntExtra":
					{
						object v;
						if (args.Length > 0 && obj.m_Values.TryGetValue("extra:" + args[0], out v)) return v;
						return args.Length > 1 ? args[1] : 0;
					}
				}
			}
			if (obj == s_Activity)
			{
				switch (method)
				{
					case "registerReceiver":
					{
						AndroidJavaObject filter = args.Length > 1 ? args[1] as AndroidJavaObject : null;
						if (filter != null && filter.m_Args.Length > 0 && (filter.m_Args[0] as string) == "android.intent.action.BATTERY_CHANGED")
						{
							AndroidJavaObject battery = new AndroidJavaObject("android.content.Intent");
							float level = StandIn.BatteryLevel;
							battery.m_Values["extra:level"] = level < 0 ? -1 : (int)Math.Round(level * 100f);
							battery.m_Values["extra:scale"] = 100;
							return battery;
						}
						return null;
					}
					// Starting an activity only prints a line here, and nothing is launched as it
					// would be on a device.
					case "startActivity":
						StartActivity(args.Length > 0 ? args[0] as AndroidJavaObject : null);
						return null;
				}
			}
			return Default(cls, method, args, ret);
		}

		static void StartActivity(AndroidJavaObject intent)
		{
			if (intent == null) return;
			object inner;
			if (intent.m_Values.TryGetValue("chooser", out inner) && inner is AndroidJavaObject) intent = (AndroidJavaObject)inner;
			object action; intent.m_Values.TryGetValue("action", out action);
			if ((action as string) == "android.intent.action.SEND")
			{
				object text, stream, type;
				intent.m_Values.TryGetValue("extra:android.intent.extra.TEXT", out text);
				intent.m_Values.TryGetValue("extra:android.intent.extra.STREAM", out stream);
				intent.m_Values.TryGetValue("type", out type);
				string file = null;
				AndroidJavaObject uri = stream as AndroidJavaObject;
				if (uri != null) { object p; uri.m_Values.TryGetValue("path", out p); file = p as string; }
				Console.Out.WriteLine("[share] " + (text ?? "") + (file != null ? " " + file : "") + (type != null ? " (" + type + ")" : ""));
				return;
			}
			Console.Out.WriteLine("[android] startActivity " + (action ?? intent.m_Class));
		}
	}
}
