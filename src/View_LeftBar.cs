/*
 * Copies a View's title and icon into the left bar; the single instance is found lazily among all
 * loaded objects, inactive ones included.
 */
using PELVIREX;
using UnityEngine;
using UnityEngine.UI;

public class View_LeftBar : MonoBehaviour
{
	public Image iconImage;
	public Text titleText;

	static View_LeftBar instance;
	public static View_LeftBar Instance
	{
		get
		{
			if (instance == null)
			{
				instance = Resources.FindObjectsOfTypeAll(typeof(View_LeftBar))[0] as View_LeftBar;
			}
			return instance;
		}
	}

	public void Enable(View v)
	{
		titleText.text = v.viewTitle;
		iconImage.sprite = v.viewIcon;
	}
}
