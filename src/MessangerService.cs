/*
 * Polls a server every ten seconds for messages addressed to the current user and tracks which
 * ones are still unread. Enable loads the saved per-sender read state and starts the Asking loop.
 * Asking compares each returned message id with that state and records unread ones in newMessages.
 * It then tells the mailer, if it is open, or shows newMessageButton. AddState records what has
 * been read, and the read state is saved to disk on every AddState call and reloaded on the next
 * Enable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MessangerService : MonoBehaviour
{
    /// <summary>
    /// Static, so it is shared by every instance. Maps a sender id to the highest message id read
    /// from that sender; both are stored as strings and parsed with int.Parse when compared.
    /// </summary>
    public static Dictionary<string, string> receivedMessages = new Dictionary<string, string>();

    /// <summary>
    /// Maps a sender id to the id of an unread message from that sender. It is filled by Asking and
    /// cleared per sender by AddState.
    /// </summary>
    public static Dictionary<string, string> newMessages = new Dictionary<string, string>();

    public GameObject newMessageButton;

    private static MessangerService instance;

    public static MessangerService Instance
    {
        get
        {
            if (instance == null)
            {
                // FindObjectsOfTypeAll also returns inactive objects, so this works while the
                // service object is disabled. Indexing [0] throws if no instance is loaded.
                instance = Resources.FindObjectsOfTypeAll(typeof(MessangerService))[0] as MessangerService;
            }

            return instance;
        }
    }

    public void Enable()
    {
        // Unread entries from an earlier session are dropped before the read state is reloaded
        // from disk.
        newMessages.Clear();
        LoadReceivedState();
        StartCoroutine("Asking");
    }

    public void NewMessageAction()
    {
        newMessageButton.SetActive(false);

        if (View_LeftMenu.Instance.GetCurrentView() != null)
        {
            View_LeftMenu.Instance.GetCurrentView().Disable();
        }

        View_Resources.Instance.EnableMailerImmidiately();
    }

    public IEnumerator Asking()
    {
        yield return new WaitForSeconds(10f);
        // Called with the same tag that is passed to SendForm below.
        PELVIREX.ServerManager.DisposeCollection("messangerService");

        WWWForm form = new WWWForm();
        UserConfig.USER_ID.Log("UID: ");
        form.AddField("user", UserConfig.USER_ID);
        // Sends the highest read id across all senders (see GetLastID), not a per-sender value.
        form.AddField("last_message", GetLastID());
        PELVIREX.ServerManager.SendForm(form, UserConfig.serverURL + "api/get?method=CheckForNewMessage", false, (bool success, object data) =>
        {
            if (success == true)
            {
                ServerAnswer answer = new ServerAnswer(data.ToString());

                if (answer.data.IsArray == true)
                {
                    bool anyNew = false;

                    foreach (JSONObject message in answer.data.list)
                    {
                        // The user's own messages are skipped.
                        if (int.Parse(message["from_user"].str) != UserConfig.USER_ID)
                        {
                            // With receivedMessages {"5":"40"}, a message from 5 with id 42 is
                            // unread because 40 < 42, while id 38 is ignored. When one sender
                            // appears more than once in the list, later entries overwrite earlier
                            // ones in newMessages.
                            if (receivedMessages.ContainsKey(message["from_user"].str) == true)
                            {
                                if (int.Parse(receivedMessages[message["from_user"].str]) < int.Parse(message["id"].str))
                                {
                                    anyNew = true;

                                    if (newMessages.ContainsKey(message["from_user"].str) == true)
                                    {
                                        newMessages[message["from_user"].str] = message["id"].str;
                                    }
                                    else
                                    {
                                        newMessages.Add(message["from_user"].str, message["id"].str);
                                    }
                                }
                            }
                            else
                            {
                                // A sender with no read state counts as unread, whatever the id.
                                anyNew = true;

                                if (newMessages.ContainsKey(message["from_user"].str) == true)
                                {
                                    newMessages[message["from_user"].str] = message["id"].str;
                                }
                                else
                                {
                                    newMessages.Add(message["from_user"].str, message["id"].str);
                                }
                            }
                        }
                    }

                    // The open mailer is notified in place; otherwise the button is shown so the
                    // user can open it through NewMessageAction.
                    if (anyNew == true)
                    {
                        if (View_Resources.Instance.mailer.IsActive() == true)
                        {
                            "Active".Log();
                            View_Resources.Instance.mailer.GetComponent<Sub_Mailer>().RaiseNewReceived();
                        }
                        else
                        {
                            newMessageButton.SetActive(true);
                        }
                    }
                }
            }

            // The loop restarts from inside the callback on both success and failure, so each
            // round begins ten seconds after the previous reply.
            StartCoroutine("Asking");
        }, "messangerService");
    }

    /// <summary>
    /// Keeps only the highest id per friend. The unseen entry is cleared only when messageID matches it
    /// exactly, and state is saved on every call.
    /// </summary>
    public void AddState(string friend, string messageID)
    {
        if (receivedMessages.ContainsKey(friend) == false)
        {
            receivedMessages.Add(friend, messageID);
        }
        else
        {
            if (int.Parse(messageID) > int.Parse(receivedMessages[friend]))
            {
                receivedMessages[friend] = messageID;
            }
        }

        if (newMessages.ContainsKey(friend) == true)
        {
            if (newMessages[friend] == messageID)
            {
                newMessages.Remove(friend);
            }
        }

        SaveReceivedState();
    }

    public void LoadReceivedState()
    {
        receivedMessages.Clear();
        // Expects a JSON array of {client, value} objects, the format SaveReceivedState writes.
        // Each key is written once, so Add sees no duplicates in a file written by this class.
        JSONObject json = new JSONObject(PELVIREX.IO.ReadFromFile(UserConfig.receivedMessagesPath).ToString(), -2, false, false);

        if (json.IsArray == true)
        {
            foreach (JSONObject entry in json.list)
            {
                receivedMessages.Add(entry["client"].str, entry["value"].str);
            }
        }
    }

    public int GetLastID()
    {
        // Sorts the values in descending numeric order and takes the first. For example
        // {"12","40","7"} returns 40, and an empty dictionary returns 0.
        if (receivedMessages.Count > 0)
        {
            List<string> values = new List<string>(receivedMessages.Values);
            values.Sort(delegate (string x, string y)
            {
                return int.Parse(y).CompareTo(int.Parse(x));
            });

            return int.Parse(values[0]);
        }

        return 0;
    }

    public void SaveReceivedState()
    {
        // One {client, value} object is added per dictionary entry, which mirrors what
        // LoadReceivedState reads.
        JSONObject json = new JSONObject();

        foreach (string key in receivedMessages.Keys)
        {
            JSONObject entry = new JSONObject();
            entry.AddField("client", key);
            entry.AddField("value", receivedMessages[key]);
            json.Add(entry);
        }

        PELVIREX.IO.SaveToFile(UserConfig.receivedMessagesPath, json.ToString());
    }
}
