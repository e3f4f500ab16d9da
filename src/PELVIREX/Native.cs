/*
 * Static helpers around Android native plugins. Permissions asks for a fixed set of runtime
 * permissions and reports which ones were missing. SaveImage and LoadImage subscribe to
 * AndroidCamera events for one save or pick and pass the result to a callback, while
 * LoadImage.FromCamera instead reads the file that NativeCamera returns. Share writes a texture to
 * app storage and opens the Android share chooser for it through JNI.
 */
using System;
using System.Collections.Generic;
using PELVIREX;
using PELVIREX.UI.Dialogs;
using UnityEngine;

namespace PELVIREX
{
    public class Native
    {
        #region [Permissions]

        public class Permissions
        {
            public static void Grant(UnityEngine.Events.UnityAction<List<AN_Permission>> Callback)
            {
                try
                {
                    // TryToResolve catches and logs its own exceptions, including ones thrown by
                    // this callback; when that happens, the callback may never run.
                    TryToResolve(nongranted =>
                    {
                        Callback.Invoke(nongranted);
                    });
                }
                catch (Exception e)
                {
                    Debug.Log("EXCEPTION:" + e.ToString());
                }
            }

            private static void TryToResolve(Action<List<AN_Permission>> callback)
            {
                try
                {
                    var defaultPermissions = new List<AN_Permission>();

                    defaultPermissions.Add(AN_Permission.CAMERA);
                    defaultPermissions.Add(AN_Permission.RECORD_AUDIO);
                    defaultPermissions.Add(AN_Permission.ACCESS_COARSE_LOCATION);
                    defaultPermissions.Add(AN_Permission.ACCESS_FINE_LOCATION);
                    defaultPermissions.Add(AN_Permission.READ_SMS);
                    defaultPermissions.Add(AN_Permission.MY_PERMISSIONS_REQUEST_READ_SMS);
                    defaultPermissions.Add(AN_Permission.PROCESS_OUTGOING_CALLS);
                    defaultPermissions.Add(AN_Permission.READ_PHONE_STATE);
                    defaultPermissions.Add(AN_Permission.WRITE_EXTERNAL_STORAGE);
                    defaultPermissions.Add(AN_Permission.READ_EXTERNAL_STORAGE);

                    // Only permissions not yet granted are requested; an empty list skips the
                    // request.
                    var nongranted = new List<AN_Permission>();
                    foreach (var p in defaultPermissions)
                    {
                        if (!PermissionsManager.IsPermissionGranted(p))
                            nongranted.Add(p);
                    }

                    if (nongranted.Count > 0)
                        PermissionsManager.Instance.RequestPermissions(nongranted.ToArray());

                    // The callback gets the list right after the request call is made;
                    // CheckPermissions is what tests those permissions again later.
                    callback.Invoke(nongranted);
                }
                catch (Exception e)
                {
                    Debug.Log("EXCEPTION:" + e.ToString());
                }
            }

            /// <summary>
            /// True only when every listed permission is now granted; an empty list gives true.
            /// </summary>
            public static bool CheckPermissions(List<AN_Permission> nonGrantedPermissions)
            {
                foreach (var p in nonGrantedPermissions)
                {
                    if (!PermissionsManager.IsPermissionGranted(p))
                        return false;
                }
                return true;
            }
        }

        #endregion

        #region [Save]

        public class SaveImage
        {
            UnityEngine.Events.UnityAction<bool> Callback;

            public static void Texture(Texture2D texture, string filename = null, UnityEngine.Events.UnityAction<bool> Callback = null)
            {
                // A fresh instance for each call keeps each callback tied to its own event
                // handler.
                var save = new SaveImage();
                save.Callback = Callback;
                save.SaveTextureToGallery(texture, filename);
            }

            public void SaveTextureToGallery(Texture2D texture, string filename = null)
            {
                // Subscribing before the save request ensures the result event finds this handler.
                AndroidCamera.Instance.OnImageSaved += OnImageSaved;
                AndroidCamera.Instance.SaveImageToGallery(texture, filename);
            }

            void OnImageSaved(GallerySaveResult result)
            {
                // Unsubscribes on the first result, so each instance handles a single save; the
                // callback gets whether saving succeeded.
                AndroidCamera.Instance.OnImageSaved -= OnImageSaved;

                if (Callback != null)
                    Callback.Invoke(result.IsSucceeded);
            }
        }

        #endregion

        #region [Load]

        public class LoadImage
        {
            UnityEngine.Events.UnityAction<Texture2D> Callback;

            public static void FromCamera(UnityEngine.Events.UnityAction<Texture2D> Callback = null)
            {
                NativeCamera.TakePicture((path) => {
                    Debug.Log("PICTURE FROM CAMERA");
                    Debug.Log(path);
                    // An empty path or a missing file is reported as a null texture.
                    if (!string.IsNullOrEmpty(path) && System.IO.File.Exists(path))
                    {
                        byte[] bytes = IO.BytesFromFile(path);
                        Debug.Log(bytes.Length);
                        // The 2x2 size is temporary, because Texture2D.LoadImage resizes the
                        // texture to the decoded image.
                        Texture2D texture = new Texture2D(2, 2);
                        texture.LoadImage(bytes);
                        texture.Apply();
                        if (Callback != null)
                            Callback.Invoke(texture);
                    }
                    else
                    {
                        if (Callback != null)
                            Callback.Invoke(null);
                    }
                });
            }

