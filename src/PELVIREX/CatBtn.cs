/*
 * A button for one settings category. Init stores the category name and localizes the label, Click
 * asks Settings to show that category, and the setters recolor the button.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PELVIREX
{
    public class CatBtn : MonoBehaviour
    {
        public string category;
        public Text text;

        public void Init(string catName)
        {
            category = catName;
            var ltu = text.gameObject.AddComponent<LanguageTextUnit>();
            ltu.parameters.Add(new LanguageTextUnitParam(catName));
        }

        public void Click()
        {
            Settings.ShowCategory(category);
        }

        public void SetImageColor(Color color)
        {
            // Expects an Image on the same GameObject.
            GetComponent<Image>().color = color;
        }

        public void SetTextColor(Color color)
        {
            text.color = color;
        }
    }
}
