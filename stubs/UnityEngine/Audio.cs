// Stand-in for Unity's AudioClip and AudioSource (UnityEngine); not the engine.
using System.Globalization;

namespace UnityEngine
{
	/// <summary>A sound.</summary>
	public class AudioClip : Object { }

	/// <summary>
	/// No sound device here: a source keeps the play position (time advances by deltaTime * pitch while
	/// playing) and logs what it is told.
	/// </summary>
	public class AudioSource : Behaviour
	{
		[SerializeField]
		AudioClip audioClip;
		[SerializeField]
		float sourceVolume = 1, sourcePitch = 1;
		float position;
		bool playing, paused;

		public AudioClip clip {
			get { return audioClip; }
			set { audioClip = value; }
		}

		public bool playOnAwake { get; set; }

		public float volume {
			get { return sourceVolume; }
			set { sourceVolume = Mathf.Clamp01(value); }
		}

		public float pitch {
			get { return sourcePitch; }
			set { sourcePitch = value; }
		}

		public float time {
			get { return position; }
			set {
				position = value < 0 ? 0 : value;
				say("seek");
			}
		}

		public bool isPlaying => playing;

		void say(string what) => Debug.Log("AudioSource: " + what + " " + (audioClip == null ? "none" : audioClip.name) + " at " + position.ToString("0.###", CultureInfo.InvariantCulture));

		public void Play()
		{
			if (!live) {
				Debug.LogWarning("Can not play a disabled audio source");
				return;
			}
			if (audioClip == null) return;
			if (playing) position = 0;
			playing = true;
			paused = false;
			say("play");
		}

		public void Stop()
		{
			if (playing || paused) say("stop");
			playing = paused = false;
			position = 0;
		}

		public void Pause()
		{
			if (!playing) return;
			playing = false;
			paused = true;
			say("pause");
		}

		public void UnPause()
		{
			if (!paused) return;
			paused = false;
			playing = true;
			say("unpause");
		}

		void OnDisable() => Stop();

		/// <summary>
		/// Playing sources advance forever here, since a clip has no length; in Unity a non-looping
		/// source stops at the end of its clip and isPlaying becomes false.
		/// </summary>
		internal static void tickAll(float deltaTime)
		{
			foreach (Behaviour b in EngineLoop.behaviours) {
				if (b is AudioSource s && s.playing) s.position += deltaTime * s.sourcePitch;
			}
		}
	}
}
