/*
 * Holds the Image and Text used to show one pictogram.
 */
using UnityEngine;
using UnityEngine.UI;

public class SimplePictogram : MonoBehaviour
{
    public Image image;
    public Text text;
}
