// Stand-in for the NativeCamera plug-in: taking a picture answers, on the next frame, with the path
// of the newest image in the device folder's camera (StandIn.DeviceFolder), or null when there is none (the
// cancelled capture). Only the members the app's code calls are written.
using UnityEngine;

public static class NativeCamera
{
	public delegate void CameraCallback(string path);

	public static void TakePicture(CameraCallback callback)
	{
		string path = DeviceFolders.NewestImage("camera");
		StandIn.Post(() => callback(path));
	}
}
