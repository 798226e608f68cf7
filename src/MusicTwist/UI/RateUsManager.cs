/*
 * Decides when to ask for an app rating and runs the dialog flow. Two counters stored in
 * PlayerPrefs grow during play: counter1 once per distinct song id passed to
 * checkToIncreaseCounter1, and counter2 on each increaseCounter2 call. needShowRateDialog compares
 * them with RemoteConfig thresholds unless the player has opted out. showRate then opens either a
 * like-us question or the rating dialog itself, and resets both counters and the song list. The
 * NEED_SHOW_YES_NO_DIALOG and NEED_SHOW_RATE_DIALOG flags default to 1; they record the player's
 * answers so that later prompts skip the question or stop.
 */
using UnityEngine;
using System;
using Lean.Localization;
using UnityEngine.UI;
using TapBattle;

namespace MusicTwist.UI
{
    public class RateUsManager : Popup
    {
        int counter1 = 0;
        int counter2 = 0;

        public const string PREFS_COUNTER1 = "COUNTER_FOR_NUMBER_REACHED_1_STAR_OF_DIFF_SONG";
        public const string PREFS_COUNTER2 = "COUNTER_FOR_NUMBER_REACHED_MIN_STARS";
        public const string PREFS_COUNTER1_COUNTED_SONGS = "COUNTER1_COUNTED_SONGS";
        public string NEED_SHOW_RATE_DIALOG = "NEED_SHOW_RATE_DIALOG";
        public string NEED_SHOW_YES_NO_DIALOG = "NEED_SHOW_YES_NO_DIALOG";

        static RateUsManager instance;

        public RateUsManager()
        {

        }

        static void Log(object message)
        {
            Utils.Log("RateUsManager", message);
        }

        public static RateUsManager getInstance()
        {
            if (instance == null)
            {
                instance = new RateUsManager();
                // Counters are read from PlayerPrefs only when the instance is first created;
                // afterwards the in-memory copies are updated and written back.
                instance.counter1 = PlayerPrefs.GetInt(PREFS_COUNTER1, 0);
                instance.counter2 = PlayerPrefs.GetInt(PREFS_COUNTER2, 0);
            }

            return instance;
        }

        public delegate void OnDone();

        public void showRate(OnDone onDone)
        {
            // A missing key reads as 1, so the first prompt asks the like-us question.
            int needShowYesNoDialog = PlayerPrefs.GetInt(NEED_SHOW_YES_NO_DIALOG, 1);
            if (needShowYesNoDialog == 1)
                showDialogAsk(onDone);
            else
                showRateDialog(onDone);
            // The reset happens as soon as a dialog opens, before any answer, so "remind later"
            // also starts counting again from zero.
            counter1 = 0;
            counter2 = 0;

            PlayerPrefs.SetInt(PREFS_COUNTER1, 0);
            PlayerPrefs.SetInt(PREFS_COUNTER2, 0);
            PlayerPrefs.SetString(PREFS_COUNTER1_COUNTED_SONGS, string.Empty);
            PlayerPrefs.Save();
        }

        public bool needShowRateDialog()
        {
            int needShowRatingDialog = PlayerPrefs.GetInt(NEED_SHOW_RATE_DIALOG, 1);
            if (needShowRatingDialog == 0)
                return false;

            // For example, counter1 = 3 and counter2 = 0 gives true against the thresholds 3 and
            // 2.
            if (counter1 >= RemoteConfig.getInstance().getNumberReachedOneStarOfDiffSong() || counter2 >= RemoteConfig.getInstance().getNumberReachedMinStarsForRating())
                return true;

            return false;
        }

        // need shoul Dialog => if yes => show rate dialog
        // if no => show feedback dialog
        private void showDialogAsk(OnDone onDone)
        {
            // "No" turns off future rating prompts and offers feedback instead. "Yes" opens the
            // rating dialog and clears the yes/no flag, so later prompts go straight to rating.
            // These flags are saved by the onDone wrapper in show.
            Log("showDialogAsk");
            DialogUtil.showDialog2Buttons(LeanLocalization.GetTranslationText("do_you_like_us"), LeanLocalization.GetTranslationText(""),
                LeanLocalization.GetTranslationText("no"), LeanLocalization.GetTranslationText("yes"))
                .setOnButton1Click(() =>
                {
                    RubyAnalytics.logEventAction("rate_first_ask", "no");
                    PlayerPrefs.SetInt(NEED_SHOW_RATE_DIALOG, 0);
                    showFeedback(onDone);
                })
                .setOnButton2Click(() =>
                {
                    RubyAnalytics.logEventAction("rate_first_ask", "yes");
                    showRateDialog(onDone);
                    PlayerPrefs.SetInt(NEED_SHOW_YES_NO_DIALOG, 0);
                });
        }

