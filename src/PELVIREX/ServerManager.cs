using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Events;

namespace PELVIREX
{
    /// <summary>
    /// The app's web requests. Every request may belong to a named collection; DisposeCollection
    /// drops the collection's pending requests, and their callbacks are then never called. The
    /// callbacks get the reply text (or the error text when the request failed).
    /// </summary>
    public class ServerManager
    {
        public static readonly ServerManager self = new ServerManager();

        /// <summary>
        /// Address of the app's API methods; the method name is appended.
        /// </summary>
        public static string mainPath = "https://server.example/wim/api/get?method=";

        /// <summary>
        /// Progress (0 to 1) of the file streams of CreateNetworkStream.
        /// </summary>
        public FloatMethod defaultProgSMStream;

        private static UnityAction<float> downloadStatus;
        private static UnityAction<float> uploadStatus;
        private static readonly Dictionary<string, List<WWW>> collections = new Dictionary<string, List<WWW>>();

        /// <summary>
        /// Methods told the progress of every download and every upload (form sending).
        /// </summary>
        public static void SetStatusMethods(UnityAction<float> download, UnityAction<float> upload)
        {
            downloadStatus = download;
            uploadStatus = upload;
        }

        /// <summary>
        /// Sends one field by POST (a GET when the field name is empty).
        /// </summary>
        public static WWW SendField(string name, string value, string url, bool logAnswer, ResponseMethod callback, string collectionName = null)
        {
            WWW www;
            if (string.IsNullOrEmpty(name))
            {
                www = new WWW(url);
            }
            else
            {
                WWWForm form = new WWWForm();
                form.AddField(name, value ?? string.Empty);
                www = new WWW(url, form);
            }
            Start(www, collectionName, false, 0, null, (ok, w) => Answer(callback, ok, w, logAnswer));
            return www;
        }

        /// <summary>
        /// Sends the form by POST. With a timeout (seconds, 0 for none) a slower request fails;
        /// silent keeps it out of the status methods; progress gets its upload progress.
        /// </summary>
        public static WWW SendForm(WWWForm form, string url, bool logAnswer, ResponseMethod callback, string collectionName = null, int timeout = 0, bool silent = false, FloatMethod progress = null)
        {
            WWW www = new WWW(url, form);
            Start(www, collectionName, !silent, timeout, progress, (ok, w) => Answer(callback, ok, w, logAnswer));
            return www;
        }

        /// <summary>
        /// Downloads a picture. Into the given texture when there is one, else into a new one.
        /// </summary>
        public static WWW GetTextureFromServer(string url, BoolTextureMethod callback, Texture2D texture = null, string collectionName = null)
        {
            WWW www = new WWW(url);
            Start(www, collectionName, false, 0, null, (ok, w) =>
            {
                if (callback == null)
                    return;
                if (!ok)
                {
                    callback(false, null);
                    return;
                }
                Texture2D t = texture != null ? texture : new Texture2D(2, 2);
                bool loaded = t.LoadImage(w.bytes);
                callback(loaded, loaded ? t : null);
            });
            return www;
        }

        /// <summary>
        /// Downloads bytes; with a form they are asked for by POST.
        /// </summary>
        public static WWW GetBytesFromServer(string url, BoolBytesMethod callback, WWWForm form = null, string collectionName = null)
        {
            WWW www = form != null ? new WWW(url, form) : new WWW(url);
            Start(www, collectionName, false, 0, null, (ok, w) =>
            {
                if (callback != null)
                    callback(ok, ok ? w.bytes : null);
            });
            return www;
        }

        /// <summary>
        /// Downloads the named files from url (url + name) into the folder, one after another. The
        /// callback gets true when all of them were saved. progress is told each file name;
        /// onlyMissing skips the files already in the folder.
        /// </summary>
        public static void Download(List<string> names, string url, string folder, BoolMethod callback, StringMethod progress = null, bool onlyMissing = false, string collectionName = null)
        {
            CommonManager.StartRoutine(DownloadAll(new List<string>(names), url, folder, callback, progress, onlyMissing, collectionName));
        }

