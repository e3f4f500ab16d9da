/*
 * Holds two untyped values as public, mutable fields, with no equality logic.
 */
using UnityEngine;

namespace PELVIREX
{
    public class Pair
    {
        public object object1;
        public object object2;

        public Pair(object object1, object object2)
        {
            this.object1 = object1;
            this.object2 = object2;
        }
    }
}
