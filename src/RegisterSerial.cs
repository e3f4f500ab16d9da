using PELVIREX;
using PELVIREX.UI.Dialogs;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The licence key screen shown at start while no serial is stored. The typed key is stored
/// (encrypted, in the hidden settings value "serial") as it is; start-up then goes on through
/// View_Login. The key is not checked here (SerialDeadline checks the listed ones).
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
    /// Accept button: stores the key.
    /// </summary>
    public void Accept()
    {
        string serial = serialField.text.Trim();
        if (string.IsNullOrEmpty(serial))
        {
            Information.Create("Uwaga!", "Podaj klucz produktu.", null);
            return;
        }

        Settings.AddInputFieldObj(new InputFieldObj("serial", serial, InputFieldObj.InputFieldType.Password), "hidden", true);
        Settings.Save();
        gameObject.SetActive(false);
        View_Login.Instance.Enable();
    }
}
