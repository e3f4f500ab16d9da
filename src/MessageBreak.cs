/*
 * A UI element that holds a text and whose Clear destroys its own game object.
 */
using UnityEngine;
using UnityEngine.UI;

public class MessageBreak : MonoBehaviour, PELVIREX.IClear {

    public Text text;
    public void Clear()
    {
        Destroy(gameObject);
    }
}
