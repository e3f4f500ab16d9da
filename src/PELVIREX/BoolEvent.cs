using UnityEngine.Events;

namespace PELVIREX
{
    /// <summary>
    /// Event with a bool argument (a settings value shown or hidden).
    /// </summary>
    [System.Serializable]
    public class BoolEvent : UnityEvent<bool>
    {
    }
}
