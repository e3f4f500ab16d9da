/*
 * Runs the backup screen: it lists, creates, restores and exports compressed archives of the app's
 * persistent data parts. OnAppStart resolves the backup folder on external storage and sets the
 * static self. The static Open and RefreshView, and BackupElement, go through self, so OnAppStart
 * must run before any of them. OpenSelf fills the list with one BackupElement row per file in the
 * per-user subfolder. CreateNew packs Data.customData.AllParts into a timestamped archive. Load
 * checks the archive header, deletes the current parts, unpacks, and reports through the stored
 * LoadCallback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PELVIREX;
using PELVIREX.UI.Dialogs;
using UnityEngine;

public class View_Backups : MonoBehaviourPELVIREX {
    public Transform container;

    public GameObject backupPrefab;
    
    /// <summary>
    /// Only the latest Load's callback is kept; a second Load before the first finishes replaces
    /// what Loaded will call.
    /// </summary>
    BoolMethod LoadCallback;

    List<GameObject> backupsList = new List<GameObject>();
    /// <summary>
    /// Container height at start, subtracted in Resize.
    /// </summary>
    float startHeight;

    string _backupsPath, _userBackupsPath, dataPath;

    public string BackupPath
    {
        get
        {
            return _backupsPath;
        }
    }
    public string UserBackupPath
    {
        get
        {
            // Computed once and cached, so a later change to the stored USER_ID does not move this
            // folder.
            if (_userBackupsPath == null)
            {
                _userBackupsPath = Path.Combine(_backupsPath, PlayerPrefs.GetString("USER_ID").ToString());
            }
            return _userBackupsPath;
        }
    }

    public static View_Backups self;

    bool noAccess;
    /// <summary>
    /// If reading external storage or the container height throws, self is left unassigned and
    /// noAccess is set, which makes OpenSelf retry this method.
    /// </summary>
    public override void OnAppStart()
    {
        try
        {
            dataPath = AndroidJavaUti.ExternalStorage;
            startHeight = container.GetComponent<RectTransform>().rect.height;
            self = this;
            _backupsPath = Path.Combine(dataPath, "CYRORIX_Be.Safe_Backups");
            if (!Directory.Exists(_backupsPath))
            {
                Directory.CreateDirectory(_backupsPath);
            }
            noAccess = false;
        }
        catch (Exception e)
        {
            Debug.Log(e.ToString());
            noAccess = true;
        }
    }

    public static void Open()
    {
        self.OpenSelf();
    }

    public void ExportDemo()
    {
        ExportDemo(null);
    }

    /// <summary>
    /// Deletes the files directly in the top-level backup folder, not the per-user subfolders, and
    /// then writes a fresh archive there. The caller's callback is passed to the completion dialog
    /// rather than called directly.
    /// </summary>
    public void ExportDemo(VoidMethod callback)
    {
        if (Directory.Exists(self.BackupPath))
        {
            LoadBar.Run("Eksport danych");

            DirectoryInfo dir = new DirectoryInfo(self.BackupPath);

            // Get a reference to each file in that directory.
            FileInfo[] files = dir.GetFiles();

            // Call Delete for each file.
            foreach (FileInfo f in files)
            {
                File.Delete(f.FullName);
            }

            self.CreateNew(o =>
            {
                LoadBar.Stop(null);
                Information.Create("information".LangGet(), "Eksport został zakończony.", () =>
                {
                    if (callback != null)
                    {
                        callback();
                    }
                }, Information.InfoType.Info);
            }, self.BackupPath);
        }
        else
        {
            Information.Create("attention".LangGet(), "Brak pamięci zewnętrznej!", null, Information.InfoType.Info);
        }
    }

    /// <summary>
    /// Only adds rows; Refresh clears the old rows before calling this.
    /// </summary>
    public void OpenSelf()
    {
        if (noAccess)
        {
            OnAppStart();
            if (noAccess)
            {
                NoAccessMsg();
                return;
            }
        }
        try
        {
            gameObject.SetActive(true);
            if (!Directory.Exists(UserBackupPath))
            {
                Directory.CreateDirectory(UserBackupPath);
            }
            DirectoryInfo dir = new DirectoryInfo(UserBackupPath);
            FileInfo[] files = dir.GetFiles();
            for (int j = 0; j < files.Length; j++)
            {
                PutNewElement(UserBackupPath, files[j].Name, files[j].CreationTime);
            }
            Resize();
        }
        catch (Exception e)
        {
            // Any failure while listing shows the no-storage message and hides the view again.
            Debug.Log(e.ToString());
            NoAccessMsg();
            Close();
        }
    }

    /// <summary>
    /// If the file does not exist, nothing else happens and the callback is never invoked, though
    /// LoadCallback has already been replaced.
    /// </summary>
    public void Load(string filePath, BoolMethod callback)
    {
        LoadCallback = callback;
        if (File.Exists(filePath))
        {
            LoadBar.Run(Lang.Get("loading") + ": " + Lang.Get("bckpFile"));
            
            var userID = PlayerPrefs.GetString("USER_ID");

            // Yields true only when the header carries a USER_ID that differs from the current
            // one; a header without USER_ID yields false.
            Archivizer.HeaderCondMeth notOwner = (parameters) =>
            {
                var urs = (parameters.ContainsKey("USER_ID") && parameters["USER_ID"].ToString() != userID);
                Debug.Log("Am I this package owner? : " + urs);
                return urs;
            };

            // The header is read and checked first; only an archive that passes has the current
            // data of every part removed before unpacking.
            Archivizer.GetArchiveHeader(filePath, null, (header) =>
            {
                if (header == null)
                {
                    Loaded(null);
                    return;
                }

                // Each part under persistentDataPath is removed, recursively for folders, so the
                // unpacked archive replaces the data instead of merging with it.
                for (int i = 0; i < Data.customData.AllParts.Length; i++)
                {
                    var currPath = Path.Combine(Application.persistentDataPath, Data.customData.AllParts[i]);
                    if (Directory.Exists(currPath))
                    {
                        Directory.Delete(currPath, true);
                    }
                    else if (File.Exists(currPath))
                    {
                        File.Delete(currPath);
                    }
                }

                Archivizer.UnpackArchive(filePath, Application.persistentDataPath, LoadProgress, Loaded, notOwner);
            }, notOwner);
        }
    }

    void LoadProgress(string progress)
    {
        LoadBar.LogOperation(Lang.Get("loading") + ": " + Lang.Get("bckpFile") + " " + progress);
    }

    /// <summary>
    /// A null header means failure: the callback gets false once the error dialog has been dealt
    /// with. Otherwise the header parameters are applied before reporting true.
    /// </summary>
    void Loaded(object header)
    {
        LoadBar.Stop(null);
        if (header == null)
        {
            Information.Create(Lang.Get("error"), Lang.Get("fileLoad_failed"), () =>
            {
                if (LoadCallback != null)
                {
                    LoadCallback(false);
                }
            }, Information.InfoType.Info);
        }
        else
        {
            ArchiveHeader h = (ArchiveHeader)header;
            Config_CYRORIX.ReadHeader(h.parameters);

            if (LoadCallback != null)
            {
                LoadCallback(true);
            }
        }
    }

    void NoAccessMsg()
    {
        Information.Create("attention".LangGet(), "noExtStorage".LangGet(), null, Information.InfoType.Info);
    }

    void LoadDone(object o)
    {
        LoadBar.Stop(null);
    }

    /// <summary>
    /// New height = row height × row count − startHeight; e.g. rows of 100, 5 rows and startHeight
    /// 300 give 200.
    /// </summary>
    void Resize ()
    {
        var rect = container.GetComponent<RectTransform>();
        rect.sizeDelta = new Vector2(rect.sizeDelta.x, backupPrefab.GetComponent<RectTransform>().rect.height * backupsList.Count - startHeight);
    }

    public void CreateNew()
    {
        CreateNew(Created, UserBackupPath);
    }

    /// <summary>
    /// The archive is named "User_backup_" plus a dd-MM-yyyy_HH-mm-ss timestamp and ".gzip".
    /// Without the target folder, only a no-storage dialog is shown.
    /// </summary>
    public void CreateNew(ObjectMethod callback, string path)
    {
        if (Directory.Exists(path))
        {
            Debug.Log(path + " User_backup_" + DateTime.Now.ToString("dd-MM-yyyy_HH-mm-ss") + ".gzip");
            Archivizer.PackArchive(Config_CYRORIX.WriteHeader(), Application.persistentDataPath, Data.customData.AllParts, Path.Combine(path, "User_backup_" + DateTime.Now.ToString("dd-MM-yyyy_HH-mm-ss") + ".gzip"), CreatingProgress, callback, true);
        
            LoadBar.Run(Lang.Get("creatingBckp"));
        }
        else
        {
            Information.Create("attention".LangGet(), "Brak pamięci zewnętrznej!", null, Information.InfoType.Info);
        }
    }

    void CreatingProgress(string msg)
    {
        LoadBar.LogOperation(Lang.Get("creatingBckp") + " " + msg);
    }

    /// <summary>
    /// Rebuilds the list so the new archive appears as a row.
    /// </summary>
    void Created(object success)
    {
        LoadBar.Stop(null);
        Refresh();
    }

    public static void RefreshView()
    {
        self.Refresh();
    }

    void Refresh()
    {
        Clear();
        OpenSelf();
    }

    public void Close()
    {
        Clear();
        gameObject.SetActive(false);
    }

    void PutNewElement(string path, string title, DateTime date)
    {
        GameObject backup = Instantiate(backupPrefab);
        // Passing false keeps the prefab's local layout instead of preserving its world position
        // under the container.
        backup.transform.SetParent(container, false);
        backup.GetComponent<BackupElement>().Put(path, title, date, this);
        backupsList.Add(backup);
    }

    /// <summary>
    /// Destroys every instantiated row and empties the list, so the next OpenSelf starts from zero
    /// rows.
    /// </summary>
    void Clear()
    {
        for (int i = 0; i < backupsList.Count; i++)
        {
            Destroy(backupsList[i]);
        }
        backupsList.Clear();
    }
}
