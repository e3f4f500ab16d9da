using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Start
{
    /// <summary>
    /// The start's stand-in for a grid cell's event trigger entries PointerDown -> OnPointerDown() and PointerUp ->
    /// OnPointerUp() of the cell's component (target), which time its long press. Unlike an EventTrigger it takes no
    /// other events, so a drag on a cell still reaches the scroll view behind it. Being a serialized component, it is
    /// kept by Instantiate with target pointing at the copy.
    /// </summary>
    public class PressTrigger : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        public Component target;

        public void OnPointerDown(PointerEventData eventData) { Call("OnPointerDown"); }

        public void OnPointerUp(PointerEventData eventData) { Call("OnPointerUp"); }

        void Call(string method)
        {
            target.GetType().GetMethod(method, Type.EmptyTypes).Invoke(target, null);
        }
    }
}
