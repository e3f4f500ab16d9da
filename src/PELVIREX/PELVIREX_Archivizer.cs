/*
 * Packs a list of files and folders into one flat archive, optionally gzip-compressed, and
 * extracts such archives, each run on a background worker through Async with the callback
 * receiving the result. The stream starts with a length-prefixed serialized header of parameters,
 * or a zero length when there is none. One entry per file follows: a char count, the relative path
 * as UTF-16 code units, a content length and the bytes. Extraction and header-only reads both go
 * through GetHeader, where a caller's condition can reject the archive. The static progressText is
 * set by the worker as entries pass and read each frame by the progress delegate.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using Ionic.Zlib;
using System.Text;

namespace PELVIREX
{
    public class Archivizer
    {
        /// <summary>
        /// Returns true to reject an archive, given its header parameters.
        /// </summary>
        public delegate bool HeaderCondMeth(Dictionary<string, object> d);

        /// <summary>
        /// One value shared by every pack and unpack call; progress delegates see whichever entry
        /// name was written last.
        /// </summary>
        private static string progressText = string.Empty;

        /// <summary>
        /// The callback receives "success" when every part was written, or null after any
        /// exception, which is logged.
        /// </summary>
        public static void PackArchive(Dictionary<string, object> headerParameters, string readingPath, string[] fileParts, string exportFile, StringMethod progress, ObjectMethod callback, bool zipCompression = false)
        {
            Async.OperationToDo((object o) =>
            {
                try
                {
                    using (FileStream fsOutput = new FileStream(exportFile, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        if (zipCompression)
                        {
                            // Disposing the gzip stream before the file stream lets it write its
                            // trailer into the file.
                            using (GZipStream zipStream = new GZipStream(fsOutput, CompressionMode.Compress))
                            {
                                Pack(headerParameters, readingPath, fileParts, progress, zipStream);
                            }
                        }
                        else
                        {
                            Pack(headerParameters, readingPath, fileParts, progress, fsOutput);
                        }
                    }

                    return "success";
                }
                catch (Exception e)
                {
                    Debug.Log(e.ToString());
                    return null;
                }

            },
            null,
            callback,
            delegate ()
            {
                // Runs once per frame on the main thread while the worker is busy, reporting the
                // latest entry name.
                if (progress != null)
                    progress(progressText);
            });
        }

        private static void Pack(Dictionary<string, object> headerParameters, string readingPath, string[] fileParts, StringMethod progress, Stream stream)
        {
            AddHeader(headerParameters, stream);

            foreach (string item in fileParts)
            {
                if (!string.IsNullOrEmpty(item))
                {
                    // Parts are relative to readingPath; empty names and paths that are neither a
                    // file nor a folder are skipped without error.
                    string objectPath = Path.Combine(readingPath, item);

                    if (File.Exists(objectPath))
                    {
                        PackFile(readingPath, item, stream);
                        progressText = item;
                        continue;
                    }
                    else if (Directory.Exists(objectPath))
                    {
                        PackDirectory(readingPath, item, stream, progress);
                        continue;
                    }
                }
            }
        }

        /// <summary>
        /// Recurses into subfolders before the folder's own files, so deeper entries come first;
        /// empty folders add no entry, since only files are written.
        /// </summary>
        private static void PackDirectory(string readingPath, string localPath, Stream stream, StringMethod progress)
        {
            DirectoryInfo info = new DirectoryInfo(Path.Combine(readingPath, localPath));
            FileInfo[] files = info.GetFiles();
            DirectoryInfo[] directories = info.GetDirectories();

            foreach (var item in directories)
            {
                PackDirectory(readingPath, Path.Combine(localPath, item.Name), stream, progress);
            }

            foreach (var item in files)
            {
                progressText = item.Name;
                PackFile(readingPath, Path.Combine(localPath, item.Name), stream);
            }
        }

        /// <summary>
        /// Example: "a/b.txt" with 3 bytes of content writes 4 + 14 + 4 + 3 = 25 bytes; integers
        /// and chars use the machine's byte order through BitConverter.
        /// </summary>
        private static void PackFile(string readingPath, string localPath, Stream stream)
        {
            char[] c = localPath.ToCharArray();
            stream.Write(BitConverter.GetBytes(c.Length), 0, 4);
            foreach (char ch in c)
            {
                stream.Write(BitConverter.GetBytes(ch), 0, 2);
            }

            byte[] array = File.ReadAllBytes(Path.Combine(readingPath, localPath));
            stream.Write(BitConverter.GetBytes(array.Length), 0, 4);
            stream.Write(array, 0, array.Length);
        }

        /// <summary>
        /// Header exceptions are logged and rethrown so that PackArchive reports null.
        /// </summary>
        private static void AddHeader(Dictionary<string, object> parameters, Stream stream)
        {
            if (parameters != null)
            {
                try
                {
                    ArchiveHeader header = new ArchiveHeader(parameters);
                    byte[] array = header.ToBytesSerialize();
                    stream.Write(BitConverter.GetBytes(array.Length), 0, 4);
                    stream.Write(array, 0, array.Length);
                }
                catch (Exception e)
                {
                    Debug.LogError(e.ToString());
                    throw;
                }
            }
            else
            {
                // A zero length tells GetHeader that no header follows.
                stream.Write(BitConverter.GetBytes(0), 0, 4);
            }
        }

        /// <summary>
        /// The callback gets the deserialized header, or null when none was stored, when the
        /// conditions reject it, or on failure.
        /// </summary>
        public static void UnpackArchive(string packPath, string writingPath, StringMethod progress, ObjectMethod callback, HeaderCondMeth headerConditions = null)
        {
            Async.OperationToDo((object o) =>
            {
                try
                {
                    object result = null;
                    using (FileStream fsInput = new FileStream(packPath, FileMode.Open, FileAccess.Read, FileShare.None))
                    {
                        // Gzip is judged only by the ".gzip" extension; a failed gzip read is
                        // logged and the file is reopened and read as plain data below, on top of
                        // any files already written.
                        if (Path.GetExtension(packPath) == ".gzip")
                        {
                            using (GZipStream unzip = new GZipStream(fsInput, CompressionMode.Decompress))
                            {
                                try
                                {
                                    result = Unpack(writingPath, unzip, headerConditions);
                                    return result;
                                }
                                catch (Exception e)
                                {
                                    Debug.Log("Maybe it is not gzip? " + e.ToString());
                                }
                            }
                        }
                        else
                        {
                            // Without that extension, exceptions fall to the outer catch and give
                            // null, with no gzip retry.
                            result = Unpack(writingPath, fsInput, headerConditions);
                            return result;
                        }
                    }

                    using (FileStream fsInput = new FileStream(packPath, FileMode.Open, FileAccess.Read, FileShare.None))
                    {
                        Debug.Log("NOT GZIP? LET'S TRY SIMPLE UNPACK.");
                        result = Unpack(writingPath, fsInput, headerConditions);
                        return result;
                    }
                }
                catch (Exception e)
                {
                    Debug.Log(e.ToString());
                    return null;
                }
            },
            null,
            callback,
            delegate ()
            {
                if (progress != null)
                    progress(progressText);
            });
        }

        private static object Unpack(string writingPath, Stream stream, HeaderCondMeth headerConditions)
        {
            object result = GetHeader(stream, headerConditions);
            // When conditions are given, a missing header also counts as rejected, since both
            // cases leave result null.
            if (result == null && headerConditions != null)
            {
                return null;
            }

            while (true)
            {
                byte[] buffer = new byte[4];
                // Reaching the end of the stream between entries ends the loop normally.
                if (stream.ReadAtLeast(buffer, 4, false) < 4)
                {
                    break;
                }

                int pathLength = BitConverter.ToInt32(buffer, 0);
                buffer = new byte[2];
                StringBuilder relFilePath = new StringBuilder();
                for (int i = 0; i < pathLength; i++)
                {
                    stream.ReadAtLeast(buffer, 2, false);
                    char ch = BitConverter.ToChar(buffer, 0);
                    relFilePath.Append(ch);
                }

                string relFilePathString = relFilePath.ToString();

                // Stored paths may use either separator and are converted to the running
                // platform's, so "d\a.txt" becomes "d/a.txt" on Unix.
                if (Path.DirectorySeparatorChar == '\\')
                    relFilePathString = relFilePathString.Replace('/', Path.DirectorySeparatorChar);
                else
                    relFilePathString = relFilePathString.Replace('\\', Path.DirectorySeparatorChar);

                progressText = relFilePathString;

                buffer = new byte[4];
                stream.ReadAtLeast(buffer, 4, false);
                int contentLength = BitConverter.ToInt32(buffer, 0);
                buffer = new byte[contentLength];
                stream.ReadAtLeast(buffer, buffer.Length, false);

                // An empty writingPath extracts into the current directory.
                string rootPath = Path.GetFullPath(string.IsNullOrEmpty(writingPath) ? "." : writingPath);
                string fullPath = Path.GetFullPath(Path.Combine(rootPath, relFilePathString));
                // The content has already been read, so skipping a path that resolves outside the
                // root keeps the stream aligned with the next entry.
                if (!IsInsideFolder(rootPath, fullPath))
                {
                    continue;
                }

                string dirPath = Path.GetDirectoryName(fullPath);
                if (!Directory.Exists(dirPath))
                {
                    Directory.CreateDirectory(dirPath);
                }

                // Existing files at the same path are overwritten.
                using (FileStream writer = new FileStream(fullPath, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    writer.Write(buffer, 0, contentLength);
                }
            }

            return result;
        }

        internal static bool IsInsideFolder(string rootPath, string fullPath)
        {
            // With root "/out" the prefix is "/out/": "/out/a.txt" passes, while "/outer/a" and
            // "/out/../x", which resolves to "/x", fail.
            string prefix = rootPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return fullPath.StartsWith(prefix, StringComparison.Ordinal);
        }

        /// <summary>
        /// Reads only the header and sends it, or null, to the callback without extracting any
        /// file.
        /// </summary>
        public static void GetArchiveHeader(string packPath, StringMethod progress, ObjectMethod callback, HeaderCondMeth headerConditions = null)
        {
            Async.OperationToDo((object o) =>
            {
                try
                {
                    object result = null;
                    using (FileStream fsInput = new FileStream(packPath, FileMode.Open, FileAccess.Read, FileShare.None))
                    {
                        if (Path.GetExtension(packPath) == ".gzip")
                        {
                            // Only the header is read, and closing a gzip stream read in part fails
                            // on its checksum, so this one is left to close with the file.
                            GZipStream unzip = new GZipStream(fsInput, CompressionMode.Decompress);
                            result = GetHeader(unzip, headerConditions);
                        }
                        else
                        {
                            result = GetHeader(fsInput, headerConditions);
                        }
                    }
                    return result;
                }
                catch (Exception e)
                {
                    Debug.Log(e.ToString());
                    return null;
                }
            },
            null,
            callback,
            delegate ()
            {
                if (progress != null)
                    progress(progressText);
            });
        }

        private static object GetHeader(Stream stream, HeaderCondMeth headerConditions)
        {
            object result = null;
            byte[] buffer = new byte[4];
            stream.ReadAtLeast(buffer, 4, false);

            int headerContentLength = BitConverter.ToInt32(buffer, 0);
            // A zero length leaves result null and skips the condition check.
            if (headerContentLength > 0)
            {
                buffer = new byte[headerContentLength];
                stream.ReadAtLeast(buffer, buffer.Length, false);
                result = buffer.ToObjectDeserialize(typeof(ArchiveHeader), typeof(Dictionary<string, object>));
                ArchiveHeader header = (ArchiveHeader)result;
                // A condition that returns true rejects the archive.
                if (headerConditions != null && headerConditions(header.parameters))
                {
                    return null;
                }
            }

            return result;
        }
    }
}

[Serializable]
public class ArchiveHeader
{
    public Dictionary<string, object> parameters;

    public ArchiveHeader(Dictionary<string, object> parameters)
    {
        this.parameters = parameters;
    }
}
