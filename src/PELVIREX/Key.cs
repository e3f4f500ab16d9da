/*
 * Represents a single keyboard key: Init sets its label, optional sprite, color and aspect ratio
 * and stores the owning Keyboard, and Click passes the stored key string to that Keyboard.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PELVIREX {
public class Key : MonoBehaviour {
public Text textfield;
public Image imagefield;
public AspectRatioFitter aspectRatioFitter;
Keyboard keyboard;
string key;

public void Init(string text, float aspect, Sprite sprite, Keyboard keyboard, bool showText = true) {
Init(text, aspect, sprite, keyboard, Color.white, showText);
}

public void Init(string text, float aspect, Sprite sprite, Keyboard keyboard, Color color, bool showText = true) {
key = text;

// Null or empty text hides the label, even when showText is true.
if (showText && !string.IsNullOrEmpty(text)) {
textfield.gameObject.SetActive(true);
textfield.text = text;
}
else {
textfield.gameObject.SetActive(false);
}

// Without a sprite, the image child is hidden and the color argument has no effect.
if (sprite != null) {
imagefield.gameObject.SetActive(true);
imagefield.sprite = sprite;
imagefield.color = color;
}
else {
imagefield.gameObject.SetActive(false);
}

aspectRatioFitter.aspectRatio = aspect;
this.keyboard = keyboard;
}

public void Clear() {}

/// <summary>
/// Does nothing until Init has supplied a keyboard.
/// </summary>
public void Click() {
if (keyboard != null)
keyboard.InvokeClick(key);
}
}
}
