/*
 * Builds a chat bubble whose content is a JSON array of pictogram IDs. It creates one clickable
 * element per ID, and clicking one opens that pictogram's view. The bubble is then coloured,
 * pivoted and width-capped by direction.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MessageUnit_Pictogram : MonoBehaviour, PELVIREX.IClear
{
    public Text date;
    public Transform pictogramsContainer;
    public List<GameObject> pictograms = new List<GameObject>();
    public void Initialize(JSONObject j, bool received)
    {
        // The date string is shown as received, without parsing or reformatting.
        date.text = j["date"].str;
        // The content field is itself a JSON string, so it is parsed a second time to get the ID
        // list. A null result skips the loop and leaves only the date.
        JSONObject pictogramIDs = new JSONObject(j["content"].str);
        if(!pictogramIDs.IsNull)
        {
            foreach (JSONObject i in pictogramIDs.list)
            {
                GameObject go = Instantiate(PictogramTypes.Instance.imageText);
                go.transform.SetParent(pictogramsContainer);
                go.SetActive(true);
                go.transform.localScale = Vector3.one;
                // Each ID's numeric value is cast to int to look up the pictogram. OnClickMethod
                // converts what it receives to a ContainerElement and opens its pictogram.
                go.GetComponent<ContainerElement>().Init(Data.pictograms[(int)i.n],null, OnClickMethod);
                go.AddComponent<LayoutElement>().preferredWidth = 60;
                pictograms.Add(go);
            }
        }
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

    void OnClickMethod(object o)
    {
        ContainerElement el = o.Convert<ContainerElement>();
        View_OneElement.Enable(el.pictogram);
    }

    IEnumerator resize()
    {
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
        // The tracked pictogram elements are cleared before the bubble itself is destroyed.
        pictograms.CompleteClear(false);
        Destroy(gameObject);
    }
}
