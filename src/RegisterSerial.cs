using PELVIREX;
using PELVIREX.UI.Dialogs;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The licence key screen shown at start while no serial is stored. A key is stored (encrypted,
/// in the hidden settings value "serial") only after the server has confirmed it
/// (CheckSerial answers Code 200); start-up then goes on through View_Login.
/// </summary>
public class RegisterSerial : MonoBehaviour
{
    const string checkSerialUrl = "http://www.service.example/api/get?method=CheckSerial";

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
    /// Accept button: sends the key for checking.
    /// </summary>
    public void Accept()
    {
        string serial = serialField.text.Trim();
        if (string.IsNullOrEmpty(serial))
        {
            Information.Create("Uwaga!", "Podaj klucz produktu.", null);
            return;
        }

        LoadBar.Run("Sprawdzanie klucza");
        ServerManager.SendField("serial", serial, checkSerialUrl, false, (bool success, object data) =>
        {
            LoadBar.Stop();
            if (!success)
            {
                Information.Create("Uwaga!", "Brak połączenia z serwerem. Nie można sprawdzić klucza.", null);
                return;
            }

            JSONObject json = new JSONObject(data.ToString());
            if (json.HasField("Code") && (int)json["Code"].f == 200)
            {
                Settings.AddInputFieldObj(new InputFieldObj("serial", serial, InputFieldObj.InputFieldType.Password), "hidden", true);
                gameObject.SetActive(false);
                View_Login.Instance.Enable();
            }
            else
            {
                Information.Create("Uwaga!", "Nieprawidłowy klucz produktu.", null);
            }
        });
    }
}
