/*
 * Static helpers grouped by area: logging and casts, text and size formatting, reordering lists
 * and destroying their Unity objects, building sprites and blending pixels, RectTransform, grid
 * and scroll layout, and a tagged binary form for object graphs. Apart from the Unity objects they
 * change, the helpers keep no state. The texture methods read the pixels into a managed array,
 * change them there and write them back once with Apply. In the binary form, WriteValue and
 * ReadValue recurse through a value. They share GetFields and one naming scheme for fields, so
 * what is written is read back the same way, and FindType is the single place where type names in
 * the data are resolved and checked.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using PELVIREX;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Small helpers used all over the app, most of them as extension methods. It sits in the global
/// namespace, because several callers have no using of PELVIREX.
/// </summary>
public static class Extensions
{
    #region Log and casts
    /// <summary>
    /// Prints the value with an optional prefix and hands the value back.
    /// </summary>
    public static T Log<T>(this T obj, string prefix = "")
    {
        // Null prints as the word null instead of throwing. The value comes back unchanged, so the
        // call can sit inside an expression: Load().Log("loaded: ") logs the result and passes it
        // on.
        Debug.Log(prefix + (obj == null ? "null" : obj.ToString()));
        return obj;
    }

    /// <summary>
    /// A plain cast. A boxed value unboxes only to its exact type, so a boxed int read as long
    /// throws InvalidCastException. Null becomes null for reference types but throws for value
    /// types.
    /// </summary>
    public static T Convert<T>(this object obj)
    {
        return (T)obj;
    }
    #endregion

    #region Strings and numbers
    /// <summary>
    /// Can be called on a null string, since it is an extension method.
    /// </summary>
    public static bool IsNullOrEmpty(this string s)
    {
        return string.IsNullOrEmpty(s);
    }

    public static string FirstUpper(this string s)
    {
        if (string.IsNullOrEmpty(s))
            return s;
        // Only the first character changes, using the current culture; "ala ma" gives "Ala ma".
        return char.ToUpper(s[0]) + s.Substring(1);
    }

    /// <summary>
    /// Size of the text in bytes, as it is written to a file (UTF-8).
    /// </summary>
    public static long GetSizeOf(this string s)
    {
        if (s == null)
            return 0;
        // Counts bytes, not characters: "zł" is 2 characters but 3 bytes.
        return Encoding.UTF8.GetByteCount(s);
    }

    /// <summary>
    /// A size in bytes in a readable form, e.g. 1536 gives "1,5 KB".
    /// </summary>
    public static string GetMemoryFormat(this float bytes)
    {
        string[] units = { "B", "KB", "MB", "GB", "TB" };
        // unit stays 0 for values under 1024, which print with no decimals ("500 B"). Larger units
        // keep at most one decimal, so 1048576 gives "1 MB" and 1500 gives "1,5 KB".
        int unit = 0;
        double value = bytes;
        // Divides by 1024 until the value is under 1024 or the unit is TB, the largest one; 1536
        // stops at 1.5 in KB.
        while (Math.Abs(value) >= 1024 && unit < units.Length - 1)
        {
            value /= 1024;
            unit++;
        }
        // Polish decimal comma.
        return value.ToString(unit == 0 ? "0" : "0.#", System.Globalization.CultureInfo.InvariantCulture).Replace('.', ',') + " " + units[unit];
    }

    /// <summary>
    /// The ids joined with commas, so two lists with the same ids in the same order give the same
    /// text.
    /// </summary>
    public static string GetContent(this List<int> list)
    {
        // Null gives the same empty text as an empty list, so the two compare equal. Order
        // matters: [3, 1, 2] gives "3,1,2".
        if (list == null)
            return string.Empty;
        return string.Join(",", list);
    }
    #endregion

    #region Lists
    /// <summary>
    /// Swaps the places of two items of the list.
    /// </summary>
    public static void Replace<T>(this List<T> list, T a, T b)
    {
        // IndexOf finds the first occurrence by Equals, so with duplicates only the first copies
        // swap. If a equals b, the list stays as it is.
        int ia = list.IndexOf(a);
        int ib = list.IndexOf(b);
        // If either item is missing, nothing changes.
        if (ia < 0 || ib < 0)
            return;
        list[ia] = b;
        list[ib] = a;
    }

    /// <summary>
    /// Moves the item to the place given by index, i.e. in front of the item that was there.
    /// </summary>
    public static void InsertOnPlace<T>(this List<T> list, T item, int index)
    {
        // Worked example on [A, B, C, D]. Moving A to 3 removes it ([B, C, D]), lowers index to 2
        // and inserts, giving [B, C, A, D], with A in front of D. Moving D to 1 gives [A, D, B,
        // C].
        int old = list.IndexOf(item);
        if (old < 0 || index < 0)
            return;
        list.RemoveAt(old);
        // Removing an item that stood before the target shifts the later items one place left, so
        // index is lowered to point at the same neighbour.
        if (old < index)
            index--;
        // An index past the end puts the item last.
        index = Mathf.Clamp(index, 0, list.Count);
        list.Insert(index, item);
    }

    /// <summary>
    /// Destroys every object of the list and empties it. With callClear, the objects' IClear and
    /// IGridElement parts free what they hold first.
    /// </summary>
    public static void CompleteClear(this List<GameObject> list, bool callClear = false)
    {
        if (list == null)
            return;
        foreach (GameObject go in list)
        {
            // Null entries and destroyed objects are skipped; Unity's null check is true for both.
            if (go == null)
                continue;
            // IClear components are cleared before IGridElement ones, and both before the object
            // is destroyed.
            if (callClear)
            {
                foreach (IClear c in go.GetComponents<IClear>())
                    c.Clear();
                foreach (IGridElement g in go.GetComponents<IGridElement>())
                    g.Clear();
            }
            if (go != null)
                UnityEngine.Object.Destroy(go);
        }
        // Destroy is deferred to the end of the frame, so the objects still exist until then even
        // though the list is already empty.
        list.Clear();
    }

    /// <summary>
    /// Destroys only the given objects. For components that is the component, not its GameObject.
    /// </summary>
    public static void ClearAndDestroy<T>(this List<T> list) where T : UnityEngine.Object
    {
        if (list == null)
            return;
        foreach (T o in list)
        {
            if (o != null)
                UnityEngine.Object.Destroy(o);
        }
        list.Clear();
    }

    /// <summary>
    /// Null entries are skipped. SetActive(true) still leaves an object hidden while a parent is
    /// inactive.
    /// </summary>
    public static void Activate(this List<GameObject> list)
    {
        foreach (GameObject go in list)
            if (go != null)
                go.SetActive(true);
    }

    public static void DeActivate(this List<GameObject> list)
    {
        foreach (GameObject go in list)
            if (go != null)
                go.SetActive(false);
    }

    /// <summary>
    /// worldPositionStays false keeps the local position, rotation and scale, so items take their
    /// place from the new parent's layout.
    /// </summary>
    public static void SetParents(this List<GameObject> list, Transform parent)
    {
        foreach (GameObject go in list)
            if (go != null)
                go.transform.SetParent(parent, false);
    }

    public static JSONObject GetJSON<T>(this List<T> list) where T : JSerializable
    {
        // An array even when the list is empty, so it reads back as an empty list.
        JSONObject json = new JSONObject();
        json.type = JSONObject.Type.ARRAY;
        json.list = new List<JSONObject>();
        // Items appear in list order, each built by its own GetJson.
        foreach (T item in list)
            json.Add(item.GetJson());
        return json;
    }
    #endregion

    #region Textures, sprites and images
    public static Sprite ToSprite(this Texture2D texture)
    {
        // The sprite covers the whole texture with its pivot in the centre. Each call makes a new
        // Sprite that shares the texture.
        return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
    }

    public static void CreateSprite(this Image image, Texture2D texture)
    {
        // The new sprite shares the texture, so DestroySprite removes only the sprite, while
        // ClearSelf removes both.
        image.sprite = texture.ToSprite();
    }

    /// <summary>
    /// Destroys the image's sprite, keeping its texture.
    /// </summary>
    public static void DestroySprite(this Image image)
    {
        // Destroying a sprite leaves its texture alive.
        if (image.sprite != null)
            UnityEngine.Object.Destroy(image.sprite);
        image.sprite = null;
    }

    /// <summary>
    /// Destroys the image's sprite together with its texture.
    /// </summary>
    public static void ClearSelf(this Image image)
    {
        if (image == null)
            return;
        // The sprite is taken off the image before its objects are destroyed, so the image never
        // holds a destroyed sprite. A null image is ignored.
        Sprite s = image.sprite;
        image.sprite = null;
        if (s != null)
        {
            if (s.texture != null)
                UnityEngine.Object.Destroy(s.texture);
            UnityEngine.Object.Destroy(s);
        }
    }

    /// <summary>
    /// Lays the transparent parts of the texture over the given colour, so the texture becomes
    /// opaque.
    /// </summary>
    public static void AlphaToColor(this Texture2D texture, Color32 color)
    {
        // GetPixels32 needs a readable texture. The pixels are changed in a managed array and
        // written back once.
        Color32[] pixels = texture.GetPixels32();
        for (int i = 0; i < pixels.Length; i++)
        {
            Color32 p = pixels[i];
            int a = p.a;
            // Integer blend of the pixel over the colour. (255, 0, 0, 128) over opaque white gives
            // r (255·128 + 255·127)/255 = 255, g 255·127/255 = 127 and alpha 128 + 127 = 255.
            pixels[i] = new Color32(
                (byte)((p.r * a + color.r * (255 - a)) / 255),
                (byte)((p.g * a + color.g * (255 - a)) / 255),
                (byte)((p.b * a + color.b * (255 - a)) / 255),
                (byte)(a + color.a * (255 - a) / 255));
        }
        texture.SetPixels32(pixels);
        // Apply uploads the changed pixels to the GPU; without it the texture keeps drawing the
        // old ones.
        texture.Apply();
    }

    /// <summary>
    /// Draws the top texture over this one (alpha blending). A top texture of another size is
    /// stretched over the whole texture.
    /// </summary>
    public static void Merge(this Texture2D texture, Texture2D top)
    {
        // No top texture leaves this one unchanged.
        if (top == null)
            return;
        int w = texture.width, h = texture.height;
        int tw = top.width, th = top.height;
        Color32[] bottom = texture.GetPixels32();
        Color32[] upper = top.GetPixels32();
        for (int y = 0; y < h; y++)
        {
            // Textures of different sizes map by nearest pixel. For a 2x2 top texture over a 4x4
            // one, row 3 maps to 3·2/4 = 1, and Min keeps the index inside the top texture.
            int ty = (tw == w && th == h) ? y : Mathf.Min(th - 1, y * th / h);
            for (int x = 0; x < w; x++)
            {
                int tx = (tw == w && th == h) ? x : Mathf.Min(tw - 1, x * tw / w);
                Color32 t = upper[ty * tw + tx];
                // Fully transparent top pixels leave the bottom pixel as it is.
                if (t.a == 0)
                    continue;
                Color32 b = bottom[y * w + x];
                int a = t.a;
                // Standard over compositing in integers. Top (255, 0, 0, 128) over opaque blue (0,
                // 0, 255, 255) gives outA 128 + 255·127/255 = 255, r 255·128/255 = 128 and blue
                // 255·127/255 = 127.
                int outA = a + b.a * (255 - a) / 255;
                if (outA == 0)
                {
                    bottom[y * w + x] = new Color32(0, 0, 0, 0);
                    continue;
                }
                int r = (t.r * a + b.r * b.a * (255 - a) / 255) / outA;
                int g = (t.g * a + b.g * b.a * (255 - a) / 255) / outA;
                int bl = (t.b * a + b.b * b.a * (255 - a) / 255) / outA;
                // Min caps any rounding overshoot at 255 before the byte cast.
                bottom[y * w + x] = new Color32((byte)Mathf.Min(255, r), (byte)Mathf.Min(255, g), (byte)Mathf.Min(255, bl), (byte)outA);
            }
        }
        texture.SetPixels32(bottom);
        texture.Apply();
    }
    #endregion

    #region Layout
    /// <summary>
    /// Stretches the element over its parent with no offsets.
    /// </summary>
    public static void ResetPositionsFit(this RectTransform rt)
    {
        // With the anchors at the parent's corners, zero offsets make the element fill the parent.
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.ResetPositions();
    }

    /// <summary>
    /// Clears the offsets and the scale, so the element takes the place its anchors give it.
    /// </summary>
    public static void ResetPositions(this RectTransform rt)
    {
        // Zero offsets put the edges on the anchor rectangle; when anchorMin equals anchorMax,
        // that means zero size.
        rt.offsetMin = Vector2.zero;
        rt.offsetMax = Vector2.zero;
        rt.localScale = Vector3.one;
        rt.localRotation = Quaternion.identity;
    }

    /// <summary>
    /// Makes the element as wide as the reference is high.
    /// </summary>
    public static void MatchWidthToHeight(this RectTransform rt, RectTransform reference)
    {
        // Uses the reference's rect as last laid out, so a pending layout change on the reference
        // is not yet seen.
        rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, reference.rect.height);
    }

    /// <summary>
    /// The element's rectangle in screen pixels.
    /// </summary>
    public static Rect GetScreenRect(this RectTransform rt, Canvas canvas)
    {
        Vector3[] corners = new Vector3[4];
        rt.GetWorldCorners(corners);
        // On an overlay canvas the world corners already are screen pixels. Other render modes
        // project them through the canvas's camera.
        Camera cam = canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay ? canvas.worldCamera : null;
        Vector2 min = new Vector2(float.MaxValue, float.MaxValue);
        Vector2 max = new Vector2(float.MinValue, float.MinValue);
        // Min and max over all four corners give the bounding box, so a rotated element still
        // yields an upright rectangle.
        foreach (Vector3 c in corners)
        {
            Vector3 p = cam != null ? cam.WorldToScreenPoint(c) : c;
            min = Vector2.Min(min, p);
            max = Vector2.Max(max, p);
        }
        return new Rect(min.x, min.y, max.x - min.x, max.y - min.y);
    }

    /// <summary>
    /// Cell size that fits cols x rows cells into the group's rectangle.
    /// </summary>
    public static void SetCellSize(this GridLayoutGroup grid, int cols, int rows)
    {
        Rect r = grid.GetComponent<RectTransform>().rect;
        // cols and rows are at least 1, so nothing divides by zero. A size below zero becomes 0.
        cols = Mathf.Max(1, cols);
        rows = Mathf.Max(1, rows);
        // For a grid 400 wide with padding 10 + 10, spacing 5 and 3 columns: (400 - 20 - 10) / 3 ≈
        // 123.3 per cell.
        float w = (r.width - grid.padding.left - grid.padding.right - grid.spacing.x * (cols - 1)) / cols;
        float h = (r.height - grid.padding.top - grid.padding.bottom - grid.spacing.y * (rows - 1)) / rows;
        grid.cellSize = new Vector2(Mathf.Max(0, w), Mathf.Max(0, h));
    }

    /// <summary>
    /// Not an extension method. The rebuild is handed to CommonManager.Coroutine instead of running
    /// now. rt is checked again inside, since it may have been destroyed before the delegate runs.
    /// </summary>
    public static void ForceRebuildLayoutImmediateInNextFrame(RectTransform rt)
    {
        CommonManager.Coroutine(delegate
        {
            if (rt != null)
                LayoutRebuilder.ForceRebuildLayoutImmediate(rt);
        });
    }

    // value is UI units a second (GCScrollHelper's 100): this frame's share, as GridContainer.ScrollVertical moves.
    public static void ScrollVertically(this ScrollRect scroll, float value)
    {
        // range is how far the content can move. Content 1100 high in a scroll rect 600 high gives
        // 500, so value 100 at deltaTime 0.02 adds 100 / 500 · 0.02 = 0.004. Content no taller
        // than the view does not scroll.
        float range = scroll.content.rect.height - ((RectTransform)scroll.transform).rect.height;
        if (range > 0)
            scroll.verticalNormalizedPosition = Mathf.Clamp01(scroll.verticalNormalizedPosition + value / range * Time.deltaTime);
    }

    public static void ScrollHorizontally(this ScrollRect scroll, float value)
    {
        // The same, on the width.
        float range = scroll.content.rect.width - ((RectTransform)scroll.transform).rect.width;
        if (range > 0)
            scroll.horizontalNormalizedPosition = Mathf.Clamp01(scroll.horizontalNormalizedPosition + value / range * Time.deltaTime);
    }

    public static float GetNormalizedPosX(this ScrollRect scroll)
    {
        // Elastic scrolling can push the position below 0 or above 1 while overscrolled; the clamp
        // keeps the result in 0..1.
        return Mathf.Clamp01(scroll.horizontalNormalizedPosition);
    }

    public static float GetNormalizedPosY(this ScrollRect scroll)
    {
        return Mathf.Clamp01(scroll.verticalNormalizedPosition);
    }
    #endregion

    #region Binary form of objects
    // The app's own binary form (BinaryFormatter is not available): one tag byte per value, then
    // the value. Numbers are little-endian, texts are an Int32 byte count and UTF-8. Lists and
    // dictionaries store their type name and count; other objects store their type name and their
    // fields by name. For example the text "ab" is 01 02 00 00 00 61 62. Given allowedTypes, reading
    // refuses data that names any other type.
    private enum Tag : byte
    {
        /// <summary>
        /// These numbers are written into the data, so changing one would make stored data read as
        /// another kind of value.
        /// </summary>
        Null = 0, String = 1, Int = 2, Long = 3, Float = 4, Double = 5, Bool = 6, Bytes = 7,
        List = 8, Dictionary = 9, Object = 10, Short = 11, Byte = 12, Char = 13, UInt = 14,
        ULong = 15, DateTime = 16, Enum = 17, Array = 18
    }

    public static byte[] ToBytesSerialize(this object obj)
    {
        using (MemoryStream ms = new MemoryStream())
        using (BinaryWriter w = new BinaryWriter(ms, Encoding.UTF8))
        {
            WriteValue(w, obj);
            // Flush before ToArray, so everything the writer buffered is in the stream.
            w.Flush();
            return ms.ToArray();
        }
    }

    public static object ToObjectDeserialize(this byte[] bytes, params Type[] allowedTypes)
    {
        // Null or empty input gives null without reading. With no allowedTypes given, FindType
        // accepts any type it can resolve.
        if (bytes == null || bytes.Length == 0)
            return null;
        using (MemoryStream ms = new MemoryStream(bytes))
        using (BinaryReader r = new BinaryReader(ms, Encoding.UTF8))
        {
            return ReadValue(r, allowedTypes);
        }
    }

    private static void WriteText(BinaryWriter w, string s)
    {
        // The length prefix is the UTF-8 byte count, not the character count, so "ł" is written
        // with a length of 2.
        byte[] b = Encoding.UTF8.GetBytes(s);
        w.Write(b.Length);
        w.Write(b);
    }

    private static string ReadText(BinaryReader r)
    {
        int n = r.ReadInt32();
        return Encoding.UTF8.GetString(r.ReadBytes(n));
    }

    private static void WriteValue(BinaryWriter w, object o)
    {
        if (o == null) { w.Write((byte)Tag.Null); return; }
        Type t = o.GetType();
        // The order of the checks matters. byte[] is caught before the general array case and gets
        // the compact Bytes tag, arrays come before IList, which they implement, and IDictionary
        // also comes before IList.
        if (o is string) { w.Write((byte)Tag.String); WriteText(w, (string)o); }
        else if (o is int) { w.Write((byte)Tag.Int); w.Write((int)o); }
        else if (o is long) { w.Write((byte)Tag.Long); w.Write((long)o); }
        else if (o is float) { w.Write((byte)Tag.Float); w.Write((float)o); }
        else if (o is double) { w.Write((byte)Tag.Double); w.Write((double)o); }
        else if (o is bool) { w.Write((byte)Tag.Bool); w.Write((bool)o); }
        else if (o is short) { w.Write((byte)Tag.Short); w.Write((short)o); }
        else if (o is byte) { w.Write((byte)Tag.Byte); w.Write((byte)o); }
        else if (o is char) { w.Write((byte)Tag.Char); w.Write((ushort)(char)o); }
        else if (o is uint) { w.Write((byte)Tag.UInt); w.Write((uint)o); }
        else if (o is ulong) { w.Write((byte)Tag.ULong); w.Write((ulong)o); }
        else if (o is DateTime) { w.Write((byte)Tag.DateTime); w.Write(((DateTime)o).ToBinary()); }
        else if (o is byte[]) { byte[] b = (byte[])o; w.Write((byte)Tag.Bytes); w.Write(b.Length); w.Write(b); }
        else if (t.IsEnum)
        {
            // An enum stores its type name and its value as an Int64, so any underlying type fits
            // the same slot.
            w.Write((byte)Tag.Enum);
            WriteText(w, t.AssemblyQualifiedName);
            w.Write(System.Convert.ToInt64(o));
        }
        else if (t.IsArray)
        {
            Array a = (Array)o;
            w.Write((byte)Tag.Array);
            // Only the element type is named. Each element then carries its own tag, so an
            // object[] may mix kinds.
            WriteText(w, t.GetElementType().AssemblyQualifiedName);
            w.Write(a.Length);
            foreach (object item in a)
                WriteValue(w, item);
        }
        else if (o is IDictionary)
        {
            IDictionary d = (IDictionary)o;
            w.Write((byte)Tag.Dictionary);
            // The concrete dictionary type is stored, so reading can recreate it through its
            // parameterless constructor.
            WriteText(w, t.AssemblyQualifiedName);
            w.Write(d.Count);
            foreach (DictionaryEntry e in d)
            {
                WriteValue(w, e.Key);
                WriteValue(w, e.Value);
            }
        }
        else if (o is IList)
        {
            IList l = (IList)o;
            w.Write((byte)Tag.List);
            WriteText(w, t.AssemblyQualifiedName);
            w.Write(l.Count);
            foreach (object item in l)
                WriteValue(w, item);
        }
        else
        {
            // Any other object is written field by field, private and base class fields included;
            // properties are stored through their backing fields.
            List<FieldInfo> fields = GetFields(t);
            w.Write((byte)Tag.Object);
            WriteText(w, t.AssemblyQualifiedName);
            w.Write(fields.Count);
            foreach (FieldInfo f in fields)
            {
                // Fields are keyed by declaring class and name, such as "Base.id", so a base field
                // and a derived field with the same name stay apart.
                WriteText(w, f.DeclaringType.Name + "." + f.Name);
                WriteValue(w, f.GetValue(o));
            }
        }
    }

    private static object ReadValue(BinaryReader r, Type[] allowed)
    {
        // A byte that matches no Tag value reaches the default case.
        Tag tag = (Tag)r.ReadByte();
        switch (tag)
        {
            case Tag.Null: return null;
            case Tag.String: return ReadText(r);
            case Tag.Int: return r.ReadInt32();
            case Tag.Long: return r.ReadInt64();
            case Tag.Float: return r.ReadSingle();
            case Tag.Double: return r.ReadDouble();
            case Tag.Bool: return r.ReadBoolean();
            case Tag.Short: return r.ReadInt16();
            case Tag.Byte: return r.ReadByte();
            case Tag.Char: return (char)r.ReadUInt16();
            case Tag.UInt: return r.ReadUInt32();
            case Tag.ULong: return r.ReadUInt64();
            // FromBinary restores the Kind that ToBinary stored.
            case Tag.DateTime: return DateTime.FromBinary(r.ReadInt64());
            case Tag.Bytes: return r.ReadBytes(r.ReadInt32());
            case Tag.Enum:
                {
                    Type t = FindType(ReadText(r), allowed);
                    return Enum.ToObject(t, r.ReadInt64());
                }
            case Tag.Array:
                {
                    // The element type must pass FindType like any other named type.
                    Type et = FindType(ReadText(r), allowed);
                    int n = r.ReadInt32();
                    Array a = Array.CreateInstance(et, n);
                    for (int i = 0; i < n; i++)
                        a.SetValue(ReadValue(r, allowed), i);
                    return a;
                }
            case Tag.Dictionary:
                {
                    IDictionary d = (IDictionary)Activator.CreateInstance(FindType(ReadText(r), allowed));
                    int n = r.ReadInt32();
                    for (int i = 0; i < n; i++)
                    {
                        object k = ReadValue(r, allowed);
                        // Assigning by index keeps the last value of a repeated key instead of
                        // throwing.
                        d[k] = ReadValue(r, allowed);
                    }
                    return d;
                }
            case Tag.List:
                {
                    // The stored list type needs a parameterless constructor and must itself be in
                    // allowedTypes, for example List<Foo> and not only Foo.
                    IList l = (IList)Activator.CreateInstance(FindType(ReadText(r), allowed));
                    int n = r.ReadInt32();
                    for (int i = 0; i < n; i++)
                        l.Add(ReadValue(r, allowed));
                    return l;
                }
            case Tag.Object:
                {
                    Type t = FindType(ReadText(r), allowed);
                    // No constructor or field initializer runs, so fields missing from the data
                    // keep zero or null.
                    object o = RuntimeHelpers.GetUninitializedObject(t);
                    Dictionary<string, FieldInfo> fields = new Dictionary<string, FieldInfo>();
                    foreach (FieldInfo f in GetFields(t))
                        fields[f.DeclaringType.Name + "." + f.Name] = f;
                    int n = r.ReadInt32();
                    for (int i = 0; i < n; i++)
                    {
                        string name = ReadText(r);
                        object value = ReadValue(r, allowed);
                        FieldInfo f;
                        // Names in the data that match no field of the type are skipped rather
                        // than failing the read.
                        if (fields.TryGetValue(name, out f))
                            f.SetValue(o, value);
                    }
                    return o;
                }
            default:
                // Truncated data fails earlier instead, with an EndOfStreamException from the
                // reader.
                throw new InvalidDataException("Unknown value tag " + (byte)tag);
        }
    }

    private static List<FieldInfo> GetFields(Type t)
    {
        List<FieldInfo> result = new List<FieldInfo>();
        // Walks from the type up to, but not including, object. DeclaredOnly lists each field
        // once, derived classes first.
        for (Type c = t; c != null && c != typeof(object); c = c.BaseType)
        {
            foreach (FieldInfo f in c.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                // Fields marked [NonSerialized] are left out of both writing and reading.
                if (!f.IsNotSerialized)
                    result.Add(f);
            }
        }
        return result;
    }

    private static Type FindType(string name, Type[] allowed)
    {
        // The stored name is assembly-qualified, so Type.GetType can also find types outside this
        // assembly.
        Type t = Type.GetType(name);
        if (t == null)
            throw new InvalidDataException("Unknown type " + name);
        // Only an exact match passes, so a subclass of an allowed type is refused. Primitives,
        // texts and byte arrays are never checked.
        if (allowed.Length > 0 && Array.IndexOf(allowed, t) < 0)
            throw new InvalidDataException("Type not allowed " + name);
        return t;
    }
    #endregion
}
