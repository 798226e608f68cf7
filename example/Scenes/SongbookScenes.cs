/*
 * Registers the builders for the start scene, the songbook and its dialog scenes, plus three
 * prefabs used inside them. The start scene creates the services that outlive a scene and then
 * GameSystem. The songbook builder lays out the song list and the endless row, and adds the shop
 * and the challenge button from AfterRoundScenes. The SongHolder prefab is built as a locked row,
 * with most parts inactive until the row's own code shows them.
 */
using MusicTwist;
using MusicTwist.UI;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The Songbook scene (the first one), its prefabs SongHolder, NewSongGlowSeed and Dialog, and the
/// dialog scenes LoadingSong, DialogSongRewarded and DialogUnlockSong.
/// </summary>
public static class SongbookScenes
{
	const string SCENES = "TwistTheBall-PlatformJumper/Scene/";

	public static void register()
	{
		EngineLoop.registerScene(SCENES + "Start", buildStart);
		EngineLoop.registerScene(SCENES + "Songbook", buildSongbook);
		EngineLoop.registerScene(SCENES + "LoadingSong", buildLoadingSong);
		EngineLoop.registerScene(SCENES + "DialogSongRewarded", buildDialogSongRewarded);
		EngineLoop.registerScene(SCENES + "DialogUnlockSong", buildDialogUnlockSong);
		EngineLoop.registerPrefab("SongHolder", buildSongHolder);
		EngineLoop.registerPrefab("NewSongGlowSeed", buildNewSongGlowSeed);
		EngineLoop.registerPrefab("Dialog", buildDialog);
	}

	/// <summary>The first scene: GameSystem and the services that live across scenes; GameSystem opens the songbook.</summary>
	static void buildStart()
	{
		// GameSystem's Awake uses the sound and ad services, so they come first.
		SoundManager sound = Build.go("SoundManager").AddComponent<SoundManager>();
		sound.audioOnClick = Resources.Load<AudioClip>("click");
		GameObject ads = Build.go("AdsService");
		ads.AddComponent<AdsService>();
		// Both ad components sit on one object.
		ads.AddComponent<IronSourceAdsManager>();
		GameObject system = Build.go("GameSystem");
		// AppsFlyer's conversion data comes to this object by name; it lives across scenes with GameSystem.
		Build.go("RubyAnalytics", system.transform).AddComponent<RubyAnalytics>();
		system.AddComponent<GameSystem>();
	}

	static void buildSongbook()
	{
		Build.go("SongPreviewer").AddComponent<SongPreviewer>();

		Transform canvas = Build.go("Canvas").transform;
		// All songbook content hangs under this object, so the CanvasGroup added below covers the
		// list, the endless row, the shop and the challenge button.
		Songbook songbook = Build.add<Songbook>(canvas, "Songbook");
		Build.text(Build.add<StarUIDirector>(songbook.transform, "Stars").transform, "Text");
		Build.text(Build.add<DiamondUIDirector>(songbook.transform, "Diamonds").transform, "Text");
		songbook.gameObject.AddComponent<CanvasGroup>();
		// Empty parent transform for the song rows.
		songbook.list = Build.go("List", songbook.transform).transform;
		SongHolderEndless endless = Build.add<SongHolderEndless>(songbook.transform, "Endless");
		Build.text(endless.transform, "Title", "Endless");
		endless.textBestScore = Build.text(endless.transform, "BestScore");
		// The endless row's Play button calls that row's own handler, apart from the rows built
		// from the SongHolder prefab.
		Build.button(endless.transform, "Play", endless.onClickButtonPlay, "Play");
		songbook.songHolderEndless = endless;

		// The shop and the challenge entry go under the songbook, so they share its CanvasGroup.
		AfterRoundScenes.addShop(songbook.transform);
		AfterRoundScenes.addChallengeButton(songbook.transform);
		Build.text(canvas, "PluginVersionText");
		Build.go("PluginVersion").AddComponent<GetPluginVersionScript>();
	}