        private void showFeedback(OnDone onDone)
        {
            DialogUtil.showDialogConfirm(LeanLocalization.GetTranslationText("feedback_title"), LeanLocalization.GetTranslationText("feedback_content"),
                LeanLocalization.GetTranslationText("ok")).setOnButton1Click(() =>
            {
                RubyAnalytics.logEventAction("rate_feedback_ask", "yes");
                // onDone runs before the mail app opens, so when called through show, PlayerPrefs
                // are saved first.
                onDone();
                SoundManager.playSoundOnClick();
                string mailto = "feedback@mail.example";
                string subject = MyEscapeURL("Elvorio Music Twist Feedback");
                string body = MyEscapeURL("");
                Application.OpenURL("mailto:" + mailto + "?subject=" + subject + "&body=" + body);
            });
        }

        string MyEscapeURL(string url)
        {
            // EscapeURL turns spaces into "+", which a mailto link would show as a plus sign, so
            // they become "%20": "a b" gives "a+b" and then "a%20b".
            return WWW.EscapeURL(url).Replace("+", "%20");
        }

        private void showRateDialog(OnDone onDone)
        {
            Log("showRateDialog");
            DialogUtil.showDialog3Buttons(LeanLocalization.GetTranslationText("rate_us_title"), LeanLocalization.GetTranslationText("rate_us_des"),
                LeanLocalization.GetTranslationText("rate_now"), LeanLocalization.GetTranslationText("remind_late"), LeanLocalization.GetTranslationText("no_thanks"))
                .setOnButton1Click(() =>
                {
                    // "Rate now" and "No thanks" set the rate flag to 0, so needShowRateDialog
                    // then always returns false; "Later" leaves it as it is.
                    rateAndReview();
                    RubyAnalytics.logEventAction("rate_popup", "rate");
                    PlayerPrefs.SetInt(NEED_SHOW_RATE_DIALOG, 0);
                    onDone();
                })
                .setOnButton2Click(() =>
                {
                    RubyAnalytics.logEventAction("rate_popup", "later");
                    onDone();
                })
                .setOnButton3Click(() =>
                {
                    RubyAnalytics.logEventAction("rate_popup", "no_rate");
                    PlayerPrefs.SetInt(NEED_SHOW_RATE_DIALOG, 0);
                    onDone();
                });
        }

        public void show(Action onDismiss)
        {
            // Saves after the dialog closes so the flags set by the answer persist.
            showRate(() =>
            {
                PlayerPrefs.Save();
                onDismiss();
            });
        }

        internal void increaseCounter2()
        {
            counter2++;
            PlayerPrefs.SetInt(PREFS_COUNTER2, counter2);
            PlayerPrefs.Save();
        }

        /// <summary>
        /// The played songs are kept as one "_"-joined string and matched whole, so "1" after "12"
        /// is counted.
        /// </summary>
        internal void checkToIncreaseCounter1(string songId)
        {
            string str = PlayerPrefs.GetString(PREFS_COUNTER1_COUNTED_SONGS, string.Empty);
            // A repeat id adds nothing: with str "_12_1", songId "12" finds "_12_" in "_12_1_" and
            // counter1 stays the same.
            if (!(str + "_").Contains("_" + songId + "_"))
            {
                str = str + "_" + songId;
                PlayerPrefs.SetString(PREFS_COUNTER1_COUNTED_SONGS, str);
                counter1++;
                PlayerPrefs.SetInt(PREFS_COUNTER1, counter1);
                PlayerPrefs.Save();
            }
        }

        private static double getIOSVersionNumber()
        {
            return 0;
        }

        public static void rateAndReview()
        {
            bool isNativerIosReview = false;
            // getIOSVersionNumber returns 0, so this test fails and the store URL branch is the
            // one that runs.
            if (Application.platform == RuntimePlatform.IPhonePlayer && getIOSVersionNumber() >= 10.3f)
            {
                isNativerIosReview = true;
            }
            if (isNativerIosReview)
            {
                NativeReviewRequest.RequestReview();
            }
            else
            {
                Application.OpenURL(Constant.STORE_URL);
            }
        }

    }
}
