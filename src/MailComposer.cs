/*
 * Runs a mail composer panel that switches between a write mode, with editable fields and pickers,
 * and a read mode that shows a received message. Recipients come from a preset client or message
 * or from a server contact list, and resources from a server resource list. Both are kept as
 * string IDs and shown as removable chips registered under the mailComposer garbage category.
 * Accept validates and posts everything as a form. Disable resets the shared lists, clears the
 * chips and disposes the cloud requests, so each session ends through Disable.
 */
using System.Collections.Generic;
using System.Linq;
using PELVIREX;
using PELVIREX.UI.Dialogs;
using UnityEngine;
using UnityEngine.UI;

public class MailComposer : SubView
{
    public Text title, content;
    public InputField titleIF, contentIF;

    public Button sendButton, responseButton;
    public Image sentenceImage;

    /// <summary>
    /// Recipient user IDs as strings. Accept parses each one with int.Parse, so every entry must be
    /// numeric.
    /// </summary>
    public List<string> contacts;
    /// <summary>
    /// Resource IDs as strings, also parsed with int.Parse in Accept. AddResource skips IDs that
    /// are already present.
    /// </summary>
    public List<string> resources = new List<string>();
    /// <summary>
    /// The sentence sent with the mail. EditSentence replaces it with the picker's result, and
    /// Accept appends each pictogram's name to the body.
    /// </summary>
    public List<int> sentenceList = new List<int>();
    /// <summary>
    /// Passed to the picker as its starting selection. It holds a copy of the accepted list rather
    /// than the list itself.
    /// </summary>
    private List<int> currentSentence = new List<int>();

    public Button plus_client, plus_resource, edit_sentence;

    public GameObject universalPrefab;
    public GameObject resourcePrefab;

    public Transform resourcesContainter, clientsContainer;

    /// <summary>
    /// The message being read, kept so that Response can open a reply addressed to its sender.
    /// </summary>
    private MessageServer currrentMessage;

    /// <summary>
    /// Resets the parts both modes share: the sentence image is hidden and both pickers are made
    /// interactive again, which EnableRead then turns back off.
    /// </summary>
    public override void Enable()
    {
        base.Enable();
        sentenceImage.enabled = false;
        plus_client.interactable = true;
        plus_resource.interactable = true;
    }
    public void EnableWrite()
    {
        // The cast selects the JSONObject overload, because a bare null would also match the
        // MessageServer overload and the call would be ambiguous.
        EnableWrite((JSONObject)null);
    }
    /// <summary>
    /// Clears currentSentence so the picker starts empty, then shows the editing controls and hides
    /// the read-only labels and the reply button.
    /// </summary>
    public void EnableWrite(JSONObject client)
    {
        currentSentence.Clear();
        Enable();
        List<GameObject> gos = new List<GameObject>();

        gos.Add(titleIF.gameObject);
        gos.Add(contentIF.gameObject);
        gos.Add(sendButton.gameObject);
        gos.Add(plus_client.gameObject);
        gos.Add(plus_resource.gameObject);
        gos.Add(edit_sentence.gameObject);

        gos.Activate();
        gos = new List<GameObject>();

        gos.Add(title.gameObject);
        gos.Add(content.gameObject);
        gos.Add(responseButton.gameObject);

        gos.DeActivate();
        if (client != null)
        {
            GameObject ub = Instantiate(universalPrefab, clientsContainer);
            Garbage.Instance.AddTrash("mailComposer", ub.GetComponent<IClear>());
            // The ID is added before the chip's remove callback can run. Removing the chip clears
            // it through IClear and drops the ID from contacts.
            contacts.Add(client["id"].str);
            ub.GetComponent<UniversalBreak>().Init(client["client"].str, delegate
            {
                ub.GetComponent<IClear>().Clear();
                contacts.Remove(client["id"].str);
            });
        }
    }
    /// <summary>
    /// Write mode addressed to a message's sender. Response calls it with the message just read, so
    /// the reply goes to from_user_id.
    /// </summary>
    public void EnableWrite(MessageServer message = null)
    {
        Enable();
        currrentMessage = message;
        List<GameObject> gos = new List<GameObject>();

        gos.Add(titleIF.gameObject);
        gos.Add(contentIF.gameObject);
        gos.Add(sendButton.gameObject);
        gos.Add(plus_client.gameObject);
        gos.Add(plus_resource.gameObject);
        gos.Add(edit_sentence.gameObject);

        gos.Activate();
        gos = new List<GameObject>();

        gos.Add(title.gameObject);
        gos.Add(content.gameObject);
        gos.Add(responseButton.gameObject);

        gos.DeActivate();
        if (message != null)
        {
            GameObject ub = Instantiate(universalPrefab, clientsContainer);
            Garbage.Instance.AddTrash("mailComposer", ub.GetComponent<IClear>());
            contacts.Add(message.from_user_id);
            ub.GetComponent<UniversalBreak>().Init(message.from_user, delegate
            {
                ub.GetComponent<IClear>().Clear();
                contacts.Remove(message.from_user_id);
            });
        }
    }
    /// <summary>
    /// Read mode hides the editing fields and the send button, shows the read-only title, content
    /// and reply button, and makes both pickers non-interactive. The sender chip gets an empty
    /// remove callback.
    /// </summary>
    public void EnableRead(MessageServer message)
    {
            Enable();
            currrentMessage = message;
            List<GameObject> gos = new List<GameObject>();

            gos.Add(titleIF.gameObject);
            gos.Add(contentIF.gameObject);
            gos.Add(sendButton.gameObject);

            gos.DeActivate();
            gos = new List<GameObject>();

            gos.Add(title.gameObject);
            gos.Add(content.gameObject);
            gos.Add(responseButton.gameObject);

            gos.Activate();

            // An empty title or content gets a fixed placeholder text instead of an empty label.
            if (message.title.IsNullOrEmpty())
                title.text = "<brak tytułu>";
            else
                title.text = "<b>Tytuł: </b>" + message.title;
            if (message.content.IsNullOrEmpty())
                content.text = "<brak treści>";
            else
                content.text = message.content;
            plus_client.interactable = false;
            plus_resource.interactable = false;
            // The sender chip is registered for clearing, but its ID is not added to contacts.
            GameObject ub = Instantiate(universalPrefab, clientsContainer);
            Garbage.Instance.AddTrash("mailComposer", ub.GetComponent<IClear>());
            ub.GetComponent<UniversalBreak>().Init("Od: " + message.from_user, delegate
            {

            });

    }

