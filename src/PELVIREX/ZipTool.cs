/*
 * Packs files and folders into one GZip-compressed stream of simple records and reads such records
 * back. Each record holds a 32-bit character count, the name as two-byte chars, a 32-bit byte
 * count and the file's bytes, all written by BitConverter in the machine's byte order. Compress
 * writes inside Async.OperationToDo, expanding folders through CompressDirectory and writing each
 * file with CompressFile. Zip passes any exception text to its callback, and DecompressFile reads
 * one record back into a target folder.
 */
using System;
using System.IO;
using UnityEngine;
using System.IO.Compression;

namespace PELVIREX {
    public class ZipTool : MonoBehaviour {

        /// <summary>
        /// Exceptions thrown while starting Compress land here; those thrown while it writes are
        /// caught inside Compress itself.
        /// </summary>
        public static void Zip(string exportZipPath, string filePartsPath, string[] fileParts, ObjectMethod fun = null, StringMethod progressFun = null) {
            try {
                ZipTool.Compress(filePartsPath, fileParts, exportZipPath, progressFun, fun);
            } catch(Exception e) {
                Debug.Log(e.ToString());
                if(fun != null) fun(e.ToString());
            }
        }

        public static void Unzip(string zipfilePath, string exportLocation, ObjectMethod fun = null, StringMethod progressFun = null) {
        }

        /// <summary>
        /// Returns false only when fewer than four bytes remain for a name length, which marks the
        /// end of the archive, so it can be called until then.
        /// </summary>
        private static bool DecompressFile(string sourceDirectory, GZipStream zipStream, StringMethod progress) {
            byte[] bytes = new byte[4];
            int Readed = zipStream.ReadAtLeast(bytes, 4, false);
            if(Readed < 4) return false;

            // Example: a stored name "a/b.txt" gives a count of 7, followed by 14 bytes of
            // characters.
            int NameLength = BitConverter.ToInt32(bytes, 0);

            bytes = new byte[2];
            var FileNameBuilder = new System.Text.StringBuilder();

            int x;
            for(x = 0; x < NameLength; x++) {
                zipStream.ReadAtLeast(bytes, 2, false);
                char Char = BitConverter.ToChar(bytes, 0);
                FileNameBuilder.Append(Char);
            }

            string FileName = FileNameBuilder.ToString();

            if(progress != null) progress(FileName);

            bytes = new byte[4];
            zipStream.ReadAtLeast(bytes, 4, false);

            int FileLength = BitConverter.ToInt32(bytes, 0);

            bytes = new byte[FileLength];
            // A single Read may return fewer bytes than requested from a GZipStream, so reads go
            // on until the buffer is full or the stream ends.
            zipStream.ReadAtLeast(bytes, bytes.Length, false);

            // The stored name is relative, so it may hold subfolders, and the parent directory is
            // created before writing. A name that leads outside the folder is skipped.
            string ExportPath = Path.GetFullPath(Path.Combine(sourceDirectory, FileName));
            // Returning true skips only this record; its data has already been read, so the next
            // call starts at the next record.
            if(!Archivizer.IsInsideFolder(Path.GetFullPath(sourceDirectory), ExportPath)) return true;
            string ExportFolder = Path.GetDirectoryName(ExportPath);
            if(!Directory.Exists(ExportFolder)) Directory.CreateDirectory(ExportFolder);

            using(FileStream fileStream = new FileStream(ExportPath, FileMode.Create, FileAccess.Write, FileShare.None)) {
                fileStream.Write(bytes, 0, FileLength);
            }

            return true;
        }

        /// <summary>
        /// Parts are stored under the name given; a part that is a folder is expanded recursively,
        /// and one that is neither file nor folder is skipped.
        /// </summary>
        public static void Compress(string filePartsDirectory, string[] fileParts, string sOutFile, StringMethod progress, ObjectMethod callback) {
            Async.OperationToDo(delegate (object o) {
                try {
                    using(FileStream outFile = new FileStream(sOutFile, FileMode.Create, FileAccess.Write, FileShare.None)) {
                        // The GZip stream is disposed before the file stream, so its last
                        // compressed block is written before the file closes.
                        using(GZipStream zipStream = new GZipStream(outFile, CompressionMode.Compress)) {
                            foreach(var filePath in fileParts) {
                                string path = Path.Combine(filePartsDirectory, filePath);

                                if(File.Exists(path)) {
                                    ZipTool.CompressFile(filePartsDirectory, filePath, zipStream);
                                    if(progress != null) progress(filePath);
                                } else if(Directory.Exists(path)) {
                                    ZipTool.CompressDirectory(filePartsDirectory, path, zipStream, progress);
                                }
                            }
                        }
                    }
                    // The delegate returns true when all parts were written and false on any
                    // exception, after the using blocks have closed the file.
                    return true;
                }
                catch(Exception) {
                    return false;
                }
            }, null, callback, null);
        }

        private static void CompressDirectory(string rootDirectory, string directory, GZipStream zipStream, StringMethod progress) {
            DirectoryInfo folder = new DirectoryInfo(directory);
            // Files and subfolders are both listed, and subfolders are packed in turn.
            FileSystemInfo[] entries = folder.GetFileSystemInfos();

            foreach(FileSystemInfo entry in entries) {
                if(File.Exists(entry.FullName)) {
                    // Entries from a folder are stored by their path relative to the parts folder,
                    // as CompressFile stores the parts themselves.
                    ZipTool.CompressFile(rootDirectory, Path.GetRelativePath(rootDirectory, entry.FullName), zipStream);
                    // Files inside folders report just their own name to progress, while top-level
                    // parts report the path as given.
                    if(progress != null) progress(entry.Name);
                    continue;
                }
                if(Directory.Exists(entry.FullName)) {
                    ZipTool.CompressDirectory(rootDirectory, entry.FullName, zipStream, progress);
                    continue;
                }
            }
        }

        /// <summary>
        /// Example: the name "a.txt" with 10 bytes of content writes 4 + 10 + 4 + 10 = 28 bytes
        /// before compression.
        /// </summary>
        private static void CompressFile(string sourceDirectory, string fileName, GZipStream zipStream) {
            char[] chars = fileName.ToCharArray();
            zipStream.Write(BitConverter.GetBytes(chars.Length), 0, 4);

            foreach(char c in chars) {
                zipStream.Write(BitConverter.GetBytes(c), 0, 2);
            }

            {
                // The whole file is read into memory, and its length goes before its bytes so
                // DecompressFile knows how much to read.
                byte[] bytes = File.ReadAllBytes(Path.Combine(sourceDirectory, fileName));

                zipStream.Write(BitConverter.GetBytes(bytes.Length), 0, 4);
                zipStream.Write(bytes, 0, bytes.Length);
            }
        }
    }
}
