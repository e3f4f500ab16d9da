using UnityEngine;

namespace PELVIREX
{
    // Callback types shared by the whole app.
    public delegate void VoidMethod();
    public delegate void BoolMethod(bool b);
    public delegate void IntMethod(int i);
    public delegate void FloatMethod(float f);
    public delegate void StringMethod(string s);
    public delegate void ObjectMethod(object o);
    public delegate void ParamsMethod(params object[] args);

    /// <summary>
    /// Result of a file read: null bytes mean the file was missing or the request was cancelled.
    /// </summary>
    public delegate void BytesObjMethod(byte[] bytes, object o);
    public delegate void BoolBytesMethod(bool success, byte[] data);

    /// <summary>
    /// Server and image answers: data is the reply text of a request (or the error text when
    /// success is false).
    /// </summary>
    public delegate void ResponseMethod(bool success, object data);
    public delegate void BoolTextureMethod(bool success, Texture2D texture);

    public delegate void Texture2DMethod(Texture2D texture);
    public delegate void Texture2DObjMethod(Texture2D texture, object o);
    public delegate void Colors32Method(Color32[] colors);
    public delegate void ColorCallBack(Color color);
}