    /// <summary>
    /// Fetches the user's contacts from the server and shows them in a list dialog. Picking one
    /// adds a chip and its ID unless the ID is already present, then closes the dialog.
    /// </summary>
    public void AddContact()
    {
        ServerManager.SendField("cid", UserConfig.USER_ID.ToString(), "http://app.example/api/get?method=GetMyFriends", false, delegate (bool success, object data)
        {
            if (success)
            {
                JSONObject o = new JSONObject(data.ToString());
                if (o.GetField("Data").IsArray)
                {
                    // Each entry needs name and id fields. The entry's JSON is also passed to its
                    // row as the row's data.
                    List<JSONObject> toMessageJ = o.GetField("Data").list;
                    List<object> toMessageE = new List<object>();
                    foreach (JSONObject j in toMessageJ)
                    {
                        GameObject go = Instantiate(View_EditElement.Instance.listVerticalPrefab);
                        go.GetComponent<ListVerticalTextElement>().Initialize(j["name"].str, null,
                                                                              delegate (object x)
                                                                              {
                                                                                  string contactID = j["id"].str;
                                                                                  if (!contacts.Contains(contactID))
                                                                                  {
                                                                                      GameObject ub = Instantiate(universalPrefab, clientsContainer);
                                                                                      Garbage.Instance.AddTrash("mailComposer", ub.GetComponent<IClear>());
                                                                                      ub.GetComponent<UniversalBreak>().Init(j["name"].str,
                                                                                                                             delegate
                                                                                      {
                                                                                          // Unlike the preset chips, this remove callback
                                                                                          // destroys the chip object directly instead of going
                                                                                          // through IClear.
                                                                                          contacts.Remove(contactID);
                                                                                          Destroy(ub);
                                                                                      });
                                                                                      contacts.Add(contactID);
                                                                                  }
                                                                                  // The row passes itself to this callback, and
                                                                                  // closing the dialog depends on the row's
                                                                                  // listController having been set.
                                                                                  ListVerticalTextElement li = x as ListVerticalTextElement;
                                                                                  li.listController.Clear();
                                                                              }, j);
                        toMessageE.Add(go);
                    }
                    PELVIREX.UI.ListController.Create("Kontakty", toMessageE);
                }
                else Extensions.Log("N-Array");
            }
            else Extensions.Log("N-Success");
        }, "cloud");
    }

