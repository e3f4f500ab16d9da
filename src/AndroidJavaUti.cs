using UnityEngine;

/// <summary>
/// Access to the Android system through its Java classes. In the global namespace, as SimplePDF
/// reaches it without a using of PELVIREX.
/// </summary>
public static class AndroidJavaUti
{
    /// <summary>
    /// Root folder of the external storage (Environment.getExternalStorageDirectory).
    /// </summary>
    public static string ExternalStorage
    {
        get
        {
            using (AndroidJavaClass environment = new AndroidJavaClass("android.os.Environment"))
            using (AndroidJavaObject dir = environment.CallStatic<AndroidJavaObject>("getExternalStorageDirectory"))
            {
                return dir.Call<string>("getAbsolutePath");
            }
        }
    }

    /// <summary>
    /// The API level of the system (Build.VERSION.SDK_INT).
    /// </summary>
    public static int GetSDKInt()
    {
        using (AndroidJavaClass version = new AndroidJavaClass("android.os.Build$VERSION"))
        {
            return version.GetStatic<int>("SDK_INT");
        }
    }

    public static class URL
    {
        /// <summary>
        /// Opens the file or address in the app the system chooses for it.
        /// </summary>
        public static void Open(string path)
        {
            if (path.Contains("://"))
                Application.OpenURL(path);
            else
                Application.OpenURL("file://" + path);
        }
    }
}
