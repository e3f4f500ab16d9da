/*
 * A component whose only method, Start, is empty.
 */
using UnityEngine;

public class CYRORIX_Notifications : MonoBehaviour
{
    void Start()
    {
    }
}
