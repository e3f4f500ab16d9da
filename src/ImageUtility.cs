/*
 * Loads pictogram pictures from disk into Unity UI Images. Every image that asks for the same name
 * and size shares one decoded texture, and server pictures can switch between a normal look and a
 * black-and-white look with outlines. AddImage hands out an id from a counter and either reuses a
 * cached texture at once or queues a file read whose bytes come back through SetImage. Pending
 * loads sit in temporaries, finished ones in imageObjects, and textures in textureObjects with a
 * reference count. RemoveImage and the missing-image sweeps lower that count, and TextureKiller
 * frees a texture a few frames after it reaches zero.
 */
using System.Collections.Generic;
using UnityEngine;
using PELVIREX;
using PELVIREX.UI.Dialogs;
using UnityEngine.UI;
using System.IO;
using System.Collections;

public class ImageUtility : MonoBehaviour {
    /// <summary>
    /// Set in Awake; every static member reads its fields through it, so none of them can be used
    /// before this component has woken.
    /// </summary>
    public static ImageUtility self;
    public Material bnww;
    public Material bnw;
    public Material normal;
    public Color blackOutlineColor;
    public Color whiteOutlineColor;
    public Vector2 blackOutlineDistance;
    public Vector2 whiteOutlineDistance;
    public Sprite defSprite;
    private Texture2D tmpTex;
    #region Data
    /// <summary>
    /// Loads still waiting for file bytes, keyed by the id AddImage returned; SetImage removes each
    /// one and either moves it into imageObjects or drops it.
    /// </summary>
    private Dictionary<ulong?, ImageUtilityTempObject> temporaries = new Dictionary<ulong?, ImageUtilityTempObject>();
    /// <summary>
    /// Images that received a sprite, keyed by the same id; RemoveImage and the sweeps in
    /// ChangeImagesColors and ClearMissings take entries out.
    /// </summary>
    private Dictionary<ulong?, ImageUtilityObject> imageObjects = new Dictionary<ulong?, ImageUtilityObject>();
    /// <summary>
    /// Decoded textures keyed by picture name plus size enum name, e.g. "P12.png" at _150 gives
    /// "P12.png_150"; ForceTextureUpdate splits that key back on '_'.
    /// </summary>
    private Dictionary<string, ImageUtilityTexture> textureObjects = new Dictionary<string, ImageUtilityTexture>();
    /// <summary>
    /// Next id to hand out; AddImage returns the current value and then increments it, and leaves
    /// it unchanged when no picture file is found.
    /// </summary>
    private ulong? counter = 0;
    public enum MaterialType { Normal, BlackAndWhite }
    /// <summary>
    /// Folder names per size, indexed by the ImageSize value 0 to 4, so it needs an entry for each
    /// size and can't be indexed with NULL.
    /// </summary>
    public string[] imageSizesPaths = new string[5];
    public string customImagesPath = "CustomImages";
    public string serverImagesPath = "Images";
    /// <summary>
    /// The values double as indexes into imageSizesPaths and as the range of the downward search in
    /// GetBestImagePath; NULL is what that search ends on when it runs below _50.
    /// </summary>
    public enum ImageSize { NULL = -1, _50 = 0, _150 = 1, _400 = 2, _700 = 3, _1000 = 4 }
    public static string[] ImageSizesPaths { get { return self.imageSizesPaths; } }
    public static string CustomImagesPath { get { return self.customImagesPath; } }
    public static string ServerImagesPath { get {  return self.serverImagesPath; } }
    #endregion

    #region Methods
    /// <summary>
    /// Setting self in Awake lets other components use the static API from their own Start methods.
    /// </summary>
    private void Awake() {
        self = this;
        PreparePaths();
    }

    private void Start() {
        // Reapplies the colour mode to every tracked image whenever the "picsColors" setting
        // changes.
        Settings.AddChangedEventListener(ChangeImagesColors, "picsColors");
    }

    /// <summary>
    /// Turns the relative folder names into absolute paths under persistentDataPath and creates the
    /// folders, so later file checks and reads have a place to look.
    /// </summary>
    private void PreparePaths() {
        customImagesPath = Path.Combine(Application.persistentDataPath, customImagesPath);
        if (!Directory.Exists(customImagesPath)) Directory.CreateDirectory(customImagesPath);
        serverImagesPath = Path.Combine(Application.persistentDataPath, serverImagesPath);
        if (!Directory.Exists(serverImagesPath)) Directory.CreateDirectory(serverImagesPath);
    }

