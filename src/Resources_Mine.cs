/*
 * Builds a resource browser that lists locally stored items beside items in the user's cloud
 * storage and items friends have shared, and lets the user upload, download, share, accept,
 * decline or delete them. Enable resets state and starts two paths. LoadLocal queues local row
 * factories at once, while the cloud path chains server calls GetCloudStatus, LoadCloud,
 * LoadShared and LoadSharedStepTwo, each started from the previous one's callback. The cloud steps
 * collect row factories in cloudObjects, which goes to the cloud InstancesCtrl at the end. Built
 * rows are also indexed by type in resourcesGameObjects, which search filtering and list/grid
 * switching walk, and maxSpace, freeSpace and tempSpace are shared across the cloud callbacks to
 * mark rows over quota.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using PELVIREX;
using PELVIREX.UI;
using PELVIREX.UI.Dialogs;
using InstObject = PELVIREX.InstancesCtrl.InstObject;
using System.IO;
using System.Linq;
using System;
using System.Text;

/// <summary>
/// Unity sub-view whose inspector fields supply the row, break, accept-row and contact prefabs and
/// their containers; the rest of its state is filled by server callbacks and cleared again in
/// Disable.
/// </summary>
public class Resources_Mine : SubView
{

    /// <summary>
    /// resPrefab is the ordinary row for local and cloud items, resourceToShareAccept the row with
    /// accept and decline actions for pending shares, and contactPrefab one row per friend in
    /// contactContainer.
    /// </summary>
    public GameObject resPrefab;
    public GameObject breakPrefab;
    public GameObject resourceToShareAccept;
    public GameObject friendsPanel;
    public GameObject friendsShareButton;
    public GameObject contactPrefab;
    public Transform contactContainer;
    public Transform contactsPlaceholder;
    public Transform resourcesContainer;


    /// <summary>
    /// Handles of server requests this view starts, kept so DisposeWWW can dispose whichever are
    /// still held when the view is re-enabled or left.
    /// </summary>
    private WWW cloudWWW;
    private WWW sharedInWWWaccepted;
    private WWW sharedInWWWnoaccepted;
    private WWW sharedOutWWW;
    private WWW contactsWWW;
    private WWW statusWWW;
    public Transform localContainer;
    public Transform cloudContainer;
    public Transform sharedToContainer;
    public UniversalBreak cloudBreak;
    public UniversalBreak localBreak;
    public UniversalBreak sharedToBreak;
    public UniversalBreak sharedMeBreak;

    /// <summary>
    /// friendID shows the user's own friend key, which others type into their add-friend prompt.
    /// </summary>
    public Text friendID;
    public Text cloudText;
    public Image cloudBar;

    /// <summary>
    /// maxSpace and freeSpace come from the cloud status reply; freeSpace holds the server's
    /// "space" value, which the status text presents as the amount in use. tempSpace is a running
    /// sum of cloud item sizes, zeroed in Enable and added to in LoadCloud and LoadSharedStepTwo.
    /// </summary>
    public float maxSpace;
    public float freeSpace;
    public float tempSpace;


    /// <summary>
    /// Every row built for the local and cloud containers is appended here; both lists are emptied
    /// in Enable.
    /// </summary>
    List<GameObject> localContainerList = new List<GameObject>();
    List<GameObject> cloudContainerList = new List<GameObject>();

    /// <summary>
    /// Built rows grouped by a type key: 1 for communication tables, 2 for expression structures
    /// and 4 for pictograms among local rows, and the parsed server type for cloud rows.
    /// OnSearchChange and ChangeDisplayType walk every list, and Disable clears the whole index.
    /// </summary>
    private Dictionary<int, List<GameObject>> resourcesGameObjects = new Dictionary<int, List<GameObject>>();

    private static Resources_Mine instance;
	/// <summary>
	/// Lazily finds the instance with Resources.FindObjectsOfTypeAll, which also returns inactive
	/// objects, so the lookup works while the view is hidden; it takes the first match and needs at
	/// least one to exist, or indexing the empty result throws.
	/// </summary>
	public static Resources_Mine Instance
	{
		get{
			if (instance == null) {
				instance = Resources.FindObjectsOfTypeAll (typeof(Resources_Mine))[0] as Resources_Mine;
			}
			return instance;
		}
	}
    /// <summary>
    /// Contacts picked in the friends panel as share targets; emptied by LoadContacts, after each
    /// share reply and in Disable.
    /// </summary>
    public List<ClientShort> activeContacts = new List<ClientShort>();
    /// <summary>
    /// Id of the cloud item chosen for sharing, set from the share choices and sent as rID by
    /// ShareResourceWithFriends.
    /// </summary>
    string resourceToShare = string.Empty;

    public List<ContactUnit> contacts = new List<ContactUnit>();

    public InputField searchIF;

    private int showOnlyType = -1;
    /// <summary>
    /// True for one-column list rows, false for the columnCount grid; Enable resets it to true.
    /// </summary>
    private bool displayAsList = true;
    /// <summary>
    /// Column count of grid mode, kept as float so the cell-size divisions stay fractional; it is
    /// cast to int for constraintCount.
    /// </summary>
    public float columnCount = 4;

    /// <summary>
    /// Disposes whichever request handles are set; Enable calls it before starting new requests and
    /// Disable calls it on leaving.
    /// </summary>
    private void DisposeWWW()
    {
        if (cloudWWW != null)
        {
            cloudWWW.Dispose();
        }
        if (sharedInWWWaccepted != null)
        {
            sharedInWWWaccepted.Dispose();
        }
        if (sharedInWWWnoaccepted != null)
        {
            sharedInWWWnoaccepted.Dispose();
        }
        if (sharedOutWWW != null)
        {
            sharedOutWWW.Dispose();
        }
        if (contactsWWW != null)
        {
            contactsWWW.Dispose();
        }
        if (statusWWW != null)
        {
            statusWWW.Dispose();
        }
    }

    /// <summary>
    /// Appends a row to the list for its type key, creating the list on first use; two tables under
    /// key 1 give one list holding two rows.
    /// </summary>
    void AddResourceWithGameObjectToList(int key, GameObject go)
    {
        if (resourcesGameObjects.ContainsKey(key))
        {
            resourcesGameObjects[key].Add(go);
        }
        else
        {
            resourcesGameObjects.Add(key, new List<GameObject> { go });
        }
    }

    public void ShowOnly(int type)
    {
    }

    /// <summary>
    /// Flips between list and grid, but initialize forces list mode after the flip, so
    /// ChangeDisplayType(true) always ends in list mode. Cell sizes and rows change only when both
    /// containers carry a GridLayoutGroup; otherwise only the flag changes.
    /// </summary>
    public void ChangeDisplayType(bool initialize =false)
    {
        displayAsList = !displayAsList;
        if (initialize)
        {
            displayAsList = true;
        }



        if (localContainer.GetComponent<GridLayoutGroup>() != null && cloudContainer.GetComponent<GridLayoutGroup>() != null)
        {
            GridLayoutGroup gridLayoutLocal = localContainer.GetComponent<GridLayoutGroup>();
            GridLayoutGroup gridLayoutCloud = cloudContainer.GetComponent<GridLayoutGroup>();

            // Usable width is the parent's width minus padding and the gaps between columns; with
            // width 800, padding 10 and 10, spacing 20 and four columns it is 800 - 20 - 60 = 720.
            float width = localContainer.parent.GetComponent<RectTransform>().rect.width - gridLayoutLocal.padding.left - gridLayoutLocal.padding.right - ((gridLayoutLocal.spacing.x) * (columnCount - 1));
            float height = localContainer.parent.GetComponent<RectTransform>().rect.height;
            // List mode: one column, each cell the full usable width and a seventh of the parent's
            // height.
            if(displayAsList) //lista
            {
                localContainer.GetComponent<GridLayoutGroup>().constraintCount = 1;
                localContainer.GetComponent<GridLayoutGroup>().cellSize = new Vector2(width, height / 7);

                cloudContainer.GetComponent<GridLayoutGroup>().constraintCount = 1;
                cloudContainer.GetComponent<GridLayoutGroup>().cellSize = new Vector2(width, height / 7);
            }
            else //duże ikony
            {
                // Grid mode: columnCount columns, with both cell sides divided by columnCount, so
                // the example above with height 600 gives cells of 180 by 150.
                localContainer.GetComponent<GridLayoutGroup>().constraintCount = (int)columnCount;
                localContainer.GetComponent<GridLayoutGroup>().cellSize = new Vector2(width / columnCount, height / columnCount);

                cloudContainer.GetComponent<GridLayoutGroup>().constraintCount = (int)columnCount;
                cloudContainer.GetComponent<GridLayoutGroup>().cellSize = new Vector2(width / columnCount, height / columnCount);
            }

            // Row updates go through CommonManager.Coroutine with a parameter of 1 after the cell
            // sizes are set; the first pass switches each row's own display mode and the second
            // asks each row to refresh its layout.
            CommonManager.Coroutine(() =>
            {                
                foreach (List<GameObject> list in resourcesGameObjects.Values)
                {
                    foreach (GameObject go in list)
                    {
                        // Skips destroyed rows, since Unity's overloaded null check is true for a
                        // destroyed object.
                        if (go != null)
                        {                            
                            UniversalResource ur = go.GetComponent<UniversalResource>();
                            if (ur != null)
                            {
                                if (displayAsList)
                                {
                                    ur.DisplayAsList();
                                }
                                else
                                {
                                    ur.DisplayAsGrid();
                                }


                            }
                       
                        }
                    }
                }
                // The refresh pass starts only after every row has switched mode, so each layout
                // is rebuilt against the final mode.
                foreach (List<GameObject> list in resourcesGameObjects.Values)
                {
                    foreach (GameObject go in list)
                    {
                        UniversalResource ur = go.GetComponent<UniversalResource>();
                        if (ur != null)
                        {
                            ur.RefreshLayout();
                        }
                    }
                }

            }, 1);
        }
    }

   /// <summary>
   /// Shows rows whose label contains the search text, using case-sensitive String.Contains, and
   /// shows every row when the search is empty. Rows without a UniversalResource keep their current
   /// state.
   /// </summary>
   public void OnSearchChange()
    {
        bool allShow = string.IsNullOrEmpty(searchIF.text);
        foreach (List<GameObject> list in resourcesGameObjects.Values)
        {
            foreach (GameObject go in list)
            {
                UniversalResource ur = go.GetComponent<UniversalResource>();
                if (ur != null)
                {
                    string s = ur.txt.text;
                    // Searching "Cat" keeps "Cat food" visible and hides "cat".
                    go.SetActive(s.Contains(searchIF.text) ? true : allShow);
                }
            }
        }
    }

    /// <summary>
    /// Resets filters and the space sum, shows the corner loader and disposes earlier requests,
    /// then starts the cloud chain and the local load; the corner loader is turned off again in
    /// LoadSharedStepTwo's reply.
    /// </summary>
    public override void Enable()
    {

        base.Enable();
        showOnlyType = -1;
        displayAsList = true;
        searchIF.text = string.Empty;

        // tempSpace must be zeroed before GetCloudStatus, because LoadCloud and LoadSharedStepTwo
        // only add to it; a re-enable would otherwise carry the previous totals and mark rows
        // unavailable too early.
        tempSpace = 0;
        StaticElements.Instance.cornerLoader.SetActive(true);
        friendID.text = "Klucz: <b>" + UserConfig.USER_FRIEND_KEY + "</b>";

        DisposeWWW();

        localContainerList.Clear();
        cloudContainerList.Clear();

            // GetCloudStatus runs first in the cloud chain so that maxSpace is set before
            // LoadCloud's factories compare against it; LoadLocal does not depend on that chain.
            GetCloudStatus();
            LoadLocal();
    }

    /// <summary>
    /// Undoes Enable: drops the share target and selected contacts, disposes requests, clears both
    /// InstancesCtrl containers and the "localResources" and "contacts" garbage categories, and
    /// empties the per-type row index.
    /// </summary>
    public override void Disable()
    {
        base.Disable();
        
        resourceToShare = string.Empty;
        StaticElements.Instance.cornerLoader.SetActive(false);
        DisposeWWW();
        DisableFriends();
        activeContacts.Clear();

        StopCoroutine("DelayedDisplayUpdate");

        localContainer.parent.GetComponent<InstancesCtrl>().Clear();
        cloudContainer.parent.GetComponent<InstancesCtrl>().Clear();

        Garbage.Instance.ClearCategory("localResources");
        Garbage.Instance.ClearCategory("contacts");

        // With the index emptied, search and display switching find no rows to walk once the view
        // is left.
        resourcesGameObjects.Clear();
       

    }

    /// <summary>
    /// Opens the contact panel and starts reloading contacts; share controls whether the
    /// confirm-share button shows, and both share choices pass true.
    /// </summary>
    public void EnableFriends(bool share)
    {
        LoadContacts();
        friendsPanel.SetActive(true);
        friendsShareButton.SetActive(share);
    }
    /// <summary>
    /// Closes the panel and destroys the contact rows registered under "contacts".
    /// </summary>
    public void DisableFriends()
    {
        Garbage.Instance.ClearCategory("contacts");
        friendsShareButton.SetActive(false);
        friendsPanel.SetActive(false);
    }
    /// <summary>
    /// Shares resourceToShare with every selected contact in one form; with no selection it only
    /// shows a hint.
    /// </summary>
    public void ShareResourceWithFriends()
    {
        if (activeContacts.Count > 0)
        {
            WWWForm form = new WWWForm();
            form.AddField("rID", resourceToShare);
            // Each id is added under the same "users[]" field name, so the form carries one
            // repeated entry per contact.
            foreach (ClientShort cs in activeContacts)
            {
                form.AddField("users[]", cs.id);
            }
			// Whatever the outcome, the callback ends by closing the panel and clearing the
			// selection.
			ServerManager.SendForm(form, "http://cloud.example/api/get?method=ShareResource", false, (bool success, object data) =>
            {
                if(success)
                {
                    // On success each selected contact's push id is gathered, and the same message
                    // is put under the language code of every available language, giving the
                    // notification one entry per language.
                    List<string> onesignals = new List<string>();
                    activeContacts.ForEach((obj) =>
                    {
                        onesignals.Add(obj.onesignal);
                    });

                    Dictionary<string, string> contents = new Dictionary<string, string>();
                    List<string> languages = PELVIREX.Lang.GetAvailableLanguages();
                    for (int i = 0; i < languages.Count; i++)
                    {
                        contents.Add(PELVIREX.Lang.Get("langCode", PELVIREX.Lang.CaseType.original, languages[i]), "Twój przyjaciel (" + Settings.GetInputFieldObj("name").GetValue() + ") udostępnił Ci zasób.");
                    }

                    // The extra data carries from and fromName, which
                    // NotificationReceivedSharedRes reads back to name the sender.
                    OneSignalManager.SendNotification(contents,
                        Config_CYRORIX.NotifyType.SharedResource,
                        onesignals,
						new Dictionary<string, object>{
							{"from",UserConfig.USER_ID},
							{"fromName",UserConfig.USER_ID}
						});
                    // Only success shows this confirmation; a failed reply shows a warning instead
                    // and sends no notification.
                    Information.Create("Sukces", "Udostępniono element.", null, Information.InfoType.Info);
                }
                else
                {
                    Information.Create("Uwaga", "Nie udało się pobrać zasobów.", null, Information.InfoType.Info);
                }

                DisableFriends();
                activeContacts.Clear();


            },"cloud");
        }
        else
        {
            Information.Create("Uwaga", "Wybierz najpierw kontakty którym udostępnisz zasoby.", null, Information.InfoType.Info);
        }
    }

	public void NotificationOpenedSharedRes(OSNotification notification)
	{
		
	}
	/// <summary>
	/// Shows a toast, adding the sender's fromName from the payload's extra data when that key is
	/// present.
	/// </summary>
	public void NotificationReceivedSharedRes(OSNotification notification)
	{
		string name = notification.payload.additionalData.ContainsKey ("fromName") ? " od " + notification.payload.additionalData ["fromName"].ToString() : string.Empty;
		Toast.Create ("Masz nowe udostępnienie"+name);
	}

	/// <summary>
	/// Passes the opened notification to the ChatController on the resources view's mailer object.
	/// </summary>
	public void NotificationOpenedNewFriend(OSNotification notification)
	{
		
		(View_Resources.Instance.mailer.gameObject.GetComponent<ChatController>())
			.NotificationOpened(notification);
	}

	/// <summary>
	/// Shows a toast for a new friend, adding fromName from the payload when present, as the
	/// shared-resource handler does.
	/// </summary>
	public void NotificationReceivedNewFriend(OSNotification notification)
	{
		string name = notification.payload.additionalData.ContainsKey ("fromName") ? ": " + notification.payload.additionalData ["fromName"].ToString() : string.Empty;
		Toast.Create ("Masz nowego znajomego"+name);
	}

    /// <summary>
    /// Asks for the friend's key in a text prompt and posts it with the user's own id;
    /// AddFriendCallback handles the reply.
    /// </summary>
    public void AddFriend()
    {
        PopUpText.Create("Podaj prywatny klucz", "Klucz...",null, (text) =>
        {
            WWWForm form = new WWWForm();
            form.AddField("client_key", text);
            form.AddField("cid", UserConfig.USER_ID);

            ServerManager.SendForm(form, "http://social.example/api/get?method=AddFriend", false, AddFriendCallback, "cloud");
        });
    }

    /// <summary>
    /// success is transport success. answer.code 200 is the server's success code for this call; any other
    /// code shows the server message.
    /// </summary>
    public void AddFriendCallback(bool success,object data )
    {
        // Unlike the cloud calls in this file, which check for code 100, this call treats code 200
        // as success.
        if (success)
        {
            ServerAnswer answer = new ServerAnswer(data.ToString());
            if (answer.code == 200)
            {
                // On success it records a statistic, announces the name from answer.data, and
                // clears then reloads the contact rows so the new friend appears.
                ServerStatistics.Instance.AddStatistic("friend_add", string.Empty);
                FastInfo.Create("Dodano przyjaciela " + answer.data["name"].str, Color.white, 2.0f, null);
                Garbage.Instance.ClearCategory("contacts");
                LoadContacts();

                // The new friend is notified only when the reply includes a onesignal field; that
                // single id becomes the recipient list.
                if (answer.data.HasField("onesignal"))
                {
                    List<string> oneSignals = new List<string> { answer.data["onesignal"].str };
                    Dictionary<string, string> contents = new Dictionary<string, string>();
                    List<string> languages = PELVIREX.Lang.GetAvailableLanguages();
                    for (int i = 0; i < languages.Count; i++)
                    {
                        contents.Add(PELVIREX.Lang.Get("langCode", PELVIREX.Lang.CaseType.original, languages[i]), "Użytkownik (" + Settings.GetInputFieldObj("name").GetValue() + ") dodał Cię do znajomych.");
                    }
                    OneSignalManager.SendNotification(contents,
                        Config_CYRORIX.NotifyType.NewFriend,
                        oneSignals,
						new Dictionary<string, object>{
							{"from",UserConfig.USER_ID},
							{"fromName",UserConfig.USER_ID}
						});
                }
            }
            else
            {
                Information.Create("Błąd bazy", answer.message, null, Information.InfoType.Info);
            }
        }
        else
        {
            Information.Create("Błąd serwera!", data.ToString(), null, Information.InfoType.Info);
        }
    }

    #region Loading game objects connected with resources
    /// <summary>
    /// First step of the cloud chain: fetches quota figures, updates the usage text and bar, then
    /// calls LoadCloud.
    /// </summary>
    void GetCloudStatus()
    {

			statusWWW = PELVIREX.ServerManager.SendField("id", UserConfig.USER_ID.ToString(), "http://cloud.example/api/get?method=GetCloudStatus", false, (bool success, object data) =>
           {
               if (success)
               {
                   ServerAnswer answer =  new ServerAnswer(data.ToString());
                   // Only code 100 updates the figures; any other code still continues to
                   // LoadCloud with maxSpace and freeSpace left as they were.
                   if(answer.code == 100)
                   {
                        maxSpace = float.Parse(answer.data["maxSpace"].str);
                        freeSpace = float.Parse(answer.data["space"].str);
                        float messagesSpace = float.Parse(answer.data["messages_space"].str);
                        // With maxSpace 1000, space 250 and messages 50, percent is 25, the bar
                        // fill is 0.25, resources take 200 and messages take 50.
                        float percent = (freeSpace / maxSpace) * 100;

                        // The text shows the used share, the used and total amounts, and splits
                        // used space into resources (used minus messages) and messages.
                        cloudText.text = "Wykorzystano "+percent.ToString("F0")+"% ("+freeSpace.GetMemoryFormat()+") z "+maxSpace.GetMemoryFormat()+". "+(freeSpace - messagesSpace).GetMemoryFormat()+" - zasoby, "+messagesSpace.GetMemoryFormat()+" - wiadomości.";
                        cloudBar.fillAmount = (freeSpace / maxSpace);
                   }
                   // LoadCloud is started inside this callback so it runs after maxSpace is set; a
                   // transport failure ends the chain here with an info message.
                   LoadCloud();
               }
               else
               {
                   Information.Create("Uwaga", "Nie udało się pobrać statusu chmury.", null, Information.InfoType.Info);
               }
           } ,"cloud");
    }





    /// <summary>
    /// Creates a section header from breakPrefab under container and registers it for cleanup under
    /// "localResources".
    /// </summary>
    void AddBreak(string s, Transform container, VoidMethod click = null)
    {
        GameObject breakGO = Instantiate(breakPrefab, container);
        breakGO.GetComponent<UniversalBreak>().Init(s, click);
        Garbage.Instance.AddTrash("localResources", breakGO.GetComponent<IClear>());
    }

    /// <summary>
    /// Queues one row factory per communication table, per view id and per custom pictogram with an
    /// image, then hands them all to the local InstancesCtrl. Nothing is instantiated here; each
    /// factory creates, labels and indexes its row when invoked, and returns it.
    /// </summary>
    void LoadLocal()
    {

        List<InstObject> localInstObjects = new List<InstObject>();
        List<CommandView> channels = UserConfig.GetCommunicationTables();
        foreach (CommandView cv in channels)
        {
            // Table factory: the row shows the size from GetSize, and tapping it offers to upload
            // the table to the cloud as type 1.
            localInstObjects.Add(new InstObject(() =>
            {
                long size = cv.GetSize();

                GameObject go = Instantiate(resPrefab, localContainer);
                localContainerList.Add(go);
                go.GetComponent<UniversalResource>().Init(cv.name, size.ToString(), () =>
                {
                    PopUpYesNo.Create("Chcesz umieścić zasób w chmurze?", null, () =>
                    {
                        string name = cv.name;
                        // The description lists each command of the table on its own line.
                        string description = "Tablica komunikacyjna z kategorii " + name + " przygotowanymi wyrażeniami.\nZawiera wyrażenia:";
                        foreach (CommandPictogram cp in cv.commands)
                        {
                            description += "\n - " + cp.command;
                        }
                        LoadBar.Run(PELVIREX.MyExtensions.LangGet("exporting"));
                        // The table is exported to a fixed temporary gzip in persistentDataPath,
                        // read back as bytes and uploaded with the row's size; the temporary file
                        // is deleted whether the upload succeeds or fails.
                        Data.ExportCmdPackage(cv, Path.Combine(Application.persistentDataPath, "tempCommunicationTable.gzip"), (o) =>
                        {
                            View_Resources.Instance.SendResourceToServer(name, description, 1, IO.BytesFromFile(Path.Combine(Application.persistentDataPath, "tempCommunicationTable.gzip")),
                                                                        "Tablica", "4", (b) =>
                                                                        {
                                                                            if (b)
                                                                            {
                                                                                if (File.Exists(Path.Combine(Application.persistentDataPath, "tempCommunicationTable.gzip")))
                                                                                {
                                                                                    File.Delete(Path.Combine(Application.persistentDataPath, "tempCommunicationTable.gzip"));
                                                                                }
                                                                                // A successful upload rebuilds the whole resources
                                                                                // view through View_Resources so the cloud list
                                                                                // shows the new item.
                                                                                View_Resources.Instance.Clear();
                                                                                View_Resources.Instance.EnableLocal();
                                                                            }
                                                                            else
                                                                            {
                                                                                if (File.Exists(Path.Combine(Application.persistentDataPath, "tempCommunicationTable.gzip")))
                                                                                {
                                                                                    File.Delete(Path.Combine(Application.persistentDataPath, "tempCommunicationTable.gzip"));
                                                                                }
                                                                                Information.Create("Uwaga", "Nie wysłano tablicy.", null, Information.InfoType.Info);
                                                                            }
                                                                        }, (int)size);
                            // LoadBar.Stop runs as soon as SendResourceToServer returns, not from
                            // its result callback.
                            LoadBar.Stop();
                        }, null, true);

                    });
                }, StaticElements.Instance.tablicaSprite);
                AddResourceWithGameObjectToList(1, go);
                return go;
            }));
        }

        List<string> linktablesIDs = Data.GetViewsIDs();
        foreach (string id in linktablesIDs)
        {
            // View factory: looks up the reference tree for the id when the row is built, shows
            // its size, and offers to upload it as type 2.
            localInstObjects.Add(new InstObject(() =>
            {
                GameObject go = Instantiate(resPrefab, localContainer);
                localContainerList.Add(go);
                DataReferenceTree drt = Data.GetView(id);
                long size = drt.GetSize();
                go.GetComponent<UniversalResource>().Init(drt.Name, size.ToString(), () =>
                {
                    PopUpYesNo.Create("Chcesz umieścić zasób w chmurze?", null, () =>
                    {
                        string name = drt.Name;
                        string description = "Struktura wyrażeń " + name + " z przygotowanymi katalogami i piktogramami.\nZawiera m.in. katalogi:";
                        LoadBar.Run(PELVIREX.MyExtensions.LangGet("exporting"));
                        // The export callback uploads the bytes read from tempBook.gzip with the
                        // row's size; success deletes the file and rebuilds the view, while
                        // failure shows a warning.
                        Data.ExportDrtPackage(id, Path.Combine(Application.persistentDataPath, "tempBook.gzip"), (o) =>
                        {
                            View_Resources.Instance.SendResourceToServer(name, description, 2, IO.BytesFromFile(Path.Combine(Application.persistentDataPath, "tempBook.gzip")),
                                                                        "Struktura", "4", (b) =>
                                                                        {
                                                                            if (b)
                                                                            {
                                                                                if (File.Exists(Path.Combine(Application.persistentDataPath, "tempBook.gzip")))
                                                                                {
                                                                                    File.Delete(Path.Combine(Application.persistentDataPath, "tempBook.gzip"));
                                                                                }
                                                                                View_Resources.Instance.Clear();
                                                                                View_Resources.Instance.EnableLocal();
                                                                            }
                                                                            else
                                                                            {
                                                                                Information.Create("Uwaga", "Nie wysłano struktury.", null, Information.InfoType.Info);
                                                                            }
                                                                        }, (int)size);
                            LoadBar.Stop();
                        }, null, true);

                    });
                }, StaticElements.Instance.strukturaSprite);
                AddResourceWithGameObjectToList(2, go);
                return go;
            }));
        }


        
		// Pictograms whose GetImage returns null get no row at all.
		foreach(Pictogram p in Data.customData.customPictograms.Values)
        {
			if (p.GetImage () == null) {
				continue;
			}
            localInstObjects.Add(new InstObject(() =>
            {

                // Row size is the byte size of the pictogram JSON plus its smallest and largest
                // image sizes, so 1200 + 3000 + 45000 gives 49200.
                GameObject go = Instantiate(resPrefab);
                localContainerList.Add(go);
                int size = 0;
				// json is computed when the factory runs and reused by the upload closure below.
				string json = p.GetJson (true, true).ToString();
                size += (int)Extensions.GetSizeOf(json);
                size += p.GetSmllstImgSize();
                size += p.GetBgstImgSize();
                go.GetComponent<UniversalResource>().Init(p.GetName(), size.ToString(), () =>
                {
                    PopUpYesNo.Create("Chcesz umieścić zasób w chmurze?", null, () =>
                    {
                        // The upload reads the image files that GetBestImagePath picks for the 50
                        // and 700 sizes.
                        byte[] imgMin = IO.BytesFromFile(ImageUtility.GetBestImagePath(p.GetImage(), ImageUtility.ImageSize._50));
                        byte[] imgMax = IO.BytesFromFile(ImageUtility.GetBestImagePath(p.GetImage(), ImageUtility.ImageSize._700));


                        string name = p.GetName();
                        string description = "Piktogram " + name;

                        List<ResourceFileServer> list = new List<ResourceFileServer>();

                        // The three files go up under resource type 4 with file types 2 (JSON), 3
                        // (thumbnail) and 1 (full image); GetSpriteFromResource later picks the
                        // type 3 file as a cloud row's thumbnail.
                        list.Add(new ResourceFileServer(json.ToBytesSerialize(), "Struktura piktogramu", "2"));
                        list.Add(new ResourceFileServer(imgMin, "Miniatura", "3"));
                        list.Add(new ResourceFileServer(imgMax, "Pełny rozmiar", "1"));
                        View_Resources.Instance.SendResourceToServer(name, description, 4, list, (b) =>
                                                                                                {
                                                                                                    if (b)
                                                                                                    {
                                                                                                        View_Resources.Instance.Clear();
                                                                                                        View_Resources.Instance.EnableLocal();
                                                                                                    }
                                                                                                    else
                                                                                                    {
                                                                                                        Information.Create("Błąd", "Nie wysłano struktury.", null, Information.InfoType.Info);
                                                                                                    }
                                                                                                }, size);
                    });
                }, null);
				// The row's thumbnail is loaded at the 50 size; go is checked against null so a
				// destroyed row is left alone.
				ImageUtility.GetTextureSeparated (p, (bytes, obj) => {
					if (bytes != null && go != null)
                    {
						// The 2x2 size is only a starting size, since LoadImage resizes the
						// texture to the decoded image.
						Texture2D t = new Texture2D (2, 2);
						t.LoadImage (bytes);
						go.GetComponent<UniversalResource>().externalImage = true;
                        go.GetComponent<UniversalResource>().img.sprite = t.ToSprite();
                        go.GetComponent<UniversalResource>().img.enabled = true;
					}
				}, ImageUtility.ImageSize._50);
                AddResourceWithGameObjectToList(4, go);
                return go;

            }));
        }

        // All local factories go to the InstancesCtrl on the container's parent along with the
        // container's LayoutGroup, and the layout rebuild is requested for the next frame.
        localContainer.parent.GetComponent<InstancesCtrl>().Init(localInstObjects, 1, localContainer.GetComponent<LayoutGroup>());

        Extensions.ForceRebuildLayoutImmediateInNextFrame(resourcesContainer.GetComponent<RectTransform>());
    }

    /// <summary>
    /// Fills the local container with 100 dummy "test" rows, only while the view is active; they
    /// are registered for cleanup but not indexed in resourcesGameObjects, so search and display
    /// switching skip them.
    /// </summary>
    public void ScrollTest()
    {
        if (gameObject.activeSelf)
        {
            for (int i = 0; i < 100; i++)
            {
                GameObject go = Instantiate(resPrefab, localContainer);
                go.GetComponent<UniversalResource>().Init("test", "0", () =>
                {                  
                    return;
                }, null);
                Garbage.Instance.AddTrash("localResources", go.GetComponent<IClear>());
            }
        }
    }

    /// <summary>
    /// Row factories for the whole cloud list, filled in order by LoadCloud (own items), LoadShared
    /// (pending shares) and LoadSharedStepTwo (accepted shares); only LoadCloud clears it and only
    /// LoadSharedStepTwo hands it to InstancesCtrl.
    /// </summary>
    List<InstObject> cloudObjects = new List<InstObject>();

    /// <summary>
    /// Second step: fetches the user's own cloud items, queues a factory for each, then starts
    /// LoadShared. A transport failure stops the chain after an info message; any other reply
    /// continues even when the list is absent.
    /// </summary>
    void LoadCloud()
    {
        cloudObjects.Clear();

		cloudWWW =  ServerManager.SendField ("id", UserConfig.USER_ID.ToString(),"http://cloud.example/api/get?method=GetMyResources",false, (bool success, object data) => {
            if (success)
            {
                ServerAnswer answer = new ServerAnswer(data.ToString());
                if (answer.code == 100 && answer.data.IsArray)
                {
                    foreach (JSONObject jo in answer.data.list)
                    {
                        ServerResource sr = new ServerResource(jo);
                        // tempSpace is summed while the list is read; the factory below builds the
                        // row later, so it compares the running sum kept at this item.
                        tempSpace += float.Parse(sr.size);
                        float spaceAtItem = tempSpace;
                        cloudObjects.Add(new InstObject(() =>
                        {

                            GameObject go = Instantiate(resPrefab, cloudContainer);
                            cloudContainerList.Add(go);
                            string name = sr.name;
                            // With maxSpace 1000 and sizes 300, 500 and 400 the sums are 300, 800
                            // and 1200, so only the third row is marked unavailable; sr.overSpace
                            // then makes ChoiceCloud refuse its download and share.
                            if (spaceAtItem > maxSpace)
                            {
                                name += " (niedostępne)";
                                sr.overSpace = true;
                            }
                            go.GetComponent<UniversalResource>().Init(name, sr.size, () =>
                            {
                                ChoiceCloud(sr);
                            }, null);
                            GetSpriteFromResource(sr, go.GetComponent<UniversalResource>());
                            // sr.type must parse as an int, or the factory throws here.
                            AddResourceWithGameObjectToList(int.Parse(sr.type), go);
                            Garbage.Instance.AddTrash("localResources", go.GetComponent<IClear>());
                            return go;
                        }));
                    }
                    Extensions.ForceRebuildLayoutImmediateInNextFrame(resourcesContainer.GetComponent<RectTransform>());
                }
                LoadShared();
            }
            else
            {
                Information.Create("Uwaga", "Nie udało się pobrać zasobów.", null, Information.InfoType.Info);
            }

        },"cloud");       
           
        
    }

    /// <summary>
    /// Clears the selection and fetches the friend list; success hides the empty placeholder and
    /// builds rows from the Data array, and failure shows the placeholder again.
    /// </summary>
    void LoadContacts()
    {
        activeContacts.Clear();
		contactsWWW = ServerManager.SendField("cid", UserConfig.USER_ID.ToString(), "http://social.example/api/get?method=GetMyFriends", false, (bool success, object data) =>
        {
            if (success)
            {
                contactsPlaceholder.gameObject.SetActive(false);
                JSONObject j = new JSONObject(data.ToString(),-2,false,false);
                if(j.GetField("Data").IsArray)
                {
                    InstantiateContacts(j.GetField("Data").list);
                }
            }
            else
            {
                Information.Create("Uwaga", "Nie udało się pobrać kontaktów.", null, Information.InfoType.Info);
                contactsPlaceholder.gameObject.SetActive(true);
            }
                
            
        },"cloud");
    }

    /// <summary>
    /// Fills contacts with a row per entry, skipping the entry whose id equals the current user.
    /// Avatars are downloaded in one batch only for entries with an avatar name and no local id.png
    /// file; every contact then loads its avatar, after the download or at once when nothing is
    /// missing.
    /// </summary>
    public void InstantiateContacts(List<JSONObject> list)
    {
        contacts.Clear();
        List<string> avatars = new List<string>();
        if (list != null)
        {
            for (int i = 0; i < list.Count; i++)
            {
                JSONObject j = list[i];
                if (j["id"].str == UserConfig.USER_ID.ToString())
                {
                    continue;
                }
                GameObject go = Instantiate(contactPrefab, contactContainer);
                go.SetActive(true);
                if (!string.IsNullOrEmpty(j["avatar"].str) && !File.Exists(UserConfig.avatarPath + j["id"].str + ".png"))
                {
                    avatars.Add(j["avatar"].str);
                }
                go.GetComponent<ContactUnit>().Initialize(j);
                contacts.Add(go.GetComponent<ContactUnit>());
                Garbage.Instance.AddTrash("contacts", go.GetComponent<IClear>());         
            }
            if (avatars.Count > 0)
            {
                PELVIREX.ServerManager.Download(avatars, "http://social.example/files/contacts/", UserConfig.avatarPath, (b) =>
                {
                    contacts.ForEach((o) =>
                    {
                        o.LoadAvatar();
                    });
                });
            }
            else
            {
                contacts.ForEach((o) =>
                {
                    o.LoadAvatar();
                });
            }
        }
    }

    /// <summary>
    /// Third step: pending shares become rows with accept and decline actions, and a transport
    /// success then starts LoadSharedStepTwo. These items are not added to tempSpace.
    /// </summary>
    void LoadShared()
    {
		sharedInWWWnoaccepted = PELVIREX.ServerManager.SendField ("id", UserConfig.USER_ID.ToString(), "http://cloud.example/api/get?method=GetSharedWithMeNoAccepted", false, (bool success, object data) =>
        {
            if (success)
            {
                ServerAnswer answer = new ServerAnswer(data.ToString());
                if (answer.code == 100 && answer.data.IsArray)
                {
                    foreach (JSONObject jo in answer.data.list)
                    {
                        ServerResource sr = new ServerResource(jo);
                        cloudObjects.Add(new InstObject(() =>
                        {

                            GameObject go = Instantiate(resourceToShareAccept, cloudContainer);
                            cloudContainerList.Add(go);
                            go.GetComponent<UniversalYesNo>().Initialize(jo["name"].str, jo["size"].str, () =>
                            {
                                PopUpYesNo.Create("Zaakceptować udostępniamy zasób?", null, () =>
                                {

                                    // Accept is refused when current used space plus the item
                                    // would pass the quota: 900 used plus 200 against 1000 gives
                                    // 1100 and is refused. tempSpace is not consulted here.
                                    if (freeSpace + float.Parse(sr.size) > maxSpace)
                                    {
                                        Information.Create("Uwaga!", "Brak wolnego miejsca w chmurze.", null, Information.InfoType.Info);

                                        return;
                                    }
                                    WWWForm form = new WWWForm();
                                    form.AddField("resourceID", jo["id"].str);
                                    form.AddField("userID", UserConfig.USER_ID);
									// Accept and decline both rebuild the view only on success; a
									// failed reply leaves the list as it is.
									ServerManager.SendForm(form, "http://cloud.example/api/get?method=AcceptShared",false, (success1, data1) =>
                                    {
                                        if (success1)
                                        {
                                            View_Resources.Instance.Clear();
                                            View_Resources.Instance.EnableLocal();
                                        }

                                    },"cloud");
                                });

                            }, () =>
                            {
                                PopUpYesNo.Create("Odczucić udostępniamy zasób?", null, () =>
                                {
                                    WWWForm form = new WWWForm();
                                    form.AddField("resourceID", jo["id"].str);
                                    form.AddField("userID", UserConfig.USER_ID);
									ServerManager.SendForm(form, "http://cloud.example/api/get?method=DeclineShared",false, (success1, data1) =>
                                    {
                                        if (success1)
                                        {
                                            View_Resources.Instance.Clear();
                                            View_Resources.Instance.EnableLocal();
                                        }

                                    },"cloud");
                                });
                            }, null);
                            GetSpriteFromResource(sr, go.GetComponent<UniversalResource>());
                            AddResourceWithGameObjectToList(int.Parse(sr.type), go);
                            Garbage.Instance.AddTrash("localResources", go.GetComponent<IClear>());
                            return go;
                        }));
                    }
                }

                LoadSharedStepTwo();

            }
            else
            {
                Information.Create("Uwaga", "Nie udało się pobrać zasobów.", null, Information.InfoType.Info);
            }
            // LoadBar.Stop runs for both transport outcomes.
            LoadBar.Stop();

        },"cloud");
    }
    /// <summary>
    /// Last step: accepted shares add to tempSpace after the own items, so each is compared against
    /// a total that already includes every own item. The full cloudObjects list then goes to the
    /// cloud InstancesCtrl.
    /// </summary>
    public void LoadSharedStepTwo()
    {
		sharedInWWWaccepted = PELVIREX.ServerManager.SendField ("id", UserConfig.USER_ID.ToString(), "http://cloud.example/api/get?method=GetSharedWithMe", false, (bool success, object data) =>
        {
            if (success)
            {
                ServerAnswer answer = new ServerAnswer(data.ToString());
                if (answer.code == 100 && answer.data.IsArray)
                {
                    foreach (JSONObject jo in answer.data.list)
                    {
                        ServerResource sr = new ServerResource(jo);
                        tempSpace += float.Parse(jo["size"].str);
                        float spaceAtItem = tempSpace;
                        cloudObjects.Add(new InstObject(() =>
                        {

                            GameObject go = Instantiate(resPrefab, cloudContainer);
                            cloudContainerList.Add(go);
                            string name = jo["name"].str;
                            if (spaceAtItem > maxSpace)
                            {
                                name += " (niedostępne)";
                                sr.overSpace = true;
                            }
                            go.GetComponent<UniversalResource>().Init(name, jo["size"].str, () =>
                            {

                                // Download is refused for over-quota rows and, after confirmation,
                                // starts only when the item lists at least one file.
                                EnumChoice ecDownload = new EnumChoice("Pobierz", () =>
                                {

                                    if (sr.overSpace)
                                    {
                                        ServerStatistics.Instance.AddStatistic("no_cloud_space", string.Empty);
                                        Information.Create("Uwaga!", "Element przekracza wielkość dostępnego miejsca na chmurze. Usuń niepotrzebne rzeczy lub zwiększ rozmiar chmury.", null, Information.InfoType.Info);
                                        return;
                                    }

                                    PopUpYesNo.Create("Czy napewno chcesz pobrać element z serwera?", null, () =>
                                    {

                                        if (sr.files.Count > 0)
                                        {
                                            View_Resources.Instance.DownloadResourceFromServer(sr, (b) =>
                                            {
                                                if (b)
                                                {
                                                    Information.Create("Sukces", "Dodano nowy element.", null, Information.InfoType.Info);
                                                    View_Resources.Instance.Clear();
                                                    View_Resources.Instance.EnableLocal();
                                                }
                                            });
                                        }
                                    });
                                });
                                // Sharing onward stores the id and opens the contact panel with
                                // its share button.
                                EnumChoice ecShare = new EnumChoice("Udostępnij dalej", () =>
                                {
                                    if (sr.overSpace)
                                    {
                                        Information.Create("Uwaga!", "Element przekracza wielkość dostępnego miejsca na chmurze. Usuń niepotrzebne rzeczy lub zwiększ rozmiar chmury.", null, Information.InfoType.Info);
                                        return;
                                    }
                                    resourceToShare = sr.id;
                                    EnableFriends(true);

                                });
                                // Delete here sends DeclineShared, removing the share from this
                                // user's list, while ChoiceCloud sends DeleteResource for the
                                // user's own items.
                                EnumChoice ecDelete = new EnumChoice("Usuń", () =>
                                {

                                    PopUpYesNo.Create("Czy napewno chcesz usunąć element z listy?", null, () =>
                                    {

                                        WWWForm WWWformDelete = new WWWForm();
                                        WWWformDelete.AddField("userID", UserConfig.USER_ID);
                                        WWWformDelete.AddField("resourceID", sr.id);
                                        ServerManager.SendForm(WWWformDelete, "http://cloud.example/api/get?method=DeclineShared", false, (success1, data1) =>
                                        {
                                            if (success1)
                                            {
                                                Information.Create("Sukces", "Usunięto element.", null, Information.InfoType.Info);
                                                View_Resources.Instance.Clear();
                                                View_Resources.Instance.EnableLocal();

                                            }
                                        },"cloud");
                                    });
                                });
                                List<EnumChoice> enumList = new List<EnumChoice> { ecDownload, ecShare, ecDelete };

								// The three choices appear in a list whose rows come from
								// ListeElementFromEnumChoice.
								ListController.Create("Wybierz akcję", ListeElementFromEnumChoice(enumList), null, false, true, null, false,6f);


                            }, null);
                            GetSpriteFromResource(sr, go.GetComponent<UniversalResource>());
                            AddResourceWithGameObjectToList(int.Parse(sr.type), go);
                            Garbage.Instance.AddTrash("localResources", go.GetComponent<IClear>());
                            return go;
                        }));
                    }
                    // The cloud list is initialised only when this reply is code 100 with an
                    // array; otherwise the queued own and pending rows are not handed over.
                    cloudContainer.parent.GetComponent<InstancesCtrl>().Init(cloudObjects, 1, cloudContainer.GetComponent<LayoutGroup>());
                }
            }
            else
            {
                Information.Create("Uwaga", "Nie udało się pobrać zasobów.", null, Information.InfoType.Info);
            }
            // The corner loader shown in Enable is turned off here after success or failure.
            StaticElements.Instance.cornerLoader.SetActive(false);
        },"cloud");
    }

    /// <summary>
    /// Counts bytes as ASCII, one per character, so "abc" gives 3.
    /// </summary>
    float GetSizeOfString(string s)
    {
        return System.Text.Encoding.ASCII.GetByteCount(s);
    }

    /// <summary>
    /// Sets a row's icon by resource type: fixed sprites for types 1, 2 and 3, a fetched thumbnail
    /// for type 4, and the logo sprite for any other type.
    /// </summary>
    public static void GetSpriteFromResource(ServerResource sr, UniversalResource destination)
    {
        switch (sr.type)
        {
            case "2":
                {
                    destination.img.sprite = StaticElements.Instance.strukturaSprite;
                    break;
                }
            case "1":
                {
                    destination.img.sprite = StaticElements.Instance.tablicaSprite;
                    break;
                }

            case "3":
                {
                    destination.img.sprite = StaticElements.Instance.taskSprite;
                    break;
                }
            case "4":
                {
                    string url = string.Empty;

                    // There is no break, so when several files have type 3 the last one wins.
                    foreach (ResourceFile rf in sr.files)
                    {
                        if (rf.type == 3)
                        {
                            url = rf.url;
                        }
                    }
                    if (!string.IsNullOrEmpty(url))
                    {
                        // The fetch uses serverURL plus the file url; destination is rechecked in
                        // the callback, and a failed or empty fetch falls back to the logo sprite.
                        ServerManager.GetTextureFromServer(UserConfig.serverURL + url, (b, t) =>
                        {
                            if (destination != null)
                            {
                                if (b)
                                {
                                    if (t != null)
                                    {
                                        destination.externalImage = true;
                                        destination.img.sprite = t.ToSprite();
                                    }
                                    else
                                    {
                                        destination.img.sprite = StaticElements.Instance.cyrorixLogo;
                                    }
                                }
                                else
                                {
                                    destination.img.sprite = StaticElements.Instance.cyrorixLogo;
                                }
                            }
                        },null,"cloud");
                    }
                    else
                    {
                        destination.img.sprite = StaticElements.Instance.cyrorixLogo;
                    }

                    break;
                }
            default:
                {
                    destination.img.sprite = StaticElements.Instance.cyrorixLogo;
                    break;
                }
        }

        // Every branch ends by enabling img.
        destination.img.enabled = true;
    }



    /// <summary>
    /// Action list for one of the user's own cloud items: download, share onward, or delete from
    /// the server. Download and share are refused when the row's factory marked the item over
    /// quota; a successful download or delete rebuilds the view.
    /// </summary>
    void ChoiceCloud(ServerResource resource)
    {
        EnumChoice ecDownload = new EnumChoice("Pobierz", () =>
        {


            if (resource.overSpace)
            {

                Information.Create("Uwaga!", "Element przekracza wielkość dostępnego miejsca na chmurze. Usuń niepotrzebne rzeczy lub zwiększ rozmiar chmury.", null, Information.InfoType.Info);
                return;
            }
            // This download starts without a confirmation prompt.
            View_Resources.Instance.DownloadResourceFromServer(resource, (b) =>
            {
                if (b)
                {
                    Information.Create("Sukces", "Dodano nowy element.", null, Information.InfoType.Info);
                    View_Resources.Instance.Clear();
                    View_Resources.Instance.EnableLocal();
                }
            });
        });
		EnumChoice ecShare = new EnumChoice("Udostępnij", () =>
		{
			if (resource.overSpace)
			{
				Information.Create("Uwaga!", "Element przekracza wielkość dostępnego miejsca na chmurze. Usuń niepotrzebne rzeczy lub zwiększ rozmiar chmury.", null, Information.InfoType.Info);
				return;
			}
			resourceToShare = resource.id;
			EnableFriends(true);

		});
        EnumChoice ecDelete = new EnumChoice("Usuń", () =>
        {

            PopUpYesNo.Create("Czy napewno chcesz usunąć element z serwera?",null,()=> {

                WWWForm WWWformDelete = new WWWForm();
                WWWformDelete.AddField("userID", UserConfig.USER_ID);
                WWWformDelete.AddField("resourceID", resource.id);
                // DeleteResource removes the item from the server; the view is rebuilt only on
                // success.
                ServerManager.SendForm(WWWformDelete, "http://cloud.example/api/get?method=DeleteResource", false, (success, data) =>
                {
                    if (success)
                    {
                        Information.Create("Sukces", "Usunięto element.", null, Information.InfoType.Info);
                        View_Resources.Instance.Clear();
                        View_Resources.Instance.EnableLocal();

                    }
                },"cloud");
            });
        });
        List<EnumChoice> enumList = new List<EnumChoice> { ecDownload,ecShare, ecDelete };

		ListController.Create("Wybierz akcję", ListeElementFromEnumChoice(enumList), null, false, true, null, false,6f);
    }

    /// <summary>
    /// Turns each choice into a vertical list row from the edit view's prefab; tapping a row runs
    /// the choice's method and then closes the list through the row's listController.
    /// </summary>
    List<object> ListeElementFromEnumChoice(List<EnumChoice> enumList)
    {
        List<object> objs = new List<object>();
        foreach(EnumChoice enumChoice in enumList)
        {
            GameObject newGO = Instantiate(View_EditElement.Instance.listVerticalPrefab);
            ListVerticalTextElement lvte = newGO.GetComponent<ListVerticalTextElement>();
            newGO.GetComponent<ListVerticalTextElement>().Initialize(
                enumChoice.name,
                null,
                (o) =>
                {
                    // Each row's lambda uses its own enumChoice, since foreach gives each
                    // iteration a fresh variable.
                    enumChoice.method();
                    lvte.listController.Disable();
                }, enumChoice);
            objs.Add(newGO);
        }
        return objs;
    }
    #endregion
}