    /// <summary>
    /// Chooses a thumbnail from the resource's type code: types 1 to 3 use fixed sprites, type 4
    /// loads a server texture, and any other code gets the fallback logo.
    /// </summary>
    private void GetSpriteFromResource(ServerResource sr, UniversalResource destination)
    {
        switch (sr.type)
        {
            case "2":
                destination.img.sprite = StaticElements.Instance.strukturaSprite;
                return;
            case "1":
                destination.img.sprite = StaticElements.Instance.tablicaSprite;
                return;
            case "3":
                destination.img.sprite = StaticElements.Instance.taskSprite;
                return;
            case "4":
                string path = string.Empty;
                Extensions.Log(sr.files.Count, "Files: ");
                // The last file whose type is 3 wins. If none matches, the path stays empty and
                // the logo is used without any request.
                foreach (var file in sr.files)
                    if (file.type == 3)
                        path = file.url;
                if(!string.IsNullOrEmpty(path))
                    ServerManager.GetTextureFromServer(UserConfig.serverURL + path,
                       delegate(bool b, Texture2D t)
                       {
                          if (b)
                          {
                             if (t != null)
                             {
                                destination.externalImage = true;
                                destination.img.sprite=t.ToSprite();                                      
                             }
                             else
                             {                              
                                   Extensions.Log("Null texture");
                                   destination.img.sprite = StaticElements.Instance.cyrorixLogo;                              
                             }
                          }
                          else
                          {
                             destination.img.sprite = StaticElements.Instance.cyrorixLogo;
                             Extensions.Log("Null answer");
                          }
                       }, null, "cloud");
                else
                {
                   destination.img.sprite = StaticElements.Instance.cyrorixLogo;
                   Extensions.Log("Null path logo");
                }
                return;
        }
        destination.img.sprite = StaticElements.Instance.cyrorixLogo;
    }

    /// <summary>
    /// Opens the pictogram picker seeded with currentSentence and capped at 10 items. On accept
    /// both lists are updated, and a separately returned texture becomes the sentence image.
    /// </summary>
    public void EditSentence()
    {
        List<PickerCategory> cat = new List<PickerCategory>();
        cat.Add(new PickerCategory(Data.pictograms.Values.ToList(), "Piktogramy", ColorsController.Instance.picotgramColor));

        View_PickElements.Instance.Enable(cat, currentSentence, delegate (object o)
        {
            List<int> added = o as List<int>;
            if (added != null)
            {
                // currentSentence gets a copy, while sentenceList keeps the picker's list object
                // itself.
                currentSentence = new List<int>(added);
                sentenceList = added;
            }
        }, true, false, false, "Wybierz wyrażenie (max. 10 piktogramów)", true, true, false, 10);
        View_PickElements.Instance.ReturnTextureOnAccept(delegate (Texture2D t)
        {
            // The previous image is cleared and hidden first. A null texture therefore leaves no
            // image, and Accept then sends no file.
            sentenceImage.ClearSelf();
            sentenceImage.enabled = false;
            if (t != null)
            {
                sentenceImage.enabled = true;
                sentenceImage.sprite = t.ToSprite();
                // Keeps the texture's shape: for example, a 400x100 texture gives an aspect ratio
                // of 4.
                float aspect = (float)t.width / t.height;
                sentenceImage.GetComponent<AspectRatioFitter>().aspectRatio = aspect;                
            }

        });
    }
    /// <summary>
    /// Disable empties contacts and the chips, then write mode re-adds the stored message's sender
    /// as the only recipient.
    /// </summary>
    public void Response()
    {
        Disable();
        EnableWrite(currrentMessage);
    }
    /// <summary>
    /// Sending needs at least one contact and at least one of content, title or sentence. For
    /// example, a sentence with IDs 5 and 9 gives a body of the content, two newlines, then a space
    /// before each of the two pictogram names.
    /// </summary>
    public void Accept()
    {
        if (contacts.Count == 0)
        {
            PELVIREX.UI.Dialogs.Information.Create("Uwaga", "Wybierz przynajmniej jeden kontakt", null, Information.InfoType.Info);
            return;
        }
        if (string.IsNullOrEmpty(contentIF.text) && string.IsNullOrEmpty(titleIF.text) && sentenceList.Count == 0)
        {
            PELVIREX.UI.Dialogs.Information.Create("Uwaga", "Wiadomość jest pusta.", null, Information.InfoType.Info);
            return;
        }
        string body = contentIF.text;
        if( sentenceList.Count > 0)
        {
            body += "\n\n";
            foreach(int i in sentenceList)
            {
                body += " "+Data.pictograms[i].GetName();
            }
        }
        WWWForm form = new WWWForm();
        form.AddField("title", titleIF.text);
        form.AddField("content", body);
        form.AddField("from_user", UserConfig.USER_ID);
        foreach (string s in contacts)
        {
            // int.Parse throws on a non-numeric ID, which ends Accept before the request is sent.
            form.AddField("to_user[]", int.Parse(s));
        }
        foreach (string s in resources)
        {
            form.AddField("resources[]", int.Parse(s));
        }
        // The image is encoded as JPG and attached only when a sentence image exists.
        if(sentenceImage.sprite!=null)
            form.AddBinaryData("file", sentenceImage.sprite.texture.EncodeToJPG());
        // The composer closes whether the send succeeds or fails; only success reloads the mailer
        // chat.
        ServerManager.SendForm(form, "https://storage.example/api/get?method=AddMessage", false, delegate (bool success, object data)
        {
            if (success)
            {
                View_Resources.Instance.mailer.GetComponent<Sub_Mailer>().chat.Reload();
            }
            else Extensions.Log("Server-Error");
            Disable();
        }, "cloud");   
    }
    public void Decline()
    {
        Disable();
    }