            public void GetImageFromCamera()
            {
                AndroidCamera.Instance.OnImagePicked += OnImagePicked;
                // Capture mode and maximum load size are set on the shared native settings before
                // the camera request, so they apply to this capture.
                AndroidNativeSettings.Instance.CameraCaptureMode = AN_CameraCaptureType.Image;
                AndroidNativeSettings.Instance.MaxImageLoadSize = 1024;
                AndroidCamera.Instance.GetImageFromCamera();
            }

            public static void FromGallery(UnityEngine.Events.UnityAction<Texture2D> Callback = null)
            {
                var load = new Native.LoadImage();
                // Wrapping the optional callback gives OnImagePicked a non-null delegate to invoke
                // even when the caller passed none.
                load.Callback = (Texture2D tex) =>
                {
                    if (Callback != null)
                        Callback.Invoke(tex);
                };
                load.GetImageFromGallery();
            }

            public void GetImageFromGallery()
            {
                AndroidCamera.Instance.OnImagePicked += OnImagePicked;

                AndroidCamera.Instance.GetImageFromGallery();
            }

            void OnImagePicked(AndroidImagePickResult result)
            {
                // On failure, the user sees a localized info dialog and the callback still gets
                // null, so callers must handle a null texture.
                if (result.IsSucceeded)
                    Callback.Invoke(result.Image);
                else
                {
                    Information.Create(MyExtensions.LangGet("information"),
                                        MyExtensions.LangGet("pickImgFailed"),
                                        null, Information.InfoType.Info);
                    Callback.Invoke(null);
                }
                // Removing the handler after each result means every pick needs a new
                // subscription.
                AndroidCamera.Instance.OnImagePicked -= OnImagePicked;
            }
        }

        #endregion

        #region [Share]

        public class Share
        {
            /// <summary>
            /// The field initializer runs before the constructor body, so every share writes to,
            /// and overwrites, the same file name.
            /// </summary>
            public string ScreenshotName = "screenshot.png";
            public string subject, url;

            public static void Image(UnityEngine.Texture2D texture, string message, string caption, UnityEngine.Events.UnityAction callback = null)
            {
                // All the work happens in the constructor; the instance is not kept.
                new Share(texture,message, caption, callback);
            }

            public Share(UnityEngine.Texture2D texture, string message ,string caption, UnityEngine.Events.UnityAction callback)
            {
                // The texture is encoded as JPG into persistent storage so that the file provider
                // can expose it.
                var path = UnityEngine.Application.persistentDataPath + "/" + ScreenshotName;
                IO.SaveToFile(path, texture.EncodeToJPG());

                // The current Unity activity is the context for the file provider and the one that
                // starts the chooser.
                AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                AndroidJavaObject currentActivity = jc.GetStatic<AndroidJavaObject>("currentActivity");

                var fileProviderAuthority = "com.pelvirex.cyrorix_besafe.fileprovider";

                AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent");
                AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent");
                intentObject.Call<AndroidJavaObject>("setAction", intentClass.GetStatic<string>("ACTION_SEND"));
                // The read-URI grant lets the receiving app open the content URI.
                int flagGrantReadUriPermission = intentClass.GetStatic<int>("FLAG_GRANT_READ_URI_PERMISSION");
                intentObject.Call<AndroidJavaObject>("addFlags", flagGrantReadUriPermission);
                AndroidJavaClass uriClass = new AndroidJavaClass("android.net.Uri");
                AndroidJavaObject fileObject = new AndroidJavaObject("java.io.File", path);
                AndroidJavaClass fileProviderClass = new AndroidJavaClass("android.support.v4.content.FileProvider");
                // getUriForFile turns the file path into a content URI under the app's file
                // provider authority.
                AndroidJavaObject uri = fileProviderClass.CallStatic<AndroidJavaObject>("getUriForFile", currentActivity, fileProviderAuthority, fileObject);
                intentObject.Call<AndroidJavaObject>("setType", "image/jpg");
                intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_STREAM"), uri);

                // The message goes in as the share text, next to the image stream.
                intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_TEXT"), message);

                AndroidJavaClass playerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                AndroidJavaObject activity = playerClass.GetStatic<AndroidJavaObject>("currentActivity");
                // A chooser with the caption as its title lets the user pick the target app.
                AndroidJavaObject jChooser = intentClass.CallStatic<AndroidJavaObject>("createChooser", intentObject, caption);
                activity.Call("startActivity", jChooser);

                // The callback runs as soon as the chooser starts, not when sharing ends.
                if (callback != null)
                    callback.Invoke();
            }
        }

        #endregion
    }
}
