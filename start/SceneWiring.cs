using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Start
{
    /// <summary>
    /// The start's stand-in for scene loading: fills a scene or prefab object's unset serialized reference fields
    /// (public or [SerializeField], of a Component or GameObject type) with the scene's only object of that type,
    /// or else with a new child object of that type; and, as the engine's deserialiser does, gives unset serialized
    /// strings, arrays, lists, UnityEvents and [Serializable] class fields an empty value. Applied only to what the
    /// start builds. Scene lookups are for the project's own component types; engine types (Text, Image, Button...)
    /// always get a new child.
    /// </summary>
    public static class SceneWiring
    {
        const int MaxDepth = 3;

        /// <summary>The scene's prefab for a component's field (by "Type.field"), or null: such fields get the prefab.</summary>
        public static Func<Component, FieldInfo, GameObject> PrefabFor;

        /// <summary>Builders of new children for component types that need more than the bare component (e.g. a grid with its content).</summary>
        public static readonly Dictionary<Type, Func<Transform, string, Component>> Makers = new Dictionary<Type, Func<Transform, string, Component>>();

        /// <summary>Fields ("Type.field") that the code itself sets at run time: left empty, as in the engine's scene.</summary>
        public static readonly HashSet<string> Unset = new HashSet<string>();

        public static void Fill(GameObject root) { Fill(root, new List<GameObject> { root }); }

        /// <summary>Fills the objects under root, looking up single objects among the given scene roots.</summary>
        public static void Fill(GameObject root, IList<GameObject> sceneRoots)
        {
            foreach (var c in root.GetComponentsInChildren<Component>(true).ToList())
                FillComponent(c, sceneRoots, 0);
        }

        static void FillComponent(Component c, IList<GameObject> sceneRoots, int depth)
        {
            if (c == null || depth > MaxDepth || c.GetType().Assembly == typeof(GameObject).Assembly) return;
            for (var type = c.GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType)
                foreach (var f in type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                {
                    if (!IsSerialized(f) || Unset.Contains(type.Name + "." + f.Name)) continue;
                    var ft = f.FieldType;
                    if (!typeof(UnityEngine.Object).IsAssignableFrom(ft))
                    {
                        if (f.GetValue(c) == null) f.SetValue(c, EmptyValue(ft, 0));
                        continue;
                    }
                    if (f.GetValue(c) as UnityEngine.Object != null) continue;
                    var prefab = PrefabFor == null ? null : PrefabFor(c, f);
                    if (prefab != null)
                    {
                        f.SetValue(c, ft == typeof(GameObject) ? (object)prefab : prefab.GetComponent(ft));
                        continue;
                    }
                    Func<Transform, string, Component> maker;
                    if (Makers.TryGetValue(ft, out maker))
                    {
                        var made = maker(c.transform, f.Name);
                        f.SetValue(c, made);
                        foreach (var inner in made.GetComponentsInChildren<Component>(true)) FillComponent(inner, sceneRoots, depth + 1);
                        continue;
                    }
                    if (ft == typeof(GameObject))
                        f.SetValue(c, NewChild(c.transform, f.Name, null));
                    else if (typeof(Component).IsAssignableFrom(ft) && !ft.IsAbstract && ft != typeof(Component) && ft != typeof(Transform))
                    {
                        var single = ft.Assembly == typeof(GameObject).Assembly ? null : Single(ft, sceneRoots);
                        if (single != null) { f.SetValue(c, single); continue; }
                        var child = NewChild(c.transform, f.Name, ft);
                        var added = child.GetComponent(ft);
                        f.SetValue(c, added);
                        foreach (var inner in child.GetComponents<Component>()) FillComponent(inner, sceneRoots, depth + 1);
                    }
                    else if (ft == typeof(Transform) || ft == typeof(RectTransform))
                        f.SetValue(c, NewChild(c.transform, f.Name, null).transform);
                }
        }

        /// <summary>The value the engine's deserialiser gives an unset serialized field of a plain type (null when none).</summary>
        static object EmptyValue(Type t, int depth)
        {
            if (depth > MaxDepth) return null;
            if (t == typeof(string)) return "";
            if (t.IsArray) return t.GetArrayRank() == 1 ? Array.CreateInstance(t.GetElementType(), 0) : null;
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(t);
            bool unityEvent = typeof(UnityEngine.Events.UnityEventBase).IsAssignableFrom(t);
            if (t.IsClass && !t.IsAbstract && (unityEvent || t.IsSerializable) && t.GetConstructor(Type.EmptyTypes) != null
                && !typeof(Delegate).IsAssignableFrom(t))
            {
                object o = Activator.CreateInstance(t);
                if (!unityEvent)
                    foreach (var f in t.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
                        if (IsSerialized(f) && !typeof(UnityEngine.Object).IsAssignableFrom(f.FieldType) && f.GetValue(o) == null)
                            f.SetValue(o, EmptyValue(f.FieldType, depth + 1));
                return o;
            }
            return null;
        }

        static bool IsSerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) return false;
            return f.IsPublic ? !f.IsDefined(typeof(HideInInspector), false) : f.IsDefined(typeof(SerializeField), false);
        }

        static Component Single(Type type, IList<GameObject> sceneRoots)
        {
            var found = sceneRoots.SelectMany(r => r.GetComponentsInChildren(type, true)).ToList();
            return found.Count == 1 ? found[0] : null;
        }

        /// <summary>A Selectable's target graphic is the Image of its object, as the editor sets it.</summary>
        public static void Graphic(GameObject go)
        {
            var selectable = go.GetComponent<UnityEngine.UI.Selectable>();
            var image = go.GetComponent<UnityEngine.UI.Image>();
            if (selectable != null && image != null && selectable.image == null) selectable.image = image;
        }

        static GameObject NewChild(Transform parent, string name, Type component)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            if (component != null && typeof(UnityEngine.UI.Selectable).IsAssignableFrom(component))
                go.AddComponent<UnityEngine.UI.Image>();   // a button, toggle, slider... as the editor makes it: with its graphic
            if (component != null && go.GetComponent(component) == null) go.AddComponent(component);
            Graphic(go);
            return go;
        }
    }
}
