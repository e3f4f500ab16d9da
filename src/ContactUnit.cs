/*
 * Represents one contact in a list. Initialize reads the id, push identifier and name from JSON,
 * and LoadAvatar reads the avatar file from the local avatar folder. OnClick toggles the contact
 * in Resources_Mine.Instance.activeContacts and shows or hides the checkmark. DeleteContact asks
 * for confirmation, posts a friend deletion for this contact and the current user, and reports the
 * result in a dialog. ReceiveNew tints the entry green, and the next click resets it to white.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PELVIREX;
using PELVIREX.UI.Dialogs;
using UnityEngine;
using UnityEngine.UI;
using PopUpYesNo = PELVIREX.UI.Dialogs.PopUpYesNo;

public class ContactUnit : MonoBehaviour, IClear, IMessangerUnit
{
    private int id;
    private string onesignal;

    public Text title;
    public Image avatar;
    public Image checkmark;

    public JSONObject json;
    public int ID
    {
        get
        {
            return this.id;
        }
    }

  

    bool avatarGenerated;

    /// <summary>
    /// Must run before OnClick, LoadAvatar or DeleteContact, which rely on id, onesignal and json;
    /// int.Parse throws if "id" is not numeric.
    /// </summary>
    public void Initialize(JSONObject j,  bool newMessage = false, bool newContact = false)
    {
        json = j;
        id = int.Parse(j["id"].str);
        onesignal = j["onesignal"].str;
        title.text = j["name"].str;
    }
  
    public void Unmark()
    {
        checkmark.gameObject.SetActive(false);
    }

    public void LoadAvatar()
    {
        if (avatar != null)
        {
            avatar.gameObject.SetActive(true);           
            // The avatar is requested only when the file exists; otherwise the image stays visible
            // with whatever sprite it already has.
            if(File.Exists(UserConfig.avatarPath + json["avatar"].str))
            {
                PELVIREX.IO.AddRequest(UserConfig.avatarPath + json["avatar"].str, (bytes, _o) =>
                {
                    // Checked again because the read finishes later, and the unit may have been
                    // destroyed by then.
                    if (avatar != null)
                    {
                        avatarGenerated = true;
                        // LoadImage resizes the 1x1 texture to the decoded image, and the sprite
                        // covers it fully with a centered pivot.
                        var texture = new Texture2D(1, 1, TextureFormat.RGBA32, false);
                        texture.LoadImage(bytes);

                        avatar.sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height),
                            new Vector2(0.5f, 0.5f));
                    }
                }, null);
            }
        }
        else
        {
            Extensions.Log("NULL OBJECT!!");
        }
    }
    public void OnClick()
    {
        GetComponent<Image>().color = Color.white;
        // Membership is tested with Contains on a newly built ClientShort, so whether an entry
        // matches depends on how ClientShort compares for equality.
        var selected = Resources_Mine.Instance.activeContacts;


        var tempActive = new ClientShort
        {
            id = id,
            onesignal = onesignal,
        };

        if (selected.Contains(tempActive))
        {
            tempActive = new ClientShort
            {
                id = id,
                onesignal = onesignal,
            };
            Resources_Mine.Instance.activeContacts.Remove(tempActive);

            Unmark();
        }
        else
        {
            tempActive = new ClientShort
            {
                id = id,
                onesignal = onesignal,
            };
            Resources_Mine.Instance.activeContacts.Add(tempActive);

            checkmark.gameObject.SetActive(true);
        }
    }

    public void Clear()
    {
        // Only a sprite this unit created itself is cleared.
        if(avatarGenerated)
            avatar.ClearSelf();

        Destroy(gameObject);
    }


    public void DeleteContact()
    {
        PopUpYesNo.Create("Usunąć kontakt?", null, () =>
        {
            WWWForm form = new WWWForm();
            form.AddField("cid1", id);
            form.AddField("cid2", UserConfig.USER_ID);
            ServerManager.SendForm(
                 form,
                 "http://www.messenger-api.example/api/get?method=DeleteFriend",
                 false,
                 DeleteCallback);
        }, 0);
    }

    /// <summary>
    /// A transport failure shows the raw data. Otherwise the response JSON's "Code" decides between
    /// a success dialog and a dialog showing its "Message" field.
    /// </summary>
    private void DeleteCallback(bool success, object data)
    {
        if (success)
        {
            JSONObject j = new JSONObject(data.ToString());
            if (j["Code"].i == 200)
            {
                Information.Create("Sukces", "Usunięto przyjaciela");
            }
            else
            {
                Information.Create("Błąd bazy", j["Message"].str);
            }
        }
        else
        {
            Information.Create("Błąd serwera!", data.ToString());
        }
    }

    public void ReceiveNew()
    {
        GetComponent<Image>().color = Color.green;
    }
}
