/*
 * The base for settings rows that show or hide themselves according to parent settings. Once
 * Settings is initialized, ParentCtrl stores the row's SettingObj, sets the row's first
 * visibility, and subscribes to change and visibility events of each named parent; each event
 * recomputes visibility with IsActive. ClearAndRemove undoes this: it unsubscribes, drops the row
 * from settings.instances and destroys it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PELVIREX
{
    public class InstanceSet : MonoBehaviour
    {
        protected SettingObj settingObj;
        protected Settings settings;
        bool removed;

        /// <summary>
        /// I create parent control with expected values
        /// </summary>
        /// <param name="settingObj">Setting object created with expected parent.
        /// This function analize expected values and link them to Parent control event.</param>
        public void ParentCtrl(SettingObj settingObj)
        {
            this.settingObj = settingObj;
            if (settingObj.parents != null)
            {
                // The callback returns true while Settings is not initialized, and false once it
                // has done its work or found the row removed.
                CommonManager.Coroutine(() =>
                {

                    if (!Settings.Initialized)
                        return true;
                    // A row removed while it waited is not linked.
                    if (removed)
                        return false;

                    this.gameObject.SetActive(IsActive(settingObj));

                    foreach (var p in settingObj.parents)
                    {
                        Settings.AddChangedEventListener(ActivityCtrl, p.parentName);
                        Settings.AddVisibilityChangeEventListener(ActivityCtrl, p.parentName);
                    }

                    return false;
                });
            }
        }

        public void ClearAndRemove()
        {
            // Set first, so a link-up still pending in ParentCtrl returns without subscribing.
            removed = true;
            RemoveParentCtrl();
            settings.instances.Remove(settingObj.name);
            Destroy(this.gameObject);
        }

        /// <summary>
        /// I remove parent control and event with expected values
        /// </summary>
        public void RemoveParentCtrl()
        {
            if (settingObj.parents != null)
            {
                CommonManager.Coroutine(() =>
                {

                    if (!Settings.Initialized)
                        return true;

                    foreach (var p in settingObj.parents)
                    {
                        Settings.RemoveChangedEventListener(ActivityCtrl, p.parentName);
                        Settings.RemoveVisibilityChangeEventListener(ActivityCtrl, p.parentName);
                    }

                    return false;
                });
            }
        }

        void ActivityCtrl(bool parentVisible)
        {
            // Only a real change toggles the row, reports it to settings and rebuilds the parent's
            // layout at once.
            bool newActive = IsActive(settingObj);
            if (gameObject.activeSelf != newActive)
            {
                gameObject.SetActive(newActive);
                settings.VisibilityChanged(settingObj.name, newActive);
                UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate(transform.parent.GetComponent<RectTransform>());
            }
        }

        /// <summary>
        /// Same as the overload above, for events that pass no argument.
        /// </summary>
        void ActivityCtrl()
        {
            bool newActive = IsActive(settingObj);
            if (gameObject.activeSelf != newActive)
            {
                gameObject.SetActive(newActive);
                settings.VisibilityChanged(settingObj.name, newActive);
                UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate(transform.parent.GetComponent<RectTransform>());
            }
        }

        bool IsActive(SettingObj so)
        {
            // A row is active when any parent with a non-empty name passes CheckExpected on its
            // expected values and is itself active, checked up the chain. No parents means active,
            // while a list holding only empty names means inactive.
            if (so.parents != null && so.parents.Count > 0)
            {
                bool output = false;
                foreach (var p in so.parents)
                {
                    if (!string.IsNullOrEmpty(p.parentName))
                    {
                        var parent = Settings.GetSettingObj(p.parentName);

                        // Example: if parent A passes CheckExpected and has no parents of its own,
                        // IsActive(A) is true, so the row is active and the loop returns at once.
                        output = output || (parent.CheckExpected(p.parentExpectedValues) && IsActive(parent));

                        if (output)
                            return true;
                    }
                }
                return false;
            }
            return true;
        }
    }
}
