using System;
using System.IO;
using DG.Tweening;
using UnityEngine;

namespace MusicTwist
{
	/// <summary>
	/// The default music backend: one AudioSource on an object kept across scenes.
	/// </summary>
	public class UnityAudio : SoundManagerImpl
	{
		AudioSource audioSource;
		string currentSongId;

		static void Log(object message)
		{
			Utils.Log("UnityAudio", message);
		}

		public void init()
		{
			GameObject host = new GameObject("UnityAudio");
			UnityEngine.Object.DontDestroyOnLoad(host);
			audioSource = host.AddComponent<AudioSource>();
			audioSource.playOnAwake = false;
		}

		/// <summary>
		/// Loads the song's audio file (bundled songs from StreamingAssets, downloaded ones from
		/// persistent data), then seeks, plays if asked and calls back.
		/// </summary>
		public void loadSong(MonoBehaviour behaviour, SongData songData, bool playOnLoaded, float position, Action callback)
		{
			if (songData.songId == currentSongId && audioSource.clip != null) {
				onLoaded(playOnLoaded, position, callback);
				return;
			}
			string path = songData.fromDevice ? songData.mp3 : Path.Combine(songData.isLocalSong() ? Application.streamingAssetsPath : Application.persistentDataPath, songData.mp3);
			behaviour.StartCoroutine(Utils.loadFromPath("file://" + path, (WWW www) => {
				if (www.bytes == null || www.bytes.Length == 0) {
					Debug.LogWarning("read file error: " + path);
					return;
				}
				audioSource.clip = www.GetAudioClip();
				currentSongId = songData.songId;
				Log("loaded " + path);
				onLoaded(playOnLoaded, position, callback);
			}));
		}

		void onLoaded(bool playOnLoaded, float position, Action callback)
		{
			seekTo(position);
			if (playOnLoaded) {
				play();
			}
			if (callback != null) {
				callback();
			}
		}

		public void play()
		{
			// A fade-out may have left the volume at zero, or still be running: it is stopped.
			DOTween.Kill(this);
			audioSource.volume = 1;
			audioSource.Play();
		}

		public bool isPlaying()
		{
			return audioSource.isPlaying;
		}

		public void stop()
		{
			audioSource.Stop();
		}

		public void seekTo(float time)
		{
			audioSource.time = time;
		}

		public void pause()
		{
			audioSource.Pause();
		}

		public void unPause()
		{
			audioSource.UnPause();
		}

		public void unloadSong()
		{
			audioSource.Stop();
			audioSource.clip = null;
			currentSongId = null;
		}

		public void fadeOutMusic(int time)
		{
			DOVirtual.Float(1, 0, time, (float v) => audioSource.volume = v).SetId(this);
		}

		public void resetVelocity()
		{
			audioSource.volume = 1;
		}

		public float currentTime()
		{
			return audioSource.time;
		}

		public void setMusicSpeed(float percent)
		{
			audioSource.pitch = percent;
		}
	}
}
