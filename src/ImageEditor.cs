/*
 * Turns images from the gallery, camera, raw bytes or the pictogram composer into a pictogram's
 * stored image files. A scene singleton, self, holds the target pictogram and a BoolMethod
 * callback shared by the flows, so starting a new flow overwrites the state of the previous one.
 * The flows lead to ImageSetter, which writes a JPG per configured size, records the byte sizes on
 * the pictogram, saves Data and then reports success through AcceptImage, while cancels and failed
 * picks report false through DismissImage. Several steps run through coroutines, so results arrive
 * later.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PELVIREX;
using Dialogs = PELVIREX.UI.Dialogs;
using UnityEngine;

public class ImageEditor : MonoBehaviour
{
	/// <summary>
	/// Set in Awake; the static entry points dereference it, so they need this component to be
	/// awake in the scene.
	/// </summary>
	public static ImageEditor self;

	private BoolMethod Callback;
	private Pictogram pictogram;

	/// <summary>
	/// Carries the composer's canvas width and height from the static entry point to
	/// SetImageFromComposerContinue.
	/// </summary>
	private List<object> args = new List<object>();


	private void Awake()
	{
		self = this;
	}

	/// <summary>
	/// 50 &lt;&lt; 20 is 52,428,800 bytes, that is 50 MiB, passed to GC.RemoveMemoryPressure.
	/// </summary>
	public void Pressure()
	{
		GC.RemoveMemoryPressure(50 << 20);
	}

	/// <summary>
	/// Runs one image write per construction: the constructor starts the loading bar and the chain
	/// of saves, and SavesDone stops the bar and runs the callback. The texture passed in belongs
	/// to the setter from then on and is destroyed when the chain finishes.
	/// </summary>
	public class ImageSetter
	{
		private VoidMethod Callback;
		private Pictogram pictogram;
		private Texture2D texture;
		private List<int> newSizes;

		public ImageSetter(Pictogram myPictogram, Texture2D myTex, string name, VoidMethod callback = null, string orgImgPath = null)
		{
			pictogram = myPictogram;
			if (texture != null)
			{
				Destroy(texture);
			}
			texture = myTex;
			Callback = callback;

			LoadBar.Run(MyExtensions.LangGet("pleaseWait", Lang.CaseType.original));

			if (pictogram != null)
			{
				newSizes = new List<int>(ImageUtility.ImageSizesPaths.Length);
				// The per-size file paths are built from this value, so they are keyed by the
				// pictogram id.
				pictogram.image = pictogram.id.ToString();
				if (name != null)
					pictogram.SetName(name);

				int minSize = int.Parse(ImageUtility.ImageSizesPaths[0]); // First is always the smallest
				// JPG stores no alpha channel, so AlphaToColor is applied with opaque white before
				// any encoding.
				texture.AlphaToColor(new Color32(255, 255, 255, 255));
				// Compared against the smallest size to choose between producing several sizes and
				// producing only the smallest one.
				int maxSize = Mathf.Max(texture.width, texture.height);
				if (maxSize > minSize)
				{
					// Starts at the last, largest size index and walks down to 0.
					ProcceedLarge(orgImgPath, minSize, maxSize, ImageUtility.ImageSizesPaths.Length - 1);
				}
				else
				{
					ProcceedSmall(minSize);
				}
			}
		}

		/// <summary>
		/// Handles one size index per call and recurses with id - 1 until id drops below 0. A size
		/// equal to the image's larger side is stored unscaled, or the original file is moved into
		/// place; a smaller size is made by downscaling the texture in place inside a coroutine; a
		/// larger one is skipped. Since scaling changes the texture while maxSize keeps the
		/// original value, each smaller size is scaled from the previous result: with sizes 50, 250
		/// and 1000 and an 800 px image there is no 1000 file, 250 comes from 800 and 50 from 250.
		/// </summary>
		private void ProcceedLarge(string orgImgPath, int minSize, int maxSize, int id)
		{
			if (id < 0)
			{
				SavesDone();
				return;
			}

			int size = int.Parse(ImageUtility.ImageSizesPaths[id]);

			if (maxSize == size)
			{
				byte[] bytes;
				if (string.IsNullOrEmpty(orgImgPath))
				{
					bytes = texture.EncodeToJPG(100);
					newSizes.Add(bytes.Length);

					IO.SaveToFile(ImageUtility.GetCustomImagePath(pictogram.image, (ImageUtility.ImageSize)id), bytes);
				}
				else
				{
					// When the original file is moved rather than re-encoded, the byte size
					// recorded earlier for this index is reused if there is one; otherwise the
					// texture is encoded only to measure it.
					if (id <= pictogram.imagesizes.Count - 1)
						newSizes.Add(pictogram.imagesizes[id]);
					else
						newSizes.Add(texture.EncodeToJPG(100).Length);

					IO.MoveFile(orgImgPath, ImageUtility.GetCustomImagePath(pictogram.image, (ImageUtility.ImageSize)id));
				}


				ProcceedLarge(orgImgPath, minSize, maxSize, --id);
			}
			else if (maxSize > size)
			{
				// Fits the texture inside size by size while keeping its aspect ratio.
				Vector2 newSize = UICalc.MatchAspectUpTo(texture.width, texture.height, size, size);
				CommonManager.Coroutine(delegate
				{
					TextureScale.Scale(texture, (int)newSize.x, (int)newSize.y, FilterMode.Trilinear);
					byte[] bytes = texture.EncodeToJPG(100);
					newSizes.Add(bytes.Length);

					IO.SaveToFile(ImageUtility.GetCustomImagePath(pictogram.image, (ImageUtility.ImageSize)id), bytes);
					ProcceedLarge(orgImgPath, minSize, maxSize, --id);
				});
			}
			else
			{
				ProcceedLarge(orgImgPath, minSize, maxSize, --id);
			}
		}

		/// <summary>
		/// An image no larger than the smallest size yields a single file, stored under
		/// ImageSize._50, after fitting it to minSize.
		/// </summary>
		private void ProcceedSmall(int minSize)
		{
			Vector2 newSize = UICalc.MatchAspectUpTo(texture.width, texture.height, minSize, minSize);
			TextureScale.Scale(texture, (int)newSize.x, (int)newSize.y, FilterMode.Trilinear);
			byte[] bytes = texture.EncodeToJPG(100);
			newSizes.Add(bytes.Length);
			IO.SaveToFile(ImageUtility.GetCustomImagePath(pictogram.image, ImageUtility.ImageSize._50), bytes);
			SavesDone();
		}

		/// <summary>
		/// newSizes was filled largest size first; sorting puts the byte counts in ascending order
		/// before they replace pictogram.imagesizes.
		/// </summary>
		private void SavesDone()
		{
			if (texture != null)
			{
				Destroy(texture);
				texture = null;
			}

			pictogram.imagesizes = newSizes;
			pictogram.imagesizes.Sort();

			Data.Save();

			// Garbage collection, the texture refresh, the callback and stopping the loading bar
			// run in a coroutine after Data.Save.
			CommonManager.Coroutine(delegate
			{
				GC.Collect();
				Resources.UnloadUnusedAssets();
				ImageUtility.ForceTextureUpdate(pictogram);
				if (Callback != null)
					Callback();
				LoadBar.Stop(MyExtensions.LangGet("pleaseWait", Lang.CaseType.original));
			});
		}
	}

	/// <summary>
	/// Stores the callback and pictogram on the singleton and queues the canvas size in args for
	/// the continuation.
	/// </summary>
	public static void SetImageFromComposer(Pictogram pictogram, BoolMethod Callback, int widthForNew = 1000, int heightForNew = 1000)
	{
		self.args.Clear();
		self.args.Add(widthForNew);
		self.args.Add(heightForNew);

		self.Callback = Callback;
		self.pictogram = pictogram;

		self.SetImageFromComposerContinue();
	}

	void SetImageFromComposerContinue()
	{
		int widthForNew = (int)args[0];
		int heightForNew = (int)args[1];

		args.Clear();

		// Server images in Black35White mode open the composer on a black-and-white texture, or on
		// a blank canvas of the requested size when none is produced.
		if (ImageUtility.ServerImagesReco(pictogram.GetImage()) && ImageUtility.GetColorMode() == ImageOverrideMode.Black35White)
		{
			ImageUtility.GetBlackAndWhiteTexture(pictogram, texture =>
			{
				if (texture != null)
				{
					PictogramComposer.Open(pictogram.GetName(), texture, ChangeImageAndName, false);
				}
				else
					PictogramComposer.Open(pictogram.GetName(), widthForNew, heightForNew, ChangeImageAndName);
			});
		}
		else if (!string.IsNullOrEmpty(pictogram.GetImage()))
		{
			string imgPath = pictogram.GetImage();
			string name = pictogram.GetName();
			// A texture already loaded for imgPath opens at once; otherwise the 1000 size is
			// requested, and the list handed along as state carries the canvas size at index 0 and
			// the name at index 1 for OpenComposerWithPictogram.
			Texture2D existingTexture = ImageUtility.GetExistingTexture(imgPath);
			if (existingTexture != null)
			{
				PictogramComposer.Open(name, existingTexture, ChangeImageAndName);
			}
			else
			{
				List<object> list = new List<object>();
				list.Add(new Vector2int(widthForNew, heightForNew));
				list.Add(name);

				ImageUtility.AddRequest(imgPath, OpenComposerWithPictogram, ImageUtility.ImageSize._1000, list, true);
			}
		}
		else
		{
			PictogramComposer.Open(pictogram.GetName(), widthForNew, heightForNew, ChangeImageAndName);
		}
	}

	/// <summary>
	/// Request callback: decoded bytes open the composer and the temporary texture is destroyed
	/// once Open returns; null bytes fall back to a blank canvas using the size and name from the
	/// state list.
	/// </summary>
	void OpenComposerWithPictogram(byte[] bytes, object obj)
	{
		if (bytes != null)
		{
			Texture2D texture = new Texture2D(1, 1, TextureFormat.RGBA32, false);
			texture.LoadImage(bytes);

			List<object> list = obj as List<object>;
			PictogramComposer.Open(list[1] as string, texture, self.ChangeImageAndName);
			Destroy(texture);
		}
		else
		{
			List<object> dim = obj as List<object>;
			Vector2int size = dim[0] as Vector2int;

			PictogramComposer.Open(dim[1] as string, size.x, size.y, self.ChangeImageAndName);
		}
	}

	/// <summary>
	/// Decodes the bytes into a new texture and hands it to the shared flow, which reports through
	/// Callback. Null bytes only log a message, and Callback is not called.
	/// </summary>
	public static void SetImageFromBytes(Pictogram pictogram, BoolMethod Callback, byte[] bytes)
	{
		if (bytes != null)
		{
			self.pictogram = pictogram;
			self.Callback = Callback;
			Texture2D texture = new Texture2D(1, 1, TextureFormat.RGBA32, false);
			texture.LoadImage(bytes);
			bytes = new byte[0];

			self.ScaleAndSet(texture);
		}
		else
		{
			Debug.Log("Brak bajtów");
		}
	}


	// Search in Gallery
	public static void SetImageFromGallery(BoolMethod Callback)
	{
		// This overload keeps whatever pictogram self already holds from an earlier call.
		self.Callback = Callback;
		self.StartCoroutine(self.SetImageFromGalleryContinue());
	}

	public static void SetImageFromGallery(Pictogram pictogram, BoolMethod Callback)
	{
		self.pictogram = pictogram;
		self.Callback = Callback;
		self.StartCoroutine(self.SetImageFromGalleryContinue());
	}

	/// <summary>
	/// yield return null waits one frame after the loading bar starts before the native picker
	/// opens; the picked texture arrives in OnImagePicked.
	/// </summary>
	System.Collections.IEnumerator SetImageFromGalleryContinue()
	{
		Debug.Log("SetImageFromGalleryContinue");
		LoadBar.Run(MyExtensions.LangGet("pleaseWait", Lang.CaseType.original));
		yield return null;
		Native.LoadImage.FromGallery(OnImagePicked);
	}

	// Search in Camera
	public static void SetImageFromCamera(BoolMethod Callback)
	{
		self.Callback = Callback;
		self.StartCoroutine(self.SetImageFromCameraContinue());
	}

	public static void SetImageFromCamera(Pictogram pictogram, BoolMethod Callback)
	{
		self.pictogram = pictogram;
		self.Callback = Callback;
		self.StartCoroutine(self.SetImageFromCameraContinue());
	}

	System.Collections.IEnumerator SetImageFromCameraContinue()
	{
		LoadBar.Run(MyExtensions.LangGet("pleaseWait", Lang.CaseType.original));
		yield return null;
		Native.LoadImage.FromCamera(OnImagePicked);
	}

	/// <summary>
	/// Several paths become new child pictograms of the current pictogram; one readable path is
	/// loaded and handled like a single pick; anything else is reported as a failed pick.
	/// </summary>
	private void OnImagePickedMulti(bool success, string[] media)
	{
		if (media.Length > 1)
		{
			// Multi

			BoolMethod Callback = this.Callback;
			// Callback and pictogram are copied to locals because SetImageFromBytes overwrites the
			// shared fields for each file in the chain, and the original callback must still run
			// at the end.
			Pictogram parentPictogram = pictogram;

			Debug.Log(media.Length);
			Debug.Log("Sukces: " + success);
			if (success)
			{
				MultiSetter(media, setsuccess =>
				{
					LoadBar.Stop();
					Callback(setsuccess);
				}, parentPictogram, 0);
			}
			else
				LogFailedImgPick();
		}
		else if (media.Length > 0 && !string.IsNullOrEmpty(media[0]) && File.Exists(media[0]))
		{
			// Single
			Texture2D texture = new Texture2D(1, 1, TextureFormat.RGBA32, false);
			texture.LoadImage(File.ReadAllBytes(media[0]));
			texture.Apply();
			OnImagePicked(texture);
		}
		else
			LogFailedImgPick();
	}

	/// <summary>
	/// Processes media one path per coroutine, starting at index i. A readable file gets a new
	/// pictogram under parentPictogram, named after the file without extension, and the next path
	/// starts only from that image's completion callback, so files are handled one after another.
	/// Missing or empty paths are skipped. After the last path Callback gets true whatever the
	/// individual results were.
	/// </summary>
	private void MultiSetter(string[] media, BoolMethod Callback, Pictogram parentPictogram, int i)
	{
		Debug.Log("TOTAL " + GC.GetTotalMemory(false));
		Debug.Log("KOrutyna start nr: " + i);
		CommonManager.Coroutine(delegate
		{
			Debug.Log("KOrutyna nr: " + i);
			LoadBar.LogOperation(string.Format("{0}: {1}", MyExtensions.LangGet("loading", Lang.CaseType.Firstletter), media[i]));
			Debug.Log("Stan " + string.IsNullOrEmpty(media[i]).ToString() + " " + File.Exists(media[i]).ToString());
			if (!string.IsNullOrEmpty(media[i]) && File.Exists(media[i]))
			{
				int newPictDataID = Data.AddPictogram(parentPictogram.id);
				Data.pictograms[newPictDataID].name = Path.GetFileNameWithoutExtension(media[i]);
				SetImageFromBytes(Data.pictograms[newPictDataID], delegate (bool success)
				{
					GC.Collect();
					Resources.UnloadUnusedAssets();

					i++;
					Debug.Log("op1 zdjęcie numer: " + i + (i < media.Length));
					if (i < media.Length)
						MultiSetter(media, Callback, parentPictogram, i);
					else
						Callback(true);
				}, File.ReadAllBytes(media[i]));
			}
			else
			{
				i++;
				Debug.Log("op2 zdjęcie numer: " + i + (i < media.Length));
				if (i < media.Length)
					MultiSetter(media, Callback, parentPictogram, i);
				else
					Callback(true);
			}
		});
	}

	/// <summary>
	/// Stops the loading bar started by the gallery or camera flow; a null texture shows the
	/// failed-pick dialog and reports false.
	/// </summary>
	private void OnImagePicked(Texture2D texture)
	{
		LoadBar.Stop();
		if (texture != null)
			ScaleAndSet(texture);
		else
			LogFailedImgPick();
	}

	private void ScaleAndSet(Texture2D texture)
	{
		ChangeImage(texture);
	}

	/// <summary>
	/// Without a target pictogram no ImageSetter takes the texture, so it is destroyed here and
	/// false is reported.
	/// </summary>
	private void ChangeImage(Texture2D texture)
	{
		if (texture != null && pictogram != null)
			new ImageSetter(pictogram, texture, null, AcceptImage);
		else
		{
			if (texture != null)
				Destroy(texture);
			DismissImage();
		}
	}

	/// <summary>
	/// Composer result: the name chosen in the composer is applied along with the image; a null
	/// texture reports false.
	/// </summary>
	private void ChangeImageAndName(Texture2D texture, object pName)
	{
		if (texture != null)
			new ImageSetter(pictogram, texture, pName as string, AcceptImage);
		else
			DismissImage();
	}

	private void LogFailedImgPick()
	{
		Dialogs.Information.Create(MyExtensions.LangGet("information", Lang.CaseType.original), MyExtensions.LangGet("pickImgFailed", Lang.CaseType.original), null, Dialogs.Information.InfoType.Info);
		LoadBar.Stop();
		DismissImage();
	}

	/// <summary>
	/// Unlike the other flows, the given callback goes straight to ImageSetter and Callback is left
	/// untouched; orgImgPath lets the full-size file be moved instead of re-encoded.
	/// </summary>
	public static void SetImage(Pictogram pictogram, Texture2D texture, VoidMethod callback = null, string orgImgPath = null)
	{
		self.pictogram = pictogram;
		new ImageSetter(pictogram, texture, null, callback, orgImgPath);
	}

	private void AcceptImage()
	{
		if (Callback != null)
			Callback(true);
	}
	private void DismissImage()
	{
		if (Callback != null)
			Callback(false);
	}

	/// <summary>
	/// Forgets the shared pictogram and callback and closes the composer, so a later result reports
	/// to no one.
	/// </summary>
	public static void Clear()
	{
		self.pictogram = null;
		self.Callback = null;
		PictogramComposer.Close();
	}
}
