using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace PELVIREX
{
    /// <summary>
    /// The app's scene manager object. When it wakes up in a scene it starts the app: every
    /// MonoBehaviourPELVIREX of the scene, active or not, gets OnAppStart, and after all of them
    /// OnLateAppStart. It also runs the app's small coroutines (deferred, delayed and repeated
    /// calls), so they work from plain classes too.
    /// </summary>
    public class CommonManager : MonoBehaviour
    {
        public static CommonManager self;

        /// <summary>
        /// Coroutines asked for before the scene's manager woke up (for example by a Save in another
        /// object's Awake). The manager starts them when it wakes up.
        /// </summary>
        private static readonly List<IEnumerator> waiting = new List<IEnumerator>();
        private static long uniqueCounter;

        private void Awake()
        {
            self = this;
            List<IEnumerator> toStart = new List<IEnumerator>(waiting);
            waiting.Clear();
            foreach (IEnumerator routine in toStart)
                StartCoroutine(routine);

            AppStart();
        }

        /// <summary>
        /// OnAppStart runs on every MonoBehaviourPELVIREX of the scene in hierarchy order, then
        /// OnLateAppStart on each. This happens once per scene load, before any Start of the scene,
        /// so the singletons set there are ready for the others' Start.
        /// </summary>
        private void AppStart()
        {
            List<MonoBehaviourPELVIREX> all = new List<MonoBehaviourPELVIREX>();
            foreach (GameObject root in SceneManager.GetActiveScene().GetRootGameObjects())
                all.AddRange(root.GetComponentsInChildren<MonoBehaviourPELVIREX>(true));

            foreach (MonoBehaviourPELVIREX m in all)
            {
                try
                {
                    if (m != null)
                        m.OnAppStart();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            foreach (MonoBehaviourPELVIREX m in all)
            {
                try
                {
                    if (m != null)
                        m.OnLateAppStart();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        private void OnDestroy()
        {
            if (self == this)
                self = null;
        }

        #region Coroutines
        /// <summary>
        /// Runs the routine on the scene's manager; before the manager wakes up it waits for it.
        /// </summary>
        internal static void StartRoutine(IEnumerator routine)
        {
            if (self != null)
                self.StartCoroutine(routine);
            else
                waiting.Add(routine);
        }

        /// <summary>
        /// Calls the method on the next frame (never at once).
        /// </summary>
        public static void Coroutine(VoidMethod method)
        {
            StartRoutine(NextFrame(method));
        }

        /// <summary>
        /// Calls the method after the delay, in seconds.
        /// </summary>
        public static void Coroutine(VoidMethod method, float delay)
        {
            StartRoutine(Delayed(method, delay));
        }

        /// <summary>
        /// Calls the method now and then once every frame as long as it returns true; onEnd is
        /// called after it returned false.
        /// </summary>
        public static void Coroutine(Func<bool> method, VoidMethod onEnd = null)
        {
            StartRoutine(Repeat(method, onEnd));
        }

        private static IEnumerator NextFrame(VoidMethod method)
        {
            yield return null;
            method();
        }

        private static IEnumerator Delayed(VoidMethod method, float delay)
        {
            yield return new WaitForSeconds(delay);
            method();
        }

        private static IEnumerator Repeat(Func<bool> method, VoidMethod onEnd)
        {
            while (method())
                yield return null;
            if (onEnd != null)
                onEnd();
        }
        #endregion

        /// <summary>
        /// Ends the app.
        /// </summary>
        public static void TurnOff()
        {
            Application.Quit();
        }

        public void OpenURL(string url)
        {
            Application.OpenURL(url);
        }

        /// <summary>
        /// A text never returned before, usable as a file name or a version mark: the current time
        /// in ticks and a counter, e.g. "638700000000000000_1".
        /// </summary>
        public static string GetUniqueString()
        {
            uniqueCounter++;
            return DateTime.UtcNow.Ticks.ToString() + "_" + uniqueCounter.ToString();
        }
    }
}
