using PELVIREX;
using PELVIREX.UI.Dialogs;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The user form shown at start while no user name is stored: the typed name is stored (hidden
/// settings value "name"); start-up then goes on through View_Login, which reads the id of
/// PlayerPrefs "USER_ID" (stored with the serial).
/// </summary>
public class UserForm : MonoBehaviour
{
    public InputField nameField;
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
        nameField.text = string.Empty;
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
        string name = nameField.text.Trim();
        if (string.IsNullOrEmpty(name))
        {
            Information.Create("Uwaga!", "Podaj imię.", null);
            return;
        }

        Settings.AddInputFieldObj(new InputFieldObj("name", name, InputFieldObj.InputFieldType.Name), "hidden", true);
        Settings.Save();
        Close();
        View_Login.Instance.Enable();
    }
}