        /// <summary>
        /// Streams host + path into the local file, telling defaultProgSMStream the progress. The
        /// callback gets the file's path.
        /// </summary>
        public static void CreateNetworkStream(string host, string path, string localFile, ResponseMethod callback)
        {
            string url = host.Contains("://") ? host + path : "http://" + host + path;
            WWW www = new WWW(url);
            FloatMethod progress = self.defaultProgSMStream;
            Start(www, null, false, 0, progress, (ok, w) =>
            {
                if (ok)
                {
                    try
                    {
                        string dir = Path.GetDirectoryName(localFile);
                        if (!string.IsNullOrEmpty(dir))
                            Directory.CreateDirectory(dir);
                        File.WriteAllBytes(localFile, w.bytes);
                    }
                    catch (IOException e)
                    {
                        Debug.LogError(e.ToString());
                        ok = false;
                    }
                }
                if (callback != null)
                    callback(ok, ok ? localFile : w.error);
            });
        }

        /// <summary>
        /// Drops every pending request of the collection.
        /// </summary>
        public static void DisposeCollection(string collectionName)
        {
            if (collectionName == null)
                return;
            List<WWW> list;
            if (!collections.TryGetValue(collectionName, out list))
                return;
            collections.Remove(collectionName);
            foreach (WWW www in list)
                www.Dispose();
        }

        private static void Answer(ResponseMethod callback, bool ok, WWW www, bool logAnswer)
        {
            string reply = ok ? www.text : www.error;
            if (logAnswer)
                Debug.Log(www.url + ": " + reply);
            if (callback != null)
                callback(ok, reply);
        }

        private delegate void Finished(bool ok, WWW www);

        private static void Start(WWW www, string collectionName, bool upload, int timeout, FloatMethod progress, Finished finished)
        {
            if (collectionName != null)
            {
                List<WWW> list;
                if (!collections.TryGetValue(collectionName, out list))
                {
                    list = new List<WWW>();
                    collections.Add(collectionName, list);
                }
                list.Add(www);
            }
            CommonManager.StartRoutine(Wait(www, collectionName, upload, timeout, progress, finished));
        }

        /// <summary>
        /// Waits for the request, reporting its progress every frame. A disposed request ends the
        /// wait without an answer.
        /// </summary>
        private static IEnumerator Wait(WWW www, string collectionName, bool upload, int timeout, FloatMethod progress, Finished finished)
        {
            // Answers come on a later frame, never during the call that started the request.
            yield return null;
            float started = Time.realtimeSinceStartup;
            bool timedOut = false;
            // keepWaiting stays true for a disposed request, while isDone is then true as well.
            while (www.keepWaiting)
            {
                if (www.isDone)
                {
                    Forget(www, collectionName);
                    yield break;
                }
                if (timeout > 0 && Time.realtimeSinceStartup - started > timeout)
                {
                    timedOut = true;
                    break;
                }
                Report(www, upload, progress);
                yield return null;
            }
            Report(www, upload, progress);
            Forget(www, collectionName);

            if (timedOut)
            {
                www.Dispose();
                Debug.LogWarning(www.url + ": przekroczono czas oczekiwania");
                finished(false, www);
                yield break;
            }
            finished(string.IsNullOrEmpty(www.error), www);
        }

        private static void Report(WWW www, bool upload, FloatMethod progress)
        {
            float p = upload ? www.uploadProgress : www.progress;
            if (progress != null)
                progress(p);
            UnityAction<float> status = upload ? uploadStatus : downloadStatus;
            if (status != null)
                status(p);
        }

        private static void Forget(WWW www, string collectionName)
        {
            List<WWW> list;
            if (collectionName != null && collections.TryGetValue(collectionName, out list))
            {
                list.Remove(www);
                if (list.Count == 0)
                    collections.Remove(collectionName);
            }
        }

        private static IEnumerator DownloadAll(List<string> names, string url, string folder, BoolMethod callback, StringMethod progress, bool onlyMissing, string collectionName)
        {
            bool allSaved = true;
            Directory.CreateDirectory(folder);
            foreach (string name in names)
            {
                string file = Path.Combine(folder, name);
                if (onlyMissing && File.Exists(file))
                    continue;
                if (progress != null)
                    progress(name);

                WWW www = new WWW(url + name);
                bool finished = false, ok = false;
                Start(www, collectionName, false, 0, null, (success, w) =>
                {
                    finished = true;
                    ok = success;
                    if (success)
                        File.WriteAllBytes(file, w.bytes);
                });
                while (!finished)
                {
                    // A request dropped with its collection ends the whole download without a callback.
                    if (www.isDone && www.keepWaiting)
                        yield break;
                    yield return null;
                }
                allSaved &= ok;
            }
            if (callback != null)
                callback(allSaved);
        }
    }
}