    /// <summary>
    /// Follows the same pattern as AddContact for cloud resources, but the answer must carry code
    /// 100 and an array. Each pick adds a resource chip with a thumbnail based on its type.
    /// </summary>
    public void AddResource()
    {
        ServerManager.SendField("id", UserConfig.USER_ID.ToString(), "http://storage.example/api/get?method=GetMyResources", false, delegate (bool success, object data)
        {
            if (success)
            {
                ServerAnswer answer = new ServerAnswer(data.ToString());
                if (answer.code == 100 && answer.data.IsArray)
                {
                    List<object> ressourcesToMessage = new List<object>();
                    foreach (JSONObject j in answer.data.list)
                    {
                        ServerResource sr = new ServerResource(j);
                        GameObject go = Instantiate(View_EditElement.Instance.listVerticalPrefab);
                        go.GetComponent<ListVerticalTextElement>().Initialize(sr.name, null,
                                                                              delegate (object x)
                                 {
                                     string resourceID = j["id"].str;
                                     if (!resources.Contains(resourceID))
                                     {
                                         GameObject rgo = Instantiate(resourcePrefab, resourcesContainter);
                                         Garbage.Instance.AddTrash("mailComposer", rgo.GetComponent<IClear>());
                                         rgo.GetComponent<UniversalResource>().Init(sr.name, sr.size,
                                                                                    delegate
                                                                                    {
                                                                                        resources.Remove(resourceID);
                                                                                        Destroy(rgo);
                                                                                    });
                                         // The thumbnail is set after Init. For type 4 it
                                         // completes later, when the download returns.
                                         GetSpriteFromResource(sr, rgo.GetComponent<UniversalResource>());

                                         resources.Add(resourceID);
                                     }

                                     ListVerticalTextElement li = x as ListVerticalTextElement;
                                     li.listController.Clear();

                                 }, j);
                        ressourcesToMessage.Add(go);
                    }
                    PELVIREX.UI.ListController.Create("Zasoby w chmurze", ressourcesToMessage);
                }
            }
            else Extensions.Log("Error");
        }, "cloud");
    }

    /// <summary>
    /// Resets everything a session builds up. Clearing the garbage category removes every chip
    /// created under mailComposer, and the cloud collection used by every server call here is
    /// disposed.
    /// </summary>
    public override void Disable()
    {
        base.Disable();
        sentenceList.Clear();
        sentenceImage.ClearSelf();
        ServerManager.DisposeCollection("cloud");
        Garbage.Instance.ClearCategory("mailComposer");
        resources.Clear();
        contacts.Clear();
    }
}
