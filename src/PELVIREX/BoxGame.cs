/*
 * Component deriving from MonoBehaviourPELVIREX that declares no members of its own.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PELVIREX
{
    public class BoxGame : MonoBehaviourPELVIREX
    {
    }
}
