/*
 * Binds one picker unit's text field and slider to the range of a TimePickerUnit and keeps the two
 * in sync. Up, Down, slider moves and edits show the value padded to two digits.
 */
using UnityEngine;
using UnityEngine.UI;

public class TimePickerUnitPrefab : MonoBehaviour
{
    public TimePickerUnit mainUnit;
    public InputField digit;
    public Slider slider;

    public void Initialize(TimePickerUnit unit)
    {
        mainUnit = unit;
        digit.text = unit.current.ToString();
        slider.minValue = unit.min;
        slider.maxValue = unit.max;
        slider.value = unit.current;
    }

    public void Up()
    {
        int val = int.Parse(digit.text);
        val++;
        // Up and Down wrap around: with min 0 and max 59, Up on 59 gives "00" and Down on 0 gives
        // "59".
        if (val > mainUnit.max)
        {
            val = mainUnit.min;
        }
        digit.text = val.ToString("D2");
        slider.value = val;
    }

    public void Down()
    {
        int val = int.Parse(digit.text);
        val--;
        if (val < mainUnit.min)
        {
            val = mainUnit.max;
        }
        digit.text = val.ToString("D2");
        slider.value = val;
    }

    public void OnSliderValueChanged()
    {
        digit.text = ((int)slider.value).ToString("D2");
    }

    public void OnEndEdit()
    {
        if (string.IsNullOrEmpty(digit.text))
        {
            digit.text = mainUnit.current.ToString("D2");
        }
        int val = int.Parse(digit.text);
        // Empty or out-of-range input falls back to the unit's current value; for example, "75"
        // with max 59 shows current again. The text is then re-padded and copied to the slider.
        if(val < mainUnit.min || val > mainUnit.max)
        {
            digit.text = mainUnit.current.ToString("D2");
        }
        digit.text = int.Parse(digit.text).ToString("D2");
        slider.value = int.Parse(digit.text);
    }
}
