/*
 * A settings row that picks one of several named variants. Init copies the setting's current index
 * and variant keys, localizes their names, and binds the setting's Set method as Callback.
 * OpenList shows the names in a list popup, and a pick goes through Settings.BeforeValueChanged
 * before it is applied. Accept moves the entry value to the current index, while Cancel restores
 * it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace PELVIREX
{
    public class DropdownSet : InstanceSet, ISetMenuElement
    {
        public Text nameText;
        public Text buttonText;

        public IntMethod Callback;

        /// <summary>
        /// currentValue is what the row shows now; entryValue is what Cancel returns to, and only
        /// Accept advances it.
        /// </summary>
        protected int currentValue;
        int entryValue;

        bool initialized = false;

        string key;

        protected List<string> variants = new List<string>();
        List<string> variantsNames = new List<string>();

        public void Init(VariantsObj variantObj, Settings settings)
        {
            key = variantObj.name;

            // Renaming on each language change keeps the button and list text in the active
            // language.
            Lang.AddListener(ReNameVariants);

            var ltu = nameText.gameObject.AddComponent<LanguageTextUnit>();
            ltu.parameters.Add(new LanguageTextUnitParam(variantObj.name));
            entryValue = variantObj.current;
            this.currentValue = variantObj.current;
            this.variants = variantObj.variants;
            // Must run after variants and currentValue are set, because it reads both.
            ReNameVariants();
            Callback = variantObj.Set;
            this.settings = settings;
            this.initialized = true;
            OnInit();

            ParentCtrl(variantObj);
        }

        public virtual void OnInit()
        {
        }

        public void ReNameVariants()
        {
            variantsNames.Clear();
            for (int i = 0; i < variants.Count; i++)
                variantsNames.Add(Lang.Get(variants[i], Lang.CaseType.original, null));
            // currentValue must index into variants: with keys a, b, c and a current value of 1,
            // the button shows the localized b.
            buttonText.text = variantsNames[currentValue];
        }

        public void OpenList()
        {
            List<object> objectList = new List<object>();

            for (int i = 0; i < variantsNames.Count; i++)
            {
                var element = Instantiate(StaticElements.Instance.listVerticalPrefab);
                // Each element carries its index i as data, and Change reads that back as the
                // chosen value.
                element.GetComponent<ListVerticalTextElement>().Initialize(variantsNames[i], null, Change, i);
                if (i == currentValue)
                    element.GetComponent<Image>().color = ColorsController.Instance.selectedButton;
                objectList.Add(element);
            }
            PELVIREX.UI.ListController.Create(nameText.text, objectList, null, true, false, null, false, 6f);
        }

        void Change(object element)
        {
            OnValueChange((int)((ListVerticalTextElement)element).data);
            ListVerticalTextElement elem = (ListVerticalTextElement)element;
            elem.listController.Clear();
        }

        public void OnValueChange(int value)
        {
            if (initialized)
            {
                // The new value is applied only inside this continuation, so nothing changes
                // unless BeforeValueChanged invokes it; the guard ignores calls made before Init
                // finishes.
                settings.BeforeValueChanged(key, value, () =>
                {
                    currentValue = value;
                    buttonText.text = variantsNames[value];
                    Callback(value);
                    settings.ValueChanged(key);
                });
            }
        }

        /// <summary>
        /// Restores the entry value in the UI and the setting; reports a change only when the value
        /// differs from the one on entry.
        /// </summary>
        public void Cancel()
        {
            bool changed = entryValue != currentValue;
            currentValue = entryValue;
            buttonText.text = variantsNames[entryValue];
            Callback(entryValue);
            if (changed)
                settings.ValueChanged(key);
        }

        public void Accept()
        {
            // Only a real change is reported as accepted; either way, the current value becomes
            // what a later Cancel restores.
            if (entryValue != currentValue)
                settings.ValueAccepted(key);
            entryValue = currentValue;
        }

        public void SetActive(bool active) {
            this.gameObject.SetActive(active);
        }
    }
}
