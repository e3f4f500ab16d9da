/*
 * Sends statistics when its object is enabled and disabled. It can report an action_enable event
 * with the message, and an action_disable event with the seconds the object stayed enabled.
 */
using UnityEngine;

public class StatisticTrigger : MonoBehaviour {
	public string action;
	public string message;

	public bool enableOnStart;
	public bool sendCloseWithTimeOnDisable;


	float timer;

	private void OnEnable () {
        timer = Time.realtimeSinceStartup;
        if (enableOnStart)
            ServerStatistics.Instance.AddStatistic (action + "_enable", message);
    }

	private void OnDisable() {
		// timer holds the enable time until this line and then becomes the elapsed real time; for
		// example, enabled at 12.5 and disabled at 20 gives 7.5.
		timer = Time.realtimeSinceStartup - timer;
		if (sendCloseWithTimeOnDisable)
        {
            try
            {
                ServerStatistics.Instance.AddStatistic(action + "_disable", timer.ToString());
            }
            catch (System.Exception e)
            {
                Debug.Log("WARNING AFTER TRY");
            }
        }
            
	}
}
