// Stand-in for the engine's video module (UnityEngine.Video.VideoPlayer, VideoClip): nothing is decoded or
// shown. Play prints "[video] <clip name or url>"; the playback time runs on the simulated clock (Time.time)
// while playing and stops at the clip's end.
namespace UnityEngine.Video
{
	public sealed class VideoClip : Object
	{
		private readonly double clipLength;

		/// <summary>Stand-in for the imported video asset: the start gives its name and length in seconds.</summary>
		public VideoClip(string name, double length)
		{
			this.name = name;
			clipLength = length;
		}

		public double length
		{
			get { return clipLength; }
		}
	}

	public sealed class VideoPlayer : Behaviour
	{
		public VideoClip clip;
		public string url;

		private bool playing;
		private double position;
		private float startedAt;

		public bool isPlaying
		{
			get
			{
				Advance();
				return playing;
			}
		}

		public double time
		{
			get
			{
				Advance();
				return position;
			}
			set
			{
				Advance();
				position = value < 0 ? 0 : value;
				startedAt = Time.time;
			}
		}

		public void Play()
		{
			Advance();
			string what = clip != null ? clip.name : url;
			System.Console.WriteLine("[video] " + what);
			if (clip != null && position >= clip.length)
				position = 0;
			playing = true;
			startedAt = Time.time;
		}

		public void Pause()
		{
			Advance();
			playing = false;
		}

		public void Stop()
		{
			playing = false;
			position = 0;
		}

		private void Advance()
		{
			if (!playing)
				return;
			float now = Time.time;
			position += now - startedAt;
			startedAt = now;
			if (clip != null && position >= clip.length)
			{
				position = clip.length;
				playing = false;
			}
		}
	}
}
