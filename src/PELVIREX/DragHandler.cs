/*
 * While dragging, moves this object to the virtual mouse's world position with z forced to zero.
 */
using UnityEngine;

namespace PELVIREX
{
    public class DragHandler : MonoBehaviour
    {
        public void OnDrag()
        {
            transform.position = Vector3.Scale(Camera.main.ScreenToWorldPoint(VirtualMouse.Position), new Vector3(1f, 1f, 0f));
        }
    }
}
