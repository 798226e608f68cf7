/*
 * Keeps one persistent sound object that plays short effect clips through a Unity AudioSource and
 * forwards song playback calls to a SoundManagerImpl. Awake picks that implementation:
 * SuperpoweredSDK when the remote flag is on, the platform is Android and the API level is 17 or
 * above, and UnityAudio otherwise. checkToSwitchSoundImpl can later move from UnityAudio to
 * SuperpoweredSDK, but only until the first loadSong sets lockSwitch. On app pause and resume,
 * music is paused and restored only in superpowered mode.
 */
using System;
using MusicTwist.UI;
using UnityEngine;

namespace MusicTwist
{
	public class SoundManager : MonoBehaviour
	{
		static SoundManager _instance;
		public AudioClip audioOnClick;
        public AudioSource audioSource;
		/// <summary>
		/// Read from PlayerPrefs on every access, and a missing key counts as enabled (default 1),
		/// so only a stored value other than 1 silences effects.
		/// </summary>
		bool isSoundFxEnabled => PlayerPrefs.GetInt("sound_fx", 1) == 1;

		private static void Log(object message) => Utils.Log(nameof(SoundManager), message);

		/// <summary>
		/// Creates a GameObject carrying this component when none exists; AddComponent runs Awake,
		/// which also assigns _instance and keeps the object across scene loads.
		/// </summary>
		public static SoundManager instance {
			get {
				if (_instance == null)
				{
                    GameObject soundManager = new GameObject("SoundManager");

					_instance = soundManager.AddComponent<SoundManager>();
				}
				return _instance;
			}
		}

		/// <summary>
		/// Nothing in this class sets it back to false, so the switch to superpowered audio goes
		/// one way only.
		/// </summary>
		internal bool supportSuperpowered;
		
		private SoundManagerImpl soundImpl;
		/// <summary>
		/// Once set by loadSong, checkToSwitchSoundImpl no longer replaces soundImpl under a song
		/// already loaded through it.
		/// </summary>
		private bool lockSwitch;

		void Awake ()
		{
			// One kept from an earlier load stays the instance; a later copy removes itself.
			if (_instance != null && _instance != this) {
				Destroy (gameObject);
				return;
			}
			_instance = this;
			DontDestroyOnLoad (this);

			// Any of the three checks failing (remote flag, Android, API level 17 or above)
			// selects UnityAudio instead.
			if (RemoteConfig.getInstance().checkSuperpoweredAudioEnabled() && 
			    Application.platform == RuntimePlatform.Android && Utils.getSDKInt() >= 17) {	//support superpowered audio only in api 17 or above
			
				supportSuperpowered = true;
				soundImpl = new SuperpoweredSDK ();
			} else {
				soundImpl = new UnityAudio ();
			}

			Log ("supportSuperpowered = " + supportSuperpowered);

			// init runs on whichever implementation was picked, before any song call can reach it.
			soundImpl.init();
		}

		/// <summary>
		/// Skipped once already superpowered or once a song has been loaded; otherwise it applies
		/// the same checks as Awake and initialises the new implementation.
		/// </summary>
		public void checkToSwitchSoundImpl ()
		{
			if (!supportSuperpowered && !lockSwitch && 
			    RemoteConfig.getInstance().checkSuperpoweredAudioEnabled() && 
			    Application.platform == RuntimePlatform.Android && Utils.getSDKInt() >= 17) {		//support superpowered audio only in api 17 or above

				supportSuperpowered = true;
				soundImpl = new SuperpoweredSDK ();
				soundImpl.init ();

				Log ("switch to superpowered audio");
			}
		}

        public void playClip(AudioClip clip)
        {
            if (!isSoundFxEnabled) return;
            if (clip == null) return;

            // Creates the AudioSource on first use if none was assigned, with playOnAwake off so
            // adding it does not start sound by itself.
            if (audioSource == null)
            {
                audioSource = gameObject.AddComponent<AudioSource>();
                audioSource.playOnAwake = false;
            }
            // A single source is shared, so a new clip replaces and restarts whatever effect was
            // playing.
            audioSource.clip = clip;
            audioSource.Play();
        }

		public void stopClip (AudioClip clip)
		{
			// Searches every active AudioSource in the scene, not only this one, and stops just
			// the first whose clip matches.
			foreach (AudioSource source in FindObjectsOfType<AudioSource>())
			{
				if (clip.Equals(source.clip))
				{
					source.Stop();
                    return;
				}
			}
		}

		public static void playSoundOnClick ()
		{
			instance.playClip (instance.audioOnClick);
		}


		internal void loadSong (SongData songData, bool playOnLoaded = false, float position = 0f, Action callback = null)
		{
			// Switching is locked before the song is handed to the current implementation.
			lockSwitch = true;
            soundImpl.loadSong (this, songData, playOnLoaded, position, callback);
		}

		internal void playMp3 ()
		{
            Log("playMp3");

            soundImpl.play ();
		}

        public bool isPlaying() {
            return soundImpl.isPlaying();
        }

		internal void stopMp3 ()
		{
			soundImpl.stop ();
		}

		internal void seekTo (float time)
		{
            Log ("seekTo: " + time);
            soundImpl.seekTo (time);
        }

		public void pauseMp3 ()
		{
			soundImpl.pause ();
		}

		public void unPauseMp3 ()
		{
			soundImpl.unPause ();
		}

		public void unloadSoundMp3 ()
		{
			if (soundImpl != null) {
				soundImpl.unloadSong ();
			}
		}

		internal void fadeOutMusic (int time)
		{
			if (soundImpl != null) {
				soundImpl.fadeOutMusic (time);
			}
		}

		public void resetVelocity() {
			if (soundImpl != null) {
				soundImpl.resetVelocity();
			}
		}

		public float currentMp3Time ()
		{
			return soundImpl.currentTime ();
		}
        /// <summary>
        /// Lets resume restart music only if it was playing at the moment the app was paused.
        /// </summary>
        bool isPlayingBeforePaused = false;
        void OnApplicationPause(bool pauseStatus) {

            if (supportSuperpowered)
            {
                if(pauseStatus)
                {
                    isPlayingBeforePaused = this.isPlaying();
                    this.pauseMp3();
                } else if(isPlayingBeforePaused)
                {
                    isPlayingBeforePaused = false;
                    this.unPauseMp3();
                }
            }
        }

		internal void setMusicSpeed (float percent)
		{
			if (soundImpl != null) {
				soundImpl.setMusicSpeed (percent);
			}
		}
    }
}
