/*
 * Base drop target for IMovable whose hover, drop, start and end hooks do nothing until
 * overridden; GetShiftID returns the inspector-set shiftID (default 1), and IsInteractable returns
 * true.
 */
using UnityEngine;
using UnityEngine.UI;

public class DropArea : MonoBehaviour, IMovable
{

    public int shiftID = 1;

    public virtual int GetShiftID()
    {
        return shiftID;
    }

    public virtual bool IsInteractable()
    {
        return true;
    }

    public virtual void OnDrop(GameObject target)
    {
        
    }

    public virtual void OnHover(GameObject target)
    {
        
    }

    public virtual void OnHoverStart(GameObject target)
    {
        
    }

    public virtual void OnHoverEnd(GameObject target)
    {
        
    }

    public virtual void OnStart()
    {
        
    }

    public virtual void OnEnd()
    {
        
    }
}
