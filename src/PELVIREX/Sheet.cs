using UnityEngine;
using UnityEngine.UI;

namespace PELVIREX
{
    /// <summary>
    /// Base of the picture editors (Painter, PictogramComposer, PictogramCrop): holds the edited
    /// texture tex shown on the RawImage img of the sheet object, fits the sheet into its parent
    /// keeping the picture's aspect, and opens the editor with OnRun.
    /// </summary>
    public class Sheet : MonoBehaviourPELVIREX
    {
        public GameObject sheet;
        public RawImage img;

        [HideInInspector] public Texture2D tex;

        /// <summary>
        /// Screen units per texture pixel of the fitted sheet.
        /// </summary>
        public float ScaleFactor { get; private set; } = 1f;

        /// <summary>
        /// The picture being edited.
        /// </summary>
        public Texture2D Texture { get { return tex; } }

        /// <summary>
        /// Opens the editor on a picture: a copy of it when createNewTexture, else the texture
        /// itself.
        /// </summary>
        public void OpenSelf(Texture2D texture, bool createNewTexture)
        {
            if (createNewTexture)
            {
                Texture2D copy = new Texture2D(texture.width, texture.height, TextureFormat.RGBA32, false);
                copy.SetPixels32(texture.GetPixels32());
                copy.Apply();
                texture = copy;
            }
            OpenWith(texture);
        }

        /// <summary>
        /// Opens the editor on a new white picture of the given size.
        /// </summary>
        public void OpenSelf(int width, int height)
        {
            Texture2D texture = new Texture2D(width, height, TextureFormat.RGBA32, false);
            Color32[] colors = new Color32[width * height];
            for (int i = 0; i < colors.Length; i++)
                colors[i] = new Color32(255, 255, 255, 255);
            texture.SetPixels32(colors);
            texture.Apply();
            OpenWith(texture);
        }

        void OpenWith(Texture2D texture)
        {
            tex = texture;
            gameObject.SetActive(true);
            if (img != null)
                img.texture = tex;
            if (sheet != null && sheet.transform.parent != null)
                Adjust(sheet.GetComponent<RectTransform>(), sheet.transform.parent.GetComponent<RectTransform>());
            OnRun();
        }

        /// <summary>
        /// Sizes the sheet to the largest rectangle of the picture's aspect that fits the parent.
        /// </summary>
        public void Adjust(RectTransform sheet, RectTransform parent)
        {
            if (tex == null)
                return;
            Vector2 size = UICalc.MatchAspectUpTo(tex.width, tex.height, parent.rect.width, parent.rect.height);
            sheet.anchorMin = new Vector2(0.5f, 0.5f);
            sheet.anchorMax = new Vector2(0.5f, 0.5f);
            sheet.sizeDelta = size;
            sheet.anchoredPosition = Vector2.zero;
            ScaleFactor = tex.width > 0 ? size.x / tex.width : 1f;
        }

        public virtual void OnRun()
        {
        }
    }
}
