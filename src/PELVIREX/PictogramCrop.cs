/*
 * Crops an incoming image before it becomes a layer. Open prepares the sheet and selects the image
 * rect with the frame; Accept either has the frame cut the image and call Next, or passes the
 * whole texture to Next. Next copies the pixels into a new texture, destroys its input, closes the
 * frame, hides the sheet and hands the copy to the callback.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PELVIREX
{
    public class PictogramCrop : Sheet
    {
        public FrameCtrl frame;
        public Image whiteAlphaBtn;
        /// <summary>
        /// Set in OnAppStart; the static Open, Close and Clear go through it.
        /// </summary>
        static PictogramCrop self;
        protected Texture2DMethod Callback;
        public override void OnAppStart()
        {
            self = this;
        }
        public static void Open(Texture2D texture, Texture2DMethod callback)
        {
            self.OpenSelf(texture, true);
            self.Callback = callback;
            self.frame.Select(self.img.GetComponent<RectTransform>());
        }
        public static void Open(int width, int height, Texture2DMethod callback)
        {
            self.OpenSelf(width, height);
            self.Callback = callback;
            self.frame.Select(self.img.GetComponent<RectTransform>());
        }
        public void Accept()
        {
            if (frame.Used)
            {
                frame.Callback = Next;
                frame.Cut();
            }
            else
                Next(tex);
        }
        void Next(Texture2D tex)
        {
            Color32[] pixels = tex.GetPixels32();
            Texture2D copy = new Texture2D(tex.width, tex.height);
            copy.SetPixels32(pixels);
            copy.Apply();
            // The input is destroyed here, which may be tex itself when nothing was cut, so the
            // callback must use only the copy.
            Destroy(tex);
            frame.Close();
            gameObject.SetActive(false);
            if (Callback != null)
                Callback.Invoke(copy);
        }
        public static void Close()
        {
            self.gameObject.SetActive(false);
            self.frame.Close();
            Clear();
        }
        /// <summary>
        /// Destroys the sheet's texture if one is present.
        /// </summary>
        public static void Clear()
        {
            if (self.tex != null)
                Destroy(self.tex);
        }
    }
}
