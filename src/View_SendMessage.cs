/*
 * Composes a message to another client: Accept requests the client list, GetClientsCallback shows
 * it as a list of rows, and clicking a row sends the title and message fields to that client. Each
 * row carries the client's id string as its data, and SendMessage parses it back into an int.
 */
using PELVIREX;
using PELVIREX.UI;
using PELVIREX.UI.Dialogs;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class View_SendMessage : View
{
    private static View_SendMessage instance;
    public static View_SendMessage Instance
    {
        get
        {
            if (instance == null)
            {
                instance = (View_SendMessage)Resources.FindObjectsOfTypeAll(typeof(View_SendMessage))[0];
            }
            return instance;
        }
    }

    public InputField title, message;

    public void Reply()
    {

    }

    public void Accept()
    {
        GetUsers();
    }

    public void Back()
    {
        Disable();
    }

    public void GetUsers()
    {
        // Sends the current user's id; the reply arrives in GetClientsCallback.
        ServerManager.SendField("id", UserConfig.USER_ID.ToString(), "http://www.cloud-service.example/api/get?method=GetAllClients",
                false, GetClientsCallback);
    }

    /// <summary>
    /// The reply JSON is read as a Data list of objects with name and id fields; on failure the
    /// answer text is shown in a dialog and no list opens.
    /// </summary>
    public void GetClientsCallback(bool success, object answer)
    {
        answer.ToString().Log();
        if (!success)
        {
            Information.Create("Błąd", answer.ToString(), null, Information.InfoType.Info);
            return;
        }
        JSONObject users = new JSONObject(answer.ToString());
        List<System.Object> rows = new List<object>();

        foreach (JSONObject item in users.GetField("Data").list)
        {
            GameObject row = Instantiate(View_EditElement.Instance.listVerticalPrefab);
            // SendMessage is the row's click handler, and the id string is stored as the row's
            // data for it to read back.
            row.GetComponent<ListVerticalTextElement>().Initialize(item.GetField("name").str, null, SendMessage, item["id"].str, null, null, null, false);
            rows.Add(row);
        }
        ListController.Create("Klienci", rows, null);
    }

    public void SendMessage(System.Object o)
    {
        // Int32.Parse throws FormatException when the stored id is not a plain integer.
        int to_user = Int32.Parse(o.Convert<ListVerticalTextElement>().data as string);
        to_user.Log("Sending to: ");

        o.Convert<ListVerticalTextElement>().listController.Clear();

        WWWForm form = new WWWForm();
        form.AddField("id", UserConfig.USER_ID);
        form.AddField("to_user", to_user);
        form.AddField("title", title.text);
        form.AddField("content", message.text);
        form.AddField("type", 1);
        ServerManager.SendForm(form, "https://www.cloud-service.example/api/get?method=AddMessage",
                false, delegate (bool success, object data)
                {
                    if (success)
                    {
                        Information.Create("Sukces", "Wiadomość wysłana", null, Information.InfoType.Info);
                    }
                    else
                    {
                        Information.Create("Błąd", data.ToString(), null, Information.InfoType.Info);
                    }
                });



        // The view closes right after posting without waiting; the outcome is reported later by
        // the callback's dialog.
        Disable();
    }
}
