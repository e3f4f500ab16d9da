/*
 * Opens one shared KeyboardCyrorix under modulesParent and keeps it in currentKeyboard. The parent
 * is sent to the back before the panel is built and brought to the front by OnInit. Scan lists go
 * to TimeButtonsSelector only while VirtualMouse.IfSwitch holds, and each click plays a sound.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using PELVIREX;
using Cyrorix;

public class MyKeyboard
{
    public static KeyboardCyrorix currentKeyboard;

    public static void Create(string initvalue = "", UnityAction<string> callback = null)
    {
        UniversalElements.Instance.modulesParent.SetAsFirstSibling();
        GameObject keyboardObject=Cyrorix.KeyboardCyrorix.Create(
            (string str) => 
            {
                if (callback != null)
                    callback(str);
            },
            UniversalElements.Instance.modulesParent,
            initvalue,
            () =>
            {
                UniversalElements.Instance.modulesParent.SetAsLastSibling();
            },
            (List<GameObject> list) =>
            {
                if (VirtualMouse.IfSwitch())
                    TimeButtonsSelector.Instance.StartSelector(list);
            },
            () =>
            {
                AudioController.Instance.ClickSound();
            }
            );
        // The previous keyboard is cancelled only after the new one exists, which saves its words
        // and destroys it.
        if (currentKeyboard != null) currentKeyboard.Cancel();
        currentKeyboard = keyboardObject.GetComponent<KeyboardCyrorix>();
        // Returning from the left menu closes the current keyboard and re-enables the main menu.
        View_LeftMenu.Instance.SetReturnMethod(() =>
        {
            if (currentKeyboard != null) currentKeyboard.Cancel();
            View_Menu.Instance.Enable();
        });
    }
}
