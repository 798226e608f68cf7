/*
 * Drives one song row in the song list: it picks between the locked, buy-with-diamonds, watch-ad
 * and unlocked looks, and handles the unlock, play and leaderboard buttons. setSongData stores the
 * song, starts a 30-minute trial countdown when one applies, and calls updateUI. Every unlock path
 * ends in setSongUnlocked, which sets setUnlocked, and onCountdown later relocks the row through
 * setLocked when the trial runs out. Unlock state lives in PlayerPrefs through SongHelper, so rows
 * built later read the same result. Play goes through SongHelper.loadSong and a Songbook or
 * FreeShop disappearance effect before the theme's gameplay scene replaces the current one.
 */
using System;
using System.Collections;
using DG.Tweening;
using Lean.Localization;
using MusicTwist.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static MusicTwist.Score;
using AdsManager = AdsService;

namespace MusicTwist.UI
{
	public class SongHolder : SongHolderGeneral
	{
		public Text title;
        public LocalizedMappingText descriptionText;
		public Transform starLevel;
		public GameObject buttonPlay;
		public GameObject lockedGroup;
		public GameObject btnWatchAds;
		public GameObject btnUnlock;
        public GameObject iconLock;
        public Text textCountdown;
        public GameObject buttonLeaderboard;
        public Text textRank;
        public Image iconLeaderboard;
        public RectTransform bgNewSong;

        public Sprite spriteLock;
        public Sprite spriteDiamond;
        public Sprite spriteUnlock;
        public Sprite spriteUnlockPressed;

        /// <summary>
        /// End of the trial, computed as the stored unlock time plus 30 minutes; it only matters
        /// while isUnlocked30Mins is true.
        /// </summary>
        private DateTime timeToEndCountdown;
        /// <summary>
        /// True while this row shows a running trial countdown; onCountdown clears it when time is
        /// up on an unlocked row.
        /// </summary>
        internal bool isUnlocked30Mins;

        /// <summary>
        /// The countdown starts only for non-ad songs the user lacks stars for. It reads the
        /// "30mins_unlocked_" key directly, so that key must match SongHelper's. onSetSongData runs
        /// before updateUI, so a subclass hook sees the song before the row is drawn.
        /// </summary>
        internal void setSongData (SongData songData)
		{
			this.songData = songData;
			title.text = songData.title;

            // Xử lý trường hợp không Unlock by ads
            if (!songData.type.Equals("ads") && User.main.stars < songData.starsToUnlock && SongHelper.isUnlocked30Mins(songData.songId)){
                string value = PlayerPrefs.GetString("30mins_unlocked_" + songData.songId, null);
                timeToEndCountdown = DateTime.Parse(value).AddMinutes(30);
                isUnlocked30Mins = true;
                textCountdown.gameObject.SetActive(true);
            }

            onSetSongData();

			updateUI();

		}

        protected virtual void onSetSongData(){

        }

        /// <summary>
        /// Set by setSongUnlocked and cleared by setLocked; onCountdown only relocks a row while it
        /// is true.
        /// </summary>
        internal bool setUnlocked;

