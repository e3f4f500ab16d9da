/*
 * Ranking row filled either from a JSON entry (position, nickName, points, unit) or with a single
 * message and the other columns blank.
 */
using UnityEngine;
using UnityEngine.UI;

public class EntertaimentPosition : MonoBehaviour
{
    public Text idTxt;
    public Text nickNameTxt;
    public Text pointsTxt;
    public Text unitTxt;

    public void Init(int id, JSONObject json)
    {
        // id is zero-based; the row shows it one-based.
        idTxt.text = (id + 1).ToString();
        nickNameTxt.text = json["nickName"].str;
        pointsTxt.text = json["points"].str;
        unitTxt.text = json["unit"].str;
    }

    public void Init(string text)
    {
        idTxt.text = string.Empty;
        nickNameTxt.text = text;
        pointsTxt.text = string.Empty;
        unitTxt.text = string.Empty;
    }
}
