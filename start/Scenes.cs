using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Start
{
    /// <summary>The two scenes the code names, built as the engine would load them, with the fields the code reads.</summary>
    public static partial class Scenes
    {
        public const string Preload = "Preload";
        public const string Main = "Main";

        public static void Register()
        {
            RegisterPrefabs();
            StandIn.RegisterScene(Preload, BuildPreload);
            StandIn.RegisterScene(Main, BuildMain);
        }

        /// <summary>Preload: the permission gate and the unpacking of the bundled archives (through Async).</summary>
        static void BuildPreload()
        {
            Node(null, "Async", typeof(PELVIREX.Async));
            var canvas = NewCanvas();
            Node(null, "EventSystem", typeof(EventSystem));
            var go = Node(canvas.transform, "Preload", typeof(PermissionsAN), typeof(global::Preload));
            var permissions = go.GetComponent<PermissionsAN>();
            permissions.phrases = new List<PermissionsAN.LanguagePhrase>();
            SceneWiring.Fill(go);
            permissions.popup.SetActive(false);
        }

        /// <summary>The screen's root canvas (a scene root).</summary>
        static GameObject NewCanvas()
        {
            return Node(null, "Canvas", typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster));
        }

        /// <summary>A new object with a RectTransform and the given components, under parent (null: a scene root).</summary>
        static GameObject Node(Transform parent, string name, params Type[] components)
        {
            var go = new GameObject(name, typeof(RectTransform));
            if (parent != null) go.transform.SetParent(parent, false);
            foreach (var t in components)
                if (go.GetComponent(t) == null) go.AddComponent(t);
            SceneWiring.Graphic(go);
            return go;
        }

        /// <summary>The component T of a new child object named name.</summary>
        static T Child<T>(Transform parent, string name) where T : Component
        {
            return Node(parent, name, typeof(T)).GetComponent<T>();
        }
    }
}
