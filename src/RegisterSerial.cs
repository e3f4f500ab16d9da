using PELVIREX;
using PELVIREX.UI.Dialogs;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The licence key screen shown at start while no serial is stored. The typed key is sent to the
/// back end; only a key it accepts is stored (encrypted, in the hidden settings value "serial"), with
/// the user it names in PlayerPrefs "USER_ID" and "USER_FK"; start-up then goes on through View_Login.
/// </summary>
public class RegisterSerial : MonoBehaviour
{
    public InputField serialField;

    private static RegisterSerial instance;
    public static RegisterSerial Instance
    {
        get
        {
            if (instance == null) instance = Resources.FindObjectsOfTypeAll(typeof(RegisterSerial))[0] as RegisterSerial;
            return instance;
        }
    }

    public void Enable()
    {
        serialField.text = string.Empty;
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Accept button: sends the key to the back end.
    /// </summary>
    public void Accept()
    {
        string serial = serialField.text.Trim();
        if (string.IsNullOrEmpty(serial))
        {
            Information.Create("Uwaga!", "Podaj klucz produktu.", null);
            return;
        }

        ServerManager.SendField("serial", serial, "http://www.service.example/api/get?method=CheckSerial", false,
            (b, o) => SerialCallback(serial, b, o));
    }

    /// <summary>
    /// The back end's answer: on Code 200 the key and the user are stored and the login goes on;
    /// otherwise the screen stays with the server's message or the no-connection message.
    /// </summary>
    public void SerialCallback(string serial, bool b, object o)
    {
        if (b)
        {
            JSONObject jsonObject = new JSONObject(o.ToString(), -2, false, false);
            if (jsonObject["Code"].i == 200)
            {
                Settings.AddInputFieldObj(new InputFieldObj("serial", serial, InputFieldObj.InputFieldType.Password), "hidden", true);
                Settings.Save();
                PlayerPrefs.SetString("USER_ID", jsonObject.GetField("Data")["id"].str);
                PlayerPrefs.SetString("USER_FK", jsonObject.GetField("Data")["friend_key"].str);
                gameObject.SetActive(false);
                View_Login.Instance.Enable();
            }
            else
            {
                Information.Create("Uwaga!", jsonObject["Message"].str);
            }
        }
        else
        {
            Information.Create("Uwaga", "Brak połączenia z internetem.", null, Information.InfoType.Error);
        }
    }
}
