/*
 * Turns an AudioClip's float samples into a 16-bit PCM WAV file. It reads all samples interleaved
 * by channel, writes the 44-byte RIFF header, then writes each sample scaled to a short, all in
 * the little-endian order BinaryWriter uses.
 */
using System;
using System.IO;
using UnityEngine;

namespace PELVIREX
{
    /// <summary>
    /// Saves a recorded clip as a 16-bit PCM WAV file.
    /// </summary>
    public static class AudioRecorder
    {
        /// <summary>
        /// Writes the clip to path, creating its folder when missing; no clip writes nothing.
        /// </summary>
        public static void Save(string path, AudioClip clip)
        {
            if (clip == null)
                return;
            string dir = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                Directory.CreateDirectory(dir);

            // GetData fills the array interleaved by channel, so it holds samples per channel
            // times channels values.
            float[] samples = new float[clip.samples * clip.channels];
            clip.GetData(samples, 0);

            using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write))
            using (BinaryWriter w = new BinaryWriter(fs))
            {
                // Two bytes per 16-bit sample.
                int dataSize = samples.Length * 2;
                w.Write(new char[] { 'R', 'I', 'F', 'F' });
                // The RIFF size counts everything after this field: the 36 header bytes that
                // follow plus the data.
                w.Write(36 + dataSize);
                w.Write(new char[] { 'W', 'A', 'V', 'E' });
                w.Write(new char[] { 'f', 'm', 't', ' ' });
                w.Write(16);
                w.Write((short)1);
                w.Write((short)clip.channels);
                w.Write(clip.frequency);
                // Byte rate and block align for 16 bits: mono at 44100 Hz gives 88200 bytes a
                // second and 2 bytes a frame.
                w.Write(clip.frequency * clip.channels * 2);
                w.Write((short)(clip.channels * 2));
                w.Write((short)16);
                w.Write(new char[] { 'd', 'a', 't', 'a' });
                w.Write(dataSize);
                foreach (float s in samples)
                    w.Write((short)(Mathf.Clamp(s, -1f, 1f) * short.MaxValue));
            }
        }
    }
}
