/*
 * Sets up on-disk storage, loads saved user data and registers settings when the component starts,
 * then offers static load and save routines for each data file. Start fills the static path
 * fields, creates missing folders and empty files, and only then reads favourites and statistics.
 * The static loaders and savers depend on those paths and on Data.pictograms, so they assume Start
 * has already run. Each data file holds JSON built with JSONObject and is rewritten whole on every
 * save. It also retints tagged UI images from a layout set and holds small model classes for these
 * files.
 */
using System.Collections.Generic;
using System.IO;
using PELVIREX;
using Ionic.Zlib;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class UserConfig : MonoBehaviour
{
    public ApplicationLayoutSet standardSet;
    public ApplicationLayoutSet alternativeSet;


    public static string USER_FRIEND_KEY;

    public static string USER_LOGIN;
    public static string USER_NAME;

    public static string serverURL = "https://server.example/wim/";
    public static string serverURLwww = "www.server.example";

    /// <summary>
    /// Defaults to 1 until something else assigns it.
    /// </summary>
    public static int USER_ID = 1;

    #region DATA DIRECTORIES

    /// <summary>
    /// All path fields stay null until Start fills them, so any static load or save called before
    /// Start runs has no file to work on.
    /// </summary>
    private static string suggestionsPath;
    private static string visiblesPath;
    private static string statisticsPath;
    private static string favouritesPath;

    public static string chatsContactsPath;
    public static string chatsGroupsPath;
    public static string contactsPath;
    public static string groupsPath;
    public static string passportPath;

    public static string commandsViewsPath;
    public static string taskTemplatesPath;

    public static string receivedMessagesPath;

    public static string avatarPath;

    //Data readed from files
    public static Dictionary<int, List<PictogramStatistic>> statistics = new Dictionary<int, List<PictogramStatistic>>();

    #endregion

    #region PARAMETERS STUFF
    /// <summary>
    /// Relative path, so it is always joined to Application.persistentDataPath before use.
    /// </summary>
    private static string paramsPath = "/CONFIG/parameters.cfg";

    /// <summary>
    /// Each inner list is one favourite, an ordered run of pictogram ids, matching the nested
    /// arrays in the favourites file.
    /// </summary>
    public static List<List<int>> favourites = new List<List<int>>();

    public static List<Parameter> parameters = new List<Parameter>();

    public static List<Pictogram> pictograms = new List<Pictogram>();

    /// <summary>
    /// int.MaxValue is the marker for no last pictogram, which is what IsLastSet tests.
    /// </summary>
    public static int lastPictogram = int.MaxValue;
    #endregion

    /// <summary>
    /// Set in Start, so it is null until this component has started.
    /// </summary>
    public static UserConfig _self;

    void Start()
    {
        #region COOL INIT STUFF
        QualitySettings.vSyncCount = 0;
        Application.targetFrameRate = 30;
        _self = this;
        // statistics is static, so entries from an earlier start are dropped before LoadStatistics
        // fills it again.
        statistics.Clear();
        #endregion

        #region CHECK DIRECTORIES
        // Directory.CreateDirectory builds every missing parent, so this call already creates
        // Messanger and Chats, and the next two checks find them present.
        CheckDirectory(Application.persistentDataPath + "/Messanger/Chats/Groups");
        CheckDirectory(Application.persistentDataPath + "/Messanger/Chats/Contacts");
        CheckDirectory(Application.persistentDataPath + "/Messanger/Chats");
        CheckDirectory(Application.persistentDataPath + "/Passport");
        CheckDirectory(Application.persistentDataPath + "/Statistics");

        chatsContactsPath = Application.persistentDataPath + "/Messanger/Chats/Contacts";
        chatsGroupsPath = Application.persistentDataPath + "/Messanger/Chats/Groups";
        avatarPath = Application.persistentDataPath + "/Messanger/Contacts/";
        contactsPath = Application.persistentDataPath + "/Messanger/Contacts.cyrorix";
        groupsPath = Application.persistentDataPath + "/Messanger/Groups.cyrorix";
        passportPath = Application.persistentDataPath + "/Passport/passport.cyrorix";
        commandsViewsPath = Application.persistentDataPath + "/Commands/views";
        taskTemplatesPath = Application.persistentDataPath + "/Tasks/templates";

        visiblesPath = Application.persistentDataPath + "/CONFIG/visibles.cfg";
        favouritesPath = Application.persistentDataPath + "/CONFIG/favourites.cfg";
        suggestionsPath = Application.persistentDataPath + "/CONFIG/suggestions.cfg";
        statisticsPath = Application.persistentDataPath + "/Statistics/statistics.cfg";
        receivedMessagesPath = Application.persistentDataPath + "/receivedMessages.cfg";
        // These folders must exist before the CheckFile calls below, because File.Create does not
        // create parent folders. For example, taskTemplatesPath sits inside Tasks and
        // commandsViewsPath inside Commands.
        CheckDirectory(Application.persistentDataPath + "/Tasks");
        CheckDirectory(Application.persistentDataPath + "/CONFIG");
        CheckDirectory(Application.persistentDataPath + "/Commands");
        CheckDirectory(Application.persistentDataPath + "/Versions");
        // Every data file is created empty if it is missing, so the StreamReader-based loaders
        // never meet a missing file.
        CheckFile(suggestionsPath);
        CheckFile(statisticsPath);
        CheckFile(visiblesPath);
        CheckFile(favouritesPath);
        CheckFile(receivedMessagesPath);
        CheckFile(taskTemplatesPath);
        CheckFile(commandsViewsPath);
        CheckFile(contactsPath);
        CheckFile(groupsPath);
        CheckFile(passportPath);
        CheckDirectory(avatarPath);
        CheckDirectory(chatsContactsPath);
        CheckDirectory(chatsGroupsPath);
        #endregion

        // Runs after CheckFile, so the favourites file exists.
        LoadFavourites();
        // LoadStatistics likewise depends on the statistics file having been created above.
        LoadStatistics();

        Data.customData.AddViewCategory("Tablice informacyjne");
        Data.customData.AddViewCategory("Kontrakty");
        Data.customData.AddViewCategory("Panel boczny");

        #region SETTINGS INIT
        Settings.AddFloatObj(new FloatObj("switch_speed", 0.5f, 5f, 1f, "0.0s", "virtualMouse", new string[] { "switchCtrl" }), "control", false, 10);

        Settings.AddVariantsObj(new VariantsObj("reversed_switch", new List<string>() { "no", "yes" }, 0, "virtualMouse", new string[] { "switchCtrl" }), "control", false, 15);

        Settings.AddVariantsObj(new VariantsObj("switch_type", new List<string>() { "button", "face", "marker", "joystick" }, 0, "virtualMouse", new string[] { "switchCtrl" }), "control", false, 2);

        Settings.AddVariantsObj(new VariantsObj("switch_color", new List<string>() { "red", "green", "white" }, 0, "virtualMouse", new string[] { "switchCtrl" }), "control", false, 11);

        Settings.AddVariantsObj(new VariantsObj("switch_width", new List<string>() { "narrow", "normal", "broad" }, 1, "virtualMouse", new string[] { "switchCtrl" }), "control", true, 12);

        Settings.AddVariantsObj(new VariantsObj("switch_head_direction", new List<string>() { "yes", "no" }, 0, new SettingObj.ExpectedParent("switch_type", new string[] { "face", "marker" })), "control", false, 15);

        Settings.AddVariantsObj(new VariantsObj("show_hints", new List<string>() { "no", "yes" }, 1), "viewSettings", false, 15);

        Settings.AddVariantsObj(new VariantsObj("pictogram_display", new List<string>() { "text_bottom", "text_top", "no_text" }, 0), "viewSettings", false, 15);

        // The listeners are registered before the SwitchSet call at the end of Start, which
        // applies the current virtualMouse value once without waiting for a change.
        Settings.AddChangedEventListener(SwitchSet, "virtualMouse");
        Settings.AddChangedEventListener(SwitchTypeSet, "switch_type");

        Settings.AddVariantsObj(new VariantsObj("add_catalogs_to_sentence", new List<string>() { "no", "yes" }, 0), "viewSettings", false, 15);

        Settings.AddVariantsObj(new VariantsObj("block_multiadding", new List<string>() { "no", "yes" }, 1), "viewSettings", false, 15);

        Settings.AddVariantsObj(new VariantsObj("cClick", new List<string>() { "no", "yes" }, 0), "voiceSettings", false, 15);
        #endregion

        SwitchSet();
    }

    /// <summary>
    /// Only variant index 2 of virtualMouse goes on to SwitchTypeSet; index 0 and every other index
    /// do nothing here.
    /// </summary>
    private void SwitchSet()
    {
        switch (Settings.GetVariantsObj("virtualMouse").current)
        {
            case 0:
                break;
            case 2:
                SwitchTypeSet();
                break;
        }
    }

    private void SwitchTypeSet()
    {
        switch (Settings.GetVariantsObj("switch_type").current)
        {
            case 0: break;
            case 1: break;
            case 2: break;
            case 3: break;
        }
    }

    /// <summary>
    /// Resources.FindObjectsOfTypeAll also returns inactive and non-scene Images, so hidden parts
    /// of the UI are restyled too. Images with no sprite or no sprite texture are skipped. Each
    /// remaining image is matched by its tag to one of the four layout slots and gets that slot's
    /// sprite and color. Setting overrideSprite leaves the image's own sprite in place, and a null
    /// slot sprite falls back to it.
    /// </summary>
    public static void ChangeApplicationLayout(ApplicationLayoutSet layout)
    {
        Image[] images = Resources.FindObjectsOfTypeAll(typeof(Image)) as Image[];

        foreach (Image image in images)
        {

            if (image.sprite != null && image.sprite.texture != null)
            {
                if (image.tag == "_backgroundGradient")
                {
                    image.overrideSprite = layout.backroundGradient.s;
                    image.color = layout.backroundGradient.c;
                }
                if (image.tag == "_backgroundYellow")
                {
                    image.overrideSprite = layout.backgroundYellow.s;
                    image.color = layout.backgroundYellow.c;
                }
                if (image.tag == "_btnBlue")
                {
                    image.overrideSprite = layout.btnBlue.s;
                    image.color = layout.btnBlue.c;
                }
                if (image.tag == "_btnYellow")
                {
                    image.overrideSprite = layout.btnYellow.s;
                    image.color = layout.btnYellow.c;
                }
            }
        }
    }

    public void DownloadActualization()
    {
    }

    public void ShowStatisticsForPictograms()
    {
        "aac_stats!!".Log();
        // The left menu is sent home before the statistics view is enabled.
        View_LeftMenu.Instance.GoHome();
        View_Statistics.Instance.Enable();
    }

    #region OBSOLETE MOZE PRZYDALOBY SIE COS Z TEGO
    public void LoadAudioScene()
    {
        // The console listener is removed before scene index 1 of the build settings replaces the
        // current scene.
        ConsoleManager.RemoveFromListener();
        SceneManager.LoadScene(1);
    }
    #endregion

    #region SAVING TO/LOADING FROM DISC

    public static bool IsLastSet()
    {
        return lastPictogram != int.MaxValue;
    }

    #region VISIBLES

    /// <summary>
    /// Only hidden pictograms are written, as a flat JSON array of their ids; LoadVisibles reads
    /// that list back.
    /// </summary>
    public static void SaveVisibles()
    {
        JSONObject file = new JSONObject();
        foreach (Pictogram pictogram in Data.pictograms.Values)
        {
            if (!pictogram.visible)
            {
                file.Add(pictogram.id);
            }
        }

        File.WriteAllText(visiblesPath, file.ToString());
    }

    /// <summary>
    /// Returns the key with the longest use list. The strict comparison keeps the first key met on
    /// a tie: with 5 and 9 both at 3 uses, whichever the dictionary enumerates first wins. Returns
    /// 0 when statistics is empty or every list is empty.
    /// </summary>
    public static int GetMostWantedPictogram()
    {
        int ID = 0;
        int amount = 0;
        foreach (int key in statistics.Keys)
        {
            if (amount < statistics[key].Count)
            {
                ID = key;
                amount = statistics[key].Count;
            }
        }

        return ID;
    }

    /// <summary>
    /// Source codes of a use, as View_Statistics reads them: 1 phrase building, 2 boards, 3 games.
    /// </summary>
    public static class StatisticType
    {
        public const int fromPictograms = 2;
    }

    /// <summary>
    /// Records one use of the pictogram and saves at once, so the count survives a restart.
    /// </summary>
    public static void AddStatistic(int pictogramID, int source)
    {
        // A pictogram's first use creates its list.
        if (!statistics.ContainsKey(pictogramID))
            statistics.Add(pictogramID, new List<PictogramStatistic>());
        statistics[pictogramID].Add(new PictogramStatistic(System.DateTime.Now, source));
        // The whole dictionary is serialized on each call, so the cost of one use grows with all
        // uses recorded so far.
        SaveStatistics();
    }

    /// <summary>
    /// Reads the file SaveStatistics writes: [{ID, Array:[{T: "yyyy-MM-dd HH:mm:ss", S: source}]}].
    /// </summary>
    public static void LoadStatistics()
    {
        using (TextReader tr = new StreamReader(statisticsPath))
        {
            JSONObject file = new JSONObject(tr.ReadToEnd());
            // An empty file created by CheckFile ends up here and leaves statistics as it is.
            if (file.list == null) return;

            foreach (JSONObject element in file.list)
            {
                List<PictogramStatistic> uses = new List<PictogramStatistic>();
                // A timestamp not in the exact yyyy-MM-dd HH:mm:ss form makes ParseExact throw.
                foreach (JSONObject use in element["Array"].list)
                    uses.Add(new PictogramStatistic(System.DateTime.ParseExact(use["T"].str, "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), (int)use["S"].f));
                // Assigning through the indexer replaces any list already held for that id, so
                // when an id repeats in the file, its last entry wins.
                statistics[(int)element["ID"].f] = uses;
            }
        }
    }

    /// <summary>
    /// Timestamps are written with the invariant culture in the same format LoadStatistics parses,
    /// so the two stay in step.
    /// </summary>
    public static void SaveStatistics()
    {
        JSONObject file = new JSONObject();
        foreach (int key in statistics.Keys)
        {
            JSONObject element = new JSONObject();
            element.AddField("ID", key);
            JSONObject array = new JSONObject();
            foreach (PictogramStatistic use in statistics[key])
            {
                JSONObject data = new JSONObject();
                data.AddField("T", use.time.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture));
                data.AddField("S", use.source);
                array.Add(data);
            }
            element.AddField("Array", array);
            file.Add(element);
        }

        File.WriteAllText(statisticsPath, file.ToString());
    }

    /// <summary>
    /// Only hides pictograms. Ids absent from Data.pictograms are ignored, and pictograms not in
    /// the file keep their current visibility rather than being set visible.
    /// </summary>
    public static void LoadVisibles()
    {
        using (TextReader tr = new StreamReader(visiblesPath))
        {
            JSONObject file = new JSONObject(tr.ReadToEnd());
            if (file.list == null) return;

            foreach (JSONObject element in file.list)
            {
                if (Data.pictograms.ContainsKey((int)element.f))
                {
                    Data.pictograms[(int)element.f].visible = false;
                }
            }
        }
    }

    #endregion

    #region COMMUNICATION TABLES & TASKS

    /// <summary>
    /// Missing or empty file text gives an empty list. Each view's commands are filtered so that
    /// only entries whose pictogramID is still in Data.pictograms remain.
    /// </summary>
    public static List<CommandView> GetCommunicationTables()
    {
        List<CommandView> result = new List<CommandView>();

        string data = IO.ReadFromFile(commandsViewsPath);
        if (!string.IsNullOrEmpty(data))
        {
            JSONObject views = new JSONObject(data);

            if (views.list != null)
            {
                foreach (JSONObject viewData in views.list)
                {
                    CommandView commandView = new CommandView(viewData);
                    commandView.commands = ClearCommandPictogramsList(commandView.commands);
                    result.Add(commandView);
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Same reading as GetCommunicationTables, but the tasks are returned without filtering.
    /// </summary>
    public static List<Task> GetTaskTemplates()
    {
        List<Task> result = new List<Task>();

        string data = IO.ReadFromFile(taskTemplatesPath);
        if (!string.IsNullOrEmpty(data))
        {
            JSONObject views = new JSONObject(data);

            if (views.list != null)
            {
                foreach (JSONObject viewData in views.list)
                {
                    Task task = new Task(viewData);
                    result.Add(task);
                }
            }
        }

        return result;
    }

    public static void SaveCommunicationTables(List<CommandView> views)
    {
        // Changes are marked before the file is overwritten.
        Config_CYRORIX.MarkChanges();
        IO.SaveToFile(commandsViewsPath, views.GetJSON().ToString());
    }

    /// <summary>
    /// Builds a new list in the original order, leaving out entries whose pictogram id is not in
    /// Data.pictograms; the input list is not changed.
    /// </summary>
    private static List<CommandPictogram> ClearCommandPictogramsList(List<CommandPictogram> list)
    {
        List<CommandPictogram> result = new List<CommandPictogram>();

        foreach (CommandPictogram element in list)
        {
            if (Data.pictograms.ContainsKey(element.pictogramID))
            {
                result.Add(element);
            }
        }


        return result;
    }

    #endregion

    #region STARE STRUKTURY
    public static void GetStructures()
    {
    }
    #endregion

    #region SUGGESTIONS
    /// <summary>
    /// Writes [{ID, Array:[{ID, VAL}]}] and only for pictograms with at least one suggestion, so a
    /// pictogram whose suggestions are empty drops out of the file.
    /// </summary>
    public static void SaveSuggestions()
    {
        JSONObject file = new JSONObject();
        foreach (Pictogram pictogram in Data.pictograms.Values)
        {
            if (pictogram.Suggestions.Count > 0)
            {
                JSONObject element = new JSONObject();
                element.AddField("ID", pictogram.id);
                JSONObject array = new JSONObject();
                foreach (int suggestedID in pictogram.Suggestions.Keys)
                {
                    JSONObject data = new JSONObject();
                    data.AddField("ID", suggestedID);
                    data.AddField("VAL", pictogram.Suggestions[suggestedID]);
                    array.Add(data);
                }
                element.AddField("Array", array);
                file.Add(element);
            }
        }

        File.WriteAllText(suggestionsPath, file.ToString());
    }

    public static void CheckFile(string file)
    {
        if (!File.Exists(file))
        {
            // The using block disposes the returned stream at once, so the new empty file is not
            // held open when a loader opens it.
            using (File.Create(file))
            {
            }
        }
    }

    /// <summary>
    /// Merges into the suggestions already in memory instead of replacing them. An existing value
    /// of 4 and a file value of 3 give 7, so loading twice doubles the counts. Source ids missing
    /// from Data.pictograms are skipped.
    /// </summary>
    public static void LoadSuggestions()
    {
        using (TextReader tr = new StreamReader(suggestionsPath))
        {
            JSONObject file = new JSONObject(tr.ReadToEnd());
            if (file.list == null) return;

            foreach (JSONObject element in file.list)
            {
                if (Data.pictograms.ContainsKey((int)element["ID"].f))
                {
                    foreach (JSONObject entry in element["Array"].list)
                    {

                        int suggestedID = (int)entry["ID"].f;
                        if (Data.pictograms[(int)element["ID"].f].Suggestions.ContainsKey(suggestedID))
                        {
                            Data.pictograms[(int)element["ID"].f].Suggestions[suggestedID] += (int)entry["VAL"].f;
                        }
                        else
                        {
                            Data.pictograms[(int)element["ID"].f].Suggestions.Add((int)entry["ID"].f, (int)entry["VAL"].f);
                        }
                    }
                }
            }
        }
    }
    #endregion

    #region FAVOURITES
    /// <summary>
    /// Writes [[{ID}, ...], ...], one inner array per favourite, in list order.
    /// </summary>
    public static void SaveFavourites()
    {
        JSONObject file = new JSONObject();
        foreach (List<int> favourite in favourites)
        {
            JSONObject element = new JSONObject();
            foreach (int pictogram in favourite)
            {
                JSONObject pictogramEl = new JSONObject();
                pictogramEl.AddField("ID", pictogram);
                element.Add(pictogramEl);
            }
            file.Add(element);
        }

        File.WriteAllText(favouritesPath, file.ToString());
    }

    /// <summary>
    /// Scans every favourite and keeps the index of the last one whose content matches, so at most
    /// one entry is removed. The file is saved even when nothing matched.
    /// </summary>
    public static void RemoveFromFavourites(List<int> element)
    {
        int index = -1;
        foreach (List<int> fav in favourites)
        {
            if (fav.GetContent() == element.GetContent())
            {
                index = favourites.IndexOf(fav);
            }
        }

        if (index != -1)
            favourites.RemoveAt(index);

        SaveFavourites();
    }

    public static void LoadFavourites()
    {
        // The list is static, so what an earlier start loaded is dropped before reading.
        favourites.Clear();
        using (TextReader tr = new StreamReader(favouritesPath))
        {
            JSONObject file = new JSONObject(tr.ReadToEnd());
            // An unreadable or empty file leaves favourites empty, since the list was cleared
            // above.
            if (file.list == null) return;

            foreach (JSONObject element in file.list)
            {
                // LIST LIST INT
                favourites.Add(new List<int>());
                foreach (JSONObject pictogram in element.list)
                {
                    // Entries without an ID field are skipped.
                    if (pictogram.HasField("ID"))
                        favourites[favourites.Count - 1].Add((int)pictogram["ID"].f);
                }
            }
        }
    }

    #endregion

    #region TO DELETE
    /// <summary>
    /// Each element adds a Parameter with default values; the JSON fields are not read, and new
    /// entries are appended to whatever the list already holds.
    /// </summary>
    public static void LoadParameters()
    {
        if (File.Exists(Application.persistentDataPath + paramsPath))
        {
            string file = File.ReadAllText(Application.persistentDataPath + paramsPath);
            JSONObject json = new JSONObject(file);
            foreach (JSONObject element in json.list)
            {
                parameters.Add(new Parameter());
            }
        }
        else
        {
            parameters = new List<Parameter>();
            File.WriteAllText(Application.persistentDataPath + paramsPath, JsonUtility.ToJson(parameters));
        }
    }

    public static void SaveParameters()
    {
        JSONObject file = new JSONObject();
        foreach (Parameter element in parameters)
        {
        }
        File.WriteAllText(Application.persistentDataPath + paramsPath, file.ToString());
    }
    #endregion

    /// <summary>
    /// Creates the full path, including any missing parent folders; an existing folder is left
    /// alone.
    /// </summary>
    public static void CheckDirectory(string path) { if (!Directory.Exists(path)) Directory.CreateDirectory(path); }

    #endregion
}

#region CONFIG FILES MODELS
public class Parameter
{
    public int displayType;
    public float displayAmount;
}

[System.Serializable]
public class FavouriteElement
{
    public string id;

    public FavouriteElement(string id)
    {
        this.id = id;
    }
}
#endregion

#region STATISTICS FILES MODELS
/// <summary>
/// One use of a pictogram: when it happened and the source code described on StatisticType.
/// </summary>
public class PictogramStatistic
{
    public System.DateTime time;
    public int source;

    public PictogramStatistic(System.DateTime time, int source)
    {
        this.time = time;
        this.source = source;
    }
}
#endregion

#region RESOURCES MODEL
/// <summary>
/// Serialized by Unity; each slot is applied by ChangeApplicationLayout to Images carrying the
/// matching tag.
/// </summary>
[System.Serializable]
public class ApplicationLayoutSet
{
    public CYRORIXLayoutButton backroundGradient;
    public CYRORIXLayoutButton backgroundYellow;
    public CYRORIXLayoutButton btnYellow;
    public CYRORIXLayoutButton btnBlue;
}

[System.Serializable]
public class CYRORIXLayoutButton
{
    public Sprite s;
    /// <summary>
    /// White by default, so a slot with no color set leaves its sprite untinted.
    /// </summary>
    public Color c = Color.white;
}
#endregion
