/*
 * Wraps arbitrary data as a hierarchy node. Each instance takes a sequential id from a shared
 * static counter and can carry child nodes, a display name and a prefab. When a row shows the
 * node, it instantiates that prefab and passes it the wrapped data.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PELVIREX
{
    public class CustomHI : IInitData
    {
        /// <summary>
        /// Shared by all instances: each constructor call takes its current value as the id and
        /// then increments it, so ids follow creation order from 0.
        /// </summary>
        public static int counter = 0;
        public object data;
        public int id;
        public string name;
        public List<object> Children;
        public GameObject customPrefab;

        public CustomHI(object data, GameObject customPrefab = null, List<object> Children = null, string name = null)
        {
            id = counter++;
            this.data = data;
            this.Children = Children;
            this.name = name;
            this.customPrefab = customPrefab;
        }

        /// <summary>
        /// Ignores onlyVisible and returns the stored Children list itself, so a caller that
        /// changes the result changes this node; null Children yields a new empty list.
        /// </summary>
        public List<object> GetChildrenInits(bool onlyVisible)
        {
            if (Children != null)
            {
                return Children;
            }
            return new List<object>();
        }

        public int GetID()
        {
            return id;
        }

        /// <summary>
        /// Falls back to the id as text when name is null or empty, so id 7 gives "7".
        /// </summary>
        public string GetName()
        {
            if (!string.IsNullOrEmpty(name))
            {
                return name;
            }
            return id.ToString();
        }
    }
}
