/*
 * Fills a chat bubble with a message's date and content, and colours and pivots it according to
 * whether it was received or sent. After layout, it caps the bubble's width at three quarters of
 * its parent.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Globalization;
using System;

public class MessageUnit : MonoBehaviour, PELVIREX.IClear
{
    public Text date, message;
    public void Initialize(JSONObject j, bool received)
    {
        // The server's fixed numeric format is parsed with the invariant culture; a mismatched
        // format throws.
        DateTime dt = DateTime.ParseExact(j["date"].str, "yyyy-MM-dd HH:mm:ss",CultureInfo.InvariantCulture);
        date.text = dt.ToString(("MMMM dd, yyyy HH:mm:ss")) + ".";
        message.text = j["content"].str;
        // Turns literal backslash-n sequences in the content into real line breaks.
        message.text = message.text.Replace("\\n", "\n");
        if (received)
        {
            GetComponent<RectTransform>().pivot = new Vector2(1f, 0.5f);
            GetComponent<Image>().color = ColorsController.Instance.receivedMessage;
        }
        else
        {
            GetComponent<RectTransform>().pivot = new Vector2(0f, 0.5f);
            GetComponent<Image>().color = ColorsController.Instance.sendedMessage;
        }
        StartCoroutine(resize());
    }

    IEnumerator resize()
    {
        // Waits until the end of the frame so that layout has sized both rects before they are
        // compared. For example, a 600-wide bubble in a 700-wide parent gives about 0.86, so its
        // preferred width becomes 525.
        yield return new WaitForEndOfFrame();
        float parentWidth = transform.parent.GetComponent<RectTransform>().rect.width;
        float myWidth = GetComponent<RectTransform>().sizeDelta.x;
        float value = myWidth / parentWidth;
        if (value > 0.75f)
        {
            GetComponent<LayoutElement>().enabled = true;
            GetComponent<LayoutElement>().preferredWidth = parentWidth * 0.75f;
        }
    }

    public void OnClick()
    {

    }

    public void Clear()
    {
        Destroy(gameObject);
    }
}
