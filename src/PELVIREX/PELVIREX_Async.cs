/*
 * Runs a method on a BackgroundWorker and hands its result to a callback from a Unity coroutine
 * that polls once per frame. Operation packs the method, its argument and an AsyncResult into a
 * list that travels through the worker. DoWork appends the return value, and RunWorkerCompleted
 * stores it and marks the holder done. Collector then invokes the callback on the main thread.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

using UnityEngine;
using UnityEngine.UI;

namespace PELVIREX
{
    public class Async : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake; OperationToDo needs an Async instance to have awoken first.
        /// </summary>
        public static Async self;

        public delegate object MethodToDo(object arg);

        void Awake()
        {
            self = this;
        }

        public static void OperationToDo(MethodToDo Method, object arg = null, ObjectMethod Callback = null, VoidMethod UpdateWhileRunning = null)
        {
            self.Operation(Method, arg, Callback, UpdateWhileRunning);
        }

        private void Operation(MethodToDo AsyncMethod, object arg, ObjectMethod Callback, VoidMethod UpdateWhileRunning)
        {
            AsyncResult asyncResult = new AsyncResult(Callback);
            // The order matters: index 0 is the method, 1 the argument, 2 the result holder, and
            // DoWork appends the return value at 3.
            List<object> argList = new List<object>();
            argList.Add(AsyncMethod);
            argList.Add(arg);
            argList.Add(asyncResult);

            BackgroundWorker bgWorker = new BackgroundWorker();
            bgWorker.DoWork += delegate (object o, DoWorkEventArgs e)
            {
                List<object> args = e.Argument as List<object>;
                MethodToDo method = args[0] as MethodToDo;
                args.Add(method(args[1]));
                e.Result = args;
            };
            bgWorker.RunWorkerCompleted += delegate (object o, RunWorkerCompletedEventArgs e)
            {
                // A method that threw has no result: the callback then receives null.
                if (e.Error != null)
                {
                    asyncResult.isDone = true;
                    return;
                }
                List<object> args = e.Result as List<object>;
                AsyncResult completedResult = args[2] as AsyncResult;
                completedResult.result = args[3];
                completedResult.isDone = true;            
            };

            bgWorker.RunWorkerAsync(argList);

            // The coroutine belongs to this component, so it stops if its GameObject is
            // deactivated or destroyed.
            StartCoroutine(Collector(asyncResult, UpdateWhileRunning));
        }

        IEnumerator Collector(AsyncResult asyncResult, VoidMethod UpdateWhileRunning)
        {
            // Until the worker finishes, UpdateWhileRunning runs every frame; then the callback
            // fires once.
            while (!asyncResult.isDone)
            {
                if (UpdateWhileRunning != null)
                    UpdateWhileRunning();

                yield return null;
            }

            asyncResult.Return();
            yield break;
        }
    }
    
    /// <summary>
    /// Carries the callback and the worker's result between threads; isDone tells Collector when to
    /// deliver it.
    /// </summary>
    public class AsyncResult
    {
        public ObjectMethod Callback;
        public object result;
        public bool isDone;

        public AsyncResult(ObjectMethod Callback)
        {
            this.Callback = Callback;
        }

        public void Return()
        {
            if (Callback != null)
                Callback(result);
        }
    }
}
