/*
 * Component holding an ObjectMethod field with an empty 2D trigger-enter handler.
 */
using UnityEngine;
using PELVIREX;


public class OnTriggerEnter : MonoBehaviour {

    public ObjectMethod method;

    private void OnTriggerEnter2D(Collider2D other)
    {
    }
}
