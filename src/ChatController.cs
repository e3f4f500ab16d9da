/*
 * Shows one conversation with a chosen client as a paged list of message units, and sends text or
 * pictogram-sentence replies to it. Enable(JSONObject) must run first: it stores the address and
 * the total message count. The parameterless Enable then requests one page starting at
 * currentCounter and builds lazy factories from which ChatUnitExpendable instances are made.
 * ShowNext, ShowBack and Reload only move the counter and call Enable again, while Send posts a
 * message and reloads on success. Clear and Disable release the units and the "chat" garbage and
 * request collections, and Disable also drops the address so later reloads and sends do nothing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using PELVIREX;
using System;
using System.Linq;
using System.IO;

public class ChatController : SubView
{
    public GameObject prefab;
    public ScrollRect sRect;
    public Transform container;

    public MailComposer composer;

    public JSONObject currentAddress;

    public Text messagesRange;
    public InputField fastResponseIF;


    /// <summary>
    /// Pictogram IDs picked for the next message; the picker callback replaces the list, and Send
    /// empties it once their names are appended to the content.
    /// </summary>
    private List<int> currentSentence = new List<int>();


    /// <summary>
    /// Index of the first message on the current page; it moves in steps of messagesAtOnce and is
    /// reset to 0 whenever a client is opened.
    /// </summary>
    private int currentCounter = 0;
    /// <summary>
    /// Total message count for the client, parsed from its "counter" field; the paging methods
    /// never move currentCounter to or past it.
    /// </summary>
    private int clientCounter;
    public int messagesAtOnce = 10;


    public void Enable(JSONObject client)
    {
        currentCounter = 0;
        currentAddress = client;
        // int.Parse throws if "counter" is not numeric; the address has already been replaced by
        // then, but no page is loaded.
        clientCounter = int.Parse(client["counter"].str);

        Enable();
    }
    public void Reload()
    {
        if (currentAddress != null)
            Enable();
    }

    /// <summary>
    /// Pages forward only when another page starts before the total: with clientCounter 25 and 10
    /// per page the counter goes 0, 10, 20 and then stops, because 30 is not below 25.
    /// </summary>
    public void ShowNext()
    {
        if (currentCounter + messagesAtOnce < clientCounter)
        {
            currentCounter += messagesAtOnce;
            Enable();
        }
    }
    /// <summary>
    /// Pages back only while the new start stays at or above 0, so from 20 it goes to 10 and then
    /// 0, never below.
    /// </summary>
    public void ShowBack()
    {
        if (currentCounter - messagesAtOnce >= 0)
        {
            currentCounter -= messagesAtOnce;
            Enable();
        }
    }


    /// <summary>
    /// Empty input is ignored here; pictogram messages go through SendPecsSentence instead.
    /// </summary>
    public void SendText()
    {
        if (!string.IsNullOrEmpty(fastResponseIF.text))
        {
            Send(null);
        }
    }
    /// <summary>
    /// Opens the picker with a fresh empty sentence limited to 10 pictograms. The selection
    /// callback copies the chosen IDs into currentSentence, and the texture returned on accept is
    /// sent as an attached image together with the current input text.
    /// </summary>
    public void SendPecsSentence()
    {
        currentSentence = new List<int>();
        List<PickerCategory> pickers = new List<PickerCategory>
        {
            new PickerCategory(Data.pictograms.Values.ToList(), "Piktogramy", ColorsController.Instance.picotgramColor)
        };
        View_PickElements.Instance.Enable(pickers, currentSentence, (o) =>
        {
            if(o is List<int> list)
            {
                // Copied into a new list so later changes to the picker's list do not alter the
                // sentence being sent.
                currentSentence = new List<int>(list);
            }
        }, true, false, false, "Wybierz wyrażenie (max. 10 piktogramów)", true, true, true, 10);

        View_PickElements.Instance.ReturnTextureOnAccept((t) =>
        {
            if(t!=null)
                Send(t.ToSprite());
        });        
    }


    /// <summary>
    /// Builds the content from the input text, then a blank line and the space-prefixed names of
    /// any picked pictograms, and posts it with the sender, one recipient and an optional JPG of
    /// the sprite. For example, text "Hi" with two pictograms gives "Hi", two newlines, then "
    /// name1 name2". Returns without clearing the input when no conversation is open.
    /// </summary>
    void Send(Sprite sprite)
    {
        if (currentAddress == null)
            return;
        WWWForm form = new WWWForm();
        form.AddField("title", string.Empty);

        string content = fastResponseIF.text;
        if (currentSentence.Count > 0)
        {
            content += "\n\n";
            foreach (var pictoID in currentSentence)
            {
                content += " " + Data.pictograms[pictoID].GetName();
            }
        }
        // Cleared before the request so the same pictograms are not appended to the next message,
        // even if this one fails.
        currentSentence.Clear();

        form.AddField("content", content);
        form.AddField("from_user", UserConfig.USER_ID);
        form.AddField("to_user[]",int.Parse(currentAddress["id"].str));
        // Captured locally so the callback pushes to the address this message went to, even if
        // Disable nulls currentAddress or another client is opened before the response arrives.
        JSONObject address = currentAddress;

        if (sprite != null)
        {
            form.AddBinaryData("file", sprite.texture.EncodeToJPG());
        }

        ServerManager.SendForm(form, "https://cloud-host.example/wim/api/get?method=AddMessage", false, (success, data) =>
        {
            if (success)
            {
               Extensions.Log(data.ToString());
                ServerAnswer answer = new ServerAnswer(data.ToString());
                // Only code 200 reloads the page and pushes to the recipient's "onesignal" value;
                // code -1 shows a warning dialog, and any other code is ignored.
                if(answer.code == 200)
                {
                    Reload();
                    SendPush(address["onesignal"].str);

                }else if (answer.code == -1)
                {
                    PELVIREX.UI.Dialogs.Information.Create("Uwaga", "Brak wolnego miejsca w chmurze. Zwolnij zasoby.");
                }
            }
        },"cloud");

        // Cleared as soon as the request is queued, since its text is already copied into the
        // form.
        fastResponseIF.text = string.Empty;
    }
    /// <summary>
    /// Builds one notification text per available language, keyed by that language's "langCode"
    /// string and made of its "newMsgFrom" text plus the user's "name" setting. It then sends the
    /// texts to the single given recipient, with the sender ID as extra data.
    /// </summary>
    void SendPush(string toUser)
    {
        Dictionary<string, string> langMsgs = new Dictionary<string, string>();
        foreach (var lang in PELVIREX.Lang.GetAvailableLanguages())
        { 
            Extensions.Log(PELVIREX.Lang.Get("langCode",  Lang.CaseType.original, lang), "Adding: ");
            // When languages share a code, only the first one's text is kept, because
            // Dictionary.Add would throw on a repeated key.
            if (!langMsgs.ContainsKey(PELVIREX.Lang.Get("langCode", PELVIREX.Lang.CaseType.original, lang)))
                langMsgs.Add(PELVIREX.Lang.Get("langCode", PELVIREX.Lang.CaseType.original, lang), string.Format("{0} {1}", PELVIREX.Lang.Get("newMsgFrom", Lang.CaseType.original, lang), PELVIREX.Settings.GetInputFieldObj("name").GetValue()));
        }
            
        OneSignalManager.SendNotification(langMsgs,
            Config_CYRORIX.NotifyType.Message, new List<string> { toUser },
            new Dictionary<string, object> { { "from", UserConfig.USER_ID } },
            null, OneSignalManager.Picture.Logo, OneSignalManager.Picture.Logo,
            OneSignalManager.Picture.NotSet, OneSignalManager.Sound.NotSet, "00FF00FF");
    }

    /// <summary>
    /// Bez warunków - natywne powiadomienie OneSignal.
    /// </summary>
    /// <param name="notification"></param>
    public void NotificationOpened(OSNotification notification)
    {
        // When the mailer is already open, this only fetches received messages for the sender ID
        // taken from the notification's "from" data.
        if(View_Resources.Instance.mailer.IsActive())
        {
            View_Resources.Instance.mailer.GetComponent<Sub_Mailer>().GetReceived(false, notification.payload.additionalData["from"].ToString());
        }
        else
        {
            // Otherwise the outer step returns true without acting while login is still loading.
            // Once loading ends it shows the wait bar, disables the current view, and opens
            // resources and the mailer. It then schedules an inner step that returns true until
            // the mailer is active, after which it fetches the sender's messages and stops the
            // bar.
            CommonManager.Coroutine(() =>
            {
                if (View_Login.loading)
                    return true;

                string pleaseWait = "pleaseWait".LangGet();
                LoadBar.Run(pleaseWait);
                View_LeftMenu.Instance.GetCurrentView().Disable();

                View_Resources.Instance.Enable();
                View_Resources.Instance.EnableMailer();

                CommonManager.Coroutine(() =>
                {
                    if (!View_Resources.Instance.mailer.IsActive())
                        return true;

                    View_Resources.Instance.mailer.GetComponent<Sub_Mailer>().GetReceived(false, notification.payload.additionalData["from"].ToString());
                    LoadBar.Stop(pleaseWait);
                    return false;
                });
                return false;
            });
        }
    }
    /// <summary>
    /// Po otrzymaniu natywnego powiadomienia.
    /// </summary>
    /// <param name="notification"></param>
    public void NotificationReceived(OSNotification notification)
    {
        // Shows only the sender ID from the payload's "from" field; the message list is not
        // refreshed here.
        PELVIREX.UI.Dialogs.Toast.Create($"Nowa wiadomość od: {notification.payload.additionalData["from"].ToString()}");        
    }

    /// <summary>
    /// Clamps the page end to the total for the range label, so a page starting at 20 of 25 reads
    /// "20-25". It then clears the previous units and requests messagesAtOnce messages starting at
    /// currentCounter. The corner loader stays on until the callback runs, whether it succeeds or
    /// fails.
    /// </summary>
    public override void Enable()
    {
        List<InstancesCtrl.InstObject> objects = new List<InstancesCtrl.InstObject>();

        int to = currentCounter + messagesAtOnce;
        if(currentCounter + messagesAtOnce> clientCounter)
        {
            to = clientCounter;
        }
        messagesRange.text = currentCounter.ToString() + "-" + to.ToString();

        Clear();
        base.Enable();

        WWWForm form = new WWWForm();
        form.AddField("from", UserConfig.USER_ID);
        form.AddField("to", currentAddress["id"].str);
        form.AddField("range", messagesAtOnce);
        form.AddField("counter", currentCounter);

        StaticElements.Instance.cornerLoader.SetActive(true);

        ServerManager.SendForm(form, "https://cloud-host.example/wim/api/get?method=GetMessagesFromConversation", false, (success, data) =>
        {
            if (success)
            {
                ServerAnswer answer = new ServerAnswer(data.ToString());
                // Only code 100 with an array payload builds units; any other answer leaves the
                // list empty but still hides the loader.
                if (answer.code == 100 && answer.data.IsArray)
                {
                    // The list is walked in reverse, so its first element is added last and ends
                    // up at the end of the container.
                    foreach (var j in Enumerable.Reverse(answer.data.list))
                    {
                        // Each entry becomes a factory. The prefab is instantiated, parsed into a
                        // MessageServer and registered under the "chat" garbage category only when
                        // InstancesCtrl calls the factory.
                        objects.Add(new InstancesCtrl.InstObject(() =>
                        {
                            GameObject ob = Instantiate(prefab);
                            MessageServer msg = JsonUtility.FromJson<MessageServer>(j.ToString());
                            msg.InitializeResources(j["resources"]);

                            Garbage.Instance.AddTrash("chat", msg);

                            ob.GetComponent<ChatUnitExpendable>().Init(msg, () =>
                            {
                                // Response on a unit opens the composer for whatever address is
                                // current when it is clicked.
                                composer.EnableWrite(currentAddress);
                            },sRect);
                           
                            return ob;
                        }));
                    }
                    container.parent.GetComponent<InstancesCtrl>().Init(objects, 1f, container.GetComponent<LayoutGroup>());

                    if(answer.data.list.Count>0)
                    {
                        // Element 0 of the unreversed list is recorded in MessangerService as this
                        // client's state.
                        var last = answer.data.list[0];

                        MessangerService.Instance.AddState(currentAddress["id"].str, last["id"].str);
                    }

                    // In a deferred step, scrolls to the bottom (normalized position 0) and forces
                    // a layout rebuild of the container.
                    CommonManager.Coroutine(() =>
                    {

                        sRect.verticalNormalizedPosition = 0f;
                        LayoutRebuilder.ForceRebuildLayoutImmediate(container.GetComponent<RectTransform>());

                    }, 1);
                }

            }
            else
            {
                PELVIREX.UI.Dialogs.Information.Create("Uwaga", "Chmura niedostępna");
            }

            // Hidden in every branch, including a failed request.
            StaticElements.Instance.cornerLoader.SetActive(false);
        }, "chat");
    }
    public void OpenComposer()
    {
        composer.EnableWrite(currentAddress);
    }

    /// <summary>
    /// Destroys the units through InstancesCtrl, releases both chat garbage categories and disposes
    /// the "chat" request collection that Enable's requests are registered under.
    /// </summary>
    public void Clear()
    {
        container.parent.GetComponent<PELVIREX.InstancesCtrl>().Clear();

        PELVIREX.Garbage.Instance.ClearCategory("chatResources");
        PELVIREX.Garbage.Instance.ClearCategory("chat");
        ServerManager.DisposeCollection("chat");
    }
    /// <summary>
    /// With the address null, Reload and Send do nothing until Enable(JSONObject) runs again.
    /// </summary>
    public override void Disable()
    {
        currentAddress = null;

        Clear();
    }
}

/// <summary>
/// One message bubble: Init fills its text, styling and optional sentence image, and Clear releases
/// the image request collection and the object.
/// </summary>
public class ChatUnitExpendable : MonoBehaviour, IClear
{
    public Text titleUI;
    public Text contentUI;

    VoidMethod onClick;
    MessageServer message;

    public GameObject resourcePrefab;
    public GameObject resourcesGrid;
    public GameObject deleteButton;

    public Transform container;
    public Transform mainPanel;

    public Image sentenceImage;
    public Color receivedColor;

    private float maxPercentageWidth = 0.95f;


    /// <summary>
    /// The delete button is shown only for messages whose from_user_id equals the current user;
    /// other messages get receivedColor and left alignment. Title and content are set only when
    /// non-empty, and the content text is hidden only when both are empty.
    /// </summary>
    public void Init(MessageServer message, VoidMethod clickMethod = null, ScrollRect sRectParent = null)
    {
        deleteButton.SetActive(int.Parse(message.from_user_id) == UserConfig.USER_ID);

        if (string.IsNullOrEmpty(message.title) && string.IsNullOrEmpty(message.content))
        {
            contentUI.enabled = false;
        }
        else
        {
            if (!string.IsNullOrEmpty(message.title))
            {
                titleUI.text = message.title;

            }
            if (!string.IsNullOrEmpty(message.content))
            {
                contentUI.text = message.content;

            }
        }

        sentenceImage.transform.parent.GetComponent<ScrollRectNested>().parentScrollRect = sRectParent;
        onClick = clickMethod;
        this.message = message;

        if(int.Parse(message.from_user_id) != UserConfig.USER_ID)
        {
            mainPanel.GetComponent<Image>().color = receivedColor;
            GetComponent<VerticalLayoutGroup>().childAlignment = TextAnchor.MiddleLeft;
        }


        // The sentence file path is appended to serverURL, with ".dat" added when it has no
        // extension, so "a/b" is fetched as serverURL + "a/b.dat". The request goes into a "msg" +
        // id collection, which Delete and Clear also use.
        if (!string.IsNullOrEmpty(message.sentenceFile))
        {

            string url = UserConfig.serverURL + message.sentenceFile;
            FileInfo fileInfo = new FileInfo(message.sentenceFile);

            if (string.IsNullOrEmpty(fileInfo.Extension))
                url += ".dat";

            ServerManager.GetTextureFromServer(url, (b, t) =>
            {
                if (b && t != null)
                {
                    sentenceImage.sprite = t.ToSprite();
                }
            }, collectionName: "msg" + message.id.ToString());
        }
        else
        {
            // Without a sentence file the whole image area is hidden.
            sentenceImage.transform.parent.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Limits the bubble to 95% of the parent width, or to the image width plus 20 when the image
    /// is narrower: a 1000-wide parent and a 400-wide image give 420. If the panel is still wider
    /// than the parent, it is reset to 95%. After one second the image area is rebuilt.
    /// </summary>
    IEnumerator Rebuild()
    {
        if (sentenceImage != null)
        {
            float width;
            var viewport = transform.parent.GetComponent<RectTransform>().rect;
            width = viewport.width * maxPercentageWidth;
            if (width > sentenceImage.sprite.texture.width)
                width = sentenceImage.sprite.texture.width + 20f;
            mainPanel.GetComponent<LayoutElement>().preferredWidth = width;
        }

        if (mainPanel.transform.GetComponent<RectTransform>().sizeDelta.x > transform.parent.GetComponent<RectTransform>().rect.width)
        {
            mainPanel.GetComponent<LayoutElement>().preferredWidth = transform.parent.GetComponent<RectTransform>().rect.width * maxPercentageWidth;

        }
        yield return new WaitForSeconds(1f);
        LayoutRebuilder.ForceRebuildLayoutImmediate(sentenceImage.transform.parent.GetComponent<RectTransform>());
    }

    public void Read()
    {
        // Title and content are read as one string with no separator.
        SpeakerController.Read(titleUI.text + contentUI.text, true);
    }
    public void Response()
    {
        if (onClick != null)
            onClick();
    }


    /// <summary>
    /// Asks the server to delete this message. On code 200 it refreshes the mailer's received list
    /// with an empty sender string and reloads the open chat.
    /// </summary>
    public void Delete()
    {
        ServerManager.SendField("id", message.id.ToString(), "https://www.messenger-api.example/api/get?method=ForceDeleteMessage", false, (success, data) =>
        {
            if (success)
            {
                ServerAnswer answer = new ServerAnswer(data.ToString());
                if (answer.code == 200)
                {
                    View_Resources.Instance.mailer.GetComponent<Sub_Mailer>().GetReceived(false, string.Empty);
                    View_Resources.Instance.mailer.GetComponent<Sub_Mailer>().chat.Reload();
                }
            }
        }, "msg" + message.id.ToString());
    }
    public void OnClick()
    {
        SpeakerController.Read(contentUI.text, true);
    }

    /// <summary>
    /// Disposes this message's image request collection before destroying the object.
    /// </summary>
    public void Clear()
    {
        ServerManager.DisposeCollection("msg" + message.id.ToString());
        sentenceImage.ClearSelf();
        Destroy(gameObject);
    }
}
