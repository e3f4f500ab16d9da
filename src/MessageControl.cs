/*
 * Shows a message panel: Open sets the text, shows the panel and stores the callback, and each
 * button hides the panel and reports true (accept) or false (end).
 */
using UnityEngine;
using UnityEngine.UI;

public class MessageControl : MonoBehaviour
{
    private MyDelegate myCall;
    public delegate void MyDelegate(bool accepted);

    public Text message;

    public void AcceptButton()
    {
        gameObject.SetActive(false);
        myCall(true);
    }

    public void EndButton()
    {
        gameObject.SetActive(false);
        myCall(false);
    }

    public void Open(string msg, MyDelegate callback)
    {
        message.text = msg;
        gameObject.SetActive(true);
        myCall = callback;
    }
}
