/*
 * Unpacks bundled data archives on first run or after a pack version change, then loads the main
 * scene. Go compares the version stored in PlayerPrefs with bsver. On a mismatch it writes two
 * TextAsset archives to persistentDataPath and unpacks them one after the other. It stores the new
 * version, deletes the archives and loads the scene only after the second unpack finishes.
 */
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using PELVIREX;

public class Preload : MonoBehaviour {

	static private StringMethod xn;
	static private StringMethod xo;
	public string mainSceneName = "Main";
	public string bsver = "TIKON";
	public void Go()
	{
		LoadBar.Run ("Loading");

		string packver = PlayerPrefs.GetString ("besafepack", string.Empty);
		if (packver != bsver)
		{
			UnityEngine.TextAsset archive = Resources.Load ("besafepack") as TextAsset;
			File.WriteAllBytes (Path.Combine (Application.persistentDataPath, "besafepack.gzip"), archive.bytes);
			archive = Resources.Load ("resources") as TextAsset;
			File.WriteAllBytes (Path.Combine (Application.persistentDataPath, "resources.gzip"), archive.bytes);
			
			Archivizer.UnpackArchive (Path.Combine (Application.persistentDataPath, "besafepack.gzip"), Application.persistentDataPath, s => 
			{
				Debug.Log (s);
			}, o => 
			{
				Archivizer.UnpackArchive (Path.Combine (Application.persistentDataPath, "resources.gzip"), Application.persistentDataPath
				, s => 
				{
					Debug.Log (s);
				}
				, u =>
				{
					Debug.Log("DONE");
					Resources.UnloadUnusedAssets ();
					// The version is saved only here, so an interrupted unpack is repeated at the
					// next launch.
					PlayerPrefs.SetString ("besafepack", bsver);
					File.Delete (Path.Combine (Application.persistentDataPath, "besafepack.gzip"));
					File.Delete (Path.Combine (Application.persistentDataPath, "resources.gzip"));
					SceneManager.LoadScene (mainSceneName);
				}, null);
			}, null);
		}
		else
		{
			SceneManager.LoadScene (mainSceneName);
		}
	}
}
