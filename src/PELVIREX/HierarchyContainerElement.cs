/*
 * Binds a node's init object and its owning container to an element GameObject, so a click handler
 * that receives the element can reach both; clearing or destroying the whole hierarchy is
 * forwarded to that container.
 */
using UnityEngine;

namespace PELVIREX
{
    public class HierarchyContainerElement : MonoBehaviour, IHierarchyElement
    {
        public object initObject;
        public HierarchyContainer container;

        public void Init(object o, HierarchyContainer container)
        {
            initObject = o;
            this.container = container;
        }

        public HierarchyContainer GetContainer()
        {
            return container;
        }

        public void ClearHierarchy()
        {
            container.Clear();
        }

        public void DestroyHierarchy()
        {
            container.ClearAndDestroy();
        }
    }
}
