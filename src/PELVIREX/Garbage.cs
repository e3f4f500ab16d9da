using System.Collections.Generic;

namespace PELVIREX
{
    /// <summary>
    /// Named groups of things to clear together, e.g. all rows of a list when the list is rebuilt.
    /// </summary>
    public class Garbage
    {
        private static Garbage instance;
        private readonly Dictionary<string, List<IClear>> categories = new Dictionary<string, List<IClear>>();

        public static Garbage Instance
        {
            get
            {
                if (instance == null)
                    instance = new Garbage();
                return instance;
            }
        }

        public void AddTrash(string category, IClear trash)
        {
            if (trash == null)
                return;
            List<IClear> list;
            if (!categories.TryGetValue(category, out list))
            {
                list = new List<IClear>();
                categories.Add(category, list);
            }
            list.Add(trash);
        }

        /// <summary>
        /// Clears every thing of the category and forgets them. Objects already destroyed are
        /// skipped.
        /// </summary>
        public void ClearCategory(string category)
        {
            List<IClear> list;
            if (!categories.TryGetValue(category, out list))
                return;
            categories.Remove(category);
            foreach (IClear trash in list)
            {
                UnityEngine.Object unityObject = trash as UnityEngine.Object;
                if (unityObject is UnityEngine.Object && unityObject == null)
                    continue;
                trash.Clear();
            }
        }
    }
}