	/// <summary>One songbook row; the defaults are those of a locked row, SongHolder.updateUI sets the rest.</summary>
	static GameObject buildSongHolder()
	{
		GameObject root = Build.go("SongHolder");
		SongHolder holder = root.AddComponent<SongHolder>();
		Transform t = root.transform;
		holder.bgNewSong = Build.add<RectTransform>(t, "NewSongGlow");
		holder.bgNewSong.sizeDelta = new Vector2(1000, 200);
		holder.bgNewSong.gameObject.SetActive(false);
		holder.title = Build.text(t, "Title");
		// The title's TextShrinkDirector points back at the same Text, with numChars set to 20.
		TextShrinkDirector shrink = holder.title.gameObject.AddComponent<TextShrinkDirector>();
		shrink.textObject = holder.title;
		shrink.numChars = 20;
		holder.descriptionText = Build.text(t, "Description").gameObject.AddComponent<LocalizedMappingText>();
		// The description is the localized phrase stars_to_unlock, as a locked row starts.
		holder.descriptionText.phraseName = "stars_to_unlock";

		holder.starLevel = Build.go("StarLevel", t).transform;
		// Three star images named Star1 to Star3, counted from 1.
		for (int i = 1; i <= 3; i++) {
			Build.add<Image>(holder.starLevel, "Star" + i);
		}
		holder.starLevel.gameObject.SetActive(false);

		// Play and Watch start inactive, because the row starts locked.
		holder.buttonPlay = Build.button(t, "Play", holder.onClickButtonPlay, "Play").gameObject;
		holder.buttonPlay.SetActive(false);
		holder.btnWatchAds = Build.button(t, "Watch", holder.onBtnWatchClick, "Watch").gameObject;
		holder.btnWatchAds.SetActive(false);

		holder.lockedGroup = Build.go("Locked", t);
		holder.iconLock = Build.add<Image>(holder.lockedGroup.transform, "Lock").gameObject;
		// Unlock sits inside the Locked group, so hiding the group also hides it; it also starts
		// inactive itself.
		holder.btnUnlock = Build.button(holder.lockedGroup.transform, "Unlock", holder.onBtnUnlockClick, "Unlock").gameObject;
		Build.add<Image>(holder.btnUnlock.transform, "Icon");
		holder.btnUnlock.SetActive(false);

		holder.textCountdown = Build.text(t, "Countdown");
		holder.textCountdown.gameObject.SetActive(false);

		// No label is passed here, unlike the other buttons; the button's content is the Icon and
		// Rank children added below.
		holder.buttonLeaderboard = Build.button(t, "Leaderboard", holder.onClickButtonLeaderboard).gameObject;
		holder.iconLeaderboard = Build.add<Image>(holder.buttonLeaderboard.transform, "Icon");
		holder.textRank = Build.text(holder.buttonLeaderboard.transform, "Rank");
		holder.buttonLeaderboard.SetActive(false);

		// Four sprites are loaded by Resources name into the row's fields.
		holder.spriteLock = Resources.Load<Sprite>("ic_lock");
		holder.spriteDiamond = Resources.Load<Sprite>("ic_diamond");
		holder.spriteUnlock = Resources.Load<Sprite>("btn_unlock");
		holder.spriteUnlockPressed = Resources.Load<Sprite>("btn_unlock_pressed");
		return root;
	}

	static GameObject buildNewSongGlowSeed()
	{
		GameObject seed = Build.go("NewSongGlowSeed");
		seed.AddComponent<Image>();
		seed.AddComponent<AutoRotate>();
		return seed;
	}

	/// <summary>DialogUtil's dialog; its buttons take their labels' names when shown.</summary>
	static GameObject buildDialog()
	{
		GameObject root = Build.go("Dialog");
		Dialog dialog = root.AddComponent<Dialog>();
		root.AddComponent<CanvasGroup>();
		dialog.textTitle = Build.text(root.transform, "Title");
		dialog.textMessage = Build.text(root.transform, "Message");
		// The three buttons get no click handler and an empty label here.
		dialog.button1 = Build.button(root.transform, "Button1", null, "");
		dialog.button2 = Build.button(root.transform, "Button2", null, "");
		dialog.button3 = Build.button(root.transform, "Button3", null, "");
		return root;
	}

	static void buildLoadingSong()
	{
		LoadingProgress loading = Build.go("LoadingSong").AddComponent<LoadingProgress>();
		// This message Text is not stored on LoadingProgress, unlike the title and progress texts.
		Build.text(loading.transform, "Message", "Downloading");
		loading.textTitle = Build.text(loading.transform, "Title");
		loading.textProgress = Build.text(loading.transform, "Progress", "0%");
	}

	static void buildDialogSongRewarded()
	{
		DialogSongRewarded dialog = Build.go("DialogSongRewarded").AddComponent<DialogSongRewarded>();
		// The message is fixed text; only the title Text is handed to the dialog component.
		Build.text(dialog.transform, "Message", "Song unlocked");
		dialog.textSongTitle = Build.text(dialog.transform, "Title");
		Build.button(dialog.transform, "OK", dialog.onClickOK, "OK");
	}

	static void buildDialogUnlockSong()
	{
		DialogUnlockSong dialog = Build.go("DialogUnlockSong").AddComponent<DialogUnlockSong>();
		Build.text(dialog.transform, "Message", "Unlock this song");
		dialog.textSongTitle = Build.text(dialog.transform, "Title");
		dialog.textPrice = Build.text(dialog.transform, "Price");
		Build.button(dialog.transform, "Pay", dialog.onClickPayDiamonds, "Pay diamonds");
		Build.button(dialog.transform, "WatchAd", dialog.onClickWatchAd, "Watch a video: play 30 minutes");
		Build.button(dialog.transform, "Close", dialog.onClickClose, "Close");
	}
}
