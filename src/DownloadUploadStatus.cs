/*
 * Shows a download or upload icon with a percentage and hides itself after framesForLate frames
 * pass without a new progress call.
 */
using UnityEngine;
using UnityEngine.UI;

public class DownloadUploadStatus : MonoBehaviour
{
	private static DownloadUploadStatus instance;

	public Sprite downloadSprite;
	public Sprite uploadSprite;
	public Text statusText;
	public Image img;
	public int framesForLate = 20;
	private int framesLeft = 20;
	private bool downloading = true;
    
    public static DownloadUploadStatus Instance
    {
        get
        {
            if (instance == null)
            {
                instance = Resources.FindObjectsOfTypeAll(typeof(DownloadUploadStatus))[0] as DownloadUploadStatus;
            }
            return instance;
        }
    }

    private void LateUpdate()
	{
		// LateUpdate runs only while the object is active, so the countdown restarts with each
		// Actualize call, which resets framesLeft and activates the object.
		if (framesLeft > 0)
		{
			framesLeft--;
		}
		else
		{
			gameObject.SetActive(false);
		}
	}

	public void SetImage(bool download)
	{
		if (!download)
		{
			img.sprite = uploadSprite;
		}
		else
		{
			img.sprite = downloadSprite;
		}
		downloading = download;
	}

	public void ActualizeDownload(float progress)
	{
		// A download progress call switches the icon back to download after an upload.
		if (!downloading)
		{
			img.sprite = downloadSprite;
			downloading = true;
		}
		Actualize(progress);
	}

	public void Actualize(int progress)
	{
		gameObject.SetActive(true);
		framesLeft = framesForLate;
		// Zero or negative progress clears the text, while the object stays visible.
		if(progress > 0)
			statusText.text = string.Format("{0} %", progress);
		else
			statusText.text = string.Empty;
	}

	public void Actualize(float progress)
	{
		gameObject.SetActive(true);
		framesLeft = framesForLate;
		// Progress is a 0 to 1 fraction, e.g. 0.456 becomes "46 %".
		if (progress > 0)
			statusText.text = string.Format("{0} %", (progress * 100).ToString("F0"));
		else
			statusText.text = string.Empty;
	}
}