		/// <summary>
		/// Ad songs unlock only through the ads flag; other songs unlock by zero stars needed,
		/// enough stars, the trial, a diamond or ads flag, or any best score above 0. Diamond songs
		/// show the buy button until they are bought.
		/// </summary>
		public void updateUI()
		{
            if (!songData.type.Equals("ads"))
			{
				btnWatchAds.SetActive(false);
                // Unbought diamond songs show the buy button with the price, even when the user
                // has enough stars.
                if (songData.type.Equals("diamonds") && !SongHelper.isUnlockedByDiamond(songData.songId)){
                    descriptionText.updatePhraseName("pay_diamond_to_unlock");
                    iconLock.SetActive(false);
                    btnUnlock.SetActive(true);
                    // The button needs an "Icon" child with an Image, which is enlarged to 1.2
                    // here.
                    btnUnlock.transform.Find("Icon").GetComponent<Image>().sprite = spriteDiamond;
                    btnUnlock.GetComponent<Image>().sprite = spriteUnlock;
                    btnUnlock.transform.Find("Icon").localScale = new Vector3(1.2f, 1.2f, 1.2f);

                    // A price of 0 or less falls back to the remote config price. onBtnUnlockClick
                    // uses the same rule, so the shown and charged prices match.
                    int price = (songData.price > 0) ? songData.price : RemoteConfig.getInstance().getConfigSongUnlockPrice();
                    btnUnlock.GetComponentInChildren<Text>().text = price.ToString();

                    // Only the pressed sprite is set; the other states of the new SpriteState are
                    // left empty.
                    SpriteState s = new SpriteState();
                    s.pressedSprite = spriteUnlockPressed;
                    btnUnlock.GetComponent<Button>().spriteState = s;

                    if (buttonLeaderboard != null){
                        buttonLeaderboard.SetActive(false);
                    }
                }else if (songData.starsToUnlock == 0 || songData.starsToUnlock <= User.main.stars || SongHelper.isUnlocked30Mins(songData.songId) || SongHelper.isUnlockedByDiamond(songData.songId) || Score.loadBestScore(songData.file) > 0){
                    
					setSongUnlocked(songData);

					
				}else{
					// On a locked row, the description shows the stars needed, and the remote flag
					// picks between the plain lock icon and the unlock button.
					descriptionText.updateValues(new string[] {songData.starsToUnlock.ToString()});
                    bool showBtnUnlockDiamond = RemoteConfig.getInstance().getConfigUnlockSongByDiamond();
                    iconLock.SetActive(!showBtnUnlockDiamond);
                    btnUnlock.SetActive(showBtnUnlockDiamond);
                    // icon unlock
                    btnUnlock.transform.Find("Icon").GetComponent<Image>().sprite = spriteLock;
                    if (buttonLeaderboard != null)
                    {
                        buttonLeaderboard.SetActive(false);
                    }
                }
			}
			else
			{
				// Ad songs never use the locked group; they are either unlocked or show the
				// watch-ad button.
				lockedGroup.SetActive(false);
				
				if(SongHelper.isUnlockedByWatchingAds(songData.songId)){
                    setSongUnlocked(songData);
				}else{
					buttonPlay.SetActive(false);
					btnWatchAds.SetActive(true);
                    if (buttonLeaderboard != null)
                    {
                        buttonLeaderboard.SetActive(false);
                    }
                    descriptionText.updatePhraseName("watch_ads_to_unlock");
				}
			}

            // Each call that reaches here with a new, unplayed song starts another endless glow
            // loop. The loop runs until this object is disabled or destroyed.
            if (bgNewSong != null){
                if (songData.isNewSong && !SongHelper.isNewSongPlayed(songData)){
                    bgNewSong.gameObject.SetActive(true);
                    StartCoroutine(showNewSongEffect());
                }else{
                    bgNewSong.gameObject.SetActive(false);
                }
            }
		}

        /// <summary>
        /// Every 2 seconds this starts 3 seed coroutines. Each one waits its own random delay of up
        /// to 2 seconds, so seeds appear spread out instead of in bursts.
        /// </summary>
        private IEnumerator showNewSongEffect(){
            var rateOverTime = 3;
            WaitForSeconds delay = new WaitForSeconds(2);
            GameObject seedPrefab = Resources.Load("NewSongGlowSeed") as GameObject;
            while(true){
                for (int i = 0; i < rateOverTime; i++){
                    StartCoroutine(createSeed(seedPrefab.transform));
                }
                yield return delay;
            }
        }

        /// <summary>
        /// Spawns one glow seed at the left edge of bgNewSong, at a random height within 45% of the
        /// height either side of centre. It then moves the seed right by 0.9 to 1.05 of the width
        /// over 8 to 14 seconds. The prefab needs AutoRotate and Image components.
        /// </summary>
        private IEnumerator createSeed(Transform prefab){
            yield return new WaitForSeconds(UnityEngine.Random.Range(0, 2f));
            Transform seed = GameObject.Instantiate(prefab, bgNewSong.transform);
            seed.localScale = Vector3.one * UnityEngine.Random.Range(0.6f, 1f);
            seed.eulerAngles = Vector3.forward * UnityEngine.Random.Range(-180f, 180f);
            seed.GetComponent<AutoRotate>().rotateVector = Vector3.forward * UnityEngine.Random.Range(-40f, 40f);
            float time = UnityEngine.Random.Range(8f, 14f);
            Vector2 pos = Vector2.zero;
            pos.x = -bgNewSong.sizeDelta.x / 2;
            pos.y = UnityEngine.Random.Range(-0.45f, 0.45f) * bgNewSong.sizeDelta.y;
            seed.localPosition = pos;
            seed.DOLocalMoveX(UnityEngine.Random.Range(0.9f, 1.05f) * bgNewSong.sizeDelta.x, time).SetRelative().SetEase(Ease.OutQuad);
            // Fades over the last 2 seconds, then destroys the seed. For example, width 400 and
            // time 10 start at x -200, fade from 7.9 s to 9.9 s, and destroy the seed just before
            // the move would end at x 160 to 220.
            seed.GetComponent<Image>().DOFade(0, 2f).SetDelay(time - 2.1f).OnComplete(delegate () {
                Destroy(seed.gameObject);
            });
        }

