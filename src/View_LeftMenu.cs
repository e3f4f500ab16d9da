/*
 * Runs the side menu for whichever View is current: Enable records the view, shows its title,
 * icon, edit state and sub-menu, and drops any back action. Escape runs a one-shot back action set
 * through SetReturnMethod, or else goes home through GoHome, which closes the current view and
 * opens View_Menu. The current view's edit mode also answers IsGranted.
 */
using PELVIREX;
using UnityEngine;
using UnityEngine.UI;

public class View_LeftMenu : MonoBehaviour, IGrantedEntry
{
	public Image iconImage;
	public GameObject editIcon, menuIcon, changeViewBtn, infoIcon, newVersionButton;
	public Text titleText;
	public GameObject wideMenu;
	public GameObject[] subMenus;

	View actualView;
	VoidMethod returnMethod;

	static View_LeftMenu instance;
	public static View_LeftMenu Instance
	{
		get
		{
			if (instance == null)
			{
				instance = Resources.FindObjectsOfTypeAll(typeof(View_LeftMenu))[0] as View_LeftMenu;
			}
			return instance;
		}
	}

    /// <summary>
    /// Every button inside a sub-menu also closes the wide menu, and the first back action after
    /// start goes home.
    /// </summary>
    private void Start()
    {
		foreach (var smo in subMenus)
		{
			var buttons = smo.GetComponentsInChildren<Button>();
			foreach (var b in buttons)
			{
				b.onClick.AddListener(DisableWideMenu);
			}
		}

        returnMethod = delegate
        {
            GoHome();
        };
    }

    /// <summary>
    /// The stored back action is used once and then dropped, so a second Escape goes home.
    /// </summary>
    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (returnMethod != null)
            {
                returnMethod();
                returnMethod = null;
            }
            else
            {
                GoHome();
            }
        }
    }

	public void EnableNewVersionButton(string version)
    {
		Instance.newVersionButton.SetActive(true);
    }

	public void NewVersionButton()
    {
		Instance.newVersionButton.SetActive(false);
    }

	public View GetCurrentView()
	{
		return actualView;
	}

	public void SetReturnMethod(VoidMethod method)
	{
		this.returnMethod = method;
	}

	public void Enable(View v)
	{
		actualView = v;

		if (!string.IsNullOrEmpty(v.viewTitle))
		{
			titleText.text = v.viewTitle;
		}
		
		SetActiveMenu(v);
		// Cleared on every view change, so a back action set for the previous view never runs for
		// the new one.
		returnMethod = null;
	}

	/// <summary>
	/// All sub-menus are hidden first so only the given view's menu stays open; a null view only
	/// hides them.
	/// </summary>
	public void SetActiveMenu(View v)
	{
		foreach (var smo in subMenus)
		{
			smo.SetActive(false);
		}
		if (v != null)
		{
			actualView = v;
			if (actualView == null)
            {
				Extensions.Log("VIEW NULL", string.Empty);
            }
			// The edit icon colour shows edit mode: selectedButton while editing, outstanding
			// otherwise.
			editIcon.GetComponent<Image>().color = actualView.inEditMode ? ColorsController.Instance.selectedButton : ColorsController.Instance.outstanding;
			if (v.viewMenu != null)
			{
				menuIcon.SetActive(true);
				v.viewMenu.SetActive(true);
			}
			else
			{
				menuIcon.SetActive(false);
			}
			if (v.viewIcon != null)
			{
				iconImage.sprite = v.viewIcon;
			}
			editIcon.SetActive(v.editable);
		}
	}

	public void InfoButton()
	{
		if (actualView != null)
		{
			Application.OpenURL(actualView.tutorialLink);
		}
	}

	public void EditButton()
	{
		actualView.EditMode();
		editIcon.GetComponent<Image>().color = actualView.inEditMode ? ColorsController.Instance.selectedButton : ColorsController.Instance.outstanding;
	}

	public void ChangeViewLayoyut()
	{

	}

	/// <summary>
	/// Also closes the tutorial popup and the picker if they are open; an open keyboard is
	/// cancelled even when no view is current.
	/// </summary>
	public void GoHome()
	{
		if (actualView != null)
		{
			actualView.Disable();
			View_Menu.Instance.Enable();
			if (Tutorial_PopUp.Instance.IsActive())
            {
				Tutorial_PopUp.Instance.Disable();
            }
			if (View_PickElements.Instance.isActiveAndEnabled)
            {
				View_PickElements.Instance.Disable();
			}
		}
		if (MyKeyboard.currentKeyboard != null)
		{
			MyKeyboard.currentKeyboard.Cancel();
		}
	}

	/// <summary>
	/// The wide menu opens only for views that have a sub-menu.
	/// </summary>
	public void EnableWideMenu()
	{
		if (actualView.viewMenu != null)
		{
			wideMenu.SetActive(true);
		}
	}

	public void DisableWideMenu()
	{
		wideMenu.SetActive(false);
	}

	public bool IsGranted()
	{
		return actualView.inEditMode;
	}
}
