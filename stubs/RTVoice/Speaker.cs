// Stand-in for the Crosstales RTVoice text-to-speech plug-in (Crosstales.RTVoice.Speaker and its
// events): one voice per language file in Resources/Languages; SpeakNative prints "[speech] <text>"
// and raises OnSpeakStart, then OnSpeakComplete once the approximate speech length has passed, on
// the main thread through the frame loop. Only the members the app's code calls are written.
using System;
using System.Collections.Generic;
using System.Globalization;
using Crosstales.RTVoice.Model;
using UnityEngine;

namespace Crosstales.RTVoice
{
	public delegate void SpeakStart(Wrapper wrapper);

	public delegate void SpeakComplete(Wrapper wrapper);

	public static class Speaker
	{
		static List<Voice> voices;
		// Raised speeches carry the number they were started with; Silence moves it on, so a
		// silenced speech never completes.
		static int speech;

		public static event SpeakStart OnSpeakStart;
		public static event SpeakComplete OnSpeakComplete;

		public static bool isTTSAvailable { get { return true; } }

		public static List<Voice> Voices
		{
			get
			{
				if (voices == null)
				{
					voices = new List<Voice>();
					foreach (UnityEngine.Object language in Resources.LoadAll("Languages"))
						voices.Add(new Voice(language.name, CultureOf(language.name)));
				}
				return voices;
			}
		}

		// The culture of a language named in English ("Polish" -> "pl-PL").
		static string CultureOf(string language)
		{
			foreach (CultureInfo culture in CultureInfo.GetCultures(CultureTypes.NeutralCultures))
				if (culture.EnglishName == language)
					return CultureInfo.CreateSpecificCulture(culture.Name).Name;
			return string.Empty;
		}

		public static void SpeakNative(Wrapper wrapper)
		{
			int number = ++speech;
			Console.WriteLine("[speech] " + wrapper.Text);
			StandIn.Post(() =>
			{
				if (number != speech)
					return;
				if (OnSpeakStart != null)
					OnSpeakStart(wrapper);
				float end = Time.time + ApproximateSpeechLength(wrapper.Text, wrapper.Rate);
				WaitForEnd(number, end, wrapper);
			});
		}

		// Checks once a frame until the end time has come.
		static void WaitForEnd(int number, float end, Wrapper wrapper)
		{
			int frame = Time.frameCount;
			Action check = null;
			check = () =>
			{
				if (number != speech)
					return;
				if (Time.frameCount == frame)
				{
					// Posted from this frame's own posted calls: hand it on from another thread so
					// that it lands in a later frame.
					System.Threading.Tasks.Task.Run(() =>
					{
						System.Threading.Thread.Sleep(1);
						StandIn.Post(check);
					});
					return;
				}
				if (Time.time < end)
				{
					WaitForEnd(number, end, wrapper);
					return;
				}
				if (OnSpeakComplete != null)
					OnSpeakComplete(wrapper);
			};
			StandIn.Post(check);
		}

		public static void Silence()
		{
			speech++;
		}

		// Seconds to say the text: its words at wordsPerMinute, sped up by rate, times timeFactor.
		public static float ApproximateSpeechLength(string text, float rate = 1f, float wordsPerMinute = 175f, float timeFactor = 0.9f)
		{
			if (string.IsNullOrEmpty(text))
				return 0f;
			int words = text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Length;
			if (rate <= 0f)
				rate = 1f;
			return words * 60f / (wordsPerMinute * rate) * timeFactor;
		}
	}
}

namespace Crosstales.RTVoice.Model
{
	public class Voice
	{
		public string Name;
		public string Culture;

		public Voice(string name, string culture)
		{
			Name = name;
			Culture = culture;
		}
	}

	public class Wrapper
	{
		public string Text;
		public float Rate;

		// The stand-in speaks only the text, at the rate (for the speech length); voice, pitch,
		// volume and audio source change nothing that is printed.
		public Wrapper(string text, Voice voice = null, float rate = 1f, float pitch = 1f, float volume = 1f, AudioSource source = null,
			bool speakImmediately = true, string outputFile = "", bool forceSSML = true)
		{
			Text = text;
			Rate = rate;
		}
	}
}
