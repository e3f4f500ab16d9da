/*
 * Lists the user's conversations from the server as clickable entries, opens one in the chat and
 * marks conversations that have unread messages. Each load first clears the previous entries
 * through the "myConversations" garbage category. Enable resets the tracking lists and then loads.
 * RaiseNewReceived reloads only when a listed conversation has unmarked new messages, and keeps
 * the open chat selected. Disable closes the composer and the chat, then clears everything.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class Sub_Mailer : SubView{
	public MailComposer mailComposer;
	public GameObject resPrefab;
	public Transform container;
	public ChatController chat;
	public Text titleBar;

	List<GameObject> containerList = new List<GameObject>();

	/// <summary>
	/// Holds the ids of entries currently showing the new-message sign; clicking an entry removes
	/// its id.
	/// </summary>
	public List<string> markedNewConversations = new List<string>();
	List<MessangerClient_Prefab> currentConversations = new List<MessangerClient_Prefab>();

	public override void Enable () {
		base.Enable();

		currentConversations.Clear();
		markedNewConversations.Clear();
		GetReceived ();
	}

	public void RaiseNewReceived()
	{
		// Compares each listed conversation against MessangerService.newMessages, so a call where
		// every new conversation is already marked triggers no request.
		bool somethiNew = false;
		foreach (MessangerClient_Prefab mcp in currentConversations)
		{
			if (MessangerService.newMessages.ContainsKey(mcp.data.ToString()) && !markedNewConversations.Contains(mcp.data.ToString()))
			{
				somethiNew = true;
			}
		}
		if (somethiNew)
		{
			string id = string.Empty;
			if (chat.currentAddress != null)
			{
				id = chat.currentAddress["id"].str;
			}
			// The reload does not auto-open the first entry; it reopens the conversation whose id
			// matches the current chat address, or none when no address is set.
			GetReceived(false, id);
		}
	}

	public void GetReceived(bool enableFirst = true, string enableOnuser = "")
    {
        // Removes the entries of the previous load. The corner loader stays visible until the
        // response callback hides it, on success or on failure.
        PELVIREX.Garbage.Instance.ClearCategory("myConversations");
        StaticElements.Instance.cornerLoader.SetActive(true);
        PELVIREX.ServerManager.SendField("id",UserConfig.USER_ID.ToString(), "https://conversations.example/api/get?method=GetMyConversations", false, (success, data) =>
        {
            if(success)
            {
                ServerAnswer answer = new ServerAnswer(data.ToString());
                // Entries are built only for code 100 with an array payload; any other successful
                // answer just hides the loader.
                if(answer.code == 100 && answer.data.IsArray)
                {
                    foreach (JSONObject j in answer.data.list)
                    {
                        // The first conversation opens when enableFirst is true. Otherwise, the
                        // one whose id equals enableOnuser opens; for example, GetReceived(false,
                        // "7") opens only the entry with id "7".
                        if (answer.data.list.IndexOf(j) == 0 && enableFirst != false)
                        {
                            chat.Enable(j);

                            ActualizeTitlebar(j["client"].str);
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(enableOnuser) && enableOnuser == j["id"].str)
                            {
                                chat.Enable(j);

                                ActualizeTitlebar(j["client"].str);
                            }
                        }

                        GameObject go = Instantiate(resPrefab, container);
                        containerList.Add(go);
                        // The label combines client and counter; a client "X" with counter "3"
                        // reads "X [3]".
                        go.GetComponent<MessangerClient_Prefab>().Init(string.Format("{0} [{1}]",j["client"].str,j["counter"].str),
                            () => {

                                // Clicking clears this entry's mark and sign, then opens it in the
                                // chat. Each iteration's j and go are captured separately by the
                                // lambda.
                                if (markedNewConversations.Contains(j["id"].str))
                                {
                                    markedNewConversations.Remove(j["id"].str);
                                }

                                go.GetComponent<MessangerClient_Prefab>().UnSign();
                                chat.Enable(j);

                                ActualizeTitlebar(j["client"].str);

                            }, j["id"].str);

                        // Entries with pending messages get the sign and are recorded as marked,
                        // which RaiseNewReceived later checks.
                        if (MessangerService.newMessages.ContainsKey(j["id"].str))
                        {
                            go.GetComponent<MessangerClient_Prefab>().Sign();
                            markedNewConversations.Add(j["id"].str);
                        }

                        if (!string.IsNullOrEmpty(j["avatar"].str))
                        {
                            go.GetComponent<MessangerClient_Prefab>().LoadAvatar(j["avatar"].str);
                        }

                        currentConversations.Add(go.GetComponent<MessangerClient_Prefab>());
                        
                        // Registering the entry's IClear under "myConversations" lets the next
                        // ClearCategory of that name reach it.
                        PELVIREX.Garbage.Instance.AddTrash("myConversations", go.GetComponent<PELVIREX.IClear>());

                    }
                }

            }
            else
            {
                PELVIREX.UI.Dialogs.Information.Create("Uwaga", "Chmura niedostępna", null, PELVIREX.UI.Dialogs.Information.InfoType.Info);
            }
            StaticElements.Instance.cornerLoader.SetActive(false);
        }, "conversation");
    }
    private void ActualizeTitlebar(string s)
    {
        titleBar.text = "Rozmowa z: "+s;
    }
	public void Clear()
    {
        // The same collection name that GetReceived passes with its request.
        PELVIREX.ServerManager.DisposeCollection("conversation");
        PELVIREX.Garbage.Instance.ClearCategory("myConversations");
        
    }
    public override void Disable()
    {
        // Composer and chat are closed before the list is cleared and the panel hidden.
        mailComposer.Disable();
        chat.Disable();

        Clear();
        base.Disable();
    }
    }
