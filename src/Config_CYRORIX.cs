/*
 * Registers app settings and their change handlers, runs the authorization and password flow,
 * copies PlayerPrefs to and from a header dictionary, copies directories with on-screen progress,
 * and wipes local data before reloading the scene. Awake stores the instance in a static field
 * that the static properties and CopyDirectoryContentTo read, so these need Awake to have run
 * first. Start waits two frames and applies the current setting values. It then subscribes to
 * their change events and finally sets up the authorization entries. The authorization choice is
 * mirrored into PlayerPrefs at each step, so WriteHeader picks it up.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using PELVIREX;
using PELVIREX.UI.Dialogs;
using UnityEngine.UI;
using Ionic.Zlib;
using System;

public class Config_CYRORIX : MonoBehaviour
{
    public enum NotifyType
    {
        Message,
        NewFriend,
        SharedResource,
    }
    #region PlayerPrefs for Start Backups
    /// <summary>
    /// Wraps a string-keyed dictionary; the constructor keeps the passed dictionary itself in place
    /// of the empty one made by the field initializer.
    /// </summary>
    [System.Serializable]
    public class PlayerPrefsDictionary
    {
        public Dictionary<string, object> dictionary = new Dictionary<string, object>();
        public PlayerPrefsDictionary(Dictionary<string, object> dictionary)
        {
            this.dictionary = dictionary;
        }
    }

    /// <summary>
    /// Invoked by ReloadScene before any console state is reset and before the scene loads again.
    /// </summary>
    public static UnityEvent OnReload = new UnityEvent();

    public List<GameObject> specialButtons;
    private View_Main sentenceView;
    /// <summary>
    /// x counts copied entries and y the total; CopyDirectoryContentTo writes both while
    /// LogCopyProgress reads them each frame.
    /// </summary>
    Vector2Int progress;
    private bool touchEnabled;
    /// <summary>
    /// Set in Awake; the static properties and CopyDirectoryContentTo go through it.
    /// </summary>
    private static Config_CYRORIX self;
    public static bool TouchEnabled => self.touchEnabled;
    public static bool IsClickVoice => self.isClickVoice;

    private bool isClickVoice;


    private void Awake()
    {
        touchEnabled = true;
        self = this;
    }

    public void SetTouchEnabled(bool e)
    {
        touchEnabled = e;
    }

    /// <summary>
    /// Uses the Android external storage folder when it exists, otherwise persistentDataPath, and
    /// appends a fixed subfolder name; the folder is not created here.
    /// </summary>
    public static string GetExternalPath()
    {
        string path = Application.persistentDataPath;
        if (Directory.Exists(AndroidJavaUti.ExternalStorage))
        {
            path = AndroidJavaUti.ExternalStorage;
        }

        path = System.IO.Path.Combine(path, "CYRORIX_files");

        return path;
    }

    public static void MarkChanges()
    {
    }

    public void WritePaths()
    {
        Debug.Log(Application.persistentDataPath);
        Debug.Log(GetExternalPath());
    }

    /// <summary>
    /// Text that fails float.TryParse leaves the current edge unchanged.
    /// </summary>
    public void ChangeLazyLoadingFrameTimeEdge(string value)
    {
        if (float.TryParse(value, out float val))
        {
            LLCoObject.frameTimeEdge = val;
        }
    }

    public void ClearPlayerPrefs()
    {
        PlayerPrefs.DeleteAll();
    }

    /// <summary>
    /// Delegates entirely to CommonManager.TurnOff.
    /// </summary>
    public static void ExportDemoAndExit()
    {
        CommonManager.TurnOff();
    }

    public static void ShowBackupPopUp()
    {
    }

    public void LogDeviceID()
    {
        Debug.Log(SystemInfo.deviceUniqueIdentifier);
    }


    /// <summary>
    /// Runs as a coroutine. View_Main.Instance is captured first because BigReadBtnActive uses it,
    /// and the two null yields wait two frames before Settings is read. Each setter runs once to
    /// apply the stored value and is then registered to run again on change.
    /// </summary>
    IEnumerator Start()
    {
        sentenceView = View_Main.Instance;
        yield return null;
        yield return null;

        BigReadBtnActiveSet();
        Settings.AddChangedEventListener(BigReadBtnActiveSet, "bigReadBtn");

        ClickVoiceSet();
        Settings.AddChangedEventListener(ClickVoiceSet, "pClick");

        string key = "clickSound";
        List<string> list = new List<string>();
        list.Add("no");
        list.Add("yes");
        // Adds a no/yes clickSound choice under voiceSettings, starting at index 0.
        Settings.AddVariantsObj(new VariantsObj(key, list, 0), "voiceSettings", false, 10);

        PrepareAuthSettings();
    }

    /// <summary>
    /// Three cases. If authorization is at index 1 and a password is stored, it keeps both and
    /// records 1. If it is at index 1 with no password, it re-adds the choice at no with an empty
    /// password field and records 0. If it is off or absent, it records 0, adds the choice only
    /// when it is missing or outside the access category, and resets the password field to empty.
    /// The same listeners are registered afterwards in every case.
    /// </summary>
    private void PrepareAuthSettings()
    {
        VariantsObj variantsObj = Settings.GetVariantsObj("authorization");
        if (variantsObj != null && variantsObj.current == 1)
        {
            InputFieldObj inputFieldObj = Settings.GetInputFieldObj("password");
            if (inputFieldObj != null && !string.IsNullOrEmpty(inputFieldObj.GetValue()))
            {
                PlayerPrefs.SetInt("authorization", 1);
            }
            else
            {
                Settings.AddVariantsObj(new VariantsObj("authorization", new List<string>() {
                    "no",
                    "yes"
                }, 0), "access", true, -1);
                Settings.AddInputFieldObj(new InputFieldObj("password", string.Empty, InputFieldObj.InputFieldType.Password, MyExtensions.LangGet("insertUserPassword", Lang.CaseType.original), "authorization", "yes"), "access", false, 1);
                PlayerPrefs.SetInt("authorization", 0);
            }
        }
        else
        {
            PlayerPrefs.SetInt("authorization", 0);
            if (variantsObj == null || Settings.CheckIfNotInCategory("authorization", "access"))
            {
                Settings.AddVariantsObj(new VariantsObj("authorization", new List<string>() {
                        "no",
                        "yes"
                    }, 0), "access", true, -1);
            }
            Settings.AddInputFieldObj(new InputFieldObj("password", string.Empty, InputFieldObj.InputFieldType.Password, MyExtensions.LangGet("insertUserPassword", Lang.CaseType.original), "authorization", "yes"), "access", true, 1);
        }
        // On an authorization change, the first listener mirrors the choice into PlayerPrefs and
        // the second empties the password field. On accept, an empty password turns authorization
        // back to no. ConfirmPassword is the condition for the password entry and calls back only
        // once the value is confirmed.
        Settings.AddChangedEventListener(SetAuthotization, "authorization");
        Settings.AddChangedEventListener(ClearPassword, "authorization");
        Settings.AddAcceptedEventListener(CheckPasswordNotEmpty, "authorization");
        Settings.SetConditional(ConfirmPassword, "password");
    }

    /// <summary>
    /// Writes 1 only when the choice exists and sits at index 1; a missing entry counts as 0.
    /// </summary>
    private void SetAuthotization()
    {
        VariantsObj variantsObj = Settings.GetVariantsObj("authorization");
        PlayerPrefs.SetInt("authorization", variantsObj == null || variantsObj.current != 1 ? 0 : 1);
    }

    /// <summary>
    /// Replaces the password entry with an empty one that has the same hint and the same dependency
    /// on authorization being yes.
    /// </summary>
    private void ClearPassword()
    {
        Settings.AddInputFieldObj(new InputFieldObj("password", string.Empty, InputFieldObj.InputFieldType.Password, MyExtensions.LangGet("insertUserPassword", Lang.CaseType.original), "authorization", "yes"), "access", true, 1);
    }
    /// <summary>
    /// Re-adds the password entry with its current value, or empty when the entry is missing;
    /// called after a change is cancelled or rejected.
    /// </summary>
    private void ResetPassword()
    {
        InputFieldObj inputFieldObj = Settings.GetInputFieldObj("password");
        string text = inputFieldObj == null ? string.Empty : inputFieldObj.GetValue();
        Settings.AddInputFieldObj(new InputFieldObj("password", text, InputFieldObj.InputFieldType.Password, MyExtensions.LangGet("insertUserPassword", Lang.CaseType.original), "authorization", "yes"), "access", true, 1);
    }

    /// <summary>
    /// For a non-empty value, a popup asks for the password again. The callback runs only when both
    /// entries match: "abc" twice applies the change, while "abc" then "abd" shows a mismatch
    /// notice and resets the entry. The popup's first action and an empty value both reset without
    /// calling back.
    /// </summary>
    private void ConfirmPassword(object value, VoidMethod callback)
    {
        string valueStr = value as string;
        if (!string.IsNullOrEmpty(valueStr))
        {
            PopUpText.Create(MyExtensions.LangGet("login_passConf", Lang.CaseType.original), MyExtensions.LangGet("insertUserPassword", Lang.CaseType.original),
            () =>
            {
                Information.Create(MyExtensions.LangGet("information", Lang.CaseType.original), "Hasło nie zostało zmienione.", null);
                ResetPassword();
            },
            (pass) =>
            {
                if (valueStr == pass)
                {
                    callback();
                    Information.Create(MyExtensions.LangGet("information", Lang.CaseType.original), "Hasło zostało zmienione.", null);
                }
                else
                {
                    Information.Create(MyExtensions.LangGet("information", Lang.CaseType.original), "Podane hasła nie są takie same. Hasło nie zostało zmienione.", null);
                    ResetPassword();
                }
            }, string.Empty, 0, 20, InputField.ContentType.Password);
        }
        else
        {
            ResetPassword();
        }
    }

    /// <summary>
    /// On accept, an empty password re-adds authorization at index 0 (no), mirrors that into
    /// PlayerPrefs and rebuilds the password entry, so an accepted yes with no password falls back
    /// to no. Nothing happens when the entry is missing.
    /// </summary>
    private void CheckPasswordNotEmpty()
    {
        InputFieldObj inputFieldObj = Settings.GetInputFieldObj("password");
        if (inputFieldObj != null)
        {
            string value = inputFieldObj.GetValue();
            if (string.IsNullOrEmpty(value))
            {
                Settings.AddVariantsObj(new VariantsObj("authorization", new List<string>() {
                    "no",
                    "yes"
                }, 0), "access", true, -1);
                SetAuthotization();
                ResetPassword();
            }
        }
    }

    /// <summary>
    /// Click voice is on only when pClick sits at index 1; IsClickVoice exposes it statically.
    /// </summary>
    void ClickVoiceSet()
    {
        VariantsObj variantsObj = Settings.GetVariantsObj("pClick");

        isClickVoice = variantsObj.current == 1;
    }

    /// <summary>
    /// The mapping is inverted: index 0 of bigReadBtn shows the big read button, and any other
    /// index hides it.
    /// </summary>
    void BigReadBtnActiveSet()
    {
        VariantsObj variantsObj = Settings.GetVariantsObj("bigReadBtn");
        BigReadBtnActive(variantsObj.current == 0);
    }

    /// <summary>
    /// Toggles the special buttons (null entries skipped) and the big read button together, then
    /// reflows the sentence panel to match.
    /// </summary>
    public void BigReadBtnActive(bool active)
    {
        foreach (var item in specialButtons)
        {
            if (item != null)
                item.SetActive(active);
        }
        sentenceView.readBtnBig.gameObject.SetActive(active);

        // When shown, the panel's left anchor moves to the button's right anchor with a 5-unit
        // left offset, so the panel starts right of the button. When hidden, it stretches from the
        // left edge with no offset. Only anchorMin.x changes; y is kept.
        if (active)
        {
            sentenceView.sentencePanel.anchorMin = new Vector2(sentenceView.readBtnBig.anchorMax.x,
                sentenceView.sentencePanel.anchorMin.y);
            sentenceView.sentencePanel.offsetMin = new Vector2(5, 0);
        }
        else
        {
            sentenceView.sentencePanel.anchorMin = new Vector2(0,
                sentenceView.sentencePanel.anchorMin.y);
            sentenceView.sentencePanel.offsetMin = Vector2.zero;
        }
    }

    private void LoacalPopUp()
    {
        ShowBackupPopUp();
    }

    /// <summary>
    /// Detaches the console listener, then reloads.
    /// </summary>
    public void ReloadFromCommand()
    {
        ConsoleManager.RemoveFromListener();
        ReloadScene();
    }

    /// <summary>
    /// OnReload listeners run first, then the console is unblocked and detached, and the active
    /// scene is loaded again by its name.
    /// </summary>
    public static void ReloadScene()
    {
        OnReload.Invoke();
        ConsoleManager.Blocking = false;
        ConsoleManager.RemoveFromListener();
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }

    /// <summary>
    /// Copies only the PlayerPrefs keys that exist, each in the type it is stored as:
    /// SettingsVersion, LangVersion and authorization as ints, the rest as strings. Absent keys are
    /// left out rather than given defaults.
    /// </summary>
    static public Dictionary<string, object> WriteHeader()
    {
        Dictionary<string, object> headerParams = new Dictionary<string, object>();
        if (PlayerPrefs.HasKey("Lang"))
        {
            headerParams.Add("Lang", PlayerPrefs.GetString("Lang"));
        }
        if (PlayerPrefs.HasKey("SettingsVersion"))
        {
            headerParams.Add("SettingsVersion", PlayerPrefs.GetInt("SettingsVersion"));
        }
        if (PlayerPrefs.HasKey("LangVersion"))
        {
            headerParams.Add("LangVersion", PlayerPrefs.GetInt("LangVersion"));
        }
        if (PlayerPrefs.HasKey("S4"))
        {
            headerParams.Add("S4", PlayerPrefs.GetString("S4"));
        }
        if (PlayerPrefs.HasKey("SK"))
        {
            headerParams.Add("SK", PlayerPrefs.GetString("SK"));
        }
        if (PlayerPrefs.HasKey("CurrentView"))
        {
            headerParams.Add("CurrentView", PlayerPrefs.GetString("CurrentView"));
        }
        if (PlayerPrefs.HasKey("hash"))
        {
            headerParams.Add("hash", PlayerPrefs.GetString("hash"));
        }
        if (PlayerPrefs.HasKey("USER_FK"))
        {
            headerParams.Add("USER_FK", PlayerPrefs.GetString("USER_FK"));
        }
        if (PlayerPrefs.HasKey("USER_ID"))
        {
            headerParams.Add("USER_ID", PlayerPrefs.GetString("USER_ID"));
        }
        if (PlayerPrefs.HasKey("authorization"))
        {
            headerParams.Add("authorization", PlayerPrefs.GetInt("authorization"));
        }
        if (PlayerPrefs.HasKey("password"))
        {
            headerParams.Add("password", PlayerPrefs.GetString("password"));
        }
        return headerParams;
    }
    /// <summary>
    /// Mirrors WriteHeader: keys missing from the dictionary leave PlayerPrefs untouched. String
    /// values go through ToString. SettingsVersion and LangVersion are unboxed directly, so they
    /// must arrive as boxed ints. Authorization is parsed from text and becomes 0 when parsing
    /// fails.
    /// </summary>
    static public void ReadHeader(Dictionary<string, object> headerParams)
    {
        if (headerParams.ContainsKey("Lang"))
        {
            PlayerPrefs.SetString("Lang", headerParams["Lang"].ToString());
        }
        if (headerParams.ContainsKey("SettingsVersion"))
        {
            PlayerPrefs.SetInt("SettingsVersion", (int)headerParams["SettingsVersion"]);
        }
        if (headerParams.ContainsKey("LangVersion"))
        {
            PlayerPrefs.SetInt("LangVersion", (int)headerParams["LangVersion"]);
        }
        if (headerParams.ContainsKey("S4"))
        {
            PlayerPrefs.SetString("S4", headerParams["S4"].ToString());
        }
        if (headerParams.ContainsKey("SK"))
        {
            PlayerPrefs.SetString("SK", headerParams["SK"].ToString());
        }
        if (headerParams.ContainsKey("CurrentView"))
        {
            PlayerPrefs.SetString("CurrentView", headerParams["CurrentView"].ToString());
        }
        if (headerParams.ContainsKey("hash"))
        {
            PlayerPrefs.SetString("hash", headerParams["hash"].ToString());
        }
        if (headerParams.ContainsKey("USER_FK"))
        {
            PlayerPrefs.SetString("USER_FK", headerParams["USER_FK"].ToString());
        }
        if (headerParams.ContainsKey("USER_ID"))
        {
            PlayerPrefs.SetString("USER_ID", headerParams["USER_ID"].ToString());
        }
        if (headerParams.ContainsKey("authorization"))
        {
            int authorization;
            int.TryParse(headerParams["authorization"].ToString(), out authorization);
            PlayerPrefs.SetInt("authorization", authorization);
        }
        if (headerParams.ContainsKey("password"))
        {
            PlayerPrefs.SetString("password", headerParams["password"].ToString());
        }
    }

    /// <summary>
    /// Starts the progress coroutine, runs the copy through Async.OperationToDo and calls callback
    /// from its completion handler. Progress starts at 0 of 1, so the coroutine keeps polling until
    /// the real total is set. That total is all subdirectories plus all files found recursively, so
    /// 2 folders and 5 files give 7. Directories are created first so each file's target folder
    /// exists, and existing files are overwritten. Target paths come from replacing the sourcePath
    /// text in each path.
    /// </summary>
    public static void CopyDirectoryContentTo(string sourcePath, string destinationPath, VoidMethod callback)
    {
        self.progress = new Vector2Int(0, 1);
        self.StartCoroutine(self.LogCopyProgress());
        Async.MethodToDo action = (o) =>
        {
            string[] dirs = Directory.GetDirectories(sourcePath, "*", SearchOption.AllDirectories);
            string[] files = Directory.GetFiles(sourcePath, "*.*", SearchOption.AllDirectories);
            self.progress.y = dirs.Length + files.Length;

            foreach (string dirPath in dirs)
            {
                Directory.CreateDirectory(dirPath.Replace(sourcePath, destinationPath));
                self.progress.x += 1;
            }

            foreach (string file in files)
            {
                File.Copy(file, file.Replace(sourcePath, destinationPath), true);
                self.progress.x += 1;
            }
            return null;
        };
        Async.OperationToDo(action, null, (o) =>
        {
            callback();
        });
    }
    /// <summary>
    /// Reports progress through SynchLoaderCtrl.Log each frame until x reaches y; it does not hide
    /// the loader when it ends.
    /// </summary>
    IEnumerator LogCopyProgress()
    {
        while(progress.x != progress.y)
        {
            yield return null;
            SynchLoaderCtrl.Log("Skopiowano", progress.x, progress.y);
        }
    }

    #endregion

    /// <summary>
    /// Deletes every top-level folder in persistentDataPath except one named Unity and every
    /// top-level file except output_log.txt, then erases PlayerPrefs and reloads the scene.
    /// </summary>
    public void ClearAllData()
    {
        DirectoryInfo directoryInfo = new DirectoryInfo(Application.persistentDataPath);
        foreach (System.IO.DirectoryInfo dir in directoryInfo.GetDirectories())
        {
            if (dir.Name != "Unity")
            {
                System.IO.Directory.Delete(dir.FullName, true);
            }
        }
        foreach (System.IO.FileInfo file in directoryInfo.GetFiles())
        {
            if (file.Name != "output_log.txt")
            {
                System.IO.File.Delete(file.FullName);
            }
        }
        PlayerPrefs.DeleteAll();
        ReloadScene();
    }


    /// <summary>
    /// Same as ClearAllData, but also keeps the Images folder.
    /// </summary>
    public void ClearAllWithoutImages()
    {
        DirectoryInfo directoryInfo = new DirectoryInfo(Application.persistentDataPath);
        foreach (System.IO.DirectoryInfo dir in directoryInfo.GetDirectories())
        {
            if (dir.Name != "Unity" && dir.Name != "Images")
            {
                System.IO.Directory.Delete(dir.FullName, true);
            }
        }
        foreach (System.IO.FileInfo file in directoryInfo.GetFiles())
        {
            if (file.Name != "output_log.txt")
            {
                System.IO.File.Delete(file.FullName);
            }
        }
        PlayerPrefs.DeleteAll();
        ReloadScene();
    }

    /// <summary>
    /// Opens the app's website from an action passed to a yes/no popup.
    /// </summary>
    public void EnterTIMWWW()
    {
        PopUpYesNo.Create("Przejść na stronę WWW aplikacji CYRORIX?", null,
        () =>
        {
            Application.OpenURL("https://www.product-site.example");
        });
    }
}