    /// <summary>
    /// Gets referent texture for SmartMAAC
    /// </summary>
    /// <returns>returns texture if it is already loaded or null in another case</returns>
    public static Texture2D GetExistingTexture(string name) {
        if(self.textureObjects.ContainsKey(name)) {
            return self.textureObjects[name].texture;
        }
        return null;
    }

    /// <summary>
    /// Reads the best available file for the pictogram without tying it to an Image: the bytes go
    /// straight to callback with returns as its object. The result is false when no size, from the
    /// asked one down to _50, exists on disk.
    /// </summary>
    public static bool GetTextureSeparated(Pictogram pictogram, BytesObjMethod callback, ImageSize size = ImageSize._150, object returns = null) {
        string image_name = pictogram.GetImage();
        return AddRequest(image_name, callback, size , returns, ServerImagesReco(image_name)) != ImageSize.NULL;
    }

    public static ulong? AddImage(Pictogram pictogram, Image image, ResponseMethod callback = null, ImageSize size = ImageSize._150) {
        string image_name = pictogram.GetImage();
        if (!string.IsNullOrEmpty(image_name)) {
            ImageUtilityTempObject temp = new ImageUtilityTempObject(pictogram, image, size, callback);
            ImageSize newsize;
            bool serverImage = ServerImagesReco(image_name);
            // When the texture is already cached, CheckIfTextureExist wires the image up and runs
            // the callback synchronously under the current counter value. Otherwise a file read is
            // queued with that value as its tag, and server pictures get high priority.
            if (!CheckIfTextureExist(temp)) {
                // newsize is only checked for NULL; temp.size keeps the requested size, so the
                // texture is cached under the requested size even when a smaller file was read.
                newsize = AddRequest(temp.image_name, self.SetImage, temp.size, self.counter , serverImage);
                if (newsize == ImageSize.NULL) { return NoTexture(image, callback); }
                self.temporaries.Add(self.counter,temp);
            }
            
            // The colour mode is applied before the sprite may have arrived. For black-and-white,
            // ImageEndConfig copies the sprite to the outline image once the bytes come in; on the
            // cached path the sprite is already set, and SetMaterial copies it itself.
            if (serverImage) {
                self.ChangeImageColors(temp);
            } else {
                image.color = Color.white;
            }
            // Post-increment: the caller gets the same id that tagged the request or the cached
            // hookup.
            return self.counter++;
        } else
        return NoTexture(image, callback);
    }

    /// <summary>
    /// Marks an image as having no picture: the default sprite tinted grey, the callback told false
    /// with id 0, and null returned in place of an id.
    /// </summary>
    private static ulong? NoTexture(Image image, ResponseMethod callback) {
        image.sprite = self.defSprite;
        image.color = new Color(0.663f, 0.663f, 0.663f, 1.000f);
        callback?.Invoke(false, 0);
        return null;
    }

