using UnityEngine;
using UnityEngine.UI;

namespace PELVIREX
{
    /// <summary>
    /// Slider settings entry for IntegerObj, FloatObj and UnitObj, with the same entry, cancel and
    /// accept flow as DropdownSet. The value text shows the number in the value's format (and unit).
    /// </summary>
    public class SliderSet : InstanceSet, ISetMenuElement
    {
        public Text nameText;
        public Slider slider;
        public Text valueText;

        float entryValue;
        float currentValue;
        bool initialized = false;
        string key;

        // Applies a slider value to the setting and returns the text to show.
        System.Func<float, string> apply;

        public void Init(IntegerObj integerObj, Settings settings)
        {
            slider.wholeNumbers = true;
            Prepare(integerObj, integerObj.min, integerObj.max, integerObj.value, settings, v =>
            {
                integerObj.Set(Mathf.RoundToInt(v));
                return integerObj.value.ToString();
            });
        }

        public void Init(FloatObj floatObj, Settings settings)
        {
            slider.wholeNumbers = false;
            Prepare(floatObj, floatObj.min, floatObj.max, floatObj.value, settings, v =>
            {
                floatObj.Set(v);
                return floatObj.GetText();
            });
        }

        public void Init(UnitObj unitObj, Settings settings)
        {
            Init((FloatObj)unitObj, settings);
        }

        void Prepare(SettingObj obj, float min, float max, float value, Settings settings, System.Func<float, string> apply)
        {
            key = obj.name;
            this.apply = apply;

            var ltu = nameText.gameObject.AddComponent<LanguageTextUnit>();
            ltu.parameters.Add(new LanguageTextUnitParam(obj.name));

            slider.minValue = min;
            slider.maxValue = max;
            slider.value = value;
            entryValue = value;
            currentValue = value;
            valueText.text = apply(value);
            slider.onValueChanged.AddListener(OnValueChange);

            this.settings = settings;
            this.initialized = true;
            ParentCtrl(obj);
        }

        /// <summary>
        /// Settings may hold the change back; the value and text change only when it runs the
        /// action.
        /// </summary>
        public void OnValueChange(float value)
        {
            if (initialized)
            {
                settings.BeforeValueChanged(key, value, () =>
                {
                    currentValue = value;
                    valueText.text = apply(value);
                    settings.ValueChanged(key);
                });
            }
        }

        public void Cancel()
        {
            initialized = false;
            slider.value = entryValue;
            initialized = true;
            currentValue = entryValue;
            valueText.text = apply(entryValue);
            settings.ValueChanged(key);
        }

        public void Accept()
        {
            if (entryValue != currentValue)
                settings.ValueAccepted(key);
            entryValue = currentValue;
        }
    }
}
