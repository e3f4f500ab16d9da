/*
 * Asks a localized yes/no question in a popup and, only when the user confirms, opens the Android
 * accessibility settings page.
 */
using PELVIREX.UI.Dialogs;
using UnityEngine;

namespace PELVIREX
{
    public class AndroidSettings : MonoBehaviour
    {
        static VoidMethod tl;

        public void OpenAccessibilitySettings()
        {
            PopUpYesNo.Create("Więcej opcji i instalacja kolejnych lektorów dostępne w ustawieniach Androida. Otworzyć ustawienia dostępności Androida?", null,
            () =>
            {
                AndroidNativeUtility.OpenSettingsPage("android.settings.ACCESSIBILITY_SETTINGS");
            });
        }
    }
}
