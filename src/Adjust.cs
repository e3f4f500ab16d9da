/*
 * Widens the object's x scale by the main camera aspect on wake.
 */
using UnityEngine;

public class Adjust : MonoBehaviour {
    void Awake() {
        transform.localScale = new Vector3(Camera.main.aspect * transform.localScale.x, transform.localScale.y, 1);
    }
}
