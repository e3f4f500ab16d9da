// Stand-in for the game engine's audio: AudioSource prints `[sound] ...` instead of playing; AudioClip keeps real
// sample arrays; Microphone records a silent clip of the asked length.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		float[] m_Data;
		int m_Samples, m_Channels, m_Frequency;

		AudioClip() { }

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			if (lengthSamples <= 0 || channels <= 0 || frequency <= 0) throw new ArgumentException("Length of created clip must be larger than 0");
			AudioClip c = new AudioClip();
			c.name = name;
			c.m_Samples = lengthSamples; c.m_Channels = channels; c.m_Frequency = frequency;
			c.m_Data = new float[lengthSamples * channels];
			return c;
		}

		public int samples { get { return m_Samples; } }
		public int channels { get { return m_Channels; } }
		public int frequency { get { return m_Frequency; } }
		public float length { get { return m_Frequency == 0 ? 0f : (float)m_Samples / m_Frequency; } }

		public bool GetData(float[] data, int offsetSamples)
		{
			if (m_Data.Length == 0) return false;
			int start = offsetSamples * m_Channels;
			for (int i = 0; i < data.Length; i++) data[i] = m_Data[(start + i) % m_Data.Length];
			return true;
		}

		public bool SetData(float[] data, int offsetSamples)
		{
			if (m_Data.Length == 0) return false;
			int start = offsetSamples * m_Channels;
			for (int i = 0; i < data.Length; i++) m_Data[(start + i) % m_Data.Length] = data[i];
			return true;
		}

		internal override void OnCloned(Object original) { m_Data = (float[])((AudioClip)original).m_Data.Clone(); }
	}

	public sealed class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public float pitch = 1f;
		public bool loop;
		public bool mute;

		bool m_Playing;
		float m_StartTime;
		AudioClip m_Playing_Clip;

		public bool isPlaying
		{
			get
			{
				if (!m_Playing || m_Playing_Clip == null) return false;
				if (loop) return true;
				if (Time.time - m_StartTime >= m_Playing_Clip.length) m_Playing = false;
				return m_Playing;
			}
		}

		public float time
		{
			get { return m_Playing && m_Playing_Clip != null ? Math.Min(Time.time - m_StartTime, m_Playing_Clip.length) : 0f; }
			set { m_StartTime = Time.time - value; }
		}

		public void Play()
		{
			if (clip == null) return;
			Console.Out.WriteLine("[sound] play " + clip.name + (loop ? " (loop)" : ""));
			m_Playing = true; m_Playing_Clip = clip; m_StartTime = Time.time;
		}

		public void Stop()
		{
			if (m_Playing && m_Playing_Clip != null) Console.Out.WriteLine("[sound] stop " + m_Playing_Clip.name);
			m_Playing = false;
		}

		/// <summary>
		/// Pause does the same as Stop here and keeps no position, so time reads 0 afterwards and
		/// there is no UnPause. In Unity, Pause keeps the playback position so that UnPause can
		/// resume from it.
		/// </summary>
		public void Pause() { if (m_Playing && m_Playing_Clip != null) Console.Out.WriteLine("[sound] pause " + m_Playing_Clip.name); m_Playing = false; }
	}

	public static class Microphone
	{
		const string Device = "Microphone";
		static readonly Dictionary<string, KeyValuePair<AudioClip, float>> s_Recording = new Dictionary<string, KeyValuePair<AudioClip, float>>();

		/// <summary>
		/// Always one fixed device name, whatever the machine has, unlike Unity, which lists the
		/// real recording devices.
		/// </summary>
		public static string[] devices { get { return new[] { Device }; } }

		static string Key(string deviceName) { return string.IsNullOrEmpty(deviceName) ? Device : deviceName; }

		/// <summary>
		/// The loop argument is ignored, so IsRecording stays true until End. In Unity, a recording
		/// started with loop false stops by itself once lengthSec is reached.
		/// </summary>
		public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
		{
			AudioClip clip = AudioClip.Create("Microphone", Math.Max(1, lengthSec * frequency), 1, frequency, false);
			s_Recording[Key(deviceName)] = new KeyValuePair<AudioClip, float>(clip, Time.time);
			Console.Out.WriteLine("[sound] microphone recording " + lengthSec + " s");
			return clip;
		}

		public static void End(string deviceName)
		{
			if (s_Recording.Remove(Key(deviceName))) Console.Out.WriteLine("[sound] microphone stopped");
		}

		public static bool IsRecording(string deviceName) { return s_Recording.ContainsKey(Key(deviceName)); }
	}
}
