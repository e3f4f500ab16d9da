/*
 * MonoBehaviour with no members, placed in the PELVIREX namespace.
 */
using UnityEngine;

namespace PELVIREX {
    public class BoxGameController : MonoBehaviour
    {
    }
}
