using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Start
{
    /// <summary>
    /// The start's stand-in for a persistent (inspector-wired) call: when the object wakes, target's public method is
    /// added to the onClick of the Button on this object (a method without parameters), or to the onValueChanged of
    /// its ScrollRect (a method taking the Vector2 position), or to the onEndEdit of its InputField (a method without
    /// parameters, or taking the text) or the onValueChanged of its Slider (a method without parameters, or taking the value), or to the entry of its EventTrigger for
    /// the event trigger (a method without parameters). Being a serialized component, it is kept by Instantiate
    /// with target pointing at the copy, as the engine keeps persistent calls.
    /// </summary>
    public class InspectorCall : MonoBehaviour
    {
        public enum UIEvent { Click, Scroll, EndEdit, SliderChanged, Trigger }

        public Component target;
        public string method;
        public UIEvent uiEvent;
        public UnityEngine.EventSystems.EventTriggerType trigger;
        public int argument = -1;   // >= 0: a click calls the method taking this int

        void Awake()
        {
            if (argument >= 0)
            {
                var withInt = target.GetType().GetMethod(method, new[] { typeof(int) });
                GetComponent<Button>().onClick.AddListener(() => withInt.Invoke(target, new object[] { argument }));
                return;
            }
            var noArgument = target.GetType().GetMethod(method, Type.EmptyTypes);
            UnityAction call = uiEvent == UIEvent.Scroll || noArgument == null ? null
                : (UnityAction)Delegate.CreateDelegate(typeof(UnityAction), target, noArgument);
            if (uiEvent == UIEvent.EndEdit && call == null)   // a method taking the string: the field's text is passed
                GetComponent<InputField>().onEndEdit.AddListener((UnityAction<string>)Delegate.CreateDelegate(typeof(UnityAction<string>),
                    target, target.GetType().GetMethod(method, new[] { typeof(string) })));
            else if (uiEvent == UIEvent.SliderChanged && call == null)   // a method taking the float: the slider's value is passed
                GetComponent<Slider>().onValueChanged.AddListener((UnityAction<float>)Delegate.CreateDelegate(typeof(UnityAction<float>),
                    target, target.GetType().GetMethod(method, new[] { typeof(float) })));
            else if (uiEvent == UIEvent.Click)
                GetComponent<Button>().onClick.AddListener(call);
            else if (uiEvent == UIEvent.EndEdit)
                GetComponent<InputField>().onEndEdit.AddListener(s => call());
            else if (uiEvent == UIEvent.SliderChanged)
                GetComponent<Slider>().onValueChanged.AddListener(v => call());
            else if (uiEvent == UIEvent.Trigger)
            {
                var entry = new UnityEngine.EventSystems.EventTrigger.Entry { eventID = trigger };
                entry.callback.AddListener(e => call());
                GetComponent<UnityEngine.EventSystems.EventTrigger>().triggers.Add(entry);
            }
            else
                GetComponent<ScrollRect>().onValueChanged.AddListener((UnityAction<Vector2>)Delegate.CreateDelegate(typeof(UnityAction<Vector2>),
                    target, target.GetType().GetMethod(method, new[] { typeof(Vector2) })));
        }
    }
}
