/*
 * Small menu component that shows or hides its own game object and sets the text of its title
 * label.
 */
using UnityEngine;
using UnityEngine.UI;

public class PictogramEditMenu : MonoBehaviour
{
    public Text title;

    public void Set(bool active)
    {
        gameObject.SetActive(active);
    }

    public void Enable()
    {
        gameObject.SetActive(true);
    }

    public void Disable()
    {
        gameObject.SetActive(false);
    }

    public void SetText(string text)
    {
        title.text = text;
    }
}
