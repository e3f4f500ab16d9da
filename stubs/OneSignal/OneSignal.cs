// Stand-in for the OneSignal push-notification SDK (Unity SDK 2.x API: OneSignal, OSNotification,
// OSNotificationPayload, OSNotificationOpenedResult). PostNotification delivers (see Deliver), prints
// the notification and answers success. The device's player id is made once and kept in
// the device folder's file onesignal (StandIn.DeviceFolder). Only the members the app's code calls are written.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using UnityEngine;

public class OSNotificationPayload
{
	public Dictionary<string, object> additionalData;
}

public class OSNotification
{
	public OSNotificationPayload payload;
}

public class OSNotificationOpenedResult
{
	public OSNotification notification;
}

public class OneSignal
{
	public enum OSInFocusDisplayOption { Notification }

	public delegate void NotificationReceived(OSNotification notification);
	public delegate void NotificationOpened(OSNotificationOpenedResult result);
	public delegate void IdsAvailableCallback(string playerID, string pushToken);
	public delegate void OnPostNotificationSuccess(Dictionary<string, object> response);
	public delegate void OnPostNotificationFailure(Dictionary<string, object> response);

	// The handlers are kept for the notifications delivered to this device; EndInit starts taking them.
	public class UnityBuilder
	{
		public UnityBuilder HandleNotificationReceived(NotificationReceived handler)
		{
			received = handler;
			return this;
		}

		public UnityBuilder HandleNotificationOpened(NotificationOpened handler)
		{
			opened = handler;
			return this;
		}

		public UnityBuilder InFocusDisplaying(OSInFocusDisplayOption option)
		{
			return this;
		}

		public void EndInit()
		{
			Listen();
		}
	}

	public static UnityBuilder StartInit(string appID, string googleProjectNumber = null)
	{
		return new UnityBuilder();
	}

	// Tags only target notifications on the push server; there is none.
	public static void SendTags(Dictionary<string, string> tags)
	{
	}

	static string PlayerId()
	{
		string dir = StandIn.DeviceFolder("");
		string file = Path.Combine(dir, "onesignal");
		if (File.Exists(file))
			return File.ReadAllText(file).Trim();
		Directory.CreateDirectory(dir);
		string id = Guid.NewGuid().ToString();
		File.WriteAllText(file, id);
		return id;
	}

	// Answers on the next frame with this device's player id and a push token.
	public static void IdsAvailable(IdsAvailableCallback callback)
	{
		string id = PlayerId();
		StandIn.Post(() => callback(id, "token-" + id));
	}

	public static void PostNotification(Dictionary<string, object> data, OnPostNotificationSuccess onSuccess, OnPostNotificationFailure onFailure)
	{
		// Enums by name, as the SDK's JSON writes them (so "type" is the name OneSignalManager compares).
		string json = JsonSerializer.Serialize(data, new JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
			Converters = { new System.Text.Json.Serialization.JsonStringEnumConverter() } });
		Console.WriteLine("[notification] " + json);
		int recipients = 0;
		object players;
		if (data.TryGetValue("include_player_ids", out players) && players is System.Collections.ICollection)
		{
			recipients = ((System.Collections.ICollection)players).Count;
			foreach (object id in (System.Collections.ICollection)players)
				Deliver(Convert.ToString(id), json);
		}
		Dictionary<string, object> response = new Dictionary<string, object>();
		response["id"] = Guid.NewGuid().ToString();
		response["recipients"] = recipients;
		StandIn.Post(() =>
		{
			if (onSuccess != null)
				onSuccess(response);
		});
	}

	// Delivery between the devices on this machine: a notification for a player id is a file in the folder
	// <AAC_PUSH_DIR (default: the temp folder's aac-push)>/<player id>; the device with that id takes it on a
	// later frame, raises the received handler and keeps it in its tray until the person taps it.
	static NotificationReceived received;
	static NotificationOpened opened;
	static readonly List<OSNotification> tray = new List<OSNotification>();
	static bool listening;

	static string Inbox(string playerId)
	{
		string dir = Environment.GetEnvironmentVariable("AAC_PUSH_DIR");
		return Path.Combine(string.IsNullOrEmpty(dir) ? Path.Combine(Path.GetTempPath(), "aac-push") : dir, playerId);
	}

	static void Deliver(string playerId, string json)
	{
		if (string.IsNullOrEmpty(playerId))
			return;
		string file = Path.Combine(Inbox(playerId), DateTime.UtcNow.Ticks.ToString("D19") + "-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(Path.GetDirectoryName(file));
		File.WriteAllText(file + ".tmp", json);
		File.Move(file + ".tmp", file + ".json");
	}

	// Looks into this device's folder five times a second, oldest notification first.
	static void Listen()
	{
		if (listening)
			return;
		listening = true;
		string inbox = Inbox(PlayerId());
		Directory.CreateDirectory(inbox);
		Task.Run(async () =>
		{
			while (true)
			{
				try
				{
					string[] files = Directory.GetFiles(inbox, "*.json");
					Array.Sort(files, StringComparer.Ordinal);
					foreach (string file in files)
					{
						string json = File.ReadAllText(file);
						File.Delete(file);
						StandIn.Post(() => Receive(json));
					}
				}
				catch (IOException)
				{
				}
				await Task.Delay(200);
			}
		});
	}

	static void Receive(string json)
	{
		Dictionary<string, object> msg = (Dictionary<string, object>)Plain(JsonDocument.Parse(json).RootElement);
		OSNotification notification = new OSNotification { payload = new OSNotificationPayload { additionalData = msg.GetValueOrDefault("data") as Dictionary<string, object> } };
		Dictionary<string, object> contents = msg.GetValueOrDefault("contents") as Dictionary<string, object>;
		Console.WriteLine("[notification received] " + (contents != null && contents.Count > 0 ? contents.Values.First() : ""));
		tray.Add(notification);
		if (received != null)
			received(notification);
	}

	// JSON as the SDK hands it on: strings, long or double, bool, Dictionary<string, object>, List<object>.
	static object Plain(JsonElement e)
	{
		switch (e.ValueKind)
		{
			case JsonValueKind.Object: return e.EnumerateObject().ToDictionary(p => p.Name, p => Plain(p.Value));
			case JsonValueKind.Array: return e.EnumerateArray().Select(Plain).ToList();
			case JsonValueKind.String: return e.GetString();
			case JsonValueKind.Number: return e.TryGetInt64(out long l) ? l : (object)e.GetDouble();
			case JsonValueKind.True: return true;
			case JsonValueKind.False: return false;
			default: return null;
		}
	}

	// A hook of the stand-in for the console (no SDK member): the person taps the newest notification in the
	// tray, which raises the opened handler; false when the tray is empty.
	public static bool TapNotification()
	{
		if (tray.Count == 0)
			return false;
		OSNotification notification = tray[tray.Count - 1];
		tray.RemoveAt(tray.Count - 1);
		if (opened != null)
			opened(new OSNotificationOpenedResult { notification = notification });
		return true;
	}
}
