// Stand-in for the Android Native plug-in's camera and gallery (AndroidCamera, AndroidImagePickResult,
// GallerySaveResult, AndroidNativeSettings, AN_CameraCaptureType): the gallery is the folder
// gallery of the device folder (StandIn.DeviceFolder) and the camera its camera. A pick
// answers, on the next frame, with the newest image there, loaded and scaled down to
// MaxImageLoadSize, or fails when the folder has none (the cancelled pick). Saving to the gallery
// writes a PNG there. Only the members the app's code calls are written.
using System;
using System.IO;
using UnityEngine;

public enum AN_CameraCaptureType { Image }

public class AndroidNativeSettings
{
	static AndroidNativeSettings instance;

	public static AndroidNativeSettings Instance
	{
		get
		{
			if (instance == null)
				instance = new AndroidNativeSettings();
			return instance;
		}
	}

	public AN_CameraCaptureType CameraCaptureMode = AN_CameraCaptureType.Image;
	public int MaxImageLoadSize = 1024;
}

public class AndroidImagePickResult
{
	public bool IsSucceeded;
	public Texture2D Image;
}

public class GallerySaveResult
{
	public bool IsSucceeded;
}

public class AndroidCamera
{
	static AndroidCamera instance;

	public static AndroidCamera Instance
	{
		get
		{
			if (instance == null)
				instance = new AndroidCamera();
			return instance;
		}
	}

	public event Action<AndroidImagePickResult> OnImagePicked;
	public event Action<GallerySaveResult> OnImageSaved;

	// The texture is encoded and written at once (the caller may destroy it right after); the
	// result comes on the next frame.
	public void SaveImageToGallery(Texture2D image, string name)
	{
		GallerySaveResult result = new GallerySaveResult();
		try
		{
			if (string.IsNullOrEmpty(name))
				name = "Screenshot";
			if (!name.EndsWith(".png", StringComparison.OrdinalIgnoreCase))
				name += ".png";
			string path = Path.Combine(DeviceFolders.Path("gallery"), name);
			File.WriteAllBytes(path, image.EncodeToPNG());
			result.IsSucceeded = true;
		}
		catch (Exception e)
		{
			Debug.LogWarning(e.ToString());
		}
		StandIn.Post(() =>
		{
			if (OnImageSaved != null)
				OnImageSaved(result);
		});
	}

	public void GetImageFromGallery()
	{
		Pick("gallery");
	}

	public void GetImageFromCamera()
	{
		Pick("camera");
	}

	void Pick(string folder)
	{
		AndroidImagePickResult result = new AndroidImagePickResult();
		string path = DeviceFolders.NewestImage(folder);
		if (path != null)
		{
			Texture2D texture = new Texture2D(2, 2);
			if (texture.LoadImage(File.ReadAllBytes(path)))
			{
				result.IsSucceeded = true;
				result.Image = ScaleDown(texture, AndroidNativeSettings.Instance.MaxImageLoadSize);
			}
		}
		StandIn.Post(() =>
		{
			if (OnImagePicked != null)
				OnImagePicked(result);
		});
	}

	// A texture whose longer side is at most maxSize (nearest-pixel sampling); the texture itself
	// when it is small enough.
	static Texture2D ScaleDown(Texture2D source, int maxSize)
	{
		int w = source.width, h = source.height;
		if (maxSize <= 0 || w <= maxSize && h <= maxSize)
			return source;
		float scale = (float)maxSize / Math.Max(w, h);
		int nw = Math.Max(1, (int)Math.Round(w * scale)), nh = Math.Max(1, (int)Math.Round(h * scale));
		Color32[] src = source.GetPixels32();
		Color32[] dst = new Color32[nw * nh];
		for (int y = 0; y < nh; y++)
			for (int x = 0; x < nw; x++)
				dst[y * nw + x] = src[Math.Min(h - 1, y * h / nh) * w + Math.Min(w - 1, x * w / nw)];
		Texture2D scaled = new Texture2D(nw, nh);
		scaled.SetPixels32(dst);
		scaled.Apply();
		UnityEngine.Object.Destroy(source);
		return scaled;
	}
}
