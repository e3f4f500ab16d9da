// Part of the stand-ins for the Android plug-ins (Android Native, NativeCamera): the device's
// gallery and camera are the folders gallery and camera of the device folder (StandIn.DeviceFolder).
using System;
using System.IO;
using UnityEngine;

static class DeviceFolders
{
	public static string Path(string name)
	{
		return StandIn.DeviceFolder(name);
	}

	// The newest image file in the folder, or null when it has none.
	public static string NewestImage(string name)
	{
		string newest = null;
		DateTime newestTime = DateTime.MinValue;
		foreach (string file in Directory.GetFiles(Path(name)))
		{
			string ext = System.IO.Path.GetExtension(file).ToLowerInvariant();
			if (ext != ".png" && ext != ".jpg" && ext != ".jpeg")
				continue;
			DateTime time = File.GetLastWriteTimeUtc(file);
			if (newest == null || time > newestTime)
			{
				newest = file;
				newestTime = time;
			}
		}
		return newest;
	}
}
