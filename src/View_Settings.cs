/*
 * Shows the settings panel: Enable opens the Settings component and Disable saves and closes it.
 * Because Accept and Decline both end in Disable, each passes through SaveAndClose (Decline only
 * after Cancel) before returning to the menu view.
 */
using PELVIREX;
using PELVIREX.UI.Dialogs;
using UnityEngine;

public class View_Settings : View
{
    public Settings settings;

    #region SINGLETON
    private static View_Settings instance;
    public static View_Settings Instance
    {
        get
        {
            if (instance == null)
            {
                instance = (View_Settings)Resources.FindObjectsOfTypeAll(typeof(View_Settings))[0];
            }
            return instance;
        }
    }
    #endregion

    public override void Enable()
    {
        base.Enable();
        settings.Open();
    }

    public override void Disable()
    {
        base.Disable();
        settings.SaveAndClose();
    }

    public void Accept()
    {
        settings.SaveAndClose();
        Disable();
        View_Menu.Instance.Enable();
    }

    public void Decline()
    {
        settings.Cancel();
        Disable();
        View_Menu.Instance.Enable();
    }
}
