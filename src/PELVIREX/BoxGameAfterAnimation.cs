/*
 * Component referencing a BoxGame and a GameObject, with empty Ready and Go methods.
 */
using UnityEngine;

namespace PELVIREX {
    public class BoxGameAfterAnimation : MonoBehaviour
    {

        public BoxGame game;
        public GameObject getReady;

        public void Ready()
        {
        }

        public void Go()
        {
        }
    }
}
