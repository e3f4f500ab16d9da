using UnityEngine;
using UnityEngine.UI;
using PELVIREX.UI.Dialogs;

namespace PELVIREX
{
    /// <summary>
    /// The password gate in front of the parts of the app meant for carers (editing). When
    /// authorization is on in the settings, the user has to give the settings password, unless the
    /// entry is already granted (the current view is in edit mode).
    /// </summary>
    public static class AuthorizedEntry
    {
        public static void Knock(VoidMethod onEntry)
        {
            if (PlayerPrefs.GetInt("authorization", 0) != 1 || IsGranted())
            {
                onEntry();
                return;
            }

            PopUpText.Create("Podaj hasło", MyExtensions.LangGet("insertUserPassword", Lang.CaseType.original), null, (pass) =>
            {
                InputFieldObj password = Settings.GetInputFieldObj("password");
                if (password != null && !string.IsNullOrEmpty(pass) && pass == password.GetValue())
                    onEntry();
                else
                    Information.Create(MyExtensions.LangGet("information", Lang.CaseType.original), "Błędne hasło.", null);
            }, string.Empty, 0, 20, InputField.ContentType.Password);
        }

        private static bool IsGranted()
        {
            if (Resources.FindObjectsOfTypeAll(typeof(View_LeftMenu)).Length == 0)
                return false;
            IGrantedEntry entry = View_LeftMenu.Instance;
            return entry.IsGranted();
        }
    }
}
