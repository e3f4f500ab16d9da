using PELVIREX;
using PELVIREX.UI.Dialogs;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The user form shown at start while no user name is stored: the user's login is looked up on
/// the server (GetMyInfo, as View_Login's login does) and the user's id, friend key (PlayerPrefs
/// "USER_ID", "USER_FK") and name (hidden settings value "name") are stored; start-up then goes
/// on through View_Login.
/// </summary>
public class UserForm : MonoBehaviour
{
    const string myInfoUrl = "http://www.service.example/api/get?method=GetMyInfo";

    public InputField loginField;
    public GameObject closeButton;

    private static UserForm instance;
    public static UserForm Instance
    {
        get
        {
            if (instance == null) instance = Resources.FindObjectsOfTypeAll(typeof(UserForm))[0] as UserForm;
            return instance;
        }
    }

    /// <summary>
    /// closable shows the close button; at start the form has to be filled.
    /// </summary>
    public void Open(bool closable)
    {
        loginField.text = string.Empty;
        if (closeButton != null)
            closeButton.SetActive(closable);
        gameObject.SetActive(true);
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Accept button.
    /// </summary>
    public void Accept()
    {
        string login = loginField.text.Trim();
        if (string.IsNullOrEmpty(login))
        {
            Information.Create("Uwaga!", "Podaj login.", null);
            return;
        }

        LoadBar.Run("Pobieranie danych użytkownika");
        ServerManager.SendField("login", login, myInfoUrl, false, (bool success, object data) =>
        {
            LoadBar.Stop();
            if (!success)
            {
                Information.Create("Uwaga!", "Brak połączenia z internetem.", null);
                return;
            }

            JSONObject json = new JSONObject(data.ToString());
            if (json.HasField("Code") && (int)json["Code"].f == 200)
            {
                JSONObject user = json["Data"];
                PlayerPrefs.SetString("USER_ID", user["id"].str);
                PlayerPrefs.SetString("USER_FK", user["friend_key"].str);
                Settings.AddInputFieldObj(new InputFieldObj("name", user["name"].str, InputFieldObj.InputFieldType.Name), "hidden", true);
                Close();
                View_Login.Instance.Enable();
            }
            else
            {
                Information.Create("Błąd bazy!", json.HasField("Message") ? json["Message"].str : string.Empty);
            }
        });
    }
}
