/*
 * Main menu: each button closes the menu and opens another view, while Enable fills in the user
 * name, today's task count and the avatar. The avatar is loaded from the user's PNG file when the
 * menu is shown and destroyed on Disable, so each opening reads the file again.
 */
using PELVIREX;
using PELVIREX.UI.Dialogs;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class View_Menu : View
{
	int puzzleLevel;
	public Text taskCount, loginAs;
	public Image avatar;
	public GameObject keyboardButton;

	static View_Menu instance;

	public static View_Menu Instance
	{
		get
		{
			if (instance == null)
			{
				instance = Resources.FindObjectsOfTypeAll(typeof(View_Menu))[0] as View_Menu;
			}
			return instance;
		}
	}

    public void LoadAvatar()
    {
		// Loads only when a file named by the user id exists and no sprite is set yet, so a
		// repeated Enable does not load twice. IO.AddRequest hands the bytes to the callback,
		// where LoadImage resizes the 100 by 100 texture to the image's size before the sprite
		// covers it whole with a centred pivot.
		if (File.Exists(UserConfig.avatarPath + UserConfig.USER_ID + ".png") && avatar.sprite == null)
        {
			Extensions.Log("AV: Avatar found", string.Empty);
			avatar.enabled = true;
			IO.AddRequest(UserConfig.avatarPath + UserConfig.USER_ID + ".png", (bytes, o) =>
			 {
				 Texture2D tex = new Texture2D(100, 100);
				 tex.LoadImage(bytes);
				 avatar.sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(.5f, .5f));
			 });
        }
		else
        {
			return;
        }
    }

	public void GoToPassport()
	{
		Disable();
		View_Passport.Instance.Enable();
	}

	public void GoToResources()
	{
		Disable();
		View_Resources.Instance.Enable();
	}

	/// <summary>
	/// Textures and sprites made at runtime must be destroyed explicitly; clearing the sprite
	/// afterwards lets LoadAvatar load again.
	/// </summary>
	void ClearAvatar()
	{
		if (avatar.sprite != null)
		{
			if (avatar.sprite.texture != null)
			{
				Destroy(avatar.sprite.texture);
			}
			Destroy(avatar.sprite);
			avatar.sprite = null;
			avatar.enabled = false;
		}
	}

	public void ShowKeyboard()
	{
		MyKeyboard.Create();
	}

	public override void Disable()
	{
		base.Disable();
		ClearAvatar();
	}

	public void GoToEnterteinment()
	{
		Disable();
		View_Entertaiment.Instance.Enable();
	}

	public void ShowBook()
	{
		Disable();
		View_Book.Instance.Enable();
	}

	void NewSuggestionsCallback(object o)
	{
		if (o != null)
		{
			List<int> newSuggestions = o as List<int>;
			if (newSuggestions.Count > 0)
			{

			}
		}
		Enable();
	}

	public void SentenceMaker()
	{
		Disable();
		View_Main.Instance.Enable();
	}

	public override void Enable()
	{
		base.Enable();
		loginAs.text = string.Format("{0}", UserConfig.USER_NAME);
		taskCount.text = View_TaskManager.Instance.GetTodaysTasks().ToString();
		LoadAvatar();
	}

	public void Communicator()
	{
		Disable();
		View_Communicate.Instance.Enable();
	}
	
	/// <summary>
	/// Closes the wide side menu before leaving for settings.
	/// </summary>
	public void GoToSettings()
	{
		View_LeftMenu.Instance.DisableWideMenu();
		Disable();
		View_Settings.Instance.Enable();
	}

	public void ShowTasks()
	{
		Disable();
		View_TaskManager.Instance.Enable();
	}

	public void Help()
	{
		Disable();
		Tutorial.Instance.Enable();
	}

	public void Exit()
	{
		// PopUpYesNo takes the no action first, so only the yes answer turns the app off.
		PopUpYesNo.Create("Zamknąć aplikację?", null, CommonManager.TurnOff);
	}

	public void Book()
	{
	}
}
