using System.IO;
using UnityEngine;
using MusicTwist;
using System;
using DG.Tweening;

/// <summary>
/// Android only implmenetation of Superpowered SDK.
/// </summary>
public class SuperpoweredSDK : SoundManagerImpl
{
    /// <summary>
    /// Every native call goes through static methods on this Java class, so init must run before
    /// any other method.
    /// </summary>
    private AndroidJavaClass playerProxy;
    /// <summary>
    /// Id of the song last handed to the native player; loading the same song again only seeks
    /// instead of reloading.
    /// </summary>
    private string currentSongId;

    /// <summary>
    /// Initialize SDK.
    /// </summary>
    public void init()
    {
        AndroidJavaClass unityPlayerProxy = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject currentActivity = unityPlayerProxy.GetStatic<AndroidJavaObject>("currentActivity");

        playerProxy = new AndroidJavaClass("com.lanretec.superpoweredsdk.MusicPlayer");
        playerProxy.CallStatic("Initialize", currentActivity);
    }

    /// <summary>
    /// Start playing loaded song.
    /// </summary>
    public void play()
    {
        // Volume is forced back to full because a fade-out may have left it at zero; a fade-out
        // still running is stopped first.
        DOTween.Kill(this);
        setVolume(1f);
        playerProxy.CallStatic("Play");
    }

    public float getTime()
    {
        // The native player reports milliseconds; this returns seconds, e.g. 12500 becomes 12.5.
        return playerProxy.CallStatic<float>("GetPosition") / 1000f;
    }

    public bool isPlaying()
    {
        return playerProxy.CallStatic<bool>("IsPlaying");
    }

    public void cleanup()
    {
        playerProxy.CallStatic("Cleanup");
    }

    public void setVolume(float volume)
    {
        playerProxy.CallStatic("SetVolume", volume);
    }

    /// <summary>
    /// Load a .mp3 song to the player.
    /// </summary>
    /// <param name="songData">Data of song played</param>
    /// <param name="playOnLoaded">Should the player start playing the song on loaded.</param>
    public void loadSong(MonoBehaviour behaviour, SongData songData, bool playOnLoaded, float position, Action callback)
    {
        // The native loader takes milliseconds, so a position of 2.5 seconds becomes 2500.
        position *= 1000;
        // Songs not flagged as encrypted are never loaded here and the callback never runs.
        if (songData.isEncrypted)
        {
            if (isCached(songData))
            {
                if (playOnLoaded)
                {
                    // seekTo takes seconds, and position has already been converted to milliseconds
                    // above.
                    seekTo(position / 1000f);
                    play();
                }
                if (callback != null)
                {
                    callback();
                }
            }
            else if (songData.fromDevice)
            {
                string songMp3Path = songData.mp3;
                playerProxy.CallStatic("LoadSong", songMp3Path, playOnLoaded, position);
                cacheSongData(songData);
                if (callback != null)
                {
                    callback();
                }
            }
            else if (songData.isLocalSong())
            {
                // Bundled songs are played from a copy under persistent data, because the native
                // player is given a plain file path.
                string songMp3Path = Path.Combine(Application.persistentDataPath, songData.mp3);

                // if the song is extracted, play it
                if (File.Exists(songMp3Path))
                {
                    playerProxy.CallStatic("LoadSong", songMp3Path, playOnLoaded, position);
                    cacheSongData(songData);
                    if (callback != null)
                    {
                        callback();
                    }
                }
                else
                {
                    //cache to local for Superpowered accessing
                    string loadPath = songMp3Path.Replace(Path.GetFileName(songMp3Path), string.Empty);
                    Utils.ensureFolderExists(loadPath);

                    string path = Path.Combine(Application.streamingAssetsPath, songData.mp3);
                    if (Application.platform == RuntimePlatform.Android)
                    {
                        // Android streaming assets are read through a file URL by the loader.
                        path = "file://" + path;
                    }

                    //should ensure that the file exists
                    behaviour.StartCoroutine(MusicTwist.Utils.loadFromPath(path, (WWW reader) =>
                    {
                        // An empty read leaves the player unchanged and the callback is never
                        // called, so callers waiting on it stall.
                        if (reader.bytes.Length > 0)
                        {
                            File.WriteAllBytes(songMp3Path, reader.bytes);
                            playerProxy.CallStatic("LoadSong", songMp3Path, playOnLoaded, position);
                            cacheSongData(songData);
                            if (callback != null)
                            {
                                callback();
                            }
                        }
                        else
                        {
                            Debug.LogWarning("read file error: " + path);
                        }
                    }));
                }
            }
            else
            {
                // Songs from any other source are expected to already sit under persistent data.
                string songMp3Path = Path.Combine(Application.persistentDataPath, songData.mp3);
                playerProxy.CallStatic("LoadSong", songMp3Path, playOnLoaded, position);
                cacheSongData(songData);
                if (callback != null)
                {
                    callback();
                }
            }
        }
    }

    private void cacheSongData(SongData songData)
    {
        currentSongId = songData.songId;
    }

    private bool isCached(SongData songData)
    {
        return songData.songId.Equals(currentSongId);
    }

    public void unloadSong()
    {
        //No necessary for Android
    }

    /// <summary>
    /// Seek the music to the specific time.
    /// </summary>
    /// <param name="time">Time in second.</param>
    public void seekTo(float time)
    {
        playerProxy.CallStatic("SetPosition", time * 1000f);
    }

    /// <summary>
    /// Stop playing current song.
    /// </summary>
    public void stop()
    {
        // Stop only pauses, so a later play resumes from the same position.
        pause();
    }

    /// <summary>
    /// Pause playing current song.
    /// </summary>
    public void pause()
    {
        playerProxy.CallStatic("Pause", 0f);
    }

    /// <summary>
    /// Resume the current SP player.
    /// </summary>
    public void unPause()
    {
        play();
    }

    public void fadeOutMusic(int time)
    {
        int start = 1;
        // Fades volume from 1 to 0 over time seconds; a later play stops the fade and resets
        // volume to 1.
        DG.Tweening.DOVirtual.Float(start, 0, time, delegate (float v)
        {
            setVolume(v);
        }).SetId(this);
    }

    public void resetVelocity()
    {
        setVolume(1);
    }

    public void setMusicSpeed(float percent)
    {

    }

    public float currentTime()
    {
        return getTime();
    }
}