        /// <summary>
        /// Shows the play button and the best stars and hides every lock element. The first numStar
        /// children of starLevel get the star sprite, so starLevel needs at least that many
        /// children.
        /// </summary>
        private void setSongUnlocked(SongData songData){
            starLevel.gameObject.SetActive(true);
            buttonPlay.SetActive(true);
            lockedGroup.SetActive(false);
            btnWatchAds.SetActive(false);
            descriptionText.gameObject.SetActive(false);

            var numStar = loadBestStars(songData.file);
            for (int i = 0; i < numStar; ++i){
                Image starLevelImage = starLevel.GetChild(i).GetComponent<Image>();
                starLevelImage.sprite = Resources.Load<Sprite>("ic_star_effect");
                starLevelImage.SetNativeSize();
            }
            updateButtonLeaderboard();

            setUnlocked = true;
        }

        /// <summary>
        /// A rank of 0 or less shows "--". Rank 1 gets its own color, and every other rank shares
        /// the color used for no rank.
        /// </summary>
        private void updateButtonLeaderboard(){
            if (buttonLeaderboard != null)
            {
                buttonLeaderboard.SetActive(true);
                int rank = Score.getRankInFriendLeaderboard(songData.file);
                Color col = Color.white;
                if (rank <= 0)
                {
                    textRank.text = "--";
                    col = new Color(82f / 255, 221f / 255, 253f / 255);
                }
                else
                {
                    textRank.text = rank.ToString();
                    if (rank == 1)
                    {
                        col = new Color(253f / 255, 211f / 255, 82f / 255);
                    }
                    else
                    {
                        col = new Color(82f / 255, 221f / 255, 253f / 255);
                    }
                }
                iconLeaderboard.color = col;
                textRank.color = col;
            }
        }

		public void onBtnWatchClick()
		{
			SoundManager.playSoundOnClick();

            // In the editor the song unlocks with no ad. Elsewhere the video is shown only when
            // the AdsManager check returns true, and the unlock runs in its reward callback.
            if (Device.isEditor()){
                UserProperties.totalSongBuy++;
                setSongUnlocked(songData);
                SongHelper.setUnlockedByWatchingAds(songData.songId);
                StartCoroutine(showDialogSongRewarded());
            }else{
                if (AdsManager.checkRewardVideoIncludeErrorDialog())
                {
                    GameObject.FindObjectOfType<AdsManager>().ShowRewardedVideo("song", (t) =>
                    {
                        RubyAnalytics.logEventAction("song_unlock_by_ads", "song_name", songData.title);
                        UserProperties.totalSongBuy++;
                        setSongUnlocked(songData);
                        SongHelper.setUnlockedByWatchingAds(songData.songId);
                        StartCoroutine(showDialogSongRewarded());
                    });
                }
            }
		}

        private IEnumerator showDialogSongRewarded()
        {
            // The dialog can only be found after the additive scene has loaded.
            yield return SceneManager.LoadSceneAsync("TwistTheBall-PlatformJumper/Scene/DialogSongRewarded", LoadSceneMode.Additive);
            GameObject.FindObjectOfType<DialogSongRewarded>().setData(songData);
        }

