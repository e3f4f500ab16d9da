/*
 * Gates the first scene on runtime permissions. On Android API 23 or newer, Start asks for the
 * missing permissions, and a coroutine checks them one frame later. If all are granted, or on
 * older versions, Preload.Go continues; otherwise a popup shows a title and message chosen by the
 * system language. GoToSettings opens this app's system details page and reloads the preload
 * scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PELVIREX;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

#region [Android native]

public class PermissionsAN : MonoBehaviour {
    [Serializable]
    public class LanguagePhrase {
        public SystemLanguage language;
        public string title;
        public string message;
    }

    public Text t;
    public GameObject popup;
    public Text titleTxt;
    public Text msgTxt;
    public List<LanguagePhrase> phrases;

    public string preloadSceneName = "Preload";

    #region MonoBehaviour

    private void Start() {
        // Runtime permission requests exist only from API 23 on; older versions grant permissions
        // at install, so the check is skipped.
        if (AndroidJavaUti.GetSDKInt() >= 23)
            Native.Permissions.Grant(nongranted =>
            {
                StartCoroutine(Check(nongranted));
            });
        else
            GoToMain();
    }

    #endregion

    #region Public methods

    private IEnumerator Check(List<AN_Permission> nongranted) {
        // Reads the permissions again one frame after the request.
        yield return null;
        var granted = Native.Permissions.CheckPermissions(nongranted);

        if (granted) {
            Debug.Log("Permissions granted!");
            GoToMain();
        }
        else {
            // A system language with no phrase of its own gets the first phrase.
            var phrase = phrases.Find(x => x.language == Application.systemLanguage) ?? phrases[0];

            popup.SetActive(true);
            titleTxt.text = phrase.title;
            msgTxt.text   = phrase.message;
        }
        yield break;
    }

    public void GoToSettings() {
        try {
            using(var actClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            using(var currentAct = actClass.GetStatic<AndroidJavaObject>("currentActivity")) {
                // The package name builds a package: URI that points the settings page at this
                // app.
                var packageName = currentAct.Call<string>("getPackageName");

                using(var uriClass = new AndroidJavaClass("android.net.Uri"))
                using(var uriObject = uriClass.CallStatic<AndroidJavaObject>("fromParts", "package", packageName, null))
                using(var intentObject = new AndroidJavaObject("android.content.Intent", "android.settings.APPLICATION_DETAILS_SETTINGS", uriObject))
                {
                    intentObject.Call<AndroidJavaObject>("addCategory", "android.intent.category.DEFAULT");
                    intentObject.Call<AndroidJavaObject>("setFlags", 0x10000000);
                    currentAct.Call("startActivity", intentObject);
                }
            }
        } catch (Exception e) {
            Debug.LogException(e);
        }

        // Runs even when opening settings threw, reloading the preload scene.
        SceneManager.LoadScene(preloadSceneName); 
    }

    #endregion

    #region Private methods

    private void GoToMain() {
        // Expects a Preload component on the same GameObject.
        GetComponent<Preload>().Go();
    }

    #endregion
}
#endregion
