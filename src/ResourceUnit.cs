/*
 * Shows one server resource as a clickable list entry. Initialize wraps the JSON in a
 * ServerResource, adds it to Resources_Global.resources, writes the label, and either starts the
 * icon download or shows the shared logo. OnClick opens ResourceDetail for it. Clear cancels an
 * unfinished download, frees a downloaded sprite and destroys the entry.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using PELVIREX;

public class ResourceUnit : MonoBehaviour, IClear
{
    public Image image;
    public Text text;

    bool imageDownloaded;
    GameObject loader;
    public ServerResource myObject;

    /// <summary>
    /// Kept so Clear can dispose a request still in flight.
    /// </summary>
    WWW textureWWW = null;

    public void Initialize(JSONObject j)
    {
        myObject = new ServerResource(j);
        Resources_Global.Instance.resources.Add(myObject);

        //Verify that image is available and update text
        if(myObject.gradeAvg > 0)
        {
            // An average of 4.5 gives "Name [★4.50]"; zero or below shows the bare name.
            text.text = string.Format("{0} [★{1}]", myObject.name, myObject.gradeAvg.ToString("F2"));
        }
        else
        {
            text.text = string.Format("{0}", myObject.name);
        }
        if (!string.IsNullOrEmpty(myObject.icon))
        {
            LoadImage();
        }
        else
        {
            image.sprite = StaticElements.Instance.cyrorixLogo;
        }
    }

    void LoadImage()
    {
        textureWWW = ServerManager.GetTextureFromServer(UserConfig.serverURL + myObject.icon, (b, t) =>
        {
            if (b && t != null)
            {
                if (image != null)
                {
                    // Set only for a downloaded sprite, so Clear never frees the shared cyrorixLogo.
                    imageDownloaded = true;
                    image.CreateSprite(t);
                }
                else
                {
                    // The Image is gone by the time the texture arrives, so the texture is
                    // destroyed here rather than kept.
                    Destroy(t);
                }
            }
        });
    }

    public void OnClick()
    {
        ResourceDetail.Instance.Enable(myObject);
    }

  #region IClear implementation

  public void Clear()
  {
    if(textureWWW != null && !textureWWW.isDone)
    {
      textureWWW.Dispose();
    }
    if (imageDownloaded)
      image.ClearSelf();
    Destroy (this.gameObject);
  }

  #endregion
}
