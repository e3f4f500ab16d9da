/*
 * Shows one backup file as a row in the backup list and runs that file's load and delete actions.
 * Put stores the file's folder and name and fills the two labels. Load asks for confirmation and
 * then hands the archive to View_Backups.self.Load. Only on success does it write the password
 * into the settings file and reload the scene. Delete asks for confirmation, removes the file and
 * has View_Backups rebuild the list.
 */
using System.IO;
using PELVIREX;
using PELVIREX.UI.Dialogs;
using UnityEngine;
using UnityEngine.UI;

public class BackupElement : MonoBehaviour {
    /// <summary>
    /// Folder and file name as given to Put; Load and DeleteConfirmed combine them into the full
    /// archive path.
    /// </summary>
    string path, title;

    public Text titleTxt;
    public Text dateTxt;

    public void Put(string path, string title, System.DateTime created, View_Backups backupMngr)
    {
        this.path = path;
        this.title = title;

        titleTxt.text = title.Cut(10);
        // "T" gives the long time pattern and "d" the short date pattern of the current culture,
        // shown on two lines.
        dateTxt.text = created.ToString("T")
            +"\n" 
            + created.ToString("d");
    }

    public void Load()
    {
        // The password field's value is read before the confirmation and load, so the value
        // present at click time is the one written back after the archive is unpacked.
        var pass = GetPassword();
        PopUpYesNo.Create(Lang.Get("loadBckpQ"), null, () =>
        {
            View_Backups.self.Load(Path.Combine(path, title), success =>
            {
                if (success)
                {
                    SetCurrentPassword(pass);
                    Config_CYRORIX.ReloadScene();
                }
            });
        });
    }

    /// <summary>
    /// Returns an empty string when no settings input named "password" exists.
    /// </summary>
    string GetPassword()
    {
        var passInputObj = Settings.GetInputFieldObj("password");
        string pass = string.Empty;
        if (passInputObj != null)
        {
            pass = passInputObj.GetValue();
        }
        return pass;
    }

    /// <summary>
    /// Reads the settings file after loading and writes the encrypted password into the first
    /// InputFields entry named "password", then saves. If the file is unreadable, has no
    /// InputFields list or has no such entry, nothing is written.
    /// </summary>
    void SetCurrentPassword(string pass)
    {
        var json = IO.ReadFromFile(Settings.self.SettingsPath);
        if (json != null)
        {
            JSONObject settings = new JSONObject(json);
            if (settings.HasField("InputFields"))
            {
                var list = settings["InputFields"].list;
                if (list != null)
                {
                    foreach (var input in list)
                    {
                        if (input["name"].str == "password")
                        {
                            input["value"].str = Cryptography.Encrypt(pass);
                            IO.SaveToFile(Settings.self.SettingsPath, settings.ToString());
                            break;
                        }
                    }
                }
            }
        }
    }

    public void Delete()
    {
        PopUpYesNo.Create(Lang.Get("deleteBckpQ"), null, DeleteConfirmed);
    }

    void DeleteConfirmed()
    {
        var backupFile = Path.Combine(path, title);
        try
        {
            // The list refresh sits inside the try, so it runs only when the delete did not throw;
            // failures are only logged.
            File.Delete(backupFile);
            View_Backups.RefreshView();
        }
        catch (System.Exception e)
        {
            Debug.Log(e.ToString());
        }
    }
}
