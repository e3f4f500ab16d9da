/*
 * Starts the app by choosing the user identity and then calling Data.AppStart through AppSync. The
 * demo build uses id -1 and a stored or default name. The full build may first offer to import a
 * demo backup. It then needs a serial (else RegisterSerial opens) and a name (else UserForm opens)
 * before it reads the id and friend key from PlayerPrefs. AppSyncResult opens the menu and sends a
 * start statistic on success; in the full build it also starts messaging and transfer progress. On
 * failure it reloads the scene.
 */
using System.Collections;
using PELVIREX;
using PELVIREX.UI.Dialogs;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class View_Login : View
{
    /// <summary>
    /// Set once the import question has been asked, so it is not asked again while the app runs,
    /// even if Enable is called again.
    /// </summary>
    public static bool demoLoadAsked = false;

	public Button loginBtn, exitBtn;
	public InputField userID;

	static View_Login instance;
	public static View_Login Instance
	{
		get
		{
			if (instance == null)
			{
				instance = Resources.FindObjectsOfTypeAll(typeof(View_Login))[0] as View_Login;
			}
			return instance;
		}
	}

	string myLogin = string.Empty;
    /// <summary>
    /// True from Start until a successful AppSyncResult.
    /// </summary>
    public static bool loading = true;

	/// <summary>
	/// Waits one frame before showing the load bar and running Enable.
	/// </summary>
	private IEnumerator Start()
	{
        loading = true;
		yield return null;
		LoadBar.Run("Uruchamianie aplikacji");
		Enable();
	}

	public override void Enable()
	{
		base.Enable();
		if (CyrorixDemo.IsDemo())
		{
			UserConfig.USER_ID = -1;
			InputFieldObj inputFieldName = Settings.GetInputFieldObj("name");
			if (inputFieldName == null)
			{
				// The name is written back as a hidden setting in both branches, so it is present
				// on later starts.
				Settings.AddInputFieldObj(new InputFieldObj("name", "Be.Safe User"), "hidden", true);
				UserConfig.USER_NAME = "Be.Safe User";
			}
			else
			{
				UserConfig.USER_NAME = inputFieldName.value;
				Settings.AddInputFieldObj(new InputFieldObj("name", inputFieldName.value), "hidden", true);
			}

			UserConfig.USER_FRIEND_KEY = string.Empty;
			StartCoroutine(AppSync());
		}
        else
        {
            // The import question appears only when no DemoImported key exists and the first file
            // in the backup folder has the .arch or .gzip extension; every other case goes
            // straight to EnableContinue.
            if (!demoLoadAsked && !PlayerPrefs.HasKey("DemoImported"))
            {
                Debug.Log("NOT IMPORTED DEMO DATA");
                if (System.IO.Directory.Exists(View_Backups.self.BackupPath))
                {
                    Debug.Log("DEMO BACKUP DIRECTORY FOUND");
                    System.IO.DirectoryInfo backupDirectory = new System.IO.DirectoryInfo(View_Backups.self.BackupPath);
                    System.IO.FileInfo[] backupFileInfo = backupDirectory.GetFiles();
                    if (backupFileInfo.Length > 0)
                    {
                        if (backupFileInfo[0].Extension == ".arch" || backupFileInfo[0].Extension == ".gzip")
                        {
                            demoLoadAsked = true;
                            // PopUpYesNo takes the no action first: no asks whether to stop
                            // asking, and yes loads the backup, marks it imported and reloads the
                            // scene. In the inner question, yes stores DemoImported so the key
                            // exists on later starts.
                            PopUpYesNo.Create("Czy wykonać import danych z wersji demonstracyjnej? Wymagany jest klucz.",
                                delegate
                                {
                                    PopUpYesNo.Create("Nie pytać ponownie?", 
                                    delegate {
                                        EnableContinue();
                                    },
                                    delegate{
                                        PlayerPrefs.SetInt("DemoImported", 0);
                                        EnableContinue();
                                    });
                                },
                                delegate
                                {
                                    View_Backups.self.Load(backupFileInfo[0].FullName, delegate
                                    {
                                        PlayerPrefs.SetInt("DemoImported", 1);
                                        Config_CYRORIX.ReloadScene();
                                    });
                                });
                            // Returning here leaves EnableContinue to the dialog answers, so it
                            // does not also run now.
                            return;
                        }
                    }
                }
            }
            EnableContinue();
        }
    }

    private void EnableContinue()
    {
        InputFieldObj inputFieldSerial = Settings.GetInputFieldObj("serial");
        if (inputFieldSerial == null)
        {
            Disable();
            LoadBar.Stop();
            RegisterSerial.Instance.Enable();
        }
        else
        {
            // A serial stored with another field type is saved again with the same value as
            // Password type.
            if (inputFieldSerial.inputFieldType != InputFieldObj.InputFieldType.Password)
            {
                string serial = inputFieldSerial.GetValue();
                Settings.AddInputFieldObj(new InputFieldObj("serial", serial, InputFieldObj.InputFieldType.Password), "hidden", true);
            }

            if (Settings.GetInputFieldObj("name") == null)
            {
                Disable();
                LoadBar.Stop();
                UserForm.Instance.Open(false);
            }
            else
            {
                // int.Parse throws if USER_ID is missing or not a number, unlike the TryParse used
                // when the login request fails.
                UserConfig.USER_ID = int.Parse(PlayerPrefs.GetString("USER_ID"));
                UserConfig.USER_NAME = Settings.GetInputFieldObj("name").value;
                UserConfig.USER_FRIEND_KEY = PlayerPrefs.GetString("USER_FK");
                StartCoroutine(AppSync());
            }
        }
    }

	public void LoginButton()
	{
		PopUpText.Create("Podaj login", "Login...",
			null,
			text =>
			{
				// Both buttons stay disabled until LoginCallback re-enables them.
				loginBtn.interactable = false;
				exitBtn.interactable = false;
				ServerManager.SendField("login", text, "http://www.service.example/api/get?method=GetMyInfo",
					false, LoginCallback);
			},
			myLogin);
	}

	public void LoginCallback(bool b, object o)
	{
		if (b)
		{
			JSONObject jsonObject = new JSONObject(o.ToString(), -2, false, false);
			// Code 200 means success, and the id in Data arrives as a string that is parsed; any
			// other code shows the Message field.
			if (jsonObject["Code"].i == 200)
			{
				UserConfig.USER_ID = int.Parse(jsonObject.GetField("Data")["id"].str);
				UserConfig.USER_NAME = jsonObject.GetField("Data")["name"].str;
				UserConfig.USER_FRIEND_KEY = jsonObject.GetField("Data")["friend_key"].str;
				FastInfo.Create("Witaj " + jsonObject.GetField("Data")["name"].str, Color.white, 1);
				StartCoroutine(AppSync());
			}
			else
			{
				Information.Create("Błąd bazy!", jsonObject["Message"].str);
			}
		}
		else
		{
			// If the request fails, start-up continues offline with the stored id (0 when none is
			// stored yet) and placeholder login and name.
			int.TryParse(PlayerPrefs.GetString("USER_ID"), out UserConfig.USER_ID);
			UserConfig.USER_LOGIN = "LOGIN";
			UserConfig.USER_NAME = "NAME";
			UserConfig.USER_FRIEND_KEY = PlayerPrefs.GetString("USER_FK");
			StartCoroutine(AppSync());
		}
		loginBtn.interactable = true;
		exitBtn.interactable = true;
	}

	IEnumerator AppSync()
	{
		// Waits one frame, shows the device id, starts the data load with AppSyncResult as its
		// callback and hides this view.
		yield return null;
		userID.text = "ID:" + SystemInfo.deviceUniqueIdentifier;
		Data.AppStart(AppSyncResult);
		Disable();
	}

	public void AppSyncResult(bool result)
	{
		if (result)
		{
			Disable();
			CyrorixDemo.Instance.Enable();
			View_Menu.Instance.Enable();
			TextTranslationModule.ChangePictogramLanguages();

			// The statistic carries the number of custom pictograms, demo or full, and one device
			// description made of semicolon-separated fields.
			JSONObject jsonObject = new JSONObject();
			jsonObject.AddField("customPictograms", Data.customData.customPictograms.Count);
			jsonObject.AddField("applicationType", CyrorixDemo.IsDemo() ? "demo" : "full");
			string deviceString = string.Empty;
			deviceString = "Model: " + SystemInfo.deviceModel + ";  ";
			deviceString += "Name: " + SystemInfo.deviceName + ";  ";
			deviceString += "Type: " + SystemInfo.deviceType.ToString() + ";  ";
			deviceString += "Identifier: " + SystemInfo.deviceUniqueIdentifier + ";  ";
			deviceString += "Video memory: " + SystemInfo.graphicsMemorySize + ";  ";
			deviceString += "System: " + SystemInfo.operatingSystem + ";  ";
			deviceString += "Proccesor: " + SystemInfo.processorType + ";  ";
			deviceString += "RAM: " + SystemInfo.systemMemorySize + ";  ";
			deviceString += "Version: " + Application.version + ";  ";
			jsonObject.AddField("device", deviceString);

			ServerStatistics.Instance.AddStatistic("application_start", jsonObject);
            loading = false;

			// Messaging and transfer progress run only in the full build; downloads and uploads
			// share one progress display, told apart by SetImage(true) or SetImage(false).
			if (!CyrorixDemo.IsDemo())
			{
				MessangerService.Instance.Enable();
				ServerManager.self.defaultProgSMStream = DownloadUploadStatus.Instance.Actualize;
				UnityAction<float> onDownload = delegate (float progress)
				{
					DownloadUploadStatus.Instance.SetImage(true);
					DownloadUploadStatus.Instance.Actualize(progress);
				};
				UnityAction<float> onUpload = delegate (float progress)
				{
					DownloadUploadStatus.Instance.SetImage(false);
					DownloadUploadStatus.Instance.Actualize(progress);
				};
				ServerManager.SetStatusMethods(onDownload, onUpload);
			}
		}
		else
		{
			// On failure the scene is reloaded once the message is closed.
			string title = "Błąd";
			string info = "Błąd ładowania aplikacji. Aplikacja uruchomi się ponownie.";
			Information.Create(title, info, Config_CYRORIX.ReloadScene);
		}
	}
}
