/*
 * Static extension helpers that turn an object list into a typed set, pass a string to Lang.Get,
 * and shorten long strings with an ellipsis.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PELVIREX
{
    public static class MyExtensions
    {
        public static HashSet<T> ToHashSet<T>(this List<object> objects)
        {
            HashSet<T> hashSet = new HashSet<T>();

            foreach (object item in objects)
            {
                // Each item is cast directly, so an element that is not a T throws
                // InvalidCastException, and duplicate items end up as one entry.
                hashSet.Add((T) item);
            }

            return hashSet;
        }

        public static string LangGet(this string str, Lang.CaseType caseType = Lang.CaseType.original)
        {
            return Lang.Get(str, caseType, null);
        }

        public static string Cut(this string str, int maxLenght)
        {
            if (str.Length > maxLenght)
            {
                // For example, "abcdef" with 3 gives "abc...". A negative limit gives just "..."
                // because Math.Max clamps the length to 0.
                return str.Substring(0, Math.Max(0, maxLenght)) + "...";
            }
            return str;
        }
    }
}
