/*
 * Turns pointer input into two UnityEvents: clickAction on a click, and holdAction once the
 * pointer has stayed down for deleteTime seconds. The countdown restarts on each press and is
 * reset on release, so releasing early never fires holdAction.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class ButtonHolder : MonoBehaviour, IPointerUpHandler, IPointerDownHandler, IPointerClickHandler
{

    public float deleteTime = 0.5f;
    float timer;
    bool holding = false;

    public UnityEvent holdAction;
    public UnityEvent clickAction;

    // Use this for initialization
    void Start()
    {
        timer = deleteTime;
    }

    // Update is called once per frame
    void Update()
    {
        if (holding)
        {
            timer -= Time.deltaTime;
            if (timer < 0)
            {
                if (holdAction != null)
                {
                    holdAction.Invoke();
                }
                // Clearing holding here fires holdAction only once per press.
                holding = false;
                timer = deleteTime;
            }
        }

    }
    public void OnPointerUp(PointerEventData ped)
    {
        holding = false;
        timer = deleteTime;
    }

    public void OnPointerDown(PointerEventData ped)
    {
        holding = true;
        timer = deleteTime;
    }

    public void OnPointerClick(PointerEventData pointerEventData)
    {
        if (clickAction != null)
        {
            clickAction.Invoke();
        }
    }
}
