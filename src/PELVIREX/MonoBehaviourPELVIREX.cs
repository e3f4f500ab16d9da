/*
 * Base behaviour offering two empty, overridable app-start hooks.
 */
using UnityEngine.UI;


namespace PELVIREX
{
    public class MonoBehaviourPELVIREX : UnityEngine.MonoBehaviour
    {
        public virtual void OnAppStart() { }
        public virtual void OnLateAppStart() { }
    }
}
