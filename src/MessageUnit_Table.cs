/*
 * Shows a shared-table message. The content is read as a CommandView, the first command's
 * pictogram becomes the thumbnail, and the text differs for received and sent messages. Clicking a
 * received one asks for confirmation and then adds the table through View_Communicate, and Clear
 * releases the thumbnail that the image utility registered.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Globalization;

public class MessageUnit_Table : MonoBehaviour, PELVIREX.IClear
{
    public Text date, message;
    public Image image;

    private ulong? imageID;
    private bool received;

    private CommandView command;


    public void Initialize(JSONObject j, bool received)
    {
        this.received = received;
        System.DateTime dt = System.DateTime.ParseExact(j["date"].str, "yyyy-MM-dd HH:mm:ss",CultureInfo.InvariantCulture);
        date.text = dt.ToString(("MMMM dd, yyyy HH:mm:ss")) + ".";
        command = new CommandView(j["content"]);
        // The content must hold at least one command, because the thumbnail comes from the first
        // command's pictogram. The returned ID is kept for RemoveImage in Clear.
        imageID=ImageUtility.AddImage(Data.pictograms[command.commands[0].pictogramID],image,null,ImageUtility.ImageSize._150);
        if (received)
        {
            message.text = "Użytkownik udostępnił Ci tablicę: " + command.name+". Kliknij, by dodać do swoich tablic.";
            GetComponent<RectTransform>().pivot = new Vector2(1f, 0.5f);
            GetComponent<Image>().color = ColorsController.Instance.receivedMessage;
        }
        else
        {
            message.text = "Udostępniasz tablicę: "+command.name;
            GetComponent<RectTransform>().pivot = new Vector2(0f, 0.5f);
            GetComponent<Image>().color = ColorsController.Instance.sendedMessage;
        }
        StartCoroutine(resize());
    }
    IEnumerator resize()
    {
        // Uses the same end-of-frame width cap as the text bubble: a bubble wider than 75% of its
        // parent is limited to 75%.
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
        // Sent tables do nothing on click; only received ones offer to add the table.
        if (received)
        {
            PELVIREX.UI.Dialogs.PopUpYesNo.Create("Dodać tablicę " + command.name + "?", null, delegate
            {
                View_Communicate.Instance.AddTableExternaly(command);
                }, 0);
        }
    }
    public void Clear()
    {
        ImageUtility.RemoveImage(imageID);
        Destroy(gameObject);
    }
}
