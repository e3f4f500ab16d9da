// Stand-in for the OneSignal push-notification SDK (Unity SDK 2.x API: OneSignal, OSNotification,
// OSNotificationPayload, OSNotificationOpenedResult). Nothing is delivered: PostNotification prints
// the notification and answers success. The device's player id is made once and kept in
// the device folder's file onesignal (StandIn.DeviceFolder). Only the members the app's code calls are written.
using System;
using System.Collections.Generic;
using System.IO;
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

	// Nothing is delivered to this device, so the handlers are never called and the builder keeps
	// nothing.
	public class UnityBuilder
	{
		public UnityBuilder HandleNotificationReceived(NotificationReceived handler)
		{
			return this;
		}

		public UnityBuilder HandleNotificationOpened(NotificationOpened handler)
		{
			return this;
		}

		public UnityBuilder InFocusDisplaying(OSInFocusDisplayOption option)
		{
			return this;
		}

		public void EndInit()
		{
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
		Console.WriteLine("[notification] " + System.Text.Json.JsonSerializer.Serialize(data, new System.Text.Json.JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }));
		int recipients = 0;
		object players;
		if (data.TryGetValue("include_player_ids", out players) && players is System.Collections.ICollection)
			recipients = ((System.Collections.ICollection)players).Count;
		Dictionary<string, object> response = new Dictionary<string, object>();
		response["id"] = Guid.NewGuid().ToString();
		response["recipients"] = recipients;
		StandIn.Post(() =>
		{
			if (onSuccess != null)
				onSuccess(response);
		});
	}
}
