using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace PELVIREX
{
    /// <summary>
    /// File access of the app: whole-file reads and writes, and a queue of file reads whose results
    /// reach their callbacks on later frames, a few at a time.
    /// </summary>
    public static class IO
    {
        /// <summary>
        /// Time a frame may spend on queued reads, in milliseconds.
        /// </summary>
        private const long frameBudgetMs = 15;

        private static readonly LinkedList<Request> requests = new LinkedList<Request>();
        private static bool serving;
        private static CommonManager servingHost;

        #region Whole files
        /// <summary>
        /// The file's text, or null when the path is empty or the file does not exist.
        /// </summary>
        public static string ReadFromFile(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return null;
            return File.ReadAllText(path);
        }

        /// <summary>
        /// The file's bytes, or null when the path is empty or the file does not exist.
        /// </summary>
        public static byte[] BytesFromFile(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return null;
            return File.ReadAllBytes(path);
        }

        public static void SaveToFile(string path, string text)
        {
            PrepareFolder(path);
            File.WriteAllText(path, text ?? string.Empty);
        }

        public static void SaveToFile(string path, byte[] bytes)
        {
            PrepareFolder(path);
            File.WriteAllBytes(path, bytes ?? new byte[0]);
        }

        /// <summary>
        /// Writes an object (lists, dictionaries, plain objects) in the app's binary form; LoadFromFile
        /// reads it back.
        /// </summary>
        public static void SaveToFile(string path, object obj)
        {
            SaveToFile(path, obj.ToBytesSerialize());
        }

        public static object LoadFromFile(string path)
        {
            byte[] bytes = BytesFromFile(path);
            if (bytes == null)
                return null;
            return bytes.ToObjectDeserialize();
        }

        /// <summary>
        /// Moves the file, replacing the target if it exists.
        /// </summary>
        public static void MoveFile(string from, string to)
        {
            PrepareFolder(to);
            File.Move(from, to, true);
        }

        /// <summary>
        /// Copies the file, replacing the target if it exists.
        /// </summary>
        public static void CopyFile(string from, string to)
        {
            PrepareFolder(to);
            File.Copy(from, to, true);
        }

        /// <summary>
        /// Deletes every listed file or folder (folders with their content). Paths that do not exist
        /// are skipped.
        /// </summary>
        public static void Remove(List<string> paths)
        {
            if (paths == null)
                return;
            foreach (string path in paths)
            {
                if (string.IsNullOrEmpty(path))
                    continue;
                if (File.Exists(path))
                    File.Delete(path);
                else if (Directory.Exists(path))
                    Directory.Delete(path, true);
            }
        }

        public static string GetFileName(string path)
        {
            return Path.GetFileName(path);
        }

        private static void PrepareFolder(string path)
        {
            string dir = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                Directory.CreateDirectory(dir);
        }
        #endregion

        #region Queued reads
        /// <summary>
        /// Queues a read of the file. The callback gets the bytes (null when the file is missing)
        /// and obj on a later frame, never during this call. A high-priority read goes to the front
        /// of the queue.
        /// </summary>
        public static void AddRequest(string path, BytesObjMethod callback, object obj = null, bool highPriority = false)
        {
            Request request = new Request(path, callback, obj);
            if (highPriority)
                requests.AddFirst(request);
            else
                requests.AddLast(request);

            // The reads are served by a routine of the scene's CommonManager; a new scene's manager
            // takes over the queue.
            if (!serving || ((object)servingHost != null && servingHost == null))
            {
                serving = true;
                servingHost = null;
                CommonManager.StartRoutine(Serve());
            }
        }

        /// <summary>
        /// Cancels the waiting reads that were queued with this object (an image id); their
        /// callbacks get null bytes at once.
        /// </summary>
        public static void CancelRequestByInt(ulong? obj)
        {
            LinkedListNode<Request> node = requests.First;
            while (node != null)
            {
                LinkedListNode<Request> next = node.Next;
                if (Equals(node.Value.MyObject, obj))
                {
                    requests.Remove(node);
                    node.Value.Cancel();
                }
                node = next;
            }
        }

        /// <summary>
        /// From the next frame on, runs queued reads each frame until the frame's time is used up,
        /// and ends when the queue is empty.
        /// </summary>
        private static IEnumerator Serve()
        {
            servingHost = CommonManager.self;
            while (true)
            {
                yield return null;
                Stopwatch watch = Stopwatch.StartNew();
                while (requests.Count > 0 && watch.ElapsedMilliseconds < frameBudgetMs)
                {
                    Request request = requests.First.Value;
                    requests.RemoveFirst();
                    request.Do();
                }
                if (requests.Count == 0)
                {
                    serving = false;
                    servingHost = null;
                    yield break;
                }
            }
        }
        #endregion
    }
}
