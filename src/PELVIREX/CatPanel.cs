/*
 * Holds a category's list container and its scrollbar.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PELVIREX
{
    public class CatPanel : MonoBehaviour
    {
        public Transform listPanel;
        public Scrollbar scrollbar;
    }
}
