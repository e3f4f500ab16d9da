/*
 * Compresses text with Ionic.Zlib's ZlibStream and carries the result as a Base64 string so it can
 * be stored or shown as text. Decompress reverses this by Base64-decoding, inflating and reading
 * the bytes as UTF-8. Example runs one round trip on start and shows the three strings, or any
 * exception, in a UI Text.
 */
using UnityEngine.UI;
using System;
using System.Text;
using Ionic.Zlib;
using UnityEngine;

namespace Assets.SimpleZip
{
    public class Example : MonoBehaviour
    {
        public Text Text;

        public void Start()
        {
            try
            {
                string testString = "El perro de San Roque no tiene rabo porque Ramón Rodríguez se lo ha robado.";

                // Repeating the sentence five times gives the compressor repeated content to
                // encode.
                testString = testString + testString + testString + testString + testString;

                string compressedString = Zip.CompressToString(testString);

                string decompressedString = Zip.Decompress(compressedString);

                Text.text = string.Format("Plain text: {0}\n\nCompressed: {1}\n\nDecompressed: {2}", testString, compressedString, decompressedString);
            }
            catch (Exception e)
            {
                Text.text = e.ToString();
            }
        }
    }

    public static class Zip
    {
        public static byte[] Compress(string text)
        {
            return Ionic.Zlib.ZlibStream.CompressString(text);
        }

        public static string CompressToString(string text)
        {
            return Convert.ToBase64String(Compress(text));
        }

        public static string Decompress(byte[] bytes)
        {
            return Encoding.UTF8.GetString(Ionic.Zlib.ZlibStream.UncompressBuffer(bytes));
        }

        /// <summary>
        /// Expects the Base64 output of CompressToString; a string that is not valid Base64 makes
        /// Convert.FromBase64String throw a FormatException.
        /// </summary>
        public static string Decompress(string data)
        {
            return Decompress(System.Convert.FromBase64String(data));
        }
    }
}
