/*
 * A list row for a server message: it shows the sender, the title followed by the content in
 * brackets, and a date, and clicking passes the message to the stored callback.
 */
using System;
using UnityEngine;

using Random = UnityEngine.Random;
using UnityEngine.UI;
using PELVIREX;

public class UniversalMessage : MonoBehaviour, IClear
{  
    public Text tFrom;
    public Text tMessage;
    public Text tDate;

    public MessageServer message;
    ObjectMethod onClick;

    public void Init(MessageServer message, ObjectMethod clickMethod = null)
    {
        this.message = message;
        tFrom.text = message.from_user;
        tMessage.text = string.Format("{0} [{1}]",message.title,message.content);

        // DateTime.Parse throws if the date text cannot be parsed under the current culture.
        DateTime date = DateTime.Parse(message.date);

        // A date falling on today gets a fixed label; other dates show day and month, so 7 March
        // reads "07 03".
        if(date.Date == DateTime.Today)
            tDate.text = "Dzisiaj";
        else
            tDate.text = date.ToString("dd MM");

        onClick = clickMethod;
    }

    public void OnClick()
    {
        if (onClick != null)
            onClick(message);
    }

    public void Clear()
    {
        Destroy(gameObject);
    }
}
