/*
 * MonoBehaviour with no members, placed in the PELVIREX namespace.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PELVIREX {
    public class BoxGameDropController : MonoBehaviour
    {
    }
}
