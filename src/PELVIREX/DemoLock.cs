/*
 * Gates buttons behind runtime checks. InvokeID fires an entry's condition event with a callback;
 * if a listener reports true, the entry's button click is replayed, otherwise Open shows a yes/no
 * popup with the entry's description that can send the user to shopUrl.
 */
using PELVIREX.UI.Dialogs;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace PELVIREX
{
    public class DemoLock : MonoBehaviour
    {

        [HideInInspector]
        public bool demo;
        public GameObject lockOverlay;
        public GameObject conditionOverlay;

        public List<LockedButton> lockedButtons = new List<LockedButton>();

        [Serializable]
        public class LockedButton
        {
            public string description;
            public Button button;
        }

        public List<ConditionedButton> conditionedButtons = new List<ConditionedButton>();

        [Serializable]
        public class ConditionedButton : LockedButton
        {
            /// <summary>
            /// Listeners receive the callback and must call it with true or false; with no
            /// listeners InvokeID does nothing.
            /// </summary>
            public LockEvent condition;
        }

        [Serializable]
        public class LockEvent : UnityEvent<BoolMethod> { }

        public string shopUrl = "https://www.shop.example/sklep/";

        public void Open(string description)
        {
            PopUpYesNo.Create("Korzystasz z wersji demonstracyjnej.\n" + description + "\nPrzejść do strony aplikacji?", null, () =>
            {
                CommonManager.self.OpenURL(shopUrl);
            });
        }

        /// <summary>
        /// ID indexes conditionedButtons, so a value outside 0..Count-1 throws; the branch below
        /// runs each time a listener calls back.
        /// </summary>
        public void InvokeID(int ID)
        {
            conditionedButtons[ID].condition.Invoke(active =>
            {
                if (active)
                {
                    conditionedButtons[ID].button.onClick.Invoke();
                }
                else
                {
                    Debug.Log(conditionedButtons[ID].description);
                    Open(conditionedButtons[ID].description);
                }
            });
        }
    }
}
