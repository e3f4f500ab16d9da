using PELVIREX;
using PELVIREX.UI.Dialogs;
using UnityEngine;
using UnityEngine.UI;

public class VersionNotification : MonoBehaviour
{
    private static VersionNotification instance;
    /// <summary>
    /// Found lazily with FindObjectsOfTypeAll, which includes inactive objects. Indexing [0] throws
    /// if no instance exists.
    /// </summary>
    public static VersionNotification Instance
    {
        get
        {
            if (instance == null)
            {
                instance = Resources.FindObjectsOfTypeAll(typeof(VersionNotification))[0] as VersionNotification;
            }

            return instance;
        }
    }

    public void DisplayMessages()
    {
        DisplayCriticalMessage(
            key: "message_owner_change",
            title: string.Empty,
            message: "Przykładowa Spółka Sp. j. informuje, że w "
                + "dniu 28 lutego 2019 r. nabyła od Jana Przykładowego autorskie "
                + "prawa majątkowe do Aplikacji CYRORIX – Things I Mean oraz przejęła wszelkie obowiązki, "
                + "wynikające z udzielonych Państwu licencji do korzystania z Aplikacji. "
                + "W związku z tym, aby zapewnić Państwu w dalszym ciągu swobodne korzystanie z Aplikacji, "
                + "prosimy o wyrażenie zgody na przejęcie tych obowiązków. Wyrażenie zgody w żaden "
                + "sposób nie wpływa na treść dotychczasowej licencji. W związku z wyrażeniem zgody nie ponosicie "
                + "Państwo żadnych dodatkowych opłat. Zaakceptuj, aby kontynuować."
        );
    }

    /// <summary>
    /// Shows the popup only until the key is stored in PlayerPrefs. Only accepting stores it, so
    /// that answer stops the popup from coming back. The other answer quits, and the popup returns
    /// on the next run. title is not used.
    /// </summary>
    private void DisplayCriticalMessage(string key, string title, string message)
    {
        if (!PlayerPrefs.HasKey(key))
            PopUpYesNo.Create(
                _title: message,
                _acceptCallback: () => PlayerPrefs.SetInt(key, 1),
                _backCallback: () => Application.Quit()
            );
    }
}
