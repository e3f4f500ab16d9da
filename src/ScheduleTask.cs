/*
 * Shows one schedule task by setting its title text.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScheduleTask : MonoBehaviour
{
    public Text title;

    public void Initialize(string s)
    {
        title.text = s;
    }
}
