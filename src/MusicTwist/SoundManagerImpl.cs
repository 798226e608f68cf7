using System;
using UnityEngine;

namespace MusicTwist
{
	/// <summary>
	/// A music backend of SoundManager (UnityAudio, or SuperpoweredSDK on Android).
	/// </summary>
	public interface SoundManagerImpl
	{
		void init();
		void loadSong(MonoBehaviour behaviour, SongData songData, bool playOnLoaded, float position, Action callback);
		void play();
		bool isPlaying();
		void stop();
		void seekTo(float time);
		void pause();
		void unPause();
		void unloadSong();
		void fadeOutMusic(int time);
		void resetVelocity();
		float currentTime();
		void setMusicSpeed(float percent);
	}
}
