/*
 * Uploads resources to the cloud server, downloads them back into the app and switches between the
 * resource sub views. Both upload overloads check the space figures held by Resources_Mine before
 * posting a WWWForm through ServerManager.SendForm, and pass only the server's success flag to the
 * caller's BoolMethod. DownloadResourceFromServer wraps each download in a PopUpYesNo delegate,
 * fetches the file bytes and hands them to an importer chosen by resource type. The table and
 * composition cases stop the load bar they started on each of their exit paths. Every request here
 * is sent under the "cloud" tag, which Clear passes to ServerManager.DisposeCollection when sub
 * views are switched or the view is disabled.
 */
using PELVIREX;
using PELVIREX.UI.Dialogs;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class View_Resources : View
{
    /// <summary>
    /// Sub views assigned in the scene; Clear disables all three, and each Enable* method then
    /// re-enables just one of them.
    /// </summary>
    public SubView globalResources;
    public SubView localResources;
    public SubView mailer;

    #region SINGLETON
    /// <summary>
    /// Cached result of the first lookup in Instance.
    /// </summary>
    private static View_Resources instance;
    public static View_Resources Instance
    {
        get
        {
            if (instance == null)
            {
                // FindObjectsOfTypeAll also returns inactive objects, so the view is found while
                // hidden; with none loaded, indexing [0] throws IndexOutOfRangeException.
                // Resources here is UnityEngine.Resources, not Resources_Mine.
                instance = (View_Resources)Resources.FindObjectsOfTypeAll(typeof(View_Resources))[0];
            }
            return instance;
        }
    }
    #endregion

    /// <summary>
    /// Uploads several files as one resource. Unlike the single-file overload there is no 10 MB
    /// limit, only the space check. When that check fails the user gets a dialog and resultCallback
    /// is never called.
    /// </summary>
    public void SendResourceToServer(string name, string description, int type, List<ResourceFileServer> files, BoolMethod resultCallback, int size)
    {
        // Refused when freeSpace plus size would exceed maxSpace: freeSpace 90, maxSpace 100 and
        // size 15 give 105, which is refused, while size 10 gives exactly 100 and proceeds.
        if (Resources_Mine.Instance.freeSpace + size > Resources_Mine.Instance.maxSpace)
        {
            Information.Create("Uwaga!", "Brak wolnego miejsca w chmurze.", null, Information.InfoType.Info);
        }
        else
        {
            WWWForm form = new WWWForm();
            form.AddField("id", UserConfig.USER_ID);
            form.AddField("name", name);
            form.AddField("description", description);
            form.AddField("type", type);

            // i numbers the files in bracketed field names, so two files produce
            // files[0][resource], files[0][fileName], files[0][fileType] and the same three fields
            // with [1].
            int i = 0;

            foreach (ResourceFileServer file in files)
            {
                form.AddBinaryData("files[" + i + "][resource]", file.file);
                form.AddField("files[" + i + "][fileName]", file.fileName);
                form.AddField("files[" + i + "][fileType]", file.fileType);
                i++;
            }
            // size is sent as the caller gave it; it is not summed from the files' byte lengths.
            form.AddField("resourceSize", size);

            // Posted under the "cloud" tag like every request in this view; the response data is
            // dropped and only success reaches resultCallback.
            ServerManager.SendForm(form, UserConfig.serverURL + "api/get?method=AddComplexResource",
                false, delegate (bool success, object data) { resultCallback(success); }, "cloud", 0, false, null);
        }
    }

    public void SendResourceToServer(string name, string description, int type, byte[] file, string fileName, string fileType, BoolMethod resultCallback, int size)
    {
        // The size limit is checked before the space check: 1024 * 1024 * 10 is 10,485,760, and a
        // size equal to it is already rejected, so 10,485,759 is the largest value that goes on.
        if (size >= (1024 * 1024 * 10))
        {
            Information.Create("Uwaga!", "Zasób jest za duży do wysłania (max. 10 MB).", null, Information.InfoType.Info);
        }
        else
        {
            // Same space rule as the multi-file overload; a refused upload never calls
            // resultCallback.
            if (Resources_Mine.Instance.freeSpace + size > Resources_Mine.Instance.maxSpace)
            {
                Information.Create("Uwaga!", "Brak wolnego miejsca w chmurze.", null, Information.InfoType.Info);
            }
            else
            {
                WWWForm form = new WWWForm();
                form.AddField("id", UserConfig.USER_ID);
                form.AddField("name", name);
                form.AddField("description", description);
                form.AddField("type", type);
                // The single upload uses flat field names (resource, fileName, fileType) rather
                // than the indexed files[i][...] names, and posts to the AddSingleResource method.
                form.AddBinaryData("resource", file);
                form.AddField("fileName", fileName);
                form.AddField("fileType", fileType);
                form.AddField("resourceSize", size);
                ServerManager.SendForm(form, UserConfig.serverURL + "api/get?method=AddSingleResource",
                    false, delegate (bool success, object data) { resultCallback(success); }, "cloud", 0, false, null);
            }
        }
    }

    /// <summary>
    /// Downloads resource according to its type string: "1" and "2" import the first file, "3" only
    /// logs it, and "4" fetches every file and assembles a pictogram. An unlisted type, an empty
    /// files list or a dialog delegate that never runs leaves b uncalled, so callers cannot rely on
    /// b always firing.
    /// </summary>
    public void DownloadResourceFromServer(ServerResource resource, BoolMethod b)
    {
        switch (resource.type)
        {
            //table
            case "1":
                {
                    // Everything below runs inside the delegate handed to PopUpYesNo.Create, so
                    // nothing is fetched until the dialog invokes it.
                    PopUpYesNo.Create("Pobrać tablicę komunikacyjną z serwera?", null, new PELVIREX.VoidMethod
                        (delegate ()
                        {
                            if (resource.files.Count > 0)
                            {
                                // tempText is both the load bar label and the key given to
                                // LoadBar.Stop, so each exit path below stops the same bar.
                                string tempText = MyExtensions.LangGet("importing", Lang.CaseType.Firstletter);
                                LoadBar.Run(tempText);

                                // This first download always runs; when the first file's type is 4
                                // its bytes go unused and the file is fetched again as a stream.
                                ServerManager.GetBytesFromServer(UserConfig.serverURL + resource.files[0].url,
                                    delegate (bool success, byte[] data)
                                    {

                                        if (success)
                                        {
                                            if (resource.files[0].type == 4)
                                            {
                                                // Streams the file from serverURLwww under "/wim/"
                                                // into a fixed temp file in persistentDataPath,
                                                // which the import then reads back.
                                                ServerManager.CreateNetworkStream(UserConfig.serverURLwww, "/wim/" + resource.files[0].url, (Application.persistentDataPath + Path.DirectorySeparatorChar + "tempTableDownload.gzip"),
                                                delegate (bool success1, System.Object filePathObj1)
                                                {
                                                    if (success1)
                                                    {
                                                        string filePath1 = filePathObj1 as string;

                                                        // The returned path only has to be non-empty; the
                                                        // import uses the path rebuilt on the next line from
                                                        // the same pieces as the stream target.
                                                        if (!string.IsNullOrEmpty(filePath1))
                                                        {
                                                            string path = Application.persistentDataPath + Path.DirectorySeparatorChar + "tempTableDownload.gzip";

                                                            Data.ImportCmdPackage(path, delegate (System.Object o)
                                                            {
                                                                // A null result means the import failed: the temp
                                                                // file stays on disk and b is not called.
                                                                if (o == null)
                                                                {
                                                                    Information.Create("Błąd", "Nie udało się pobrać tablicy.", null, Information.InfoType.Info);
                                                                }
                                                                else
                                                                {
                                                                    // Deleted only after a successful import; every
                                                                    // table download writes to this same file name.
                                                                    File.Delete(Application.persistentDataPath + Path.DirectorySeparatorChar + "tempTableDownload.gzip");
                                                                    if (b != null)
                                                                    {
                                                                        // success is the outer download's flag, which is
                                                                        // always true on this path.
                                                                        b(success);
                                                                    }
                                                                }

                                                                LoadBar.Stop(tempText);

                                                            }, LoadBar.LogOperation, true);
                                                        }
                                                        else
                                                        {
                                                            LoadBar.Stop(tempText);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        LoadBar.Stop(tempText);
                                                        Information.Create("Błąd", "Błąd połączenia z serwerem. Spróbuj ponownie.", null, Information.InfoType.Info);
                                                    }
                                                });
                                            }
                                            else
                                            {
                                                LoadBar.Stop(tempText);
                                                // Other file types hold serialized data: the bytes
                                                // are deserialized, turned into a string and parsed
                                                // as JSON before View_Communicate adds and saves
                                                // them as a new view.
                                                View_Communicate.Instance.AddNewViewAndSave(new JSONObject(data.ToObjectDeserialize().ToString()));

                                                if (b != null)
                                                {
                                                    b(success);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // A failed first download only stops the bar; no
                                            // dialog is shown and b is not called.
                                            LoadBar.Stop(tempText);
                                        }
                                    }, null, "cloud");
                            }
                        }), 0);
                    break;
                }
            //composition
            case "2":
                {
                    // Same flow as the table case, with its own temp file name and
                    // Data.ImportDrtPackage and Data.AddNewView as the importers.
                    PopUpYesNo.Create("Pobrać strukturę wyrażeń z serwera?", null, new VoidMethod(delegate ()
                    {
                        if (resource.files.Count > 0)
                        {
                            string tempText = MyExtensions.LangGet("importing", Lang.CaseType.Firstletter);
                            LoadBar.Run(tempText);

                            ServerManager.GetBytesFromServer(UserConfig.serverURL + resource.files[0].url,
                                delegate (bool success, byte[] data)
                                {
                                    if (success)
                                    {
                                        if (resource.files[0].type == 4)
                                        {
                                            ServerManager.CreateNetworkStream(UserConfig.serverURLwww, "/wim/" + resource.files[0].url, (Application.persistentDataPath + Path.DirectorySeparatorChar + "tempBookDownload.gzip"),
                                            delegate (bool success1, System.Object filePathObj1)
                                            {
                                                if (success1)
                                                {
                                                    string filePath1 = filePathObj1 as string;

                                                    if (!string.IsNullOrEmpty(filePath1))
                                                    {
                                                        string path = Application.persistentDataPath + Path.DirectorySeparatorChar + "tempBookDownload.gzip";

                                                        Data.ImportDrtPackage(path, delegate (System.Object o)
                                                        {
                                                            if (o == null)
                                                            {
                                                                Information.Create("Błąd", "Nie udało się pobrać książki.", null, Information.InfoType.Info);
                                                            }
                                                            else
                                                            {
                                                                File.Delete(Application.persistentDataPath + Path.DirectorySeparatorChar + "tempBookDownload.gzip");
                                                                if (b != null)
                                                                {
                                                                    b(success);
                                                                }
                                                            }

                                                            LoadBar.Stop(tempText);

                                                        }, LoadBar.LogOperation, true);
                                                    }
                                                    else
                                                    {
                                                        LoadBar.Stop(tempText);
                                                    }
                                                }
                                                else
                                                {
                                                    LoadBar.Stop(tempText);
                                                    Information.Create("Błąd", "Błąd połączenia z serwerem. Spróbuj ponownie.", null, Information.InfoType.Info);
                                                }
                                            });
                                        }
                                        else
                                        {
                                            LoadBar.Stop(tempText);
                                            // The new view takes the resource's name and goes into
                                            // the first category returned by
                                            // Data.GetViewsCategories.
                                            Data.AddNewView(new JSONObject(data.ToObjectDeserialize().ToString()), resource.name, Data.GetViewsCategories()[0]);

                                            if (b != null)
                                            {
                                                b(success);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        LoadBar.Stop(tempText);
                                    }
                                }, null, "cloud");
                        }
                    }), 0);
                    break;
                }
            //game
            case "3":
                {
                    PopUpYesNo.Create("Pobrać szablon zadania z serwera?", null, new VoidMethod(delegate ()
                    {
                        if (resource.files.Count > 0)
                        {
                            ServerManager.GetBytesFromServer(UserConfig.serverURL + resource.files[0].url,
                                delegate (bool success, byte[] data)
                                {
                                    if (success)
                                    {
                                        // The template content is only written to the log; nothing
                                        // is imported.
                                        data.ToObjectDeserialize().ToString().Log();
                                    }
                                    else
                                    {
                                        "error".Log();
                                    }

                                    // Unlike the table and composition cases, b gets the download
                                    // result whether it succeeded or failed.
                                    if (b != null)
                                    {
                                        b(success);
                                    }
                                }, null, "cloud");
                        }
                    }), 0);
                    break;
                }
            //picto
            case "4":
                {
                    PopUpYesNo.Create("Pobrać piktogram z serwera?", null, new VoidMethod(delegate ()
                    {
                        if (resource.files.Count > 0)
                        {
                            // The counter starts at the file count and each download callback
                            // decrements it, so assembly happens once, in whichever callback
                            // finishes last. With two files the count goes 2, then 1, then 0,
                            // which triggers assembly.
                            ResourcesComplex complex = new ResourcesComplex(resource.files.Count);
                            foreach (ResourceFile rf in resource.files)
                            {
                                ServerManager.GetBytesFromServer(UserConfig.serverURL + rf.url,
                                    delegate (bool success, byte[] data)
                                    {
                                        if (success)
                                        {
                                            // Type 1 is stored as "full" image bytes and type 2 as
                                            // "exec" data; any other type is downloaded and
                                            // discarded. Dictionary.Add throws if two files carry
                                            // the same type.
                                            switch (rf.type)
                                            {
                                                case 1:
                                                    complex.objects.Add("full", data);
                                                    break;
                                                case 2:
                                                    complex.objects.Add("exec", data);
                                                    break;
                                                default:
                                                    break;
                                            }
                                        }
                                        else
                                        {
                                            "error".Log();
                                        }

                                        // Failed downloads still count down, so completion is
                                        // reached even when some parts are missing.
                                        complex.amount--;
                                        if (complex.amount == 0)
                                        {
                                            // Both parts are required; if either is missing the
                                            // pictogram is not added and only a log line is
                                            // written.
                                            if (complex.objects.ContainsKey("exec") && complex.objects.ContainsKey("full"))
                                            {
                                                // LoadImage replaces the 1x1 size with the decoded
                                                // image's dimensions.
                                                Texture2D t = new Texture2D(1, 1, TextureFormat.RGBA32, false);
                                                t.LoadImage(complex.objects["full"]);

                                                JSONObject j = new JSONObject(complex.objects["exec"].ToObjectDeserialize().ToString());

                                                // The pictogram is added as a child of the entry
                                                // under key 0 in Data.pictograms.
                                                Data.pictograms[0].AddNewChild(j, t);

                                                "Pictogram Added".Log();
                                            }
                                            else
                                            {
                                                "not enough data".Log();
                                            }

                                            // b gets only the success flag of the last finished
                                            // download, and is called whether or not the pictogram
                                            // was added.
                                            if (b != null)
                                            {
                                                b(success);
                                            }
                                        }

                                    }, null, "cloud");
                            }
                        }
                    }), 0);
                    break;
                }
        }



    }

    /// <summary>
    /// When CyrorixDemo.IsDemo() is true the view is never enabled and the user is sent home
    /// instead; otherwise the local resources sub view opens first.
    /// </summary>
    public override void Enable()
    {
        if (CyrorixDemo.IsDemo())
        {
            Information.Create("Wersja Demonstracyjna", "Funkcja społeczności dostępna jest w pełnej wersji aplikacji.",
                null, Information.InfoType.Info); View_LeftMenu.Instance.GoHome();
        }
        else
        {
            base.Enable();
            localResources.Enable();
        }

    }

    /// <summary>
    /// Goes straight to the mailer, skipping the demo check in Enable and its default local sub
    /// view.
    /// </summary>
    public void EnableMailerImmidiately()
    {
        base.Enable();
        EnableMailer();
    }

    public void EnableLocal()
    {
        Clear();
        localResources.Enable();
    }

    public void EnableMailer()
    {
        Clear();
        mailer.Enable();
    }

    public void EnableGlobal()
    {
        Clear();
        globalResources.Enable();
    }

    /// <summary>
    /// Hides all three sub views and passes the "cloud" tag, shared by every request in this view,
    /// to ServerManager.DisposeCollection; the Enable* methods call this first so only one sub view
    /// stays active.
    /// </summary>
    public void Clear()
    {
        ServerManager.DisposeCollection("cloud");
        mailer.Disable();
        globalResources.Disable();
        localResources.Disable();
    }

    public override void Disable()
    {
        base.Disable();
        Clear();
    }
}

/// <summary>
/// Holds one file for the multi-file upload; each instance becomes one files[i] group of form
/// fields.
/// </summary>
public class ResourceFileServer
{
    public byte[] file;
    public string fileName;
    public string fileType;

    public ResourceFileServer(byte[] file, string fileName, string fileType)
    {
        this.file = file;
        this.fileName = fileName;
        this.fileType = fileType;
    }
}

/// <summary>
/// Gathers the downloaded parts of one pictogram: amount counts the downloads still pending, and
/// objects holds the received bytes under "full" or "exec".
/// </summary>
public class ResourcesComplex
{
    public int amount;
    public Dictionary<string, byte[]> objects = new Dictionary<string, byte[]>();

    public ResourcesComplex(int amount)
    {
        this.amount = amount;
    }

    /// <summary>
    /// Behaves like objects.Add, including the exception on a duplicate key.
    /// </summary>
    public void Add(string s, byte[] o)
    {
        objects.Add(s, o);
    }

    /// <summary>
    /// Only writes the keys received so far to the log.
    /// </summary>
    public void Resume()
    {
        foreach (var item in objects.Keys)
        {
            item.Log();
        }
    }
}

/// <summary>
/// A parsed server reply with its Code, Message and Data fields; both constructors read the same
/// three fields, and the string overload parses the JSON first.
/// </summary>
public class ServerAnswer
{
    public int code;
    public string message;
    public JSONObject data;

    public ServerAnswer(JSONObject j)
    {
        code = (int)j.GetField("Code").i;
        message = j.GetField("Message").str;
        data = j.GetField("Data");
    }

    public ServerAnswer(string s)
    {
        JSONObject j = new JSONObject(s);
        code = (int)j.GetField("Code").i;
        message = j.GetField("Message").str;
        data = j.GetField("Data");
    }

    /// <summary>
    /// True only when code is exactly 100.
    /// </summary>
    public bool IsCode100()
    {
        if (code == 100)
        {
            return true;
        }

        return false;
    }
}