    private static bool CheckIfTextureExist(ImageUtilityTempObject temp) {
        if (self.textureObjects.ContainsKey(temp.image_name + temp.size.ToString())) {
            self.SetExistsImage(self.counter, temp);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Walks down from the asked size to _50 and stops at the first file on disk. Example: asking
    /// for _400 when only the _150 file exists checks _400, then _150, and gives that path with
    /// newSize _150. With no file at all the loop ends at -1, so the path is null and newSize is
    /// NULL.
    /// </summary>
    public static string GetBestImagePath(string name, ImageSize size, out ImageSize newSize) {
        string path = null;
        for (; size >= 0; size--) {
            path = GetImagePath(name, size);
            if (File.Exists(path)) break;
            else path = null;
        }
        newSize = size;
        return path;
    }

    /// <summary>
    /// Use only from coding
    /// </summary>
    public static string GetBestImagePath(string name, ImageSize size) {
        // Same downward search as the overload above, without reporting which size was found.
        string path = null; 
        for(; size >= 0; size--) {
            path = GetImagePath(name, size);
            if (File.Exists(path)) break;
            else path = null;
        }
        return path;
    }

    /// <summary>
    /// Queues a file read through IO for the best existing size and returns that size; callers
    /// treat NULL as nothing to load.
    /// </summary>
    public static ImageSize AddRequest(string name, BytesObjMethod callback, ImageSize size = ImageSize._1000, object objectForCallback = null, bool highPriority = false) {
        ImageSize newSize;
        name = GetBestImagePath(name, size, out newSize);
        IO.AddRequest(name, callback, objectForCallback, highPriority);
        return newSize;
    }

    /// <summary>
    /// Names longer than three characters that start with 'P' count as server pictures: "P12.png"
    /// is one, while "P12" and "cat.png" are not. The answer decides the folder and whether colour
    /// modes apply.
    /// </summary>
    public static bool ServerImagesReco(string name) {
        return !string.IsNullOrEmpty(name) && name.Length > 3 && name[0] == 'P';
    }


    /// <summary>
    /// IO callback for reads queued by AddImage. The tag arrives as a boxed ulong, because boxing a
    /// ulong? that has a value boxes the plain ulong, so the cast works.
    /// </summary>
    private void SetImage(byte[] bytes, object o) {
        ulong id = (ulong)o;
        ImageUtilityTempObject value = temporaries[id];
        temporaries.Remove(id);
        // Unity's overloaded == treats a destroyed Image as null, so this catches images torn down
        // while the read was pending.
        bool referenceDestroyed = value.image == null;
        if (bytes == null || referenceDestroyed) {
            value.callback?.Invoke(false, 0);
            // A live image falls back to the default sprite; for a destroyed one, only the helper
            // objects a black-and-white setup built around it are removed.
            if (!referenceDestroyed) value.image.sprite = self.defSprite;
            else DestroyRefObjects(value);
            return;
        }
        imageObjects.Add(id, value);
        string key = value.image_name + value.size;
        // Another load of the same name and size may have finished first; then this image only
        // takes a reference to that texture, and the bytes are dropped.
        if (textureObjects.ContainsKey(key))
        {
            textureObjects[key].Increment();
            Texture2D colorTexture = textureObjects[key].texture;
            // Each image gets its own Sprite over the shared texture, with a centred pivot;
            // RemoveImage destroys that sprite, not the texture.
            value.image.sprite = Sprite.Create(colorTexture, new Rect(0, 0, colorTexture.width, colorTexture.height), new Vector2(0.5f, 0.5f));
        }
        else {
            // LoadImage resizes this 2x2 placeholder to the decoded size; the new wrapper starts
            // with one reference, the one held by this image.
            Texture2D colorTexture = new Texture2D(2, 2,TextureFormat.ARGB32,false);
            colorTexture.wrapMode = TextureWrapMode.Clamp;
            colorTexture.LoadImage(bytes);
            ImageUtilityTexture utilityTexture = new ImageUtilityTexture(colorTexture);
            textureObjects.Add(key, utilityTexture);
            value.image.sprite = Sprite.Create(colorTexture, new Rect(0, 0, colorTexture.width, colorTexture.height), new Vector2(0.5f, 0.5f));
        }
        ImageEndConfig(value, id);
    }

    /// <summary>
    /// Cached-texture path: records the image, counts one more reference and assigns a sprite at
    /// once. The key must exist, which CheckIfTextureExist has just checked.
    /// </summary>
    private void SetExistsImage(ulong? ID, ImageUtilityTempObject temp) {
        if (ID != null) {
            imageObjects.Add(ID, temp);
            string key = temp.image_name + temp.size;
            textureObjects[key].Increment();
            Texture2D colorTexture = textureObjects[key].texture;
            temp.image.sprite = Sprite.Create(colorTexture, new Rect(0, 0, colorTexture.width, colorTexture.height), new Vector2(0.5f, 0.5f));
            ImageEndConfig(temp, ID);
        }
    }

    /// <summary>
    /// For black-and-white, the image's parent is the outline image built by SetMaterial, which
    /// needs the same sprite to draw its silhouette; after that the caller learns success and the
    /// id.
    /// </summary>
    private void ImageEndConfig(ImageUtilityTempObject temp, ulong? ID) {
        switch (temp.type) {
            case MaterialType.BlackAndWhite:
                temp.image.transform.parent.GetComponent<Image>().sprite = temp.image.sprite;
                break;
        }
        temp.callback?.Invoke(true, ID);
    }

    /// <summary>
    /// An id found in imageObjects has its texture reference dropped and its sprite destroyed; any
    /// other id is taken to be a pending read and is cancelled in IO.
    /// </summary>
    public static void RemoveImage(ulong? ID) {
        if (self.imageObjects.ContainsKey(ID)) {
            ImageUtilityObject value = self.imageObjects[ID];
            string key = value.image_name + value.size;
            if (self.textureObjects.ContainsKey(key)) {
                ImageUtilityTexture currentTex = self.textureObjects[key];
                // Decrement returns true once the count drops below 1; the texture is freed later
                // by the coroutine, not here.
                if (currentTex.Decrement()) {
                    self.StartCoroutine(self.TextureKiller(currentTex, key));
                }
            }

            if (value.image.sprite != null) {
                Destroy(value.image.sprite);
            }
            self.imageObjects.Remove(ID);
        }
        else
            IO.CancelRequestByInt(ID);
    }

    /// <summary>
    /// Waits five frames so an AddImage in between can take the texture back; if it has references
    /// again, the flag is reset and nothing is freed. killerStarted stops a second coroutine for
    /// the same texture from acting while one is waiting.
    /// </summary>
    private IEnumerator TextureKiller(ImageUtilityTexture texObj, string key) {
        if (!texObj.killerStarted) {
            texObj.killerStarted = true;
            for (int i = 0; i < 5; i++) { yield return null; }
            if (texObj != null) {
                if (texObj.AnyReferences()) { texObj.killerStarted = false; } else {
                    Destroy(texObj.texture);
                    textureObjects.Remove(key);
                }
            }
        }
    }

    /// <summary>
    /// Rereads the picture file and reloads it into the cached texture in place, so every sprite
    /// already using it updates. A key such as "P12.png_150" splits into "P12.png" and "150", and
    /// the size is found by matching "_150" to the enum name, with _1000 when nothing matches. Only
    /// the first matching key is refreshed before the method returns.
    /// </summary>
    public static void ForceTextureUpdate(Pictogram pictogram) {
        foreach(KeyValuePair<string, ImageUtilityTexture> pair in self.textureObjects) {
            string pic_img = pictogram.GetImage();
            if (string.IsNullOrEmpty(pic_img)) continue;
            string[] keys = pair.Key.Split('_');
            if (keys.Length > 1 && keys[0] == pic_img) {
                ImageSize size = ImageSize._1000;
                for (int i = 0; i < self.imageSizesPaths.Length; i++) {
                    if (string.Format("_{0}", keys[1]) == ((ImageSize)i).ToString()) size = (ImageSize)i;
                }

                // The lambda runs when IO delivers the bytes, by which time the texture may have
                // been freed, hence the null checks.
                GetTextureSeparated(pictogram, (bytes, obj) => {
                    if (pair.Value != null && pair.Value.texture != null) {
                        //load color texture
                        pair.Value.texture.LoadImage(bytes);
                    }
                }, size);
                return;
            }
        }
    }

    /// <summary>
    /// Gets the current color mode. This mode can be: 0 - normal, 1 - blackAndWhite
    /// </summary>
    public static int GetColorMode() {
        // Falls back to 0, the normal mode, when the setting is not registered.
        VariantsObj vObj = Settings.GetVariantsObj("picsColors");
        if (vObj != null)
            return vObj.current;
        else
            return 0;
    }

    /// <summary>
    /// Produces a rendered texture of the pictogram in its current colour mode. A throwaway Image
    /// gets the _1000 picture, the canvas renders it 1000 pixels high, and the tracked image is
    /// removed once the texture is handed over. On failure a dialog is shown and callback gets
    /// null.
    /// </summary>
    public static void GetBlackAndWhiteTexture(Pictogram pictogram, Texture2DMethod callback) {
        GameObject go = new GameObject();
        Image img = go.AddComponent<Image>();
        AddImage(pictogram, img, (b, o) => {
            if (b) {
                GameObject renderImOb = Instantiate(UniversalElements.Instance.rectRenderPrefab);
                RenderCanvas rendCanv = renderImOb.GetComponent<RenderCanvas>();
                int height = 1000;
                rendCanv.Render(RenderCanvas.Dimension.Height, height, (t) => {
                    callback(t);
                    RemoveImage(o as ulong?);
                },
                    // The black-and-white wrapper is rendered when there is one, else the image alone.
                    (go.transform.parent != null ? go.transform.parent.parent : go.transform).GetComponent<RectTransform>(), true, RenderCanvas.Content.Destroy);
            } else
            {
                Information.Create(MyExtensions.LangGet("attention"), MyExtensions.LangGet("operationFailed"), null, Information.InfoType.Info);
                callback(null);
            }
        }, ImageSize._1000);
    }
    #region Material Settings
    /// <summary>
    /// Switches one image between the two looks and can be called repeatedly, because an existing
    /// black-and-white setup is unwound first, so wrappers never nest.
    /// </summary>
    private static void SetMaterial(ImageUtilityObject value, MaterialType type) {
        Image image = value.image;

        // Undo: the image leaves the outline and back objects, takes back the container's sibling
        // slot and anchors, and loses its outline. The container is then destroyed together with
        // the outline object inside it.
        if (value.type == MaterialType.BlackAndWhite) {
            GameObject containter = image.transform.parent.parent.gameObject;
            int siblingIndex = containter.transform.GetSiblingIndex();
            RectTransform containerRectTransform = containter.GetComponent<RectTransform>();
            RectTransform imRectTransform = image.GetComponent<RectTransform>();
            image.transform.SetParent(image.transform.parent.parent.parent, false);
            image.transform.SetSiblingIndex(siblingIndex);
            imRectTransform.anchorMin = containerRectTransform.anchorMin;
            imRectTransform.anchorMax = containerRectTransform.anchorMax;
            imRectTransform.offsetMin = containerRectTransform.offsetMin;
            imRectTransform.offsetMax = containerRectTransform.offsetMax;
            Outline imOutline = image.gameObject.GetComponent<Outline>();
            if (imOutline != null) { Destroy(imOutline); }
            Destroy(containter);
            value.gos.Clear();
        }
        value.type = type;
        switch (value.type) {
            case MaterialType.Normal:
                image.material = self.normal;
                image.color = Color.white;
                break;
            // Builds this nesting: parent, then a black back object with the image's slot and
            // rect, then an outline object with the white-outline material and sprite, then the
            // image itself stretched to fill with a black outline. The undo branch above and
            // ImageEndConfig rely on exactly this nesting.
            case MaterialType.BlackAndWhite:
                RectTransform rectTransform = image.GetComponent<RectTransform>();

                GameObject newBackGO = new GameObject();
                int siblingIndex = image.transform.GetSiblingIndex();
                newBackGO.transform.SetParent(image.transform.parent, false);
                newBackGO.transform.SetSiblingIndex(siblingIndex);
                RectTransform backRectTransform = newBackGO.AddComponent<RectTransform>();
                backRectTransform.anchorMin = rectTransform.anchorMin;
                backRectTransform.anchorMax = rectTransform.anchorMax;
                backRectTransform.offsetMin = rectTransform.offsetMin;
                backRectTransform.offsetMax = rectTransform.offsetMax;
                Image backImage = newBackGO.AddComponent<Image>();
                backImage.color = Color.black;
                value.gos.Add(newBackGO);

                GameObject newOutlineGO = new GameObject();
                newOutlineGO.transform.SetParent(newBackGO.transform, false);
                RectTransform newOutlineRT = newOutlineGO.AddComponent<RectTransform>();
                Image newOutlineImage = newOutlineGO.AddComponent<Image>();
                newOutlineImage.material = self.bnww;
                newOutlineImage.sprite = image.sprite;
                newOutlineImage.preserveAspect = true;

                Outline newOutlineOutline = newOutlineGO.AddComponent<Outline>();
                newOutlineOutline.effectColor = self.whiteOutlineColor;
                newOutlineOutline.effectDistance = self.whiteOutlineDistance;
                newOutlineRT.anchorMin = Vector2.zero;
                newOutlineRT.anchorMax = Vector2.one;
                newOutlineRT.offsetMin = Vector2.zero;
                newOutlineRT.offsetMax = Vector2.zero;

                value.gos.Add(newOutlineGO);

                image.transform.SetParent(newOutlineGO.transform, false);
                Outline imOutline = image.gameObject.AddComponent<Outline>();
                imOutline.effectColor = self.blackOutlineColor;
                imOutline.effectDistance = self.blackOutlineDistance;

                rectTransform.anchorMin = Vector2.zero;
                rectTransform.anchorMax = Vector2.one;
                rectTransform.offsetMin = Vector2.zero;
                rectTransform.offsetMax = Vector2.zero;
                // Each image gets a new material instance because _Edge0 is set to that
                // pictogram's own threshold, which a shared material could not hold per image.
                image.material = new Material(self.bnw);
                image.material.SetFloat("_Edge0", value.image_treshold);
                image.color = Color.black;
                break;
        }

    }
    #endregion
    /// <summary>
    /// Destroyed images are queued rather than removed, because imageObjects can't change during
    /// foreach. Server pictures showing a real sprite get the chosen look, and the rest are only
    /// set to white. Mode values other than 0 and 1 change nothing but still clear the queue.
    /// </summary>
    private void ChangeImagesColors() {
        VariantsObj vObj = Settings.GetVariantsObj("picsColors");
        
        Queue objectsQueue = new Queue();
        switch (vObj.current) {
            case 0:
                foreach (KeyValuePair<ulong?, ImageUtilityObject> pair in imageObjects)
                    if (pair.Value.image == null) {
                        objectsQueue.Enqueue(ClearTexAndGetKey(pair));
                    } else if (ServerImagesReco(pair.Value.image_name) && pair.Value.image.sprite != defSprite) {
                        SetMaterial(pair.Value, MaterialType.Normal);
                    }
                    else
                    {
                        pair.Value.image.color = Color.white;
                    }
                break;
            case 1:
                foreach (KeyValuePair<ulong?, ImageUtilityObject> pair in imageObjects)
                    if (pair.Value.image == null) {
                        objectsQueue.Enqueue(ClearTexAndGetKey(pair));
                    } else if (ServerImagesReco(pair.Value.image_name) && pair.Value.image.sprite != defSprite) {
                        SetMaterial(pair.Value, MaterialType.BlackAndWhite);
                    }
                    else
                    {
                        pair.Value.image.color = Color.white;
                    }
                break;
        }
        ClearImageUtilityObjectsQueue(objectsQueue);
    }

    /// <summary>
    /// Sweeps out entries whose Image was destroyed, releasing their texture references, and
    /// returns how many were removed.
    /// </summary>
    public int ClearMissings() {
        int cleared = 0;
        Queue objectsQueue = new Queue();
        foreach (KeyValuePair<ulong?, ImageUtilityObject> pair in imageObjects)
            if (pair.Value.image == null) {
                objectsQueue.Enqueue(ClearTexAndGetKey(pair));
                cleared++;
            }
        ClearImageUtilityObjectsQueue(objectsQueue);
        return cleared;
    }

    private void ClearImageUtilityObjectsQueue(Queue missingsQueue) {
        while(missingsQueue.Count > 0) {
            // The keys were boxed from ulong?, so as ulong? unboxes them back.
            ulong? key = missingsQueue.Dequeue() as ulong?;
            if (key != null) {
                ImageUtilityObject ium = imageObjects[key];
                DestroyRefObjects(ium);
                imageObjects.Remove(key);
                Debug.Log("Removed missing image with id: " + key + " and referenced texture key: " + key);
            }
        }
    }

    /// <summary>
    /// Helper objects may already be gone along with their parents, so destroyed entries are
    /// skipped.
    /// </summary>
    private void DestroyRefObjects(ImageUtilityObject iuo) {
        if (iuo != null)
            for (int i = 0; i < iuo.gos.Count; i++) {
                if (iuo.gos[i] == null) continue;
                Destroy(iuo.gos[i]);
            }
    }

    /// <summary>
    /// Releases the texture reference of one entry and returns its key;
    /// ClearImageUtilityObjectsQueue removes the entry itself afterwards.
    /// </summary>
    private ulong? ClearTexAndGetKey(KeyValuePair<ulong?, ImageUtilityObject> pair) {
        string key = pair.Value.image_name + pair.Value.size;
        if (textureObjects.ContainsKey(key)) {
            ImageUtilityTexture currentTex = textureObjects[key];
            if (currentTex.Decrement()) StartCoroutine(TextureKiller(currentTex, key));
        }
        return pair.Key;
    }

    /// <summary>
    /// Applies the current picsColors mode to one image; only modes 0 and 1 do anything.
    /// </summary>
    private void ChangeImageColors(ImageUtilityObject value) {
        VariantsObj vObj = Settings.GetVariantsObj("picsColors");
        switch (vObj.current) {
            case 0:
                SetMaterial(value, MaterialType.Normal);
                break;
            case 1:
                SetMaterial(value, MaterialType.BlackAndWhite);
                break;
        }
    }

    /// <summary>
    /// The path layout is root/sizeFolder/name, with the root chosen by ServerImagesReco; size must
    /// be 0 to 4 because it indexes imageSizesPaths.
    /// </summary>
    public static string GetImagePath(string image, ImageSize size){
        return ServerImagesReco(image) ? GetServerImagePath(image, size) : GetCustomImagePath(image, size);
    }

    public static string GetServerImagePath(string image, ImageSize size) {
        return  Path.Combine(Path.Combine(self.serverImagesPath, self.imageSizesPaths[(int)size]), image);
    }

    public static string GetCustomImagePath(string image, ImageSize size) {
        return Path.Combine(Path.Combine(self.customImagesPath, self.imageSizesPaths[(int)size]), image);
    }

    /// <summary>
    /// Relative form, sizeFolder/name, without the custom root.
    /// </summary>
    public static string GetLocalCustomImagePath(string image, ImageSize size) {
        return Path.Combine(self.imageSizesPaths[(int)size], image);
    }

    /// <summary>
    /// Deletes whichever size variants of the picture exist on disk.
    /// </summary>
    public static void DeleteImageFile(string name) {
        for (int i = 0; i < ImageSizesPaths.Length; i++) {
            string path = GetImagePath(name, (ImageSize)i);
            if (File.Exists(path)) File.Delete(path);
        }
    }
    #endregion

}
/// <summary>
/// Bookkeeping for one Image: the picture name and threshold taken from the pictogram at creation,
/// the requested size, the current look, and the helper objects built for black-and-white.
/// </summary>
public class ImageUtilityObject {
    public Image image;
    public float image_treshold;
    public string image_name;
    public List<GameObject> gos = new List<GameObject>();
    public ImageUtility.MaterialType type;
    public ImageUtility.ImageSize size;

    public ImageUtilityObject(Image image, Pictogram pictogram, ImageUtility.ImageSize size, ImageUtility.MaterialType type = ImageUtility.MaterialType.Normal) {
        this.image = image;
        this.image_name = pictogram.GetImage();
        this.image_treshold = pictogram.GetTreshold();
        this.type = type;
        this.size = size;
    }

    private string GetImagePath(string name, ImageUtility.ImageSize size) {
        return ImageUtility.GetImagePath(name, size);
    }
}
/// <summary>
/// Adds the caller's callback, which SetImage or ImageEndConfig invokes with the outcome and id.
/// </summary>
public class ImageUtilityTempObject : ImageUtilityObject {
    public ResponseMethod callback;
    public ImageUtilityTempObject(Pictogram pictogram , Image image , ImageUtility.ImageSize size, ResponseMethod callback) : base (image, pictogram , size) {
        this.callback = callback;
    }
}
/// <summary>
/// Reference-counted wrapper around one shared texture; the count starts at 1 for the image that
/// created it.
/// </summary>
public class ImageUtilityTexture {
    public bool killerStarted;
    public Texture2D texture;
    private int referencesCounter;
    public ImageUtilityTexture(Texture2D texture) {
        this.texture = texture;
        this.referencesCounter = 1;
    }
    public int ReferencesCounter { get { return referencesCounter; } }

    public void Increment() {
        referencesCounter++;
    }

    /// <summary>
    /// Returns true when this call took the count below 1, meaning the last reference went away.
    /// </summary>
    public bool Decrement() {
        --referencesCounter;
        return (referencesCounter < 1);
    }

    public bool AnyReferences() {
        return referencesCounter > 0;
    }
}
