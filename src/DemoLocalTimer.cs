/*
 * Adds up the time the app runs across sessions in PlayerPrefs and shows an information dialog
 * once the stored total passes a fixed threshold.
 */
using UnityEngine;

using PELVIREX.UI.Dialogs;
using static PELVIREX.CommonManager;

public class DemoLocalTimer : MonoBehaviour
{
	private static DemoLocalTimer instance;
	float time;

	public static DemoLocalTimer Instance
	{
		get
		{
			if (instance == null)
			{
				// FindObjectsOfTypeAll also returns inactive objects, so the instance can be found
				// while it is disabled.
				instance = Resources.FindObjectsOfTypeAll(typeof(DemoLocalTimer))[0] as DemoLocalTimer;
			}
			return instance;
		}
	}

	public void Enable()
	{
		enabled = true;
		if (PlayerPrefs.HasKey("localTimer") == false)
		{
			PlayerPrefs.SetFloat("localTimer", 0);
		}
	}

	private void OnApplicationPause(bool isPaused)
	{
		if (isPaused == false && CyrorixDemo.IsDemo())
		{
			ActualizeTimer();
		}
	}

	public void ActualizeTimer()
	{
		if (PlayerPrefs.HasKey("localTimer") == false)
		{
			PlayerPrefs.SetFloat("localTimer", 0);
		}
		if (Time.realtimeSinceStartup < 0) { return; }
		// Adds only the time since the previous call; time starts at 0, so the first call adds
		// everything since startup. Example: calls at 30 s and 50 s add 30 and then 20.
		float f = Time.realtimeSinceStartup - time;
		float timer = PlayerPrefs.GetFloat("localTimer");
		timer += f;
		PlayerPrefs.SetFloat("localTimer", timer);
		time = Time.realtimeSinceStartup;
		// The total is kept in seconds, because realtimeSinceStartup is in seconds.
		if (timer > 1209600)
		{
			Information.Create("Okres próbny aplikacji minął", "Jeżeli spodobała Ci się aplikacja, to odwiedź sklep na www.shop.example", () => { Application.OpenURL("https://www.shop.example"); TurnOff(); }, Information.InfoType.Info);
		}
	}
}
