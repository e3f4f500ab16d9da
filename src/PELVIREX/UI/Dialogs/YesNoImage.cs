/*
 * Shows a titled picture with accept and back actions. Create instantiates the prefab held by
 * UniversalElements and calls Enable. Enable builds a sprite from the texture and registers
 * Disable as the left menu's return method, so the menu can close the dialog. Both actions run
 * their callback, close the dialog and clear that return method.
 */
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using PELVIREX;

namespace PELVIREX.UI.Dialogs
{
    public class YesNoImage : MonoBehaviour
    {
        public Image image;
        public Text title;
        private Texture2D myTexture;
        private bool assetPicture;

        public VoidMethod acceptCallback;
        public VoidMethod backCallback;

        public static void Create(string _title, Texture2D _texture, VoidMethod _backCallback, VoidMethod _acceptCallback, bool isTextureAsset, int siblingIndex = 0)
        {
            GameObject yni = GameObject.Instantiate(UniversalElements.Instance.yesNoImage);
            UniversalElements.ResetElementInCanvas(yni.GetComponent<RectTransform>());
            yni.GetComponent<YesNoImage>().Enable(_title, _texture, _backCallback, _acceptCallback, isTextureAsset);
        }

        public void Enable(string _title, Texture2D texture, VoidMethod _backCallback, VoidMethod _acceptCallback, bool isTextureAsset)
        {
            assetPicture = isTextureAsset;
            myTexture = texture;
            // The sprite covers the whole texture with its pivot at the centre; Disable destroys
            // it with the dialog.
            image.sprite = Sprite.Create(myTexture, new Rect(0, 0, myTexture.width, myTexture.height), new Vector2(0.5f, 0.5f));
            title.text = _title;

            backCallback = _backCallback;
            acceptCallback = _acceptCallback;

            // This registration is undone by the null passed to SetReturnMethod in AcceptAction
            // and BackAction.
            View_LeftMenu.Instance.SetReturnMethod(Disable);
        }

        public void ReadMessage()
        {
            SpeakerController.Read(title.text, true);
        }

        public void AcceptAction()
        {
            acceptCallback();
            Disable();
            View_LeftMenu.Instance.SetReturnMethod(null);
        }

        public void BackAction()
        {
            // The back callback may be null; it is then skipped and the dialog still closes.
            if (backCallback != null)
            {
                backCallback();
            }
            Disable();
            View_LeftMenu.Instance.SetReturnMethod(null);
        }

        void Disable()
        {
            // The texture is destroyed only when the caller marked the picture as not a shared
            // asset, since destroying an asset texture would break its other users; the sprite
            // made in Enable is always this dialog's own.
            if (!assetPicture)
            {
                Destroy(myTexture);
            }
            Destroy(image.sprite);
            Destroy(gameObject);
        }
    }
}
