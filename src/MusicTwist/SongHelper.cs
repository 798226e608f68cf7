/*
 * Makes a song's track file (songData.file) and audio file (songData.mp3) available before play,
 * and keeps per-song flags in PlayerPrefs. loadSong either calls back at once or starts two
 * download coroutines on GameSystem.instance and opens the additive LoadingSong dialog.
 * showLoadingProgress drives the dialog's bar and a 10-second stall timer, and onDownloadComplete
 * joins the two results. The static downloadCallback, waitCoroutine, lastProgress and hiding
 * fields hold the state of only one download at a time. The remaining methods read and write
 * unlock flags, a 30-minute trial timestamp, a new-song state and song-start analytics events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Lean.Localization;
using MusicTwist.UI;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace MusicTwist
{
    public class SongHelper{
        
        
        /// <summary>
        /// Set by loadSong when a download starts, and run by onDownloadComplete once both files
        /// succeed; a later loadSong overwrites it.
        /// </summary>
        private static System.Action downloadCallback;
        /// <summary>
        /// True while a failed download's dialog is closing. onDownloadComplete ignores results
        /// while it is set, and showDialogDownloadProgress closes a dialog whose scene finished
        /// loading after the failure. Each closeDialog callback resets it.
        /// </summary>
        private static bool hiding;

        public const string PREFS_KEY_UNLOCKED_BY_ADS = "prefs_unlocked_by_ads";
        public const string PREFS_NEW_SONG_UNPLAYED = "prefs_new_song_unplayed";
        public const int UNLOCK_BY_ADS_EXPIRED_TIME = 30;

        private static void Log(object message){
            Utils.Log("SongHelper", message);
        }

        /// <summary>
        /// A revision of -99 skips every file check and calls back at once. Otherwise the cached
        /// copy is used only if both files exist under persistentDataPath and the revision stored
        /// under "revision_" + file equals songData.revision. For example, stored 3 and song 4
        /// downloads both files again.
        /// </summary>
        public static void loadSong(SongData songData, System.Action callback) {
            Log("loadSong: " + songData.file);
            if (songData.revision == -99) {
                Log("load song local");
                callback.Invoke();
                return;
            }else{
                string file = Path.Combine(Application.persistentDataPath, songData.file);
                string mp3 = Path.Combine(Application.persistentDataPath, songData.mp3);
                if (File.Exists(file) && File.Exists(mp3) && songData.revision == PlayerPrefs.GetInt("revision_" + songData.file, 0)) {
                    Log("load downloaded file");
                    callback.Invoke();
                    return;
                }else{
                    downloadCallback = callback;
                    Log("download file");
                    bool completeFileTrack = false;
                    bool completeFileAudio = false;
                    // A file that failed first keeps the song failed when the other one succeeds.
                    bool failed = false;
                    // The dialog scene loads alongside the downloads, so either one may finish
                    // first.
                    GameSystem.instance.StartCoroutine(showDialogDownloadProgress(songData.title));
                    // Only the audio download hands over its WWW, so the progress bar and the
                    // stall timer follow the audio file alone.
                    GameSystem.instance.StartCoroutine(DownloadHelper.download(songData.urlAudio, mp3, delegate (WWW www)
                    {
                        GameSystem.instance.StartCoroutine(showLoadingProgress(www));
                    }, delegate (bool isSuccess)
                    {
                        // Trace with audio failing first: failed becomes true and
                        // onDownloadComplete gets (false, false, true), which only clears the
                        // songbook lock. When the track then succeeds it gets (false, true, true),
                        // and the error dialog is shown.
                        completeFileAudio = true;
                        failed |= !isSuccess;
                        onDownloadComplete(songData, !failed, completeFileTrack, completeFileAudio);
                    }));
                    Log(songData.urlTrack);
                    GameSystem.instance.StartCoroutine(DownloadHelper.download(songData.urlTrack, file, delegate (bool isSuccess)
                    {
                        completeFileTrack = true;
                        failed |= !isSuccess;
                        onDownloadComplete(songData, !failed, completeFileTrack, completeFileAudio);
                    }));
                    
                }
            }
        }


        private static IEnumerator showDialogDownloadProgress(string songTitle)
        {
            // Waits for the additive load so FindObjectOfType can find the dialog's
            // LoadingProgress.
            yield return SceneManager.LoadSceneAsync("TwistTheBall-PlatformJumper/Scene/LoadingSong", LoadSceneMode.Additive);
            GameObject.FindObjectOfType<LoadingProgress>().setSongTitle(songTitle);
            if (hiding && GameObject.FindObjectOfType<LoadingProgress>() != null)
            {
                GameObject.FindObjectOfType<LoadingProgress>().closeDialog(delegate {
                    hiding = false;
                });
            }
        }

        /// <summary>
        /// Called once per finished file. On success it waits until both flags are set, then stores
        /// the revision so the next loadSong uses the cache, stops the stall timer and runs
        /// downloadCallback, closing the dialog first when one is found. On failure it shows the
        /// network error only once both files have reported.
        /// </summary>
        private static void onDownloadComplete(SongData songData, bool isSuccess, bool completeFileTrack, bool completeFileAudio){
            if (hiding)
            {
                return;
            }
            if (isSuccess){
                if (completeFileAudio && completeFileTrack){
                    PlayerPrefs.SetInt("revision_" + songData.file, songData.revision);
                    if (waitCoroutine != null)
                    {
                        GameSystem.instance.StopCoroutine(waitCoroutine);
                        waitCoroutine = null;
                    }
                    // The dialog's scene may still be loading when both files are already done.
                    if (GameObject.FindObjectOfType<LoadingProgress>() != null)
                    {
                        GameObject.FindObjectOfType<LoadingProgress>().closeDialog(delegate {
                            if (downloadCallback != null)
                            {
                                downloadCallback();
                            }
                        });
                    }
                    else if (downloadCallback != null)
                    {
                        downloadCallback();
                    }

                }else{
                    Log("wait for another file");
                }
            }else{
                Log("download track file error");
                if (completeFileAudio && completeFileTrack)
                {
                    // Stops the 10-second stall timer so it cannot show a second error.
                    if (waitCoroutine != null)
                    {
                        GameSystem.instance.StopCoroutine(waitCoroutine);
                        waitCoroutine = null;
                    }
                    hiding = true;
                    if (GameObject.FindObjectOfType<LoadingProgress>() != null)
                    {
                        GameObject.FindObjectOfType<LoadingProgress>().closeDialog(delegate {
                            hiding = false;
                        });
                    }
                    DialogUtil.showDialogConfirm(LeanLocalization.GetTranslationText("error"), LeanLocalization.GetTranslationText("network_error_msg"), LeanLocalization.GetTranslationText("ok"));
                }
                // Clears the songbook's lock on every failure report, so taps on songs work again
                // even before the other file finishes.
                if (GameObject.FindObjectOfType<Songbook>() != null)
                {
                    GameObject.FindObjectOfType<Songbook>().isAnimating = false;
                }
            }
        }

        /// <summary>
        /// Progress seen on the previous poll; it is static, so it carries over between downloads.
        /// </summary>
        private static float lastProgress;
        /// <summary>
        /// Handle of the running stall timer, or null. Success, failure, cancelDownload and the
        /// timer itself all stop or clear it.
        /// </summary>
        private static Coroutine waitCoroutine;
        /// <summary>
        /// Polls every 0.1 seconds until the WWW is done, pushing progress to the dialog. Each
        /// change of progress restarts waitForDownload, so the error fires only after 10 seconds
        /// with no change. For example, progress stuck at 0.42 from 3.0 s triggers it at about 13.0
        /// s.
        /// </summary>
        private static IEnumerator showLoadingProgress(WWW www)
        {
            while (!www.isDone)
            {
                if (GameObject.FindObjectOfType<LoadingProgress>() != null)
                {
                    GameObject.FindObjectOfType<LoadingProgress>().setProgress(www.progress);
                }
                if (www.progress != lastProgress)
                {
                    if (waitCoroutine != null)
                    {
                        GameSystem.instance.StopCoroutine(waitCoroutine);
                    }
                    waitCoroutine = GameSystem.instance.StartCoroutine(waitForDownload());
                }
                lastProgress = www.progress;
                yield return new WaitForSeconds(0.1f);
            }
        }

        /// <summary>
        /// StopAllCoroutines ends every coroutine on GameSystem.instance, including both downloads
        /// and the polling loop, so neither file reports back. The dialog is then closed and the
        /// network error shown.
        /// </summary>
        private static IEnumerator waitForDownload() {
            yield return new WaitForSeconds(10);
            GameSystem.instance.StopAllCoroutines();
            waitCoroutine = null; if (GameObject.FindObjectOfType<LoadingProgress>() != null)
            {
                GameObject.FindObjectOfType<LoadingProgress>().closeDialog(delegate {
                    hiding = false;
                });
            }
            DialogUtil.showDialogConfirm(LeanLocalization.GetTranslationText("error"), LeanLocalization.GetTranslationText("network_error_msg"), LeanLocalization.GetTranslationText("ok"));
            // Clears the songbook's animating lock, as the failure path does.
            if (GameObject.FindObjectOfType<Songbook>() != null)
            {
                GameObject.FindObjectOfType<Songbook>().isAnimating = false;
            }
        }

        /// <summary>
        /// Stops every coroutine on GameSystem.instance, which ends both downloads, the polling and
        /// the stall timer. It then clears the handle so later calls do not stop it again.
        /// </summary>
        public static void cancelDownload()
        {
            GameSystem.instance.StopAllCoroutines();
            if (waitCoroutine != null)
            {
                GameSystem.instance.StopCoroutine(waitCoroutine);
                waitCoroutine = null;
            }
        }

        /// <summary>
        /// Reads the shared unlock flag: 1 means unlocked, and a missing key reads as 0.
        /// </summary>
        public static bool isUnlockedByWatchingAds(string songId)
        {
            return PlayerPrefs.GetInt(PREFS_KEY_UNLOCKED_BY_ADS + songId, 0) == 1;
        }

        public static void setUnlockedByWatchingAds(string songId)
        {
            PlayerPrefs.SetInt(PREFS_KEY_UNLOCKED_BY_ADS + songId, 1);
            PlayerPrefs.Save();

            // Also reports the unlock through ParseClient, which unlockAdSongsInLocal does not do.
            ParseClient.addUnlockedSong(songId);
        }

        /// <summary>
        /// Diamond and ad unlocks share one flag, so a song unlocked either way reads as unlocked
        /// both ways.
        /// </summary>
        public static bool isUnlockedByDiamond(string songId)
        {
            return isUnlockedByWatchingAds(songId);
        }

        public static void setUnlockedByDiamond(string songId)
        {
            setUnlockedByWatchingAds(songId);
        }

        /// <summary>
        /// Sets the local flag for each id with one Save at the end. A null or empty list writes
        /// nothing, and nothing is reported to ParseClient.
        /// </summary>
        public static void unlockAdSongsInLocal(List<string> songIds)
        {
            if (songIds != null && songIds.Count > 0){
                foreach (var songId in songIds)
                {
                    PlayerPrefs.SetInt(PREFS_KEY_UNLOCKED_BY_ADS + songId, 1);
                }
                PlayerPrefs.Save();
            }
        }

        /// <summary>
        /// Stores the current local time as a culture-formatted string; SongHolder reads the same
        /// key to start its countdown.
        /// </summary>
        public static void setUnlocked30Mins(string songId) {
            PlayerPrefs.SetString("30mins_unlocked_" + songId, DateTime.Now.ToString());
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Parses the stored time and allows up to 30 minutes inclusive: a stored 10:00 gives true
        /// at 10:30 and false at 10:31. A missing or unparseable value gives false. A stored time
        /// in the future gives negative minutes and so returns true.
        /// </summary>
        public static bool isUnlocked30Mins(string songId){
            string key = "30mins_unlocked_" + songId;
            String value = PlayerPrefs.GetString(key, null);
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }else{
                try
                {
                    var timeSpan = DateTime.Now.Subtract(DateTime.Parse(value));
                    return timeSpan.TotalMinutes <= 30;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// The new-song state under PREFS_NEW_SONG_UNPLAYED + songId is 0 when unset, 1 when marked
        /// unplayed and 10 when played. This method moves any value other than 1 or 10 to 1, so a
        /// played song is never reset.
        /// </summary>
        public static void setUnplayedForNewSong(SongData songData)
        {
            int isPlayed = PlayerPrefs.GetInt(PREFS_NEW_SONG_UNPLAYED + songData.songId, 0);
            if (isPlayed != 10 && isPlayed!=1)
            {
                PlayerPrefs.SetInt(PREFS_NEW_SONG_UNPLAYED + songData.songId, 1);
                PlayerPrefs.Save();
            }   
        }

        /// <summary>
        /// Moves 1 to 10, and only for songs flagged isNewSong; an unset state stays 0.
        /// </summary>
        public static void setPlayedForNewSong(SongData songData)
        {
            int isPlayed = PlayerPrefs.GetInt(PREFS_NEW_SONG_UNPLAYED + songData.songId, 0);
            if (songData.isNewSong && isPlayed == 1)
            {
                PlayerPrefs.SetInt(PREFS_NEW_SONG_UNPLAYED + songData.songId, 10);
                PlayerPrefs.Save();
            }
        }

        public static bool isNewSongPlayed(SongData songData)
        {
            int isPlayed = PlayerPrefs.GetInt(PREFS_NEW_SONG_UNPLAYED + songData.songId, 0);
            return isPlayed == 10;
        }

        /// <summary>
        /// True for any nonzero state, so both 1 and 10 count.
        /// </summary>
        public static bool isNewSongInstalled(SongData songData)
        {
            int isInstalled = PlayerPrefs.GetInt(PREFS_NEW_SONG_UNPLAYED + songData.songId, 0);
            return isInstalled != 0;
        }
        // --- Firebase log event

        public static string currentUnlockedType = "default";// value: || diamond || default

        /// <summary>
        /// Logs song_start with id, title, unlock type and current scene, then remembers the type
        /// in currentUnlockedType. After that it logs a second, parameterless event whose name ends
        /// in the song id.
        /// </summary>
        public static void logEventSongStart(SongData songData, string unlockedType = "default")
        {
            FirebaseEventBuilder firebaseEvent = new FirebaseEventBuilder("song_start")
                .addStringValue("song_id", songData.songId)
                .addStringValue("song_name", songData.title)
                .addStringValue("song_type", unlockedType)
                .addStringValue("location", GameSystem.currentScene);
            RubyAnalytics.logFirebaseEvent(firebaseEvent);
            currentUnlockedType = unlockedType;

            String eventName = "song_start_" + songData.songId;
            RubyAnalytics.logFirebaseEvent(new FirebaseEventBuilder(eventName));
        }
    }
}