        public void onBtnUnlockClick(){
            if (songData.type.Equals("diamonds"))
            {
                // With enough diamonds, a confirm dialog charges only when its second button is
                // pressed. Without enough, the second button of the error dialog opens the diamond
                // store.
                int price = (songData.price > 0) ? songData.price : RemoteConfig.getInstance().getConfigSongUnlockPrice();
                if (User.main.diamonds >= price)
                {
                    string confirmMessage = LeanLocalization.GetTranslationText("confirm_unlock_diamond");
                    confirmMessage = string.Format(confirmMessage, price);
                    DialogUtil.showDialog2Buttons(LeanLocalization.GetTranslationText("confirm_unlock_title"), confirmMessage, LeanLocalization.GetTranslationText("no"), LeanLocalization.GetTranslationText("yes"))
                              .setOnButton2Click(delegate () {
                                  // On confirm, the balance is charged, the unlock flag saved and
                                  // events logged before the row is unlocked. Play starts 0.3
                                  // seconds later.
                                  Diamond.init();
                                  Diamond.updateUserDiamond(-price);
                                  SongHelper.setUnlockedByDiamond(songData.songId);

                                    // --- Firebase log event
                                   SongHelper.logEventSongStart(songData, "diamond");
                                   RubyAnalytics.logFirebaseEvent(new FirebaseEventBuilder("item_buy")
                                                                  .addStringValue("location", GameSystem.currentScene)
                                                                  .addStringValue("item_type", "song")
                                                                  .addStringValue("item_id", songData.songId));
                                  DiamondUIDirector.updateAllObjects();

                                  setSongUnlocked(songData);
                                  DOVirtual.DelayedCall(0.3f, onClickButtonPlay);
                              });
                }else{
                    DialogUtil.showDialog2Buttons(LeanLocalization.GetTranslationText("error"), LeanLocalization.GetTranslationText("not_enough_diamond"), LeanLocalization.GetTranslationText("no"), LeanLocalization.GetTranslationText("yes"))
                              .setOnButton2Click(delegate () {
                                  openDiamondStore();
                              });
                }
            }
            else{
                // Songs that are neither diamond songs nor handled above unlock through the
                // separate DialogUnlockSong scene.
                StartCoroutine(unlockSong());
            }
        }

        /// <summary>
        /// Static, so other screens can open the store; the scene loads additively without waiting.
        /// </summary>
        public static void openDiamondStore(){
            RubyAnalytics.logEventActionLabel("diamond_shop_open", "location", "Songbook", "item", "diamond");

            SoundManager.playSoundOnClick();
            SceneManager.LoadSceneAsync("TwistTheBall-PlatformJumper/Scene/DiamondStore", LoadSceneMode.Additive);
        }

        /// <summary>
        /// Any unlock method first unlocks the row. "diamond" starts play at once. "ad" shows the
        /// rewarded dialog and starts the countdown when the trial key is active. Any other method
        /// only unlocks the row.
        /// </summary>
        private IEnumerator unlockSong(){
            yield return SceneManager.LoadSceneAsync("TwistTheBall-PlatformJumper/Scene/DialogUnlockSong",LoadSceneMode.Additive);

            GameObject.FindObjectOfType<DialogUnlockSong>().setData(songData);
            GameObject.FindObjectOfType<DialogUnlockSong>().setCallback(delegate (string unlockMethod){
                setSongUnlocked(songData);
                if (unlockMethod.Equals("diamond"))
                {
                    onClickButtonPlay();
                }
                else if (unlockMethod.Equals("ad"))
                {
                    StartCoroutine(showDialogSongRewarded());
                    if (SongHelper.isUnlocked30Mins(songData.songId))
                    {
                        isUnlocked30Mins = true;
                        string value = PlayerPrefs.GetString("30mins_unlocked_" + songData.songId, null);
                        timeToEndCountdown = DateTime.Parse(value).AddMinutes(30);
                        textCountdown.gameObject.SetActive(true);
                    }
                }
            });
        }

        /// <summary>
        /// Inside the songbook, isAnimating acts as a lock: a second tap while it is set returns
        /// early, and SongHelper clears it when a download fails. When a FreeShop is present the
        /// lock is skipped. Once loadSong calls back, the FreeShop's effect, or else the
        /// Songbook's, runs loadGameplayScene; with neither present, only the game mode is set.
        /// </summary>
        public override void onClickButtonPlay()
        {
            // --- Firebase log event
            RubyAnalytics.logEventActionValue("all_song_play_count", "song_title", this.songData.title, null, 1);
            SongHelper.logEventSongStart(songData);
			
            print("play: " + songData.file);
            GameManager.songData = songData;
            SongPreviewer.instance.stop();
            SoundManager.playSoundOnClick();
            var songBook = GameObject.FindObjectOfType<Songbook>();
            var freeShop = GameObject.FindObjectOfType<FreeShop>();
            if (songBook != null && freeShop == null){
                if (songBook.isAnimating)
                {
                    return;
                }
                if (songBook != null)
                {
                    songBook.isAnimating = true;
                }
            }

            SongHelper.loadSong(songData, delegate () {
                GameManager.setGameMode(GameManager.MODE_NOMAL);
				// disappear effect
                if (freeShop != null){
                    freeShop.startDisappearanceEffect(loadGameplayScene);
                }else if (songBook != null){
                    songBook.startDisappearanceEffect(loadGameplayScene);
                }
			});
        }

