/*
 * Records usage events in memory, saves them as a JSON array in statistics.cfg under
 * persistentDataPath, and uploads them in batches. Start loads the file and starts SyncedSend,
 * which waits five seconds and calls SendStatistics. Each branch of SendStatistics restarts
 * SyncedSend, the upload branch from its callback, so the cycle repeats. Nothing is sent below
 * minimalAmount entries, and in developmentMode the list is only saved.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using System;
using System.IO;
using PELVIREX.UI.Dialogs;
using PELVIREX;

public class ServerStatistics : MonoBehaviour
{
    public bool developmentMode;

    /// <summary>
    /// Copy of statisticsList.Count, refreshed after each add and at the start of SyncedSend.
    /// </summary>
    public int listSize;

    string statisticsPath = string.Empty;
    
    public List<StatisticsUnit> statisticsList = new List<StatisticsUnit>();

    public int minimalAmount = 10;
    public int maximumAmount = 10000;

    static ServerStatistics instance;
    public static ServerStatistics Instance
    {
        get
        {
            if(instance == null)
            {
                // Also finds inactive objects; with none loaded, the [0] lookup throws.
                instance = Resources.FindObjectsOfTypeAll(typeof(ServerStatistics))[0] as ServerStatistics;
            }

            return instance;
        }
    }
    
    void Start()
    {
        statisticsPath = Application.persistentDataPath + "/statistics.cfg";

        UserConfig.CheckFile(statisticsPath);
        Load();

        StartCoroutine("SyncedSend");
    }

    void Test()
    {
        for (int i = 0; i < 10000; i++)
        {
            AddStatistic("sample_one", "sample_one_message");
        }
        Save();
    }

    public void AddStatistic(string action, string message)
    {
        // Time is the local clock as yyyy-MM-dd HH:mm:ss text.
        statisticsList.Add(new StatisticsUnit { user = UserConfig.USER_ID, action = action, message = message, time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") });

        // The cap drops the oldest tenth: with 10000, the 10001st entry removes 1000, leaving
        // 9001.
        if (statisticsList.Count > maximumAmount)
        {
            statisticsList.RemoveRange(0, maximumAmount / 10);
        }

        listSize = statisticsList.Count;
    }

    /// <summary>
    /// Same as above, but the message is kept as JSON and written nested rather than as a string.
    /// </summary>
    public void AddStatistic(string action, JSONObject message)
    {
        statisticsList.Add(new StatisticsUnit { user = UserConfig.USER_ID, action = action, jsonMessage = message, time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") });

        if(statisticsList.Count > maximumAmount)
        {
            statisticsList.RemoveRange(0, maximumAmount / 10);
        }

        listSize = statisticsList.Count;
    }

    IEnumerator SyncedSend()
    {
        listSize = statisticsList.Count;
        yield return new WaitForSeconds(5);
        SendStatistics();
    }

    void Save()
    {
        // Rewrites the whole file with the full current list.
        File.WriteAllText(statisticsPath, GetJson().ToString());
    }

    void Load()
    {
        // A file that is not a JSON array leaves the list empty.
        statisticsList.Clear();

        string data = File.ReadAllText(statisticsPath);
        JSONObject json = new JSONObject(data);

        if (!json.IsArray)
        {
            return;
        }

        foreach(JSONObject j in json.list)
        {
            StatisticsUnit su = new StatisticsUnit();
            su.action = j["action"].str;
            su.time = j["time"].str;
            // JSON numbers are read as float through f, then truncated to int.
            su.user = (int)j["user"].f;

            // A JSON message (an object, as application_start's, or an array) is restored as JSON;
            // any other value is read through str.
            if(j["message"].IsArray || j["message"].type == JSONObject.Type.OBJECT)
            {
                su.jsonMessage = j["message"];
            }
            else
            {
                su.message = j["message"].str;
            }
            
            statisticsList.Add(su);
        }
    }

    JSONObject GetJson()
    {
        JSONObject _statisticsJson = new JSONObject();

        foreach (StatisticsUnit s in statisticsList)
        {
            _statisticsJson.Add(s.GetJson());
        }

        return _statisticsJson;
    }

    public void SendStatistics()
    {
        // With too few entries, nothing is saved and the method waits for the next cycle.
        if (statisticsList.Count < minimalAmount)
        {
            StartCoroutine("SyncedSend");
            return;
        }

        if(developmentMode)
        {
            Save();
            StartCoroutine("SyncedSend");
            return;
        }
        // Count at send time, since more entries can be added before the callback runs.
        int sent = statisticsList.Count;
        ServerManager.SendField("statistics", GetJson().ToString(), Data.self.serverURL + "/api/get?method=Statistics", false, (success, data) =>
        {
            // The sent entries are removed only on success and the list is saved either way, so a
            // failed upload is retried on a later pass and entries added meanwhile are kept.
            if (success)
            {
                statisticsList.RemoveRange(0, Math.Min(sent, statisticsList.Count));
            }

            Save();
            StartCoroutine("SyncedSend");
            return;
        });
    }
}

/// <summary>
/// One recorded event, keyed by user id, action and a local timestamp.
/// </summary>
public class StatisticsUnit : JSerializable
{
    public int user;
    public string action;
    public string message;
    public string time;
    public JSONObject jsonMessage;

    public JSONObject GetJson()
    {
        JSONObject returnObj = new JSONObject();
        returnObj.AddField("user", user);
        returnObj.AddField("action", action);
        // A JSON message takes precedence over the string one.
        if(jsonMessage == null)
        {
            returnObj.AddField("message", message);
        }
        else
        {
            returnObj.AddField("message", jsonMessage);
        }
        returnObj.AddField("time", time);
        return returnObj;
    }
}
