/*
 * A contact entry that shows an avatar from a local file, downloading it into the avatar folder
 * first when the file is missing. Sign and UnSign toggle the right_sign image.
 */
using PELVIREX;
using UnityEngine;

public class MessangerClient_Prefab : UniversalBreak
{
    public UnityEngine.UI.Image right_sign;
    private bool imageCreated;
    public void LoadAvatar(string avatar)
    {
        if (System.IO.File.Exists(UserConfig.avatarPath + avatar))        
            LoadFile(avatar);      
        else
        {
            var paths = new System.Collections.Generic.List<string>();
            paths.Add(avatar);
            // The completion ignores its success flag. LoadFile checks again that the file exists,
            // so a failed download leaves the avatar unset.
            ServerManager.Download(paths, "http://app.example/files/contacts/", UserConfig.avatarPath, delegate (bool success)
            {
                LoadFile(avatar);
            },null,false, "downloadAvatar");
        }
    }

    private void LoadFile(string avatar)
    {
        if (System.IO.File.Exists(UserConfig.avatarPath + avatar))
        {
            IO.AddRequest(UserConfig.avatarPath + avatar, delegate (byte[] bytes, object o)
            {
                if (img != null)
                {
                    img.gameObject.SetActive(true);
                    // LoadImage replaces the 1x1 texture's size and contents with the decoded
                    // image.
                    Texture2D t2d = new Texture2D(1, 1, TextureFormat.RGBA32, false);
                    t2d.LoadImage(bytes);
                    img.sprite = Sprite.Create(t2d, new Rect(0.0f, 0.0f, t2d.width, t2d.height), new Vector2(0.5f, 0.5f));
                    imageCreated = true;
                }
            });
        }
    }
    public override void Clear()
    {
        // Only a sprite created by LoadFile is cleared, and pending avatar downloads are disposed
        // before the base Clear runs.
        if(imageCreated)
            img.ClearSelf();
        ServerManager.DisposeCollection("downloadAvatar");
        base.Clear();
    }
    public void Sign()
    {
        right_sign.gameObject.SetActive(true);
        right_sign.enabled = true;
    }
    public void UnSign()
    {
        right_sign.gameObject.SetActive(false);
        right_sign.enabled = false;
    }
}
