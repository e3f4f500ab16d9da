/*
 * Composes a pictogram texture from a base image and stacked image layers. Open prepares the
 * sheet, stores the result callback and name and resets the change flags; images from camera,
 * gallery, pictogram picker or painter go through the crop tool and become layers, each with its
 * own entry in the layer list. LayerUp, LayerDown and DeleteLayer keep the layers list, the layer
 * objects' sibling order and the list entries in step. Rendering scales the base texture up when a
 * layer is larger, renders a clone of the sheet through a render canvas and merges the result into
 * the base texture; Accept does this before handing a copy to the callback.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System.Collections.Generic;

namespace PELVIREX
{
    public class PictogramComposer : Sheet
    {
        /// <summary>
        /// Set in OnAppStart; every static method works through it, so OnAppStart must have run
        /// before any of them.
        /// </summary>
        public static PictogramComposer self;

        public GameObject rendererPrefab;
        /// <summary>
        /// Ordered like the layer objects' siblings; LayerUp and LayerDown swap list positions and
        /// sibling indices together.
        /// </summary>
        public List<ImageLayer> layers = new List<ImageLayer>();
        public GameObject layerPrefab;
        public Transform layerListContent;
        public GameObject layerListElementPrefab;
        public Button PainterEditorBtn;
        public Button mergeLayersBtn;
        public InputField nameField;
        protected Texture2DObjMethod Callback;
        /// <summary>
        /// Set when a layer is added, the base image is edited in the painter, rotated or flipped;
        /// Accept and Cancel ask for confirmation only when it is true.
        /// </summary>
        bool used;
        /// <summary>
        /// Reset to false by both Open overloads.
        /// </summary>
        public static bool formsChanged;
        public override void OnAppStart()
        {
            self = this;
        }
        /// <summary>
        /// Both overloads open the sheet before setting callback and name, and clear used so the
        /// new session starts with no pending changes.
        /// </summary>
        public static void Open(string name, Texture2D texture, Texture2DObjMethod callback, bool createNewTexture = true)
        {
            self.OpenSelf(texture, createNewTexture);
            self.Callback = callback;
            self.PrepareName(name);
            self.used = false;
            formsChanged = false;
        }
        public static void Open(string name, int width, int height, Texture2DObjMethod callback)
        {
            self.OpenSelf(width, height);
            self.Callback = callback;
            self.PrepareName(name);
            self.used = false;
            formsChanged = false;
        }
        public void Adjust()
        {
            Adjust(sheet.GetComponent<RectTransform>(), sheet.transform.parent.GetComponent<RectTransform>());
        }
        /// <summary>
        /// Moves the layer one place toward index 0; the first layer stays put. Example: layers
        /// [A,B,C] with le belonging to C (i = 2) become [A,C,B], and B and C then exchange sibling
        /// indices for both layer objects and list entries.
        /// </summary>
        public static void LayerDown(ImageLayerListElement le)
        {
            var ls = self.layers;
            for (int i = 0; i < ls.Count; i++)
            {
                if (ls[i].listElement == le)
                {
                    if (i > 0)
                    {
                        ImageLayer a = ls[i - 1];
                        ImageLayer b = ls[i];
                        ls[i - 1] = b; ls[i] = a;
                        // Exchanges the two layer objects' sibling indices so the scene order
                        // follows the list swap.
                        int d = a.transform.GetSiblingIndex();
                        int e = b.transform.GetSiblingIndex();
                        a.transform.SetSiblingIndex(e);
                        b.transform.SetSiblingIndex(d);
                        // The list entries are exchanged the same way; entries are inserted at the
                        // top of the list, so their order runs opposite to layers.
                        d = a.listElement.transform.GetSiblingIndex();
                        e = b.listElement.transform.GetSiblingIndex();
                        a.listElement.transform.SetSiblingIndex(e);
                        b.listElement.transform.SetSiblingIndex(d);
                    }
                    break;
                }
            }
        }
        /// <summary>
        /// Mirror of LayerDown: moves the layer one index toward the end of layers, leaving the
        /// last layer in place.
        /// </summary>
        public static void LayerUp(ImageLayerListElement le)
        {
            var ls = self.layers;
            for (int i = 0; i < ls.Count; i++)
            {
                if (ls[i].listElement == le)
                {
                    if (i < ls.Count - 1)
                    {
                        ImageLayer a = ls[i];
                        ImageLayer b = ls[i + 1];
                        ls[i] = b; ls[i + 1] = a;
                        int d = a.transform.GetSiblingIndex();
                        int e = b.transform.GetSiblingIndex();
                        a.transform.SetSiblingIndex(e);
                        b.transform.SetSiblingIndex(d);
                        d = a.listElement.transform.GetSiblingIndex();
                        e = b.listElement.transform.GetSiblingIndex();
                        a.listElement.transform.SetSiblingIndex(e);
                        b.listElement.transform.SetSiblingIndex(d);
                    }
                    break;
                }
            }
        }
        public static void DeleteLayer(ImageLayerListElement le)
        {
            // Nothing is removed until the user confirms; the yes action clears the matching layer
            // (sprite, list entry, object) and drops it from layers.
            UI.Dialogs.PopUpYesNo.Create(MyExtensions.LangGet("doYouWantTo") + " " + MyExtensions.LangGet("deleteLayer") + "?", null,
                () =>
                {
                    var ls = self.layers;
                    for (int i = 0; i < ls.Count; i++)
                        if (ls[i].listElement == le)
                        {
                            ls[i].Clear();
                            ls.RemoveAt(i);
                            break;
                        }
                    // With no layers left there is nothing to merge, so the painter button returns
                    // and the merge button hides.
                    if (ls.Count == 0)
                    {
                        self.SetMerged(true);
                    }
                });
        }
        public static bool HasChanges()
        {
            return self.used;
        }
        /// <summary>
        /// Does nothing without a callback. With no changes the callback gets a null texture and
        /// name; otherwise, after confirmation, the layers are rendered and merged and
        /// AcceptedCallback finishes.
        /// </summary>
        public void Accept()
        {
            if (Callback != null)
                if (HasChanges())
                    UI.Dialogs.PopUpYesNo.Create(MyExtensions.LangGet("acceptChanges"), null, Acceped);
                else
                    Callback.Invoke(null, null);
        }
        private void Acceped()
        {
            RenderCurrent(AcceptedCallback);
        }
        /// <summary>
        /// Merges the rendered layers into the base texture, then hands the callback a fresh copy,
        /// because Close destroys tex through Clear.
        /// </summary>
        public void AcceptedCallback(Texture2D texture)
        {
            tex.Merge(texture);
            // The render result is no longer needed once merged into tex.
            Destroy(texture);
            ClearLayers();
            SetMerged(true);
            var p = tex.GetPixels32();
            var t = new Texture2D(tex.width, tex.height);
            t.SetPixels32(p);
            t.Apply();
            Callback.Invoke(t, nameField.text);
            Close();
        }
        public void Cancel()
        {
            if (HasChanges())
                UI.Dialogs.PopUpYesNo.Create(MyExtensions.LangGet("dismiss"), null, Canceled);
            else Canceled();
        }
        /// <summary>
        /// Reports a null texture and name, then Close destroys the base texture and all layers.
        /// </summary>
        private void Canceled()
        {
            if (Callback != null)
                Callback.Invoke(null, null);
            Close();
        }
        private void PrepareName(string name)
        {
            // A null or empty name falls back to the localized "new" text with a capital first
            // letter.
            if (string.IsNullOrEmpty(name))
                nameField.text = MyExtensions.LangGet("new", Lang.CaseType.Firstletter);
            else
                nameField.text = name;
        }
        /// <summary>
        /// Painter result: null means nothing to apply; otherwise the sheet reopens on the edited
        /// texture with createNewTexture false and the session counts as changed.
        /// </summary>
        public void CallbackOpen(Texture2D texture)
        {
            if (texture != null)
            {
                used = true;
                self.OpenSelf(texture, false);
            }
        }
        public void EditImageInPainter()
        {
            Painter.Open(tex, CallbackOpen);
        }
        /// <summary>
        /// Merges the layers into the base texture and keeps the composer open.
        /// </summary>
        public void RenderCurrent()
        {
            RenderCurrent(RenderCallback);
        }
        /// <summary>
        /// Takes the largest side among the base texture and every layer sprite texture, capped by
        /// the integer parsed from the last ImageSizesPaths entry. Example: base 500×400 and a
        /// 1000×800 layer with a cap of at least 1000 give max 1000 &gt; baseMax 500, so the base
        /// is scaled up first; when nothing exceeds the base, rendering starts at once.
        /// </summary>
        public void RenderCurrent(Texture2DMethod callback)
        {
            int max = Mathf.Max(tex.width, tex.height);
            int baseMax = max;
            foreach (var layer in layers)
            {
                var image = layer.GetComponent<Image>();
                if (image != null && image.sprite != null && image.sprite.texture != null)
                {
                    max = Mathf.Max(new int[] { max, image.sprite.texture.width, image.sprite.texture.height });
                }
            }
            max = Mathf.Min(max, int.Parse(ImageUtility.ImageSizesPaths[ImageUtility.ImageSizesPaths.Length - 1]));
            if (max > baseMax)
            {
                // The target size comes from img.texture's width and height and max; scaling runs
                // in a coroutine behind a load bar, and rendering continues only after it.
                Vector2 size = UICalc.MatchAspectUpTo(img.texture.width, img.texture.height, max, max);
                LoadBar.Run(MyExtensions.LangGet("scaling", Lang.CaseType.original));
                CommonManager.Coroutine(() =>
                {
                    TextureScale.Scale(tex, (int)size.x, (int)size.y, FilterMode.Trilinear);
                    LoadBar.Stop(null);
                    img.texture = tex;
                    RenderCurrentContinue(callback);
                });
            }
            else RenderCurrentContinue(callback);
        }
        void RenderCurrentContinue(Texture2DMethod callback)
        {
            // Renders a clone of the sheet with its RawImage disabled, so the base image is left
            // out and merged afterwards by the callback; children named E and D get the
            // destroyGameObject option, and the output has the base texture's size.
            var rendererObject = Instantiate(rendererPrefab);
            var renderCanvas = rendererObject.GetComponent<RenderCanvas>();
            var sh = Instantiate(sheet);
            sh.GetComponent<RawImage>().enabled = false;
            var shRTrans = sh.GetComponent<RectTransform>();
            renderCanvas.RectTransformChildrenOptions(shRTrans, new RenderCanvasOption("E", RenderCanvasOption.Option.destroyGameObject),
                                            new RenderCanvasOption("D", RenderCanvasOption.Option.destroyGameObject));
            renderCanvas.Render(tex.width, tex.height, callback, shRTrans, true, RenderCanvas.Content.Destroy);
        }
        /// <summary>
        /// Merges the render into the base texture, frees the render and removes the layers,
        /// leaving the composer in the merged state.
        /// </summary>
        void RenderCallback(Texture2D texture)
        {
            tex.Merge(texture);
            Destroy(texture);
            ClearLayers();
            SetMerged(true);
        }
        public void GetImageFromCamera()
        {
            Native.LoadImage.FromCamera(DeviceCallback);
        }
        public void GetImageFromGallery()
        {
            Native.LoadImage.FromGallery(DeviceCallback);
        }
        public void GetImageFromPictograms()
        {
            // Offers a single category holding every pictogram; the pick arrives in
            // GetImageFromPicCallback.
            List<PickerCategory> pc = new List<PickerCategory>();
            pc.Add(new PickerCategory(Data.pictograms.Values.ToList(), "Piktogramy", ColorsController.Instance.picotgramColor));
            View_PickElements.Instance.Enable(pc, null, GetImageFromPicCallback, false, false, true, "Wybierz piktogram", true, true);
        }
        public void GetImageFromPainter()
        {
            // The painter starts on a 1024×1024 canvas, and its result is cropped like any other
            // source.
            Painter.Open(1024, 1024, GetImageFromPainterCallback);
        }
        void GetImageFromPainterCallback(Texture2D t)
        {
            if (t != null)
                CropTool(t);
        }
        /// <summary>
        /// Only the first picked ID is used and unknown IDs are ignored; the left menu returns to
        /// the edit view in every case, even when nothing was picked.
        /// </summary>
        void GetImageFromPicCallback(object o)
        {
            if (o != null)
            {
                var ids = o as List<int>;
                if (ids.Count > 0)
                {
                    var id = ids[0];
                    if (Data.pictograms.ContainsKey(id))
                        ImageUtility.GetTextureSeparated(Data.pictograms[id], GetImageFromPicBytes, ImageUtility.ImageSize._1000);
                }
            }
            View_LeftMenu.Instance.SetActiveMenu(View_EditElement.Instance);
        }
        void GetImageFromPicBytes(byte[] bytes, object o)
        {
            // LoadImage replaces the 1×1 size with the decoded image's size.
            var t = new Texture2D(1, 1, TextureFormat.RGBA32, false);
            t.LoadImage(bytes);
            t.Apply();
            CropTool(t);
        }
        /// <summary>
        /// Camera and gallery results go straight to cropping; null means nothing was chosen.
        /// </summary>
        void DeviceCallback(Texture2D texture)
        {
            if (texture != null)
                CropTool(texture);
        }
        /// <summary>
        /// The source texture is destroyed right after the crop tool opens; the cropped result
        /// arrives later in CreateLayer.
        /// </summary>
        void CropTool(Texture2D t)
        {
            PictogramCrop.Open(t, CreateLayer);
            Destroy(t);
        }
        /// <summary>
        /// Clones the layer prefab under its parent at its position and the list element prefab at
        /// the top of the list, both showing the cropped texture, then wraps the clone as an
        /// ImageLayer. The new layer goes to the end of layers while its entry goes first in the
        /// list, so the list shows the newest layer at the top.
        /// </summary>
        void CreateLayer(Texture2D t)
        {
            var layerObject = Instantiate(layerPrefab);
            layerObject.SetActive(true);
            layerObject.transform.SetParent(layerPrefab.transform.parent);
            layerObject.transform.position = layerPrefab.transform.position;
            var im = layerObject.GetComponent<Image>();
            im.CreateSprite(t);
            im.color = Color.white;
            var li = Instantiate(layerListElementPrefab);
            li.SetActive(true);
            li.transform.SetParent(layerListElementPrefab.transform.parent);
            li.transform.SetAsFirstSibling();
            li.transform.localScale = Vector3.one;
            var le = li.GetComponent<ImageLayerListElement>();
            le.img.CreateSprite(t);
            var imageLayer = ImageLayer.Create(sheet.transform, layerObject.transform, le);
            layers.Add(imageLayer);
            used = true;
            // Unmerged layers now exist: show the merge button and hide the painter button.
            SetMerged(false);
        }
        public void Change()
        {
            used = true;
        }
        /// <summary>
        /// Destroys the base texture if present and removes all layers.
        /// </summary>
        public static void Clear()
        {
            if (self.tex != null)
                Destroy(self.tex);
            self.ClearLayers();
        }
        /// <summary>
        /// Rotates tex by 90 degrees into a buffer of the same length. Counter-clockwise, source
        /// pixel (i, j) goes to column h−1−j, row i of the h-wide result; clockwise reads the
        /// source in reverse (a half turn) before that step. Example, counter-clockwise with w 3, h
        /// 2: source index 0 lands at rotatedIndex 1, column 1, row 0.
        /// </summary>
        public void Rotate(bool clockwise)
        {
            Color32[] pixels = tex.GetPixels32();
            Color32[] rotated = new Color32[pixels.Length];
            int w = tex.width;
            int h = tex.height;
            int rotatedIndex = 0;
            int sourceIndex = 0;
            if (clockwise)
            {
                for (int j = 0; j < h; j++)
                {
                    for (int i = 0; i < w; i++)
                    {
                        rotatedIndex = (i + 1) * h - j - 1;
                        sourceIndex = pixels.Length - 1 - (j * w + i);
                        rotated[rotatedIndex] = pixels[sourceIndex];
                    }
                }
            }
            else
            {
                for (int j = 0; j < h; j++)
                {
                    for (int i = 0; i < w; i++)
                    {
                        rotatedIndex = (i + 1) * h - j - 1;
                        sourceIndex = j * w + i;
                        rotated[rotatedIndex] = pixels[sourceIndex];
                    }
                }
            }
            // Resize swaps width and height; the pixel count is unchanged, so rotated fits exactly.
            tex.Resize(h, w);
            tex.SetPixels32(rotated);
            tex.Apply();
            // Re-runs Adjust on the sheet and its parent because width and height have swapped.
            Adjust();

            Change();
        }
        /// <summary>
        /// Mirrors tex in place of its pixel order: horizontally each row's pixel j moves to w−1−j
        /// (w 4: 0→3, 1→2); vertically row i moves to h−1−i. Size is unchanged, so no Adjust is
        /// needed.
        /// </summary>
        public void Flip(bool horizontally)
        {
            Color32[] pixels = tex.GetPixels32();
            Color32[] flipped = new Color32[pixels.Length];
            int w = tex.width;
            int h = tex.height;
            if (horizontally)
            {
                int k;
                for (int i = 0; i < h; i++)
                {
                    k = i * w;
                    for (int j = 0; j < w; j++)
                    {
                        flipped[(w - j - 1) + k] = pixels[j + k];
                    }
                }
            }
            else
            {
                for (int i = 0; i < h; i++)
                {
                    for (int j = 0; j < w; j++)
                    {
                        flipped[j + (h - i - 1) * w] = pixels[j + i * w];
                    }
                }
            }
            tex.SetPixels32(flipped);
            tex.Apply();
            Change();
        }
        /// <summary>
        /// The painter button is shown only when merged and the merge button only when not.
        /// </summary>
        public void SetMerged(bool merged)
        {
            PainterEditorBtn.gameObject.SetActive(merged);
            mergeLayersBtn.gameObject.SetActive(!merged);
        }
        /// <summary>
        /// Each layer clears its sprite and list entry; afterwards the list is emptied and the
        /// merged state restored.
        /// </summary>
        public void ClearLayers()
        {
            for (int i = 0; i < layers.Count; i++)
            {
                layers[i].Clear();
                Destroy(layers[i].gameObject);
            }
            layers.Clear();
            SetMerged(true);
        }
        /// <summary>
        /// Destroys the base texture and layers, hides this sheet, closes crop and painter, then
        /// calls View_EditElement's DisableViewOnly; CloseComposerOnly does the same except that
        /// last call.
        /// </summary>
        public static void Close()
        {
            Clear();
            self.gameObject.SetActive(false);
            PictogramCrop.Close();
            Painter.Close();
            View_EditElement.Instance.DisableViewOnly();
        }
        public static void CloseComposerOnly()
        {
            Clear();
            self.gameObject.SetActive(false);
            PictogramCrop.Close();
            Painter.Close();
        }
    }
}
