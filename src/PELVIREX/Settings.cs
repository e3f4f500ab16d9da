/*
 * Keeps a game's settings in five name-keyed dictionaries (choice lists, integers, floats, units,
 * text fields), serializes them to JSON for a path under Application.persistentDataPath, and
 * builds a categorized settings menu from them. Awake reads the text stored at that path, or takes
 * the bundled Settings resource when that text is empty, then merges in newer bundled definitions
 * when the recorded SettingsVersion is below version. Start builds one panel and one button per
 * visible category and one UI element per setting. After that, the Add*Obj methods, Set and
 * RemoveObj keep dictionaries, category order lists, UI instances and the saved JSON in step.
 * Almost every static member works through the single self instance assigned in Awake, and
 * per-name events let other code gate, follow or accept changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace PELVIREX
{
    public class Settings : MonoBehaviour
    {
        /// <summary>
        /// Written to PlayerPrefs as SettingsVersion and compared with it in
        /// ActualizeFromResources. The Add*Obj methods also compare it with each stored object's
        /// version: a lower stored version lets a newly added object replace the stored one while
        /// keeping its value.
        /// </summary>
        [SerializeField]
        public int version = 1;
        [SerializeField]
        public bool multilanguage = false;
        [SerializeField]
        public GameObject settingsPanel;
        [SerializeField]
        public Transform categoriesParent;
        [SerializeField]
        public Transform catBtnsParent;
        [SerializeField]
        public GameObject sliderSetPrefab;
        [SerializeField]
        public GameObject dropdownSetPrefab;
        [SerializeField]
        public GameObject switchSetPrefab;         // For yes/no values
        [SerializeField]
        public GameObject inputFieldSetPrefab;
        [SerializeField]
        public GameObject categoryPrefab;
        [SerializeField]
        public GameObject categoryBtn;

        /// <summary>
        /// Full path of the settings file, filled by PreparePath in Awake, ending in
        /// Config/settings with no extension; null until then.
        /// </summary>
        private string settingsFullPath;
        /// <summary>
        /// Stays false until Start has built the menu. While false, the Add*Obj methods only record
        /// data and order and create no UI element, and Start later builds elements for everything
        /// added before it.
        /// </summary>
        private bool initialized = false;
        /// <summary>
        /// Set when Save hands SaveAction to CommonManager.Coroutine and cleared by SaveAction;
        /// while it is set, further Save calls do nothing.
        /// </summary>
        private bool saving = false;
        /// <summary>
        /// Name of the category whose panel is shown. A null or empty value means nothing is shown,
        /// and ShowCategory then has nothing to hide.
        /// </summary>
        private string currentCategory = null;

        [SerializeField]
        public Color enabledColor;
        [SerializeField]
        public Color disabledColor;

        // Emplacements
        private Dictionary<string, VariantsObj>     variants    = new Dictionary<string, VariantsObj>();
        /// <summary>
        /// GetType checks these dictionaries in the order variants, integers, floats, units, texts,
        /// so the first one holding a name decides how that name is treated everywhere that goes
        /// through GetType.
        /// </summary>
        private Dictionary<string, IntegerObj>      integers    = new Dictionary<string, IntegerObj>();
        private Dictionary<string, FloatObj>        floats      = new Dictionary<string, FloatObj>();
        private Dictionary<string, UnitObj>         units       = new Dictionary<string, UnitObj>();
        private Dictionary<string, InputFieldObj>   texts       = new Dictionary<string, InputFieldObj>();
        /// <summary>
        /// Maps a category name to its SettingsCategory, whose list of SettingsOrder entries (name
        /// and type) fixes which settings belong to the category and their order in its panel. This
        /// list, not the value dictionaries, is what RemoveObj and the console Set search.
        /// </summary>
        private Dictionary<string, SettingsCategory>categories  = new Dictionary<string, SettingsCategory>();

        /// <summary>
        /// Maps a setting name to the UI element built for it. Each Instantiate*Set call clears the
        /// old element and replaces the entry, and Cancel and SaveAndClose walk this map to revert
        /// or accept pending edits.
        /// </summary>
        public Dictionary<string, GameObject>       instances           = new Dictionary<string, GameObject>();

        /// <summary>
        /// Per-name event tables, each created on the first listener or condition for that name.
        /// After-change events fire from ValueChanged, before-change conditions are consulted in
        /// BeforeValueChanged, acceptation events fire in ValueAccepted and visibility events in
        /// VisibilityChanged.
        /// </summary>
        private Dictionary<string, UnityEvent>      afterChangeEvents   = new Dictionary<string, UnityEvent>();
        private Dictionary<string, ConditionalEvent>beforeChangeEvents  = new Dictionary<string, ConditionalEvent>();
        private Dictionary<string, UnityEvent>      acceptationEvents   = new Dictionary<string, UnityEvent>();
        private Dictionary<string, BoolEvent>       visibilityEvents    = new Dictionary<string, BoolEvent>();

        /// <summary>
        /// InstantiateCategory never adds the hidden or control category to these two maps;
        /// SetCustomCategory adds whatever name its panel object has.
        /// </summary>
        private Dictionary<string, CatBtn>          catBtns             = new Dictionary<string, CatBtn>();     // Categories buttons
        private Dictionary<string, CatPanel>        catPanels           = new Dictionary<string, CatPanel>();   // Categories panels

        /// <summary>
        /// Assigned in Awake, and every static member reads through it, so calling them before that
        /// Awake runs reaches a null reference. With more than one Settings component, the last
        /// Awake to run wins.
        /// </summary>
        public static Settings self;
        public string SettingsPath
        {
            get { return settingsFullPath; }
        }
        /// <summary>
        /// Reports whether Start has finished building the menu.
        /// </summary>
        public static bool Initialized { get { return self.initialized; } }

        /// <summary>
        /// Hides the current category's panel and paints its button disabledColor, then shows the
        /// named panel and paints its button enabledColor. Both maps are read by indexer, so the
        /// name must already have a button and a panel or a KeyNotFoundException is thrown. Showing
        /// the category that is already current hides it and shows it again.
        /// </summary>
        public static void ShowCategory(string categoryName)
        {
            if(!string.IsNullOrEmpty(self.currentCategory))
            {
                // Disable Current category btn image, Disabled category panel
                self.catBtns[self.currentCategory].SetImageColor(self.disabledColor);
                (self.catPanels[self.currentCategory].gameObject).SetActive(false);
            }

            self.currentCategory = categoryName;
            // Enable new category btn image, Enable new category panel
            self.catBtns[categoryName].SetImageColor(self.enabledColor);
            (self.catPanels[categoryName].gameObject).SetActive(true);
        }

        /// <summary>
        /// NoExist is produced only by GetType, for a name found in none of the five dictionaries.
        /// The other members also tag SettingsOrder entries, so Start and RemoveObj know which
        /// dictionary and which prefab belong to a name.
        /// </summary>
        public enum Type : int
        {
            Variants, Integer, Float, Unit, InputField, NoExist
        }

        /// <summary>
        /// Return Type (Settings.Type) of value from types dictionaries.
        /// </summary>
        /// <param name="name">Value name</param>
        public static Type GetType(string name)
        {
            // The checks run in a fixed order, so a name present in two dictionaries is reported
            // as the earlier one; a name in both integers and floats, for example, reads as
            // Integer.
            if (self.variants.ContainsKey(name))
                return Type.Variants;
            if (self.integers.ContainsKey(name))
                return Type.Integer;
            if (self.floats.ContainsKey(name))
                return Type.Float;
            if(self.units.ContainsKey(name))
                return Type.Unit;
            if(self.texts.ContainsKey(name))
                return Type.InputField;

            return Type.NoExist;
        }

        /// <summary>
        /// Number of settings listed in the category. A name missing from categories throws
        /// KeyNotFoundException rather than returning 0.
        /// </summary>
        public static int Count(string categoryName)
        {
            return self.categories[categoryName].list.Count;
        }
        
        /// <summary>
        /// Only shows or hides the built UI element. A name with no element is ignored, and the
        /// stored value is never touched.
        /// </summary>
        public static void SetActiveMenuElement(string name, bool active)
        {
            if (self.instances.ContainsKey(name))
                self.instances[name].SetActive(active);
        }
        
        /// <summary>
        /// Get VariantsObj from variants
        /// </summary>
        /// <param name="name">Value name</param>
        public static VariantsObj GetVariantsObj(string name)
        {
            if (self.variants.ContainsKey(name))
                return self.variants[name];
            return null;
        }


        /// <summary>
        /// Get VariantsObj from variants and check if it's current variant is "yes"
        /// </summary>
        /// <param name="name">Name of VariantsObj</param>
        /// <param name="action">Then-Action</param>
        public static void CheckVariantYesNo(string name, UnityAction<bool> action)
        {
            // The action always runs. It gets true only when the object exists and its current
            // variant text is exactly "yes" (ordinal, case-sensitive comparison). It gets false
            // both for a missing name and for any other variant.
            VariantsObj variants = GetVariantsObj(name);
            if(variants != null)
                action((variants.GetCurrentVariant() == "yes"));
            else
                action(false);
        }
        /// <summary>
        /// Get VariantsObj from variants and check if it's variant is "yes"
        /// </summary>
        /// <param name="name">Name of VariantsObj</param>
        /// <param name="action">If yes - then-Action</param>
        public static void CheckVariantYesNo(string name, UnityAction action)
        {
            // Unlike the overload above, a missing name or a variant other than "yes" skips the
            // action entirely.
            VariantsObj variants = GetVariantsObj(name);
            if (variants != null && variants.GetCurrentVariant() == "yes")
                action();
        }

        /// <summary>
        /// Get VariantsObj from variants and return it's id in action
        /// </summary>
        /// <param name="name">Name of VariantsObj</param>
        /// <param name="action">Then-Action</param>
        public static void CheckVariant(string name, UnityAction<int> action)
        {
            // The action gets the zero-based index of the current variant; nothing runs for a
            // missing name.
            VariantsObj variants = GetVariantsObj(name);
            if (variants != null)
                action(variants.current);
        }
        /// <summary>
        /// Get VariantsObj from variants and return current variant value as string
        /// </summary>
        /// <param name="name">Name of VariantsObj</param>
        /// <param name="action">Then-Action</param>
        public static void CheckVariant(string name, UnityAction<string> action)
        {
            VariantsObj variants = GetVariantsObj(name);
            if (variants != null)
                action(variants.GetCurrentVariant());
        }
        /// <summary>
        /// Get VariantsObj from variants and return in action true and current name/value
        /// </summary>
        /// <param name="name">Name of VariantsObj</param>
        /// <param name="action">Then-Action with return of (bool, string)</param>
        public static void CheckVariant(string name, UnityAction<bool, string> action)
        {
            // The flag lets the caller tell a missing name, reported as (false, null), from an
            // existing one.
            VariantsObj variants = GetVariantsObj(name);
            if (variants != null)
                action(true, variants.GetCurrentVariant());
            else
                action(false, null);
        }
        /// <summary>
        /// Get VariantsObj from variants and return in action true and current variant id
        /// </summary>
        /// <param name="name">Name of VariantsObj</param>
        /// <param name="action">Then-Action with return of (bool, int)</param>
        public static void CheckVariant(string name, UnityAction<bool, int> action)
        {
            // A missing name is reported as (false, 0), so 0 alone cannot tell a missing setting
            // from the first variant; the flag must be checked.
            VariantsObj variants = GetVariantsObj(name);
            if (variants != null)
                action(true, variants.current);
            else
                action(false, 0);
        }

        /// <summary>
        /// Get VariantsObj from variants and return it's current variant id
        /// </summary>
        /// <param name="name">Name of VariantsObj</param>
        /// <returns>current id</returns>
        public static int GetVariantsObjCurrentID(string name)
        {
            // -1 marks a missing name, since 0 is the valid index of the first variant.
            VariantsObj variants = GetVariantsObj(name);
            if (variants != null)
                return variants.current;
            return -1;
        }

        /// <summary>
        /// Checks whether current value is in selected category or not
        /// </summary>
        /// <param name="name">Value name</param>
        /// <param name="catName">Category name</param>
        /// <returns></returns>
        public static bool CheckIfNotInCategory(string name, string catName)
        {
            // True both when the category does not exist and when it exists without an entry of
            // that name; names must match exactly.
            return !self.categories.ContainsKey(catName) || (self.categories[catName].list.Find(x => x.name == name) == null);
        }
        /// <summary>
        /// Returns the first category, in dictionary enumeration order, whose list holds the name,
        /// or null when none does. A value that sits only in a dictionary, with no order entry, is
        /// not found here.
        /// </summary>
        public static string FindInCategories(string name)
        {
            foreach (var c in self.categories)
            {
                if (c.Value.list.FindIndex(x => x.name == name) >= 0)
                {
                    return c.Key;
                }
            }
            return null;
        }



        /// <summary>
        /// Add VariantsObj to dictionary and return true, if it is not already existed.
        /// </summary>
        /// <param name="obj">Value</param>
        /// <param name="categoryName">Category name</param>
        /// <param name="overrideIfExist">Set to true to remove existed value (with the same name)</param>
        /// <param name="instantiateID">Set to delete current settings element and instantiate a new element with this index</param>
        /// <returns>Returns true if added and false, if not added </returns>
        public static bool AddVariantsObj(VariantsObj obj, string categoryName = Settings.generalCatName, bool overrideIfExist = false, int instantiateID = -1)
        {
            // An existing name that is not overridden is replaced only when the stored object's
            // version is below version; the new object then inherits the stored current index and
            // is stamped with version. For example, stored version 1, version 2 and stored index 3
            // give a new object with index 3 and version 2. A stored version equal to or above
            // version returns false and changes nothing. With overrideIfExist true, the new object
            // replaces the stored one exactly as given.
            if (self.variants.ContainsKey(obj.name) && !overrideIfExist)
            {
                if(self.variants[obj.name].version < self.version)
                {
                    obj.Set(self.variants[obj.name].current);
                    obj.version = self.version;
                }
                else
                {
                    return false;
                }
            }
            // The data is replaced first, then AddSettings moves or inserts the order entry.
            // AddSettings returns the index it actually used after clamping, and the new UI
            // element takes that index as its sibling index.
            self.variants[obj.name] = obj;
            instantiateID = self.AddSettings(instantiateID, categoryName, new SettingsOrder(obj.name, Type.Variants));
            // Hidden and control settings never get UI, and before initialized is set Start builds
            // the UI instead. Otherwise the category panel exists, because AddSettings created it
            // through InstantiateCategory, and InstantiateDropdownSet clears any old element for
            // this name.
            if (categoryName != Settings.hiddenCatName && categoryName != Settings.controlCatName && self.initialized)
            {
                GameObject set = self.InstantiateDropdownSet(obj.name, self.catPanels[categoryName].listPanel);
                set.transform.SetSiblingIndex(instantiateID);
            }
            return true;
        }


        // 
        // Remove
        // 
        public static SettingObj GetSettingObj(string key)
        {
            // Static entry point that forwards to the instance method on self.
            return self.GetSettingObjSelf(key);
        }
        public SettingObj GetSettingObjSelf(string key)
        {
            SettingObj obj = null;
            // GetType picks the dictionary, so its first-match order applies here too. A missing
            // key logs an error and returns null.
            switch (GetType(key))
            {
                case Type.Variants:
                    obj = variants[key];
                    break;
                case Type.Integer:
                    obj = integers[key];
                    break;
                case Type.Float:
                    obj = floats[key];
                    break;
                case Type.Unit:
                    obj = units[key];
                    break;
                case Type.InputField:
                    obj = texts[key];
                    break;
                default:
                    Debug.LogError("There is no such key in dictionaries as " + key);
                    break;
            }

            return obj;
        }

        public static bool RemoveObj(string name)
        {
            return self.RemoveObjSelf(name);
        }
        /// <summary>
        /// Removal is driven by the category lists: the first entry with this name decides which
        /// value dictionary loses it, using the type stored in the entry rather than GetType. A
        /// name listed in no category returns false after only RemoveParentCtrl has been called on
        /// its element, and every dictionary is left as it was.
        /// </summary>
        private bool RemoveObjSelf(string name)
        {
            if (instances.ContainsKey(name))
            {
                instances[name].GetComponent<InstanceSet>().RemoveParentCtrl();
            }
            string categoryName = null;
            int index                   = 0;
            SettingsOrder order         = null;

            foreach (var c in categories)
            {
                for (int i = 0; i < c.Value.list.Count; ++i)
                {
                    if (c.Value.list[i].name == name)
                    {
                        index = i;
                        order = c.Value.list[i];
                        // This leaves only the inner loop; the outer loop stops at the break below
                        // once a match has been handled.
                        break;
                    }
                }
                if(order != null)
                {
                    switch(order.type)
                    {
                        case Type.Float:
                            floats.Remove(name);
                            break;
                        case Type.InputField:
                            texts.Remove(name);
                            break;
                        case Type.Integer:
                            integers.Remove(name);
                            break;
                        case Type.Unit:
                            units.Remove(name);
                            break;
                        case Type.Variants:
                            variants.Remove(name);
                            break;
                    }
                    categoryName = c.Key;
                    break;
                }
            }
            // When the category becomes empty, its panel and button are destroyed and both map
            // entries are dropped. Hidden and control categories are kept even when empty. The
            // categories entry itself stays in every case, holding an empty list.
            if(!string.IsNullOrEmpty(categoryName))
            {
                categories[categoryName].list.RemoveAt(index);  // Remove from list
                if (categories[categoryName].list.Count == 0 
                    && categoryName != Settings.hiddenCatName && categoryName != Settings.controlCatName)
                {
                    if (catPanels.ContainsKey(categoryName))
                        Destroy(catPanels[categoryName].gameObject);    // Destroy cat panel
                    if (catBtns.ContainsKey(categoryName))
                        Destroy(catBtns[categoryName].gameObject);    // Destroy cat btn
                    catPanels.Remove(categoryName);
                    catBtns.Remove(categoryName);

                    // If the removed category was on screen, the first remaining key of catPanels,
                    // in dictionary enumeration order, is shown; nothing is shown when no panel is
                    // left.
                    if (currentCategory == categoryName)
                    {
                        currentCategory = null;
                        if (catPanels.Count > 0)
                            ShowCategory(catPanels.Keys.First());
                    }
                }
                
                // These three tables lose the name together with its value, so adding the same
                // name later starts with no listeners or conditions in them.
                afterChangeEvents.Remove(name);      // Remove events
                beforeChangeEvents.Remove(name);
                acceptationEvents.Remove(name);

                if (instances.ContainsKey(name))      // Destroy instance as well
                {
                    // Object.Destroy completes at the end of the frame, but the entry leaves
                    // instances right away, so later lookups by this name find nothing.
                    Destroy(instances[name]);
                }
                instances.Remove(name);
                
                // Save changes
                Settings.Save();

                return true;
            }
            return false;
        }

        /// <summary>
        /// Get IntegerObj from dictionary
        /// </summary>
        /// <param name="name">Name of IntegerObj</param>
        /// <returns></returns>
        public static IntegerObj GetIntegerObj(string name)
        {
            if (self.integers.ContainsKey(name))
                return self.integers[name];

            return null;
        }

        /// <summary>
        /// Check IntegerObj
        /// </summary>
        /// <param name="name">Name of IntegerObj</param>
        /// <param name="action">Then-Action with return of int</param>
        public static void CheckInteger(string name, UnityAction<int> action)
        {
            IntegerObj obj = GetIntegerObj(name);
            if (obj != null)
                action(obj.value);
        }
        /// <summary>
        /// Check IntegerObj
        /// </summary>
        /// <param name="name">Name of IntegerObj</param>
        /// <param name="action">Then-Action with return of (int, bool)</param>
        public static void CheckInteger(string name, UnityAction<bool, int> action)
        {
            // A missing name is reported as (false, 0), while the single-argument overload above
            // runs nothing at all.
            IntegerObj obj = GetIntegerObj(name);
            if (obj != null)
                action(true, obj.value);
            else
                action(false, 0);
        }


        /// <summary>
        /// Add IntegerObj to dictionary and return true, if it is not already existed.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="categoryName">Category name</param>
        /// <param name="overrideIfExist">Set to true to remove existed value (with the same name)</param>
        /// <param name="instantiateID">Set to delete current settings element and instantiate a new element with this index</param>
        /// <returns>Returns true if added and false, if not added </returns>
        public static bool AddIntegerObj(IntegerObj obj, string categoryName = Settings.generalCatName, bool overrideIfExist = false, int instantiateID = -1)
        {
            // Differs from AddVariantsObj in one step. When the stored name has no entry in
            // categoryName, an order entry is placed there before the version check, so even a
            // call that then returns false leaves the name listed in that category. A newer object
            // takes over the stored value rather than a variant index.
            if (self.integers.ContainsKey(obj.name) && !overrideIfExist)
            {
                // AddSettings also takes the entry out of whichever category held it, so this step
                // both adds and relocates.
                if(CheckIfNotInCategory(obj.name, categoryName))
                    self.AddSettings(instantiateID, categoryName, new SettingsOrder(obj.name, Type.Integer));    // In case when obj is not in category
                if(self.integers[obj.name].version < self.version)
                {
                    obj.Set(self.integers[obj.name].value);
                    obj.version = self.version;
                }
                else
                {
                    return false;
                }
            }
            // When the version path follows the block above, this second AddSettings finds the
            // entry just placed and, with instantiateID -1, reinserts it at the same index.
            self.integers[obj.name] = obj;
            instantiateID = self.AddSettings(instantiateID, categoryName, new SettingsOrder(obj.name, Type.Integer));
            // Same UI rule as for variants: an integer slider replaces any earlier element for the
            // name and moves to the index AddSettings returned.
            if (categoryName != hiddenCatName && categoryName != controlCatName && self.initialized)
            {
                GameObject set = self.InstantiateIntSliderSet(obj.name, self.catPanels[categoryName].listPanel);
                set.transform.SetSiblingIndex(instantiateID);
            }
            return true;
        }


        /// <summary>
        /// Get FloatObj from dictionary
        /// </summary>
        /// <param name="name">Name of FloatObj</param>
        /// <returns></returns>
        public static FloatObj GetFloatObj(string name)
        {
            if (self.floats.ContainsKey(name))
                return self.floats[name];

            return null;
        }

        /// <summary>
        /// Check FloatObj
        /// </summary>
        /// <param name="name">Name of FloatObj</param>
        /// <param name="action">Then-Action with return of float</param>
        public static void CheckFloat(string name, UnityAction<float> action)
        {
            FloatObj obj = GetFloatObj(name);
            if (obj != null)
                action(obj.value);
        }
        /// <summary>
        /// Check FloatObj
        /// </summary>
        /// <param name="name">Name of FloatObj</param>
        /// <param name="action">Then-Action with return of (float, bool)</param>
        public static void CheckFloat(string name, UnityAction<bool, float> action)
        {
            FloatObj obj = GetFloatObj(name);
            if (obj != null)
                action(true, obj.value);
            else
                action(false, 0);
        }

        /// <summary>
        /// Add FloatObj to dictionary and return true, if it is not already existed.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="categoryName">Category name</param>
        /// <param name="overrideIfExist">Set to true to remove existed value (with the same name)</param>
        /// <param name="instantiateID">Set to delete current settings element and instantiate a new element with this index</param>
        /// <returns>Returns true if added and false, if not added </returns>
        public static bool AddFloatObj(FloatObj obj, string categoryName = Settings.generalCatName, bool overrideIfExist = false, int instantiateID = -1)
        {
            // Same flow as AddIntegerObj, applied to the float dictionary and a float slider. The
            // console Set calls it with overrideIfExist true and instantiateID -1 after changing a
            // value, which keeps the setting at its current place in its category.
            if (self.floats.ContainsKey(obj.name) && !overrideIfExist)
            {
                if (CheckIfNotInCategory(obj.name, categoryName))
                    self.AddSettings(instantiateID, categoryName, new SettingsOrder(obj.name, Type.Float));    // In case when obj is not in category
                if (self.floats[obj.name].version < self.version)
                {
                    obj.Set(self.floats[obj.name].value);
                    obj.version = self.version;
                }
                else
                {
                    return false;
                }
            }
            self.floats[obj.name] = obj;
            instantiateID = self.AddSettings(instantiateID, categoryName, new SettingsOrder(obj.name, Type.Float));
            if (categoryName != Settings.controlCatName && categoryName != Settings.hiddenCatName && self.initialized)
            {
                GameObject set = self.InstantiateFloatSliderSet(obj.name, self.catPanels[categoryName].listPanel);
                set.transform.SetSiblingIndex(instantiateID);
            }
            return true;
        }


        /// <summary>
        /// Get UnitObj from dictionary
        /// </summary>
        /// <param name="name">Name of UnitObj</param>
        /// <returns></returns>
        public static UnitObj GetUnitObj(string name)
        {
            if (self.units.ContainsKey(name))
                return self.units[name];

            return null;
        }


        /// <summary>
        /// Check UnitObj
        /// </summary>
        /// <param name="name">Name of UnitObj</param>
        /// <param name="action">Then-Action with return of float</param>
        public static void CheckUnit(string name, UnityAction<float> action)
        {
            UnitObj obj = GetUnitObj(name);
            if (obj != null)
                action(obj.value);
        }
        /// <summary>
        /// Check UnitObj
        /// </summary>
        /// <param name="name">Name of UnitObj</param>
        /// <param name="action">Then-Action with return of (float, bool)</param>
        public static void CheckUnit(string name, UnityAction<bool, float> action)
        {
            UnitObj obj = GetUnitObj(name);
            if (obj != null)
                action(true, obj.value);
            else
                action(false, 0);
        }


        /// <summary>
        /// Add UnitObj to dictionary and return true, if it is not already existed.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="categoryName">Category name</param>
        /// <param name="overrideIfExist">Set to true to remove existed value (with the same name)</param>
        /// <param name="instantiateID">Set to delete current settings element and instantiate a new element with this index</param>
        /// <returns>Returns true if added and false, if not added </returns>
        public static bool AddUnitObj(UnitObj obj, string categoryName = Settings.generalCatName, bool overrideIfExist = false, int instantiateID = -1)
        {
            // Same flow as AddFloatObj, applied to units. Units share sliderSetPrefab with
            // integers and floats; only the SliderSet.Init overload chosen by the object's type
            // differs.
            if (self.units.ContainsKey(obj.name) && !overrideIfExist)
            {
                if (CheckIfNotInCategory(obj.name, categoryName))
                    self.AddSettings(instantiateID, categoryName, new SettingsOrder(obj.name, Type.Unit));    // In case when obj is not in category
                if (self.units[obj.name].version < self.version)
                {
                    obj.Set(self.units[obj.name].value);
                    obj.version = self.version;
                }
                else
                {
                    return false;
                }
            }
            self.units[obj.name] = obj;
            instantiateID = self.AddSettings(instantiateID, categoryName, new SettingsOrder(obj.name, Type.Unit));
            if (categoryName != Settings.controlCatName && categoryName != Settings.hiddenCatName && self.initialized)
            {
                GameObject set = self.InstantiateUnitSliderSet(obj.name, self.catPanels[categoryName].listPanel);
                set.transform.SetSiblingIndex(instantiateID);
            }
            return true;
        }

        /// <summary>
        /// Get InputFieldObj from dictionary
        /// </summary>
        /// <param name="name">Name of InputFieldObj</param>
        /// <returns></returns>
        public static InputFieldObj GetInputFieldObj(string name)
        {
            if (self.texts.ContainsKey(name))
                return self.texts[name];

            return null;
        }


        /// <summary>
        /// Check InputFieldObj
        /// </summary>
        /// <param name="name">Name of InputFieldObj</param>
        /// <param name="action">Then-Action with return of string</param>
        public static void CheckInputField(string name, UnityAction<string> action)
        {
            InputFieldObj obj = GetInputFieldObj(name);
            if (obj != null)
                action(obj.value);
        }
        /// <summary>
        /// Check InputFieldObj
        /// </summary>
        /// <param name="name">Name of InputFieldObj</param>
        /// <param name="action">Then-Action with return of (string, bool)</param>
        public static void CheckInputField(string name, UnityAction<bool, string> action)
        {
            InputFieldObj obj = GetInputFieldObj(name);
            if (obj != null)
                action(true, obj.value);
            else
                action(false, null);
        }


        /// <summary>
        /// Add InputFieldObj to dictionary and return true, if it is not already existed.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="categoryName">Category name</param>
        /// <param name="overrideIfExist">Set to true to remove existed value (with the same name)</param>
        /// <param name="instantiateID">Set to delete current settings element and instantiate a new element with this index</param>
        /// <returns>Returns true if added and false, if not added </returns>
        public static bool AddInputFieldObj(InputFieldObj obj, string categoryName = Settings.generalCatName, bool overrideIfExist = false, int instantiateID = -1)
        {
            // Same flow for text fields, except that the stored text is carried over with SetValue
            // rather than Set.
            if (self.texts.ContainsKey(obj.name) && !overrideIfExist)
            {
                if (CheckIfNotInCategory(obj.name, categoryName))
                    self.AddSettings(instantiateID, categoryName, new SettingsOrder(obj.name, Type.InputField));    // In case when obj is not in category
                if (self.texts[obj.name].version < self.version)
                {
                    obj.SetValue(self.texts[obj.name].value);
                    obj.version = self.version;
                }
                else
                {
                    return false;
                }
            }
            self.texts[obj.name] = obj;
            instantiateID = self.AddSettings(instantiateID, categoryName, new SettingsOrder(obj.name, Type.InputField));
            if (categoryName != Settings.controlCatName && categoryName != Settings.hiddenCatName && self.initialized)
            {
                GameObject set = self.InstantiateInputFieldSet(obj.name, self.catPanels[categoryName].listPanel);
                set.transform.SetSiblingIndex(instantiateID);
            }
            return true;
        }



        // Remove object from category
        // Returns index of removed object
        private int RemoveFromCategories(string categoryName, string objName)
        {
            // Removes only the first entry with the name and returns its former index, or -1 when
            // the category or the name is missing. AddSettings calls it with the category
            // FindInCategories reported, so from there the entry is found.
            if(self.categories.ContainsKey(categoryName))
            {
                for(int i = 0; i < self.categories[categoryName].list.Count; ++i)
                {
                    if(self.categories[categoryName].list[i].name == objName)
                    {
                        self.categories[categoryName].list.RemoveAt(i);
                        return i;
                    }
                }
            }
            return -1;
        }


        // Visibility
        public static void AddVisibilityChangeEventListener(UnityAction<bool> Action, string valueName)
        {
            // Listeners for a name accumulate. The BoolEvent is created on the first call and kept
            // even after its last listener is removed.
            if (self.visibilityEvents.ContainsKey(valueName))
                self.visibilityEvents[valueName].AddListener(Action);
            else
            {
                BoolEvent newEvent = new BoolEvent();
                newEvent.AddListener(Action);
                self.visibilityEvents.Add(valueName, newEvent);
            }
        }
        public static void RemoveVisibilityChangeEventListener(UnityAction<bool> Action, string valueName)
        {
            if (self.visibilityEvents.ContainsKey(valueName))
                self.visibilityEvents[valueName].RemoveListener(Action);
        }


        // After Change / Changed
        public static void AddChangedEventListener(UnityAction Action, string valueName)
        {
            if (self.afterChangeEvents.ContainsKey(valueName))
                self.afterChangeEvents[valueName].AddListener(Action);
            else
            {
                UnityEvent newEvent = new UnityEvent();
                newEvent.AddListener(Action);
                self.afterChangeEvents.Add(valueName, newEvent);
            }
        }
        /// <summary>
        /// Removing from a name that never had a listener does nothing.
        /// </summary>
        public static void RemoveChangedEventListener(UnityAction Action, string valueName)
        {
            if (self.afterChangeEvents.ContainsKey(valueName))
                self.afterChangeEvents[valueName].RemoveListener(Action);
        }


        // Before Change
        public static void AddConditional(ConditionalEvent.ConditionDelegate Action, string valueName)
        {
            // Each call adds another condition to the name's ConditionalEvent, while
            // SetConditional passes an async condition to SetAsyncCondition. Both create the event
            // on first use, so one name can carry both kinds.
            if (self.beforeChangeEvents.ContainsKey(valueName))
                self.beforeChangeEvents[valueName].AddCondition(Action);
            else
            {
                ConditionalEvent newEvent = new ConditionalEvent();
                newEvent.AddCondition(Action);
                self.beforeChangeEvents.Add(valueName, newEvent);
            }
        }
        public static void SetConditional(ConditionalEvent.ConditionAsyncDelegate Action, string valueName)
        {
            if (self.beforeChangeEvents.ContainsKey(valueName))
                self.beforeChangeEvents[valueName].SetAsyncCondition(Action);
            else
            {
                ConditionalEvent newEvent = new ConditionalEvent();
                newEvent.SetAsyncCondition(Action);
                self.beforeChangeEvents.Add(valueName, newEvent);
            }
        }


        // Get events
        public static UnityEvent GetChangedEventListener(string valueName)
        {
            // The three Get methods return null, not an empty event, for a name that never had a
            // listener or condition, so callers check before invoking.
            if (self.afterChangeEvents.ContainsKey(valueName))
                return self.afterChangeEvents[valueName];
            return null;
        }
        public static ConditionalEvent GetBeforeChangedEventListener(string valueName)
        {
            if (self.beforeChangeEvents.ContainsKey(valueName))
                return self.beforeChangeEvents[valueName];
            return null;
        }
        public static BoolEvent GetVisibilityChangeEventListener(string valueName)
        {
            if (self.visibilityEvents.ContainsKey(valueName))
                return self.visibilityEvents[valueName];
            return null;
        }


        /// <summary>
        /// Set parameter with "set" command in console
        /// </summary>
        public void Set(string parameter)
        {
            // Console syntax is name then value, split on single spaces. Tokens past the second
            // are ignored, and a doubled space yields an empty token that fails the check below;
            // "volume  5", for example, logs Wrong syntax. The name must also appear in some
            // category. Changes go straight to the stored object, then through the matching
            // Add*Obj with overrideIfExist true, then ValueChanged. Before-change conditions are
            // not consulted on this path.
            var splited = parameter.Split(' ');
            if (splited.Length >= 2)
            {
                var name    = splited[0];
                var value   = splited[1];
                if(!string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(value))
                {
                    // The category is looked up first so the value can be re-added to the same
                    // category, keeping its place there.
                    var cat = Settings.FindInCategories(name);
                    if(string.IsNullOrEmpty(cat))
                    {
                        Debug.Log(string.Format("There is no such key in categories like: {0}", name));
                        return;
                    }

                    var type = GetType(name);
                    switch(type)
                    {
                        case Type.Float:
                            {
                                var obj = GetFloatObj(name);
                                if (obj == null)
                                {
                                    Debug.Log(string.Format("There is no such key like: {0} in floats.", name));
                                    return;
                                }

                                // "max" and "min" jump to the object's limits; a trailing % picks
                                // a point between them.
                                if (value == "max")
                                {
                                    obj.Set(obj.max);
                                    AddFloatObj(obj, cat, true, -1);
                                    this.ValueChanged(name);
                                    return;
                                }
                                if (value == "min")
                                {
                                    obj.Set(obj.min);
                                    AddFloatObj(obj, cat, true, -1);
                                    this.ValueChanged(name);
                                    return;
                                }
                                // A percentage is clamped to 0..100 and mapped linearly. With min
                                // 0 and max 10, "50%" gives 50 * (10 - 0) / 100 + 0 = 5, and
                                // "150%" is clamped to 100 and gives 10. A lone "%" leaves an
                                // empty string, which fails to parse and logs Wrong syntax. value
                                // is non-empty here, so reading its last character stays in range.
                                if (value[value.Length - 1] == '%')
                                {
                                    value = value.Substring(0, value.Length - 1);
                                    if (float.TryParse(value, out float newValue))
                                    {
                                        newValue = Mathf.Clamp(newValue, 0, 100);
                                        newValue *= (obj.max - obj.min) / 100f;
                                        newValue += obj.min;
                                        obj.Set(newValue);
                                        AddFloatObj(obj, cat, true, -1);
                                        this.ValueChanged(name);
                                        return;
                                    }
                                }
                                else
                                {
                                    // A plain number goes to Set unchanged. float.TryParse without
                                    // a culture argument uses the current culture, so the decimal
                                    // separator follows it.
                                    if (float.TryParse(value, out float newValue))
                                    {
                                        obj.Set(newValue);
                                        AddFloatObj(obj, cat, true, -1);
                                        this.ValueChanged(name);
                                        return;
                                    }
                                }
                                // Reached when the number, with or without %, does not parse.
                                Debug.Log("Wrong syntax!");
                                return;
                            }
                        // Same handling as floats, measured against the unit object's min and max.
                        case Type.Unit:
                            {
                                var obj = GetUnitObj(name);
                                if (obj == null)
                                {
                                    Debug.Log(string.Format("There is no such key like: {0} in floats.", name));
                                    return;
                                }

                                if (value == "max")
                                {
                                    obj.Set(obj.max);
                                    AddUnitObj(obj, cat, true, -1);
                                    this.ValueChanged(name);
                                    return;
                                }
                                if (value == "min")
                                {
                                    obj.Set(obj.min);
                                    AddUnitObj(obj, cat, true, -1);
                                    this.ValueChanged(name);
                                    return;
                                }
                                if (value[value.Length - 1] == '%')
                                {
                                    value = value.Substring(0, value.Length - 1);
                                    if (float.TryParse(value, out float newValue))
                                    {
                                        newValue = Mathf.Clamp(newValue, 0, 100);
                                        newValue *= (obj.max - obj.min) / 100f;
                                        newValue += obj.min;
                                        obj.Set(newValue);
                                        AddUnitObj(obj, cat, true, -1);
                                        this.ValueChanged(name);
                                        return;
                                    }
                                }
                                else
                                {
                                    if (float.TryParse(value, out float newValue))
                                    {
                                        obj.Set(newValue);
                                        AddUnitObj(obj, cat, true, -1);
                                        this.ValueChanged(name);
                                        return;
                                    }
                                }
                                Debug.Log("Wrong syntax!");
                                return;
                            }
                        case Type.InputField:
                            {
                                var obj = GetInputFieldObj(name);
                                if (obj == null)
                                {
                                    Debug.Log(string.Format("There is no such key like: {0} in texts fields.", name));
                                    return;
                                }

                                // A text field takes the second token verbatim, so any text
                                // containing spaces is cut at its first space.
                                obj.SetValue(value);
                                AddInputFieldObj(obj, cat, true, -1);
                                this.ValueChanged(name);
                                return;
                            }
                        case Type.Integer:
                            {
                                var obj = GetIntegerObj(name);
                                if (obj == null)
                                {
                                    Debug.Log(string.Format("There is no such key like: {0} in integers.", name));
                                    return;
                                }

                                if (value == "max")
                                {
                                    obj.Set(obj.max);
                                    AddIntegerObj(obj, cat, true, -1);
                                    this.ValueChanged(name);
                                    return;
                                }
                                if (value == "min")
                                {
                                    obj.Set(obj.min);
                                    AddIntegerObj(obj, cat, true, -1);
                                    this.ValueChanged(name);
                                    return;
                                }
                                // An integer percentage is computed in float and truncated toward
                                // zero before min is added. With min 2 and max 12, "25%" gives 25
                                // * 10 / 100 = 2.5, truncated to 2, plus 2 = 4.
                                if (value[value.Length - 1] == '%')
                                {
                                    value = value.Substring(0, value.Length - 1);
                                    if (float.TryParse(value, out float newValue))
                                    {
                                        newValue = Mathf.Clamp(newValue, 0, 100);
                                        newValue *= (obj.max - obj.min) / 100f;
                                        obj.Set((int)newValue + obj.min);
                                        AddIntegerObj(obj, cat, true, -1);
                                        this.ValueChanged(name);
                                        return;
                                    }
                                }
                                else
                                {
                                    // Without %, the value must be an integer literal; "3.5" fails
                                    // int.TryParse and logs Wrong syntax.
                                    if (int.TryParse(value, out int newValue))
                                    {
                                        obj.Set(newValue);
                                        AddIntegerObj(obj, cat, true, -1);
                                        this.ValueChanged(name);
                                        return;
                                    }
                                }
                                Debug.Log("Wrong syntax!");
                                return;
                            }
                        case Type.Variants:
                            {
                                var obj = GetVariantsObj(name);
                                if (obj == null)
                                {
                                    Debug.Log(string.Format("There is no such key like: {0} in variants.", name));
                                    return;
                                }

                                // Variant text is matched first and exactly. With variants "low"
                                // and "high", "high" selects index 1; a variant whose text is
                                // itself a number wins over reading that number as an index.
                                int index = obj.variants.FindIndex(x => x == value);
                                if (index >= 0)
                                {
                                    obj.current = index;
                                    AddVariantsObj(obj, cat, true, -1);
                                    this.ValueChanged(name);
                                    return;
                                }
                                
                                // When no variant text matches, a number is taken as the variant
                                // index when it names one of the variants.
                                if(int.TryParse(value, out int newValue) && newValue >= 0 && newValue < obj.variants.Count)
                                {
                                    obj.current = newValue;
                                    AddVariantsObj(obj, cat, true, -1);
                                    this.ValueChanged(name);
                                    return;
                                }
                                
                                Debug.Log(string.Format("Wrong syntax or no such variant in: {0}", name));
                                return;
                            }
                        // Reached for NoExist, that is, a name listed in a category but present in
                        // none of the five dictionaries.
                        default:
                            Debug.Log("Unknown type.");
                            return;
                    }
                }
            }
            // Only short input gets here: fewer than two tokens, or an empty name or value,
            // because every branch above returns.
            Debug.Log("Wrong syntax");
        }


        /// <summary>
        /// Add OnAccepted event to event list listener
        /// </summary>
        /// <param name="Action"></param>
        /// <param name="valueName"></param>
        public static void AddAcceptedEventListener(UnityAction Action, string valueName)
        {
            // Acceptation listeners run from ValueAccepted; as with the other tables, the event is
            // created on first use.
            if (self.acceptationEvents.ContainsKey(valueName))
                self.acceptationEvents[valueName].AddListener(Action);
            else
            {
                UnityEvent newEvent = new UnityEvent();
                newEvent.AddListener(Action);
                self.acceptationEvents.Add(valueName, newEvent);
            }
        }



        /// <summary>
        /// Saves values, moves the setting order into the given category (creating it if needed)
        /// and returns the index where it was placed.
        /// </summary>
        /// <param name="instantiateID">Desired index inside category (-1 to keep the old place)</param>
        /// <param name="catName">Category</param>
        /// <param name="obj">Setting order to place</param>
        private int AddSettings(int instantiateID, string catName, SettingsOrder obj)
        {
            // Save is called before any order change; while the saving flag is set it does
            // nothing.
            Save();  // Save values

            // Remove from category 
            var oldCat = FindInCategories(obj.name);
            // An entry already placed anywhere is taken out first, so a name is listed in only one
            // category at a time. With instantiateID -1 it keeps its old index in the target
            // category; moving an entry from index 2 of general into control with -1 inserts it at
            // index 2 of control, clamped to control's length.
            if (oldCat != null)
            {
                int id = RemoveFromCategories(oldCat, obj.name);
                if (instantiateID == -1 && id >= 0)
                    instantiateID = id; // When instantiating new, placing at old id
            }

            // Find Category
            if (!categories.ContainsKey(catName))
            {
                categories.Add(catName, new SettingsCategory(catName));
            }
            // The index is clamped into 0..Count. With 3 entries, 7 becomes 3 (appended), and -1
            // with no old index becomes 0, so a brand-new setting added with the default -1 goes
            // to the front of its category.
            if (instantiateID >= categories[catName].list.Count)
                instantiateID = categories[catName].list.Count;
            else if (instantiateID < 0)
                instantiateID = 0;

            // Instantiate category
            InstantiateCategory(catName);

            // The panel is created before the insert so the Add*Obj callers can index catPanels as
            // soon as this returns. InstantiateCategory skips hidden, control and already-built
            // names.
            categories[catName].list.Insert(instantiateID, obj);
            return instantiateID;
        }

        /// <summary>
        /// Builds an inactive panel from categoryPrefab under categoriesParent and a button from
        /// categoryBtn under catBtnsParent, both keyed by the category name. The button starts last
        /// among its siblings, painted disabledColor, and PlaceCategoryBtnCo moves it into
        /// alphabetical place one frame later.
        /// </summary>
        public void InstantiateCategory(string name)
        {
            if (name != Settings.controlCatName && name != Settings.hiddenCatName
                    && !catPanels.ContainsKey(name))
            {
                // Create new empty category
                var go = Instantiate(categoryPrefab);
                var panel = go.GetComponent<CatPanel>();
                catPanels.Add(name, panel);
                // SetParent with false keeps the prefab's local layout values instead of its world
                // position.
                go.transform.SetParent(categoriesParent, false);

                var rect = go.GetComponent<RectTransform>();
                // Zero offsets put the panel's edges exactly on its anchors.
                rect.offsetMax = Vector2.zero;
                rect.offsetMin = Vector2.zero;

                go.SetActive(false);

                // Make new button on categories panel
                go = Instantiate(categoryBtn);
                var btn = go.GetComponent<CatBtn>();
                btn.Init(name);
                catBtns.Add(name, btn);
                go.transform.SetParent(catBtnsParent, false);
                go.transform.SetAsLastSibling();
                btn.SetImageColor(Settings.self.disabledColor);

                StartCoroutine(PlaceCategoryBtnCo(btn));
            }
        }

        /// <summary>
        /// Looks among the other buttons for those whose LangGet(Lang.CaseType.original) text
        /// compares greater than the new button's, and moves the new button to the lowest sibling
        /// index among them; with none, it stays where it is. For example, with audio at 0, video
        /// at 1 and a new graphics at 2, only video is greater, so graphics moves to 1 and video
        /// shifts to 2. string.CompareTo is culture-sensitive.
        /// </summary>
        private void PlaceCategoryBtn(CatBtn btn)
        {
            // Find index relative to alphabets
            int id = btn.transform.GetSiblingIndex();
            bool found = false;
            foreach (var b in catBtns)
            {
                if (b.Value != btn)
                {
                    if (b.Value.category.LangGet(Lang.CaseType.original).CompareTo(btn.category.LangGet(Lang.CaseType.original)) > 0)
                    {
                        found = true;
                        int checkID = b.Value.transform.GetSiblingIndex();
                        if (checkID < id)
                            id = checkID;
                    }
                }
            }
            // If we found index before it - set ours near
            if(found)
                btn.transform.SetSiblingIndex(id);
        }

        /// <summary>
        /// Registers an existing panel object, keyed by its GameObject name, as a category and
        /// gives it a button. Unlike InstantiateCategory, it does not reparent the panel, adds
        /// nothing to categories, and places the button at once. Dictionary.Add throws
        /// ArgumentException if a panel or button with that name is already registered.
        /// </summary>
        public void SetCustomCategory(GameObject go)
        {
            var name = go.name;
            var panel = go.GetComponent<CatPanel>();
            catPanels.Add(name, panel);
            go.SetActive(false);

            // Make new button on categories panel
            go = Instantiate(categoryBtn);
            var btn = go.GetComponent<CatBtn>();
            btn.Init(name);
            catBtns.Add(name, btn);
            go.transform.SetParent(catBtnsParent, false);
            go.transform.SetAsLastSibling();
            btn.SetImageColor(Settings.self.disabledColor);
            
            PlaceCategoryBtn(btn);
        }

        /// <summary>
        /// Waits one frame, then sorts the new button.
        /// </summary>
        private IEnumerator PlaceCategoryBtnCo(CatBtn btn)
        {
            yield return null;

            PlaceCategoryBtn(btn);
        }

        /// <summary>
        /// Turn back all changes.
        /// </summary>
        public void Cancel()
        {
            // Each element reverts its pending edit, on a copied list (as SaveAndClose), since a
            // change handler may re-add a setting and so change instances. Nothing is written to
            // the file here.
            foreach (var o in instances.Values.ToList())
            {
                o.GetComponent<ISetMenuElement>().Cancel();
            }
            // Close only deactivates settingsPanel; the UI elements stay built for the next Open.
            this.Close();
        }

        /// <summary>
        /// Saves all settings permanently, creates a file for this.
        /// </summary>
        public void SaveAndClose()
        {
            // Each element accepts its pending edit, walking a copy of instances.Values from last
            // to first, because changing a dictionary while it is being enumerated throws.
            // SaveSelf then writes at once, regardless of the saving flag that Save checks.
            var values = instances.Values.ToList();
            for (int i = values.Count - 1; i >= 0; --i)
                values[i].GetComponent<ISetMenuElement>().Accept();

            SaveSelf();

            this.Close();
        }

        /// <summary>
        /// Open settings menu
        /// </summary>
        public void Open()
        {
            // Open and Close act on self's settingsPanel rather than on this instance's field.
            self.settingsPanel.SetActive(true);
        }

        /// <summary>
        /// Close settings menu
        /// </summary>
        public void Close()
        {
            self.settingsPanel.SetActive(false);
        }
        

        /// <summary>
        /// general is the default category for every Add*Obj call. hidden and control hold settings
        /// that are stored and saved but never get a panel, button or UI element, and they are kept
        /// when they become empty.
        /// </summary>
        private const string generalCatName     = "general";
        private const string controlCatName     = "control";

        private const string hiddenCatName      = "hidden";

        private void Awake()
        {
            // self is set first because loading can call the static Save, which reads self.
            // PreparePath must run before LoadFromLocal, which reads settingsFullPath. On a first
            // run LoadFromLocal takes the bundled resource and records SettingsVersion, so
            // ActualizeFromResources then returns without merging.
            self = this;

            // Get path ready
            PreparePath();
            // First actions (Reading from file and load, checking values)
            LoadFromLocal();
            // Try to actualize local values from the bundled default settings
            ActualizeFromResources();
        }

        /// <summary>
        /// Runs as a coroutine and waits one frame, so settings added by other scripts during the
        /// first frame are already in the data when the UI is built. Until initialized is set at
        /// the end, Add*Obj calls build no UI of their own.
        /// </summary>
        IEnumerator Start()
        {

            yield return null;

            // Find first category
            string firstCat = string.Empty;
            // The first category is the dictionary's first key that gets a panel below: not the
            // hidden or control one, and not an empty one.
            foreach(var c in categories)
            {
                if (c.Key != Settings.hiddenCatName && c.Key != Settings.controlCatName && c.Value.list.Count > 0)
                {
                    firstCat = c.Key;
                    break;
                }
            }

            // Empty visible categories are queued and dropped after the loop, because a dictionary
            // cannot be changed while it is being enumerated. Hidden and control stay even when
            // empty.
            Queue toRem = new Queue();
            // For each category create setting prefabs
            foreach (var c in categories)
            {
                if (c.Key != Settings.hiddenCatName && c.Key != Settings.controlCatName)
                {
                    if (c.Value.list.Count > 0)
                    {
                        InstantiateCategory(c.Key);
                        // currentCategory ends as the last category built; ShowCategory below then
                        // hides that already hidden panel and shows firstCat.
                        currentCategory = c.Key;
                        
                        // Get current setting panel
                        var parent = catPanels[c.Key].listPanel;

                        // Instantiate each setting element
                        var orders = c.Value.list;
                        // Elements are appended in list order, so the list order is the on-screen
                        // order within each panel.
                        for (int i = 0; i < orders.Count; ++i)
                        {
                            switch (orders[i].type)
                            {
                                case Type.Variants:
                                    InstantiateDropdownSet(orders[i].name, parent);
                                    break;
                                case Type.Integer:
                                    InstantiateIntSliderSet(orders[i].name, parent);
                                    break;
                                case Type.Float:
                                    InstantiateFloatSliderSet(orders[i].name, parent);
                                    break;
                                case Type.Unit:
                                    InstantiateUnitSliderSet(orders[i].name, parent);
                                    break;
                                case Type.InputField:
                                    InstantiateInputFieldSet(orders[i].name, parent);
                                    break;
                            }
                        }
                    }
                    else
                    {
                        toRem.Enqueue(c.Key);
                    }
                }
            }
            while(toRem.Count > 0)
            {
                categories.Remove((string)toRem.Dequeue());
            }

            // Show first category
            if (!string.IsNullOrEmpty(firstCat))
                ShowCategory(firstCat);
            
            initialized = true;
            
            // TurnOff hides the menu two frames later.
            StartCoroutine(TurnOff());
        }

        /// <summary>
        /// Waits two frames, then hides the settings panel through Close.
        /// </summary>
        IEnumerator TurnOff()
        {
            yield return null;      // The crutch
            yield return null;
            this.Close();
        }

        
        /// <summary>
        /// Create Dropdown element for settings menu
        /// </summary>
        /// <param name="name">Name of VariantsObj</param>
        /// <param name="parent">Transform parent, where show new element</param>
        /// <returns></returns>
        private GameObject InstantiateDropdownSet(string name, Transform parent)
        {
            // Any existing element for the name is cleared through ClearAndRemove before the new
            // one is registered, so instances holds one element per name.
            if (instances.ContainsKey(name))
            {
                instances[name].GetComponent<InstanceSet>().ClearAndRemove();
            }
            GameObject go;
            // Exactly two variants, "yes" and "no" in either order, get switchSetPrefab; any other
            // list, such as "yes", "no", "auto", gets a dropdown. Both prefabs are read as
            // DropdownSet below, so the switch prefab carries that component as well.
            if (variants[name].variants.Count == 2 && variants[name].variants.Contains("yes") && variants[name].variants.Contains("no"))
            {
                // In case variants: "yes" and "no" - creates a switch
                go = Instantiate(switchSetPrefab);
            }
            else
            {
                go = Instantiate(dropdownSetPrefab);
            }
            go.transform.SetParent(parent, false);
            var dropdown = go.GetComponent<DropdownSet>();
            dropdown.Init(variants[name], this);
            instances[name] = go;
            return go;
        }
        /// <summary>
        /// Integer, float and unit settings all use sliderSetPrefab; only the Init overload chosen
        /// by the object type differs.
        /// </summary>
        private GameObject InstantiateIntSliderSet(string name, Transform parent)
        {
            if (instances.ContainsKey(name))
            {
                instances[name].GetComponent<InstanceSet>().ClearAndRemove();
            }
            var go = Instantiate(sliderSetPrefab);
            go.transform.SetParent(parent, false);
            var slider = go.GetComponent<SliderSet>();
            slider.Init(integers[name], this);
            instances[name] = go;
            return go;
        }
        private GameObject InstantiateFloatSliderSet(string name, Transform parent)
        {
            if (instances.ContainsKey(name))
            {
                instances[name].GetComponent<InstanceSet>().ClearAndRemove();
            }
            var go = Instantiate(sliderSetPrefab);
            go.transform.SetParent(parent, false);
            var slider = go.GetComponent<SliderSet>();
            slider.Init(floats[name], this);
            instances[name] = go;
            return go;
        }
        private GameObject InstantiateUnitSliderSet(string name, Transform parent)
        {
            if (instances.ContainsKey(name))
            {
                instances[name].GetComponent<InstanceSet>().ClearAndRemove();
            }
            var go = Instantiate(sliderSetPrefab);
            go.transform.SetParent(parent, false);
            var slider = go.GetComponent<SliderSet>();
            slider.Init(units[name], this);
            instances[name] = go;
            return go;
        }
        private GameObject InstantiateInputFieldSet(string name, Transform parent)
        {
            if (instances.ContainsKey(name))
            {
                instances[name].GetComponent<InstanceSet>().ClearAndRemove();
            }
            var go = Instantiate(inputFieldSetPrefab);
            go.transform.SetParent(parent, false);
            var inputField = go.GetComponent<InputFieldSet>();
            inputField.Init(texts[name], this);
            instances[name] = go;
            return go;
        }

        /// <summary>
        /// prepare full path to directory, where will be settings file
        /// </summary>
        private void PreparePath()
        {
            // Creates the Config folder when it is missing. The file itself is named settings,
            // with no extension.
            settingsFullPath = System.IO.Path.Combine(Application.persistentDataPath, "Config");
            if (!System.IO.Directory.Exists(settingsFullPath))
            {
                System.IO.Directory.CreateDirectory(settingsFullPath);
            }
            settingsFullPath = System.IO.Path.Combine(settingsFullPath, "settings");
        }


        /// <summary>
        /// Create a settings file from Resources
        /// </summary>
        /// <returns>true if setting file was loaded succesfully and false if not</returns>
        private bool TakeFromResources()
        {
            // Records the current version first, which makes the ActualizeFromResources call that
            // follows in Awake skip its merge. The ToString text of the Settings resource is
            // handed to IO.SaveToFile and also parsed by Load. The method returns true on every
            // path that completes.
            PlayerPrefs.SetInt("SettingsVersion", version);

            UnityEngine.Object settings = Resources.Load("Settings");
            IO.SaveToFile(settingsFullPath, settings.ToString());
            Load(new JSONObject(settings.ToString()));

            Resources.UnloadUnusedAssets();

            // Get file finally
            return true;
        }

        private bool ActualizeFromResources()
        {
            // Proceeds only when no SettingsVersion is stored or the stored one is below version,
            // for example stored 1 with version 2. Categories are rebuilt entirely from the
            // bundled JSON, and each value object is replaced by its bundled definition, carrying
            // over the local value for any name present in both. Local names absent from the
            // bundle stay in their dictionaries but belong to no category afterwards, so Start
            // gives them no UI.
            if (PlayerPrefs.HasKey("SettingsVersion"))
            {
                int currentVersion = PlayerPrefs.GetInt("SettingsVersion");

                if (currentVersion >= this.version)     // No need to reload settings
                    return false;
            }

            PlayerPrefs.SetInt("SettingsVersion", version);

            UnityEngine.Object new_settings = Resources.Load("Settings");

            categories.Clear();

            JSONObject newJson = new JSONObject(new_settings.ToString());

            // Load categories
            List<JSONObject> jsonList;
            if (newJson.HasField("Categories"))
            {
                jsonList = newJson["Categories"].list;
                if (jsonList != null)
                {
                    foreach (JSONObject obj in jsonList)
                    {
                        SettingsCategory cat = new SettingsCategory(obj);
                        // categories.Add throws ArgumentException if the bundled JSON repeats a
                        // category name.
                        categories.Add(cat.categoryName, cat);
                    }
                }
            }

            // Load Variants
            if (newJson.HasField("Variants"))
            {
                jsonList = newJson["Variants"].list;
                if (jsonList != null)
                {
                    foreach (JSONObject obj in jsonList)
                    {
                        VariantsObj var = new VariantsObj(obj.ToString());
                        if (variants.ContainsKey(var.name))
                        {
                            var.current = variants[var.name].current;   // Get "current" from local settings
                        }
                        // Keeps the index inside the new list: a stored index 4 with three bundled
                        // variants becomes 2.
                        if (var.current > var.variants.Count - 1)
                            var.current = var.variants.Count - 1;           // Keep "current" within variants range
                        variants[var.name] = var;
                    }
                }
            }
            // Load Integers
            if (newJson.HasField("Integers"))
            {
                jsonList = newJson["Integers"].list;
                if (jsonList != null)
                {
                    foreach (JSONObject obj in jsonList)
                    {
                        IntegerObj itg = new IntegerObj(obj.ToString());
                        if (integers.ContainsKey(itg.name))
                        {
                            itg.Set(integers[itg.name].value);   // Get "current" from local settings
                        }
                        integers[itg.name] = itg;
                    }
                }
            }
            // Load Floats
            if (newJson.HasField("Floats"))
            {
                jsonList = newJson["Floats"].list;
                if (jsonList != null)
                {
                    foreach (JSONObject obj in jsonList)
                    {
                        FloatObj flt = new FloatObj(obj.ToString());
                        if (floats.ContainsKey(flt.name))
                        {
                            flt.Set(floats[flt.name].value);   // Get "current" from local settings
                        }
                        floats[flt.name] = flt;
                    }
                }
            }

            // Load Units
            if (newJson.HasField("Units"))
            {
                jsonList = newJson["Units"].list;
                if (jsonList != null)
                {
                    foreach (JSONObject obj in jsonList)
                    {
                        UnitObj unt = new UnitObj(obj.ToString());
                        if (units.ContainsKey(unt.name))
                        {
                            unt.Set(units[unt.name].value);   // Get "current" from local settings
                        }
                        units[unt.name] = unt;
                    }
                }
            }

            // Load Input fields
            if (newJson.HasField("InputFields"))
            {
                jsonList = newJson["InputFields"].list;
                if (jsonList != null)
                {
                    foreach (JSONObject obj in jsonList)
                    {
                        InputFieldObj ifld = new InputFieldObj(obj.ToString());
                        if (texts.ContainsKey(ifld.name))
                        {
                            // A plain assignment here, unlike the SetValue call used in
                            // AddInputFieldObj.
                            ifld.value = texts[ifld.name].value;   // Get "current" from local settings
                        }
                        texts[ifld.name] = ifld;
                    }
                }
            }

            // The merged result is saved through the static Save, which relies on self already
            // being set.
            Settings.Save();

            Resources.UnloadUnusedAssets();

            return true;
        }

        /// <summary>
        /// If file for settings is not exist - loads default settings file and saves it into file
        /// If file is exsist - loads data from file
        /// </summary>
        private void LoadFromLocal()
        {
            // Null or empty text for settingsFullPath falls back to the bundled resource; anything
            // else is parsed as the local settings JSON.
            string json = IO.ReadFromFile(settingsFullPath);       // Get local
            if (string.IsNullOrEmpty(json))
            {
                TakeFromResources();
            }
            else
            {
                Load(new JSONObject(json));
            }
        }

        /// <summary>
        /// Adds objects into there dictionaries
        /// </summary>
        /// <param name="json"></param>
        private void Load(JSONObject json)
        {
            // Load categories
            List<JSONObject> jsonList;
            // Entries go in with Dictionary.Add, so a name repeated in the JSON, or one already
            // present, throws ArgumentException; Awake calls this with empty dictionaries. Each
            // section is optional, and a section whose list is null is skipped.
            if (json.HasField("Categories"))
            {
                jsonList = json["Categories"].list;
                if (jsonList != null)
                {
                    foreach (JSONObject obj in jsonList)
                    {
                        SettingsCategory cat = new SettingsCategory(obj);
                        categories.Add(cat.categoryName, cat);
                    }
                }
            }

            // Load Variants
            if (json.HasField("Variants"))
            {
                jsonList = json["Variants"].list;
                if (jsonList != null)
                {
                    foreach (JSONObject obj in jsonList)
                    {
                        VariantsObj var = new VariantsObj(obj.ToString());
                        variants.Add(var.name, var);
                    }
                }
            }
            // Load Integers
            if (json.HasField("Integers"))
            {
                jsonList = json["Integers"].list;
                if (jsonList != null)
                {
                    foreach (JSONObject obj in jsonList)
                    {
                        IntegerObj itg = new IntegerObj(obj.ToString());
                        integers.Add(itg.name, itg);
                    }
                }
            }
            // Load Floats
            if (json.HasField("Floats"))
            {
                jsonList = json["Floats"].list;
                if (jsonList != null)
                {
                    foreach (JSONObject obj in jsonList)
                    {
                        FloatObj flt = new FloatObj(obj.ToString());
                        floats.Add(flt.name, flt);
                    }
                }
            }

            // Load Units
            if (json.HasField("Units"))
            {
                jsonList = json["Units"].list;
                if (jsonList != null)
                {
                    foreach (JSONObject obj in jsonList)
                    {
                        UnitObj unt = new UnitObj(obj.ToString());
                        units.Add(unt.name, unt);
                    }
                }
            }

            // Load Input fields
            if (json.HasField("InputFields"))
            {
                jsonList = json["InputFields"].list;
                if (jsonList != null)
                {
                    foreach (JSONObject obj in jsonList)
                    {
                        InputFieldObj ifld = new InputFieldObj(obj.ToString());
                        texts.Add(ifld.name, ifld);
                    }
                }
            }
        }

        /// <summary>
        /// Repeated calls while the saving flag is set do nothing, so several changes in a row lead
        /// to a single SaveAction.
        /// </summary>
        public static void Save()
        {
            if (!self.saving)
            {
                CommonManager.Coroutine(self.SaveAction);
                self.saving = true;
            }
        }

        /// <summary>
        /// Clears the flag after writing, so the next Save call can schedule another write.
        /// </summary>
        private void SaveAction()
        {
            SaveSelf();
            saving = false;
        }
        private void SaveSelf()
        {
            // Writes immediately, with no saving flag involved; SaveAndClose relies on this to
            // write even while a Save is pending.
            Config_CYRORIX.MarkChanges();

            // Collect each value and save into JSON
            JSONObject json = GetJson();

            // Save JSON file into settingsFullPath
            IO.SaveToFile(settingsFullPath, json.ToString());
        }
        /// <summary>
        /// Field names match exactly what Load and ActualizeFromResources read, so text built here,
        /// once read back by Load, restores the same dictionaries and category lists. Entry text
        /// comes from each object's GetJson and each category's GetJsonString, and dictionary
        /// enumeration order sets their order in the output.
        /// </summary>
        private JSONObject GetJson()
        {
            JSONObject json = new JSONObject();

            // Save Variants
            JSONObject var = new JSONObject();
            foreach (var pair in variants)
            {
                var.Add(new JSONObject(pair.Value.GetJson()));
            }

            // Save Integers
            JSONObject itg = new JSONObject();
            foreach (var pair in integers)
            {
                itg.Add(new JSONObject(pair.Value.GetJson()));
            }

            // Save Floats
            JSONObject flt = new JSONObject();
            foreach (var pair in floats)
            {
                flt.Add(new JSONObject(pair.Value.GetJson()));
            }

            // Save Units
            JSONObject unt = new JSONObject();
            foreach (var pair in units)
            {
                unt.Add(new JSONObject(pair.Value.GetJson()));
            }

            // Save InputFields
            JSONObject ifld = new JSONObject();
            foreach (var pair in texts)
            {
                ifld.Add(new JSONObject(pair.Value.GetJson()));
            }

            // Save categories
            JSONObject cat = new JSONObject();
            foreach (var pair in categories)
            {
                cat.Add(pair.Value.GetJsonString());
            }

            json.AddField("Variants", var);
            json.AddField("Integers", itg);
            json.AddField("Floats", flt);
            json.AddField("Units", unt);
            json.AddField("InputFields", ifld);
            json.AddField("Categories", cat);

            return json;
        }

        /// <summary>
        /// Calls event After value changed and saves values
        /// </summary>
        /// <param name="valueName"></param>
        public void ValueChanged(string valueName)
        {
            // After-change listeners run first, then Save writes the new state, so a listener that
            // changes further values is included in the same save.
            if (afterChangeEvents.ContainsKey(valueName))
                afterChangeEvents[valueName].Invoke();
            Settings.Save();
        }
        public void BeforeValueChanged(string valueName, object value, VoidMethod changes)
        {
            // Without a conditional for the name, the change runs at once. Otherwise the change
            // delegate, the proposed value and true are handed to CheckConditions, and running
            // changes is left to the ConditionalEvent.
            if (beforeChangeEvents.ContainsKey(valueName))
                beforeChangeEvents[valueName].CheckConditions(changes, value, true);
            else
                changes();
        }

        /// <summary>
        /// Calls event After visibility changed
        /// </summary>
        /// <param name="valueName"></param>
        /// <param name="isActive"></param>
        public void VisibilityChanged(string valueName, bool isActive)
        {
            // Names with no visibility listener are ignored.
            if (visibilityEvents.ContainsKey(valueName))
                visibilityEvents[valueName].Invoke(isActive);
        }

        /// <summary>
        /// Calls event After accepting changed value
        /// </summary>
        /// <param name="valueName"></param>
        public void ValueAccepted(string valueName)
        {
            // Names with no acceptation listener are ignored; nothing is saved here.
            if (acceptationEvents.ContainsKey(valueName))
                acceptationEvents[valueName].Invoke();
        }
    }
}
