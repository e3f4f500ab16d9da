using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Start
{
    /// <summary>
    /// The start's stand-in for a persistent (inspector-wired) call: when the object wakes, target's public method is
    /// added to the onClick of the Button on this object (a method without parameters), or to the onValueChanged of
    /// its ScrollRect (a method taking the Vector2 position). Being a serialized component, it is kept by Instantiate
    /// with target pointing at the copy, as the engine keeps persistent calls.
    /// </summary>
    public class InspectorCall : MonoBehaviour
    {
        public enum UIEvent { Click, Scroll }

        public Component target;
        public string method;
        public UIEvent uiEvent;

        void Awake()
        {
            if (uiEvent == UIEvent.Click)
                GetComponent<Button>().onClick.AddListener((UnityAction)Delegate.CreateDelegate(typeof(UnityAction),
                    target, target.GetType().GetMethod(method, Type.EmptyTypes)));
            else
                GetComponent<ScrollRect>().onValueChanged.AddListener((UnityAction<Vector2>)Delegate.CreateDelegate(typeof(UnityAction<Vector2>),
                    target, target.GetType().GetMethod(method, new[] { typeof(Vector2) })));
        }
    }
}