        /// <summary>
        /// Marks a new song as played before leaving. It then picks TwistTheme1 for THEME_1 and
        /// TwistTheme2 for any other theme, and loads it in single mode, which replaces the current
        /// scenes.
        /// </summary>
        private void loadGameplayScene(){
            // xử lý tên theme
            if (songData.isNewSong)
            {
                SongHelper.setPlayedForNewSong(songData);
            }
            string ingameScene = GameSystem.currentTheme == GameSystem.THEME.THEME_1 ? "TwistTheBall-PlatformJumper/Scene/TwistTheme1" : "TwistTheBall-PlatformJumper/Scene/TwistTheme2";
            SceneManager.LoadSceneAsync(ingameScene);
        }

        /// <summary>
        /// Expected to be called often from outside; when the trial ends it relocks the row, but
        /// only if it was shown unlocked and nothing else unlocks it.
        /// </summary>
        public void onCountdown(){
            if (isUnlocked30Mins)
            {
                if (DateTime.Now < timeToEndCountdown){
                    var timeSpan = timeToEndCountdown.Subtract(DateTime.Now);
                    // Shows minutes and zero-padded seconds; for example, 4 min 7 s left shows
                    // "4:07".
                    textCountdown.text = timeSpan.Minutes + ":" + timeSpan.Seconds.ToString("00");
                }else if (setUnlocked){
                    textCountdown.gameObject.SetActive(false);
                    isUnlocked30Mins = false;
                    // Relocks only where updateUI's other rules would not keep the row unlocked.
                    if (songData.starsToUnlock > User.main.stars && !SongHelper.isUnlockedByDiamond(songData.songId) && Score.loadBestScore(songData.file) <= 0)
                    {
                        // A star requirement above the user's stars already rules out zero-star
                        // songs, and the trial needs no check because it has just expired.
                        setLocked();
                    }
                }
            }
        }

        /// <summary>
        /// Builds the same locked look as updateUI's locked branch, and clears setUnlocked so
        /// onCountdown does not relock again.
        /// </summary>
        public void setLocked(){
            descriptionText.updateValues(new string[] { songData.starsToUnlock.ToString() });
            bool showBtnUnlockDiamond = RemoteConfig.getInstance().getConfigUnlockSongByDiamond();
            iconLock.SetActive(!showBtnUnlockDiamond);
            btnUnlock.SetActive(showBtnUnlockDiamond);

            starLevel.gameObject.SetActive(false);
            buttonPlay.SetActive(false);
            lockedGroup.SetActive(true);
            btnWatchAds.SetActive(false);
            descriptionText.gameObject.SetActive(true);

            setUnlocked = false;
        }

        /// <summary>
        /// Needs a Songbook in the scene; the leaderboard scene loads only after the Songbook's
        /// disappearance effect finishes.
        /// </summary>
        public void onClickButtonLeaderboard()
        {
            SongPreviewer.instance.pause();

            SoundManager.playSoundOnClick();
            var songbook = GameObject.FindObjectOfType<Songbook>();
            songbook.startDisappearanceEffect(() => {
                StartCoroutine(loadSceneLeaderboard());
            });
        }

        private IEnumerator loadSceneLeaderboard()
        {
            yield return SceneManager.LoadSceneAsync("TwistTheBall-PlatformJumper/Scene/Leaderboard", LoadSceneMode.Additive);
            LeaderboardScene leaderboardScene = GameObject.FindObjectOfType<LeaderboardScene>();
            leaderboardScene.setSongData(songData);
            // Going back brings the Songbook back with its appearance effect.
            leaderboardScene.setOnBackPressListener(delegate () {
                GameObject.FindObjectOfType<Songbook>().startAppearanceEffect();
            });
            // When friend ranks change, a row without its own button updates the first row found
            // with the same songId instead. If that row has no button either,
            // updateButtonLeaderboard does nothing.
            leaderboardScene.onFriendRankUpdated = delegate () {
                if (buttonLeaderboard == null){
                    foreach (var holder in GameObject.FindObjectsOfType<SongHolder>())
                    {
                        if (holder.songData != null && holder.songData.songId.Equals(songData.songId)){
                            holder.updateButtonLeaderboard();
                            break;
                        }
                    }
                }else{
                    updateButtonLeaderboard();
                }
            };
        }
	}
}
