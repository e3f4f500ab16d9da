/*
 * Gives the child buttons a single-choice highlight: clicking one paints it with the selected
 * color and every other one with the unselected color. Start collects the buttons, including
 * inactive ones, and adds one click listener to each. OnEnable can reset the highlight to the
 * `firstSelected` index.
 */
using PELVIREX;
using UnityEngine;
using UnityEngine.UI;

public class BtnsGroup : MonoBehaviour
{
    /// <summary>
    /// If this index matches no button, OnEnable paints every button as unselected.
    /// </summary>
    public int firstSelected = 0;
    Button[] buttons;
    public bool reselectOnEnable = true;

    // Start is called before the first frame update
    void Start()
    {
        buttons = gameObject.GetComponentsInChildren<Button>(true);

        for (int i = 0; i < buttons.Length; i++)
        {
            // Copies the loop index, because a lambda that captured `i` would see its final value.
            int id = i;

            buttons[i].onClick.AddListener(() =>
            {
                // Reads the `buttons` field when clicked, so it uses the array most recently
                // collected by OnEnable.
                foreach (Button button in buttons)
                {
                    if (button != buttons[id])
                    {
                        button.image.color = ColorsController.Instance.unselectedButton;
                    }
                    else
                    {
                        button.image.color = ColorsController.Instance.selectedButton;
                    }
                }
            });
        }
    }

    private void OnEnable()
    {
        if (reselectOnEnable)
        {
            // Collects the buttons again because Unity calls OnEnable before Start, so on the
            // first enable the array is still unset.
            buttons = gameObject.GetComponentsInChildren<Button>(true);

            for (int i = 0; i < buttons.Length; i++)
            {
                if (i != firstSelected)
                {
                    buttons[i].image.color = ColorsController.Instance.unselectedButton;
                }
                else
                {
                    buttons[i].image.color = ColorsController.Instance.selectedButton;
                }
            }
        }
    }
}
