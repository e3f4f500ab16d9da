/*
 * Turns a placed image into an editable layer. Create adds the component to the element's own
 * GameObject, then Set finds or creates the PSR object that all layers under the same parent share
 * through a static field, and adds a pointer-down trigger. Pressing a layer highlights it and its
 * list entry and, if the PSR is idle, remembers the layer's sibling index and hands the layer to
 * the PSR. When the PSR stops, the shared static handler turns both images black again and
 * restores the saved sibling index.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace PELVIREX
{
    public class ImageLayer : MonoBehaviour
    {
        Transform sheet;
        Transform element;
        [HideInInspector] public ImageLayerListElement listElement;
        /// <summary>
        /// Static and shared by every layer; CheckPSR reassigns it each time a layer is set, so it
        /// refers to the PSR found or created last.
        /// </summary>
        static PSR psr;
        int sibID;
        public int SibID { get { return sibID; } }

        public static ImageLayer Create(Transform sheet, Transform element, ImageLayerListElement listElement)
        {
            var layer = element.gameObject.AddComponent<ImageLayer>();
            layer.listElement = listElement;
            layer.element = element;
            layer.sheet = sheet;
            layer.Set();
            return layer;
        }
        public static void OnPSRStopFun()
        {
            // The handler is static, so it finds the active layer through the PSR's element rather
            // than through a captured instance.
            var layer = psr.element.GetComponent<ImageLayer>();
            layer.transform.GetChild(0).GetComponent<Image>().color = Color.black;
            layer.listElement.GetComponent<Image>().color = Color.black;
            // Puts the element back at the sibling index saved on pointer down.
            psr.element.SetSiblingIndex(layer.SibID);
        }
        public void CheckPSR()
        {
            // The element is this layer's own transform; a new PSR is parented to the same parent,
            // so later layers under that parent find and reuse it.
            var psrs = element.parent.GetComponentsInChildren<PSR>();
            if (psrs.Length == 0)
            {
                var go = new GameObject("PSR");
                go.transform.SetParent(transform.parent);
                psr = go.AddComponent<PSR>();
                psr.OnPSRStop = new UnityEvent();
                psr.OnPSRStop.AddListener(OnPSRStopFun);
                psr.oneFingerMovement = true;
                // Starts disabled; the first pointer down on a layer enables it.
                psr.enabled = false;
            }
            else
            {
                psr = psrs[0];
            }
            // Moves the PSR after all its current siblings each time a layer is set.
            psr.transform.SetAsLastSibling();
        }
        public void Set()
        {
            CheckPSR();
            AddEventTrigger();
        }
        public void AddEventTrigger()
        {
            EventTrigger trigger = gameObject.AddComponent<EventTrigger>();
            EventTrigger.Entry entry = new EventTrigger.Entry();
            entry.eventID = EventTriggerType.PointerDown;
            entry.callback.AddListener((eventData) => {
                transform.GetChild(0).GetComponent<Image>().color = ColorsController.Instance.outstanding;
                listElement.GetComponent<Image>().color = ColorsController.Instance.outstanding;
                // Only an idle PSR takes a new layer; while it is enabled, a press only
                // highlights.
                if (!psr.enabled)
                {
                    // Saved before the PSR takes the layer, so OnPSRStopFun can restore it.
                    sibID = element.GetSiblingIndex();
                    psr.SetElement(transform, true);
                    psr.enabled = true;
                }
            });
            trigger.triggers.Add(entry);
        }
        public void Clear()
        {
            // Destroys the sprite on this layer's image, then the list entry and the layer object
            // itself.
            var img = GetComponent<Image>();
            DestroyTexInImg(img);
            Destroy(listElement.gameObject);
            Destroy(gameObject);
        }
        void DestroyTexInImg(Image img)
        {
            if (img != null)
                img.DestroySprite();
        }
    }
}
