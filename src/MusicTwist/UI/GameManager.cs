/*
 * Runs one play session of a music platform-jumping game. It loads a note track: an encrypted song
 * for normal and challenge modes, or a random endless song parsed on a worker thread. A coroutine
 * then lays out one platform per note ahead of the ball, sizing each from the time gap to the next
 * note at a fixed 5 units per second. Jump and landing callbacks from the player find the platform
 * under the ball by raycast, score perfect take-offs into combo levels and track
 * platformRollingOn. Game events drive the end, continue and restart paths, which reset the shared
 * pools, mappings and counters before rendering again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MusicTwist.UI;
using TapBattle;
using Pathfinding.Serialization.JsonFx;
using System.Threading;
using System;
using DG.Tweening;
using MusicTwist.JumpingBall;
using UnityEngine.SceneManagement;
using BackPressHandler = MusicTwist.UI.BackPressHandler;
using MusicTwist.Parse;
using LanreTec;
using Theme = MusicTwist.GameSystem.THEME;

namespace MusicTwist.UI
{
	/// <summary>
	/// Unity component that also listens for back presses, game events and item-collection events.
	/// It registers for them in OnEnable and unregisters in OnDisable.
	/// </summary>
	public class GameManager : MonoBehaviour, BackPressListener, EventListener<GameEvent>, EventListener<CollectingItemEvent>
	{
		public delegate void GameStart();
		public delegate void GameEnd();

		/// <summary>
		/// Raised by startGame only when at least one handler is attached; isPlaying and
		/// platformsPass are reset only inside that check.
		/// </summary>
		public static event GameStart OnGameStarted;
		/// <summary>
		/// Invoked as the first step of OnGameEnd, before combo and playing state are cleared.
		/// </summary>
		public static event GameEnd OnGameEnded;

		/// <summary>
		/// Speed gain per endless lap: currentSpeedPercent is 1 + lap * 0.2, so lap 1 plays at 1.2
		/// times and lap 2 at 1.4 times. The endless spawner also uses it as the overlap margin
		/// against the platform two back.
		/// </summary>
		public const float INCREASED_SPEED_STEP = 0.2f;
		/// <summary>
		/// Values stored in gameMode. Normal and challenge share the note-track spawner, while
		/// endless uses the randomly chosen endless songs.
		/// </summary>
		public const int MODE_NOMAL = 0;
		public const int MODE_ENDLESS = 1;
		public const int MODE_CHALLENGE = 2;
		/// <summary>
		/// Background cube speed at combo level 0; onComboChange multiplies it by level + 1, so
		/// level 3 gives 8.
		/// </summary>
		public const float BG_CUBE_DEFAULT_SPEED = 2f;

		/// <summary>
		/// Units per second for songs. timeToDistance uses this constant rather than gameSpeed, so
		/// platform spacing stays fixed even after laps raise gameSpeed.
		/// </summary>
		public static int DEFAULT_GAME_SPEED = 5;
		/// <summary>
		/// Starting gameSpeed for endless mode, set in Awake.
		/// </summary>
		public static int DEFAUL_GAME_SPEED_ENDLESS_MODE = 4;

		public static int DEFAUL_NUMBER_PLATFORM_TO_SPEED_UP = 20;
		/// <summary>
		/// Copied into speedUpEndless, which is added to gameSpeed each time the endless note
		/// counter wraps to a new track.
		/// </summary>
		public static float DEFAUL_SPEED_UP = 0.5f;

		/// <summary>
		/// Starting extra gap added to every endless platform distance; Awake copies it into
		/// endLessModeDistanceExtend.
		/// </summary>
		public static float endLessModeDistanceExtendDefault = 1f;
		/// <summary>
		/// Amount the endless extra gap shrinks after each generated endless song, floored at 0;
		/// from 1 it reaches 0 after ten songs.
		/// </summary>
		public static float endLessModeDistanceExtendChange = 0.1f;
		/// <summary>
		/// Shared running flag; Update advances runningTime only while it is true.
		/// </summary>
		public static bool isPlaying = false;

		/// <summary>
		/// When true, a game end returns to the shop instead of the summary scene, and the flag is
		/// then cleared.
		/// </summary>
		public static bool testBall = false;
		/// <summary>
		/// Streak thresholds for combo levels: 5 perfect take-offs reach level 1, 15 reach level 2
		/// and 30 reach level 3.
		/// </summary>
		public List<int> comboLevels = new List<int>(new int[] { 5, 15, 30 });

		public float numberPlatformToSpeedUp = DEFAUL_NUMBER_PLATFORM_TO_SPEED_UP;
		public float speedUpEndless = DEFAUL_SPEED_UP;

		/// <summary>
		/// Shortest platform the spawner builds. findEMPlatforms sets it to EMThreshold times
		/// gameSpeed for encrypted songs, and a platform clamped to exactly this length may come
		/// from the rapid pool.
		/// </summary>
		private float minPlatformLength = 1.5f;
		/// <summary>
		/// Stars collected this run; 3 means every checkpoint is taken, which lets the completion
		/// percent reach 100.
		/// </summary>
		private int checkpoint;
		/// <summary>
		/// Note index of the last collected checkpoint; it is the resume point when
		/// continueAtCheckpoint is set.
		/// </summary>
		private int checkpointNoteIndex;
		/// <summary>
		/// Score captured at the last checkpoint; it is restored on restart and on a checkpoint
		/// continue.
		/// </summary>
		private int checkpointScore;
		public int timeContinue;

		/// <summary>
		/// Note indexes that belong to runs of short gaps, in ascending order, filled by
		/// findEMPlatforms. The normal spawner reads it to keep such runs on a zig-zag.
		/// </summary>
		private List<int> EMPlatformIndexes = new List<int> ();
		public int numberOfPlayToShowInterstitial = 5;
		private bool showComboHolder = true;
		public float endLessModeDistanceExtend = endLessModeDistanceExtendDefault;

		/// <summary>
		/// Static, so a mode chosen before the scene loads survives into Awake. Awake forces
		/// endless mode when no song data is set.
		/// </summary>
		private static int gameMode = MODE_NOMAL;

		#region song section data variable
		/// <summary>
		/// Current ball speed in units per second, shared statically. It is reset per mode and
		/// scaled by currentSpeedPercent on endless laps.
		/// </summary>
		public static float gameSpeed = DEFAULT_GAME_SPEED;
		public static float bgCubeSpeed = BG_CUBE_DEFAULT_SPEED;
		#endregion song section data variable

		// Load from remote config
		internal float headLength = 0.6f; //Head length which is independent with gameManager.gameSpeed 
		internal float tailLength = 0.4f; //Tail length which is independent with gameManager.gameSpeed 
		/// <summary>
		/// These flags decide in calculateExpansionLength whether head and tail shrink with the
		/// note index times the per-platform rate or with the note time times the per-second rate.
		/// </summary>
		internal bool headExpansionDecreaseByPlatform = true; //if false => by seconds
		internal bool tailExpansionDecreaseByPlatform = true; //if false => by seconds

		/// <summary>
		/// Regular platforms are stretched along z to their computed length, while rapid platforms
		/// keep the prefab's size.
		/// </summary>
		public GameObject platformPrefab;
		public GameObject prefabRapidPlatform;
		public GameObject cameraMenu;
		public Transform mainCam;
		public Transform firstPlatform;

		internal int lastCheckpoint;
		internal int lastScore;
		public ComboDirector comboDirector;
		public Player player;
		public CanvasManager canvasManager;
		public GameObject completionPoint;

		/// <summary>
		/// Platform pools. getAvailablePlatform reuses inactive entries, and restart or endless
		/// continue destroys every entry.
		/// </summary>
		List<GameObject> listPlatform = new List<GameObject>();
		List<GameObject> listRapidPlatform = new List<GameObject> ();

		/// <summary>
		/// Lateral channel of the newest platform, changed by one step per note. In twist mode a
		/// platform is rotated by channel times 45 degrees; in flat mode it is offset by channel
		/// times platformSpaceFlatMode.
		/// </summary>
		private int positionCube = 0;

		/// <summary>
		/// Track being played. In endless mode it switches to nextTrack when the jump counter
		/// wraps.
		/// </summary>
		internal SongModel.Track mainTrack;
		/// <summary>
		/// Track of the most recently parsed endless song, written by the parsing thread.
		/// </summary>
		private SongModel.Track nextTrack;
		/// <summary>
		/// Track the endless spawner is laying out. It runs ahead of mainTrack and switches to
		/// nextTrack at its own end.
		/// </summary>
		private SongModel.Track endLessGenTrack;
		/// <summary>
		/// Parses the endless song that sets the tracks above; joined before they are read.
		/// </summary>
		private Thread endlessSongThread;
		/// <summary>
		/// Parsed song. Its duration sizes the final platform, and its tracks other than 0 seed
		/// playedBgNoteIndexes.
		/// </summary>
		internal SongModel.Song song;

		/// <summary>
		/// Id of the last spawned platform. SpawnPlatform increments it before naming, so after a
		/// reset to 1 the first spawn is named 2, the same id the start cube counts as on take-off.
		/// </summary>
		private int spawnCount = 1;
		private float comboDistance = .6f;
		/// <summary>
		/// Index of the last note that has a platform; -1 means none yet, and it returns to -1 when
		/// a lap wraps.
		/// </summary>
		private int renderedNoteIndex;
		/// <summary>
		/// Length of the single platform built on continue, and the seconds of travel replayed
		/// before the resume note. At speed 5 the ball restarts 10 units, plus 0.3, before that
		/// platform's far end.
		/// </summary>
		private float firstPlatformLengthOnRestart = 12;
		private float timeLoopbackOnRestart = 2f;
		/// <summary>
		/// Last played note per background track, meaning every track except 0; each starts at -1.
		/// </summary>
		private Dictionary<int, int> playedBgNoteIndexes;

		/// <summary>
		/// Maps a platform id, which is also its name, to its note index, channel and direction. It
		/// is cleared on restart and on endless continue.
		/// </summary>
		internal Dictionary<int, PlatformData> platformNoteMapping;
		/// <summary>
		/// Maps a note index to the z where a perfect take-off is centred.
		/// </summary>
		private Dictionary<int, float> comboPositionMapping;

		/// <summary>
		/// Counts endless-mode jumps; the start event resets it.
		/// </summary>
		private int platformsPass = 0;

		/// <summary>
		/// z where the next platform's span starts; each spawn moves it forward by the requested
		/// distance.
		/// </summary>
		private float endOfLastPlatform;

		/// <summary>
		/// Current perfect take-off streak. A miss resets it to 0, as does a note with no combo
		/// position.
		/// </summary>
		internal int comboSoundIndex;
		/// <summary>
		/// Distance covered by one jump animation at the starting speed; each perfect point sits
		/// half of it before the platform's end. For example, 0.2 s at speed 5 gives 1 unit.
		/// </summary>
		private float distanceOverAnimation;
		internal int comboLevel;
		/// <summary>
		/// Song chosen before the scene loads; null in Awake means endless mode.
		/// </summary>
		internal static SongData songData;
		private ItemManager itemManager;
		/// <summary>
		/// Note index of the platform the ball last jumped from. It drives the completion percent
		/// and the fall-point resume.
		/// </summary>
		private int comingNoteIndex;

		/// <summary>
		/// Endless jump counter. It stays -1 until the first endless song is parsed, and that parse
		/// sets it to 0 together with mainTrack and endLessGenTrack.
		/// </summary>
		private int endlessModePlayNoteIndex = -1;
		/// <summary>
		/// Fixed length of each opening platform in endless mode.
		/// </summary>
		private float platformDistanceEndlesMode = 2f;

		/// <summary>
		/// Set once enough track exists ahead for the player to fade in; it is not cleared
		/// afterwards.
		/// </summary>
		private bool playerVisibled = false;
		private int colorIndex = 0;

		/// <summary>
		/// Static pool of endless song entries holding a file name and a track index. Each pick
		/// removes its entry, and the pool refills from SongData.endlessSongData once empty, so no
		/// song repeats until all have been used.
		/// </summary>
		private static List<object[]> endlessSongData;

		private GameObject comboHolderPrefab;

		/// <summary>
		/// Together with clearNextDirection, keeps short-gap runs on a zig-zag: nextDirection holds
		/// the step to repeat, and clearNextDirection marks that the following step should drop it.
		/// </summary>
		private int nextDirection = 0;
		private bool clearNextDirection = false;
		/// <summary>
		/// Note index at which the jump animation time goes back to 0.2 s after a fast run; 0 means
		/// nothing is pending.
		/// </summary>
		private int restoreJumpingSpeedAt = 0;
		internal static int testBallID = 0;

		/// <summary>
		/// When true, continue resumes from the last checkpoint note, otherwise from the note the
		/// ball fell on. Challenge mode always sets it false.
		/// </summary>
		internal bool continueAtCheckpoint = false;

		/// <summary>
		/// Floor for head and tail lengths in calculateExpansionLength.
		/// </summary>
		internal float minExpansionLength;

		internal float decrementPerPlatformHead;
		internal float decrementPerSecondHead;

		internal float decrementPerPlatformTail;
		internal float decrementPerSecondTail;

		/// <summary>
		/// Length added to every requested distance in SpawnPlatform.
		/// </summary>
		internal float basicLength = 0f;

		/// <summary>
		/// Head and tail extensions of the platform being spawned, recomputed from the previous
		/// note before each spawn.
		/// </summary>
		internal float currentHeadLength;
		internal float currentTailLength;

		/// <summary>
		/// Channel of the previous note platform. It yields each platform's direction and is the
		/// reference when a step is reversed.
		/// </summary>
		private int lastDistanceChannel;
		/// <summary>
		/// Platform id of the last diamond; the next diamond needs an id at least
		/// MIN_DISTANCE_HAS_DIAMOND higher.
		/// </summary>
		private int lastIndexHasDiamond;
		/// <summary>
		/// Height of the start platform's renderer bounds, measured in Start.
		/// </summary>
		private float platformHeight;

		/// <summary>
		/// Length of the extra head shown on platforms after a continue; 0 means none for this run.
		/// </summary>
		private float currentHeadLengthOnContinue;
		/// <summary>
		/// Note the ball was on when the game ended, stored as a float. Platforms from this note on
		/// receive the extra head.
		/// </summary>
		private float noteIndexOnContinue;
		/// <summary>
		/// Remote-config mode for the continue head: 0 disables it, 1 makes its material 0.3
		/// opaque, and any other value makes it fully opaque.
		/// </summary>
		private int enableHeadOnContinue;
		/// <summary>
		/// Starting length of the continue head and its shrink per note after the continue point.
		/// With 1 and 0.05 it vanishes 20 notes later.
		/// </summary>
		private float headLengthOnContinue = 1;
		private float decrementPerPlatformOnContinue = 0.05f;
		public Material CSPlatformMaterial;
		private int continueCount;

		/// <summary>
		/// A diamond can appear only 10 or more ids after the last one, and then only when a roll
		/// in [0, 99] lands at or below 2.5, roughly 2.5 percent of eligible platforms.
		/// </summary>
		public int MIN_DISTANCE_HAS_DIAMOND = 10;
		public float RATIO_DIAMOND = 2.5f;

		/// <summary>
		/// Seconds accumulated while isPlaying; a new start from the menu resets it.
		/// </summary>
		private double runningTime;

		#region position platform by twist mode

		/// <summary>
		/// Camera heights for the entry and exit tweens; the out height is 60 units above the in
		/// height.
		/// </summary>
		private float cameraPosYIn;
		private float cameraPosYOut;
		private float twistCircleRadius;
		/// <summary>
		/// Local y of each platform's cube, chosen so the ball rests on top; see
		/// updatePlatformPosY.
		/// </summary>
		private float platformCubePosY;
		/// <summary>
		/// Read from remote config. When false, the song ends at the completion point instead of
		/// wrapping into endless laps.
		/// </summary>
		private bool enableEndlessMode = true;

		#endregion position platform by twist mode

		/// <summary>
		/// Set while a continue is prepared, so the next OnGameStart resumes instead of starting
		/// fresh.
		/// </summary>
		private bool isWaitingForContinueGame = false;

		/// <summary>
		/// The three tutorial overlays; set to null once the tutorial finishes.
		/// </summary>
		private GameObject[] tutorialObjects;
		/// <summary>
		/// Seconds by which music starts ahead of the ball reaching the first note. It is read from
		/// prefs, defaulting to 0.25 or 0.4 depending on the audio backend.
		/// </summary>
		private float musicLatency = 0;

		public AudioClip audioOnCollectDiamond;
		public AudioClip audioOnCompleteGame;
		public AudioClip audioOnCollectCheckPoint;
		/// <summary>
		/// Id of the platform the ball is on, set by findPlatformRollingOn and read when the game
		/// ends.
		/// </summary>
		internal int platformRollingOn;

		/// <summary>
		/// When set, Start skips to the last five notes with two stars already taken.
		/// </summary>
		private bool testQuickPlay = false;
		/// <summary>
		/// Laps played past the song's end; 0 while playing the song itself.
		/// </summary>
		internal int endlessLap = 0;
		internal int endlessModeContinueCount;
		internal int numCollectedDiamonds;
		internal int maxComboLevelReached;

		/// <summary>
		/// Titles shown on the completion point, indexed by lap and clamped to the last entry.
		/// </summary>
		private List<string> endlessTitles = new List<string> () {
			"ENDLESS MODE",
			"Unstoppable!",
			"Rampage!",
			"Dominating!",
			"Holy Shit!",
			"Godlike!",
			"Epic!",
			"Legendary!",
		};
		/// <summary>
		/// Realtime when a normal or challenge song began; 0 means no timing is in progress.
		/// </summary>
		private float ingameStartTime = 0;
		/// <summary>
		/// Music and layout speed multiplier, 1 plus 0.2 per endless lap.
		/// </summary>
		private float currentSpeedPercent = 1f;
		internal TwistMode twistMode;
		/// <summary>
		/// Set when a star is taken with endless on, and cleared on landing on a platform whose id
		/// is a multiple of 10.
		/// </summary>
		private bool switchingTwistMode = false;
		/// <summary>
		/// Lateral spacing per channel in flat mode.
		/// </summary>
		internal float platformSpaceFlatMode = 2.5f;
		private bool isCompletionPointCollected;
		/// <summary>
		/// Delay before music starts on continue when the resume point falls before the song's
		/// start.
		/// </summary>
		private float delayedToStartMusic;

		private static void Log(object message) {
			Utils.Log("GameManager", message);
		}

		#region event from OnGUI.onStartGame() -> InputTouch.touchMode().onEnable() -> this.OnGameStart()

		/// <summary>
		/// Runs when the player taps to start. After a continue it lowers the player; in the
		/// callback it raises the start event, starts the music and marks play running. Otherwise
		/// it calls Diamond.resetDiamondNeedContinue, lowers the player for a fresh start and
		/// zeroes runningTime.
		/// </summary>
		public void OnGameStart()
		{
			if (isWaitingForContinueGame) {
				isWaitingForContinueGame = false;
				player.moveDownOnContinue (() => {
					
					startGame();
					playBgOnContinue();
					if (songData.isEncrypted) {
						if (delayedToStartMusic > 0) {
							// Tagged "delayed_music" so OnGameEnd can cancel it if the ball falls
							// before the music starts.
							DOVirtual.DelayedCall(delayedToStartMusic, () => {
								SoundManager.instance.playMp3();
								delayedToStartMusic = 0;
							}).SetId("delayed_music");
						} else {
							SoundManager.instance.playMp3 ();
						}
					}
					isPlaying = true;
					player.isStarted = true;
				});
			} else {
				// Restart
				Diamond.resetDiamondNeedContinue();
				player.moveDownOnStart();
				runningTime = 0;
			}
		}

		public void startGame()
		{
			if(OnGameStarted != null)
			{
				OnGameStarted();
				isPlaying = true;
				platformsPass = 0;
			}
		}

		#endregion event from OnGUI.onStartGame() -> InputTouch.touchMode().onEnable() -> this.OnGameStart()

		#region event from InputTouch.touchModeMovingForward() -> MenuScene.onGameOver() -> this.OnGameEnd()

		/// <summary>
		/// Stops play and stores the current platform's note for a later continue. After the camera
		/// moves out, it returns to the challenge scene, loads the summary scene additively with
		/// all platforms hidden, or for a test ball unloads the theme scene and opens the shop
		/// dialog. It then stops the music, cancels delayed music, adds elapsed play time and logs
		/// challenge progress.
		/// </summary>
		public void OnGameEnd()
		{
			OnGameEnded();
			comboLevel = 0;
			restoreJumpingSpeedAt = 0;
			isPlaying = false;
			// platformRollingOn must be a key of platformNoteMapping here, or the lookup throws.
			noteIndexOnContinue = platformNoteMapping[platformRollingOn].noteIndex;

			if (!testBall) {
				startDisappearanceEffect (() => {
					int percent = getCompleteNotePercent();
					// A challenge run under 3 percent returns to the challenge scene. In every
					// challenge run the percent is saved.
					if(gameMode == MODE_CHALLENGE && percent < 3) {
						gobackToChallengeScene(this);
					} else {
						foreach( GameObject obj in listPlatform ) {
							obj.SetActive(false);
						}
						foreach( GameObject obj in listRapidPlatform ) {
							obj.SetActive(false);
						}
						SceneManager.LoadSceneAsync("TwistTheBall-PlatformJumper/Scene/Summary", LoadSceneMode.Additive);
					}
					if(gameMode == MODE_CHALLENGE) {
						ChallengeHelper.saveSongCompletion(ChallengeScene.challengeData.challengeId, songData.songId, percent);
					}
				});
			} else {
				startDisappearanceEffect (() => {
					// The theme scene to unload depends on the current theme.
					string sceneName = GameSystem.currentTheme == Theme.THEME_1 ? "TwistTheBall-PlatformJumper/Scene/TwistTheme1" : "TwistTheBall-PlatformJumper/Scene/TwistTheme2";
					SceneManager.UnloadSceneAsync (sceneName);
					if(GameObject.FindObjectOfType<ShopScript> () != null) {
						GameObject.FindObjectOfType<ShopScript> ().appearFromInGame (() => {
							GameObject.FindObjectOfType<ShopScript>().ShowDialogConfirmBuy ();
						});
					} else {
						GameObject.FindObjectOfType<FreeShop> ().startAppearanceEffect (() => {
							GameObject.FindObjectOfType<FreeShop>().ShowDialogConfirmBuy ();
						});
					}
				});
				testBall = false;
			}
			firstPlatform.gameObject.SetActive(false);
			comboDirector.fillProgress(0);

			SoundManager.instance.stopMp3();
			SoundManager.instance.resetVelocity();
			SoundManager.instance.setMusicSpeed(1);

			completionPoint.SetActive (false);
			completionPoint.transform.parent = null;
			currentHeadLengthOnContinue = 0;

			DOTween.Kill("delayed_music", false);

			// Only normal and challenge runs set ingameStartTime, so endless time is not added.
			if (ingameStartTime > 0) {
				float playingTime = Time.realtimeSinceStartup - ingameStartTime;
				ingameStartTime = 0;
				UserProperties.ingameTime += playingTime;
			}

			if(gameMode == MODE_CHALLENGE) {
				// The event name reflects which of the three challenge songs ended, defaulting to
				// the first.
				string eventName = "complete_challenge_song_1";
				if(songData.songId.Equals(ChallengeScene.challengeData.song2.songId)) {
					eventName = "complete_challenge_song_2";
				} else if(songData.songId.Equals(ChallengeScene.challengeData.song3.songId)) {
					eventName = "complete_challenge_song_3";
				}
				RubyAnalytics.logFirebaseEvent(new FirebaseEventBuilder(eventName)
					.addLongValue("percent", getCompleteNotePercent()));
			}
		}

		/// <summary>
		/// Updates the challenge record for whichever song just ended and loads the challenge
		/// scene. A higher score replaces that song's stored score. Collecting the completion point
		/// raises completion to 1, 12 or 123 for songs 1, 2 and 3. Any change goes to
		/// ParseClient.updateChallengeRecord; a new score also resyncs the leaderboard, while a
		/// completion-only change is cached.
		/// </summary>
		public static void gobackToChallengeScene(GameManager gameManager)
		{
			ChallengeData challengeData = ChallengeScene.challengeData;
			int score = gameManager.canvasManager.getPoint();

			// -1 means completion stays unchanged.
			int completionPoint = -1; 
			if(challengeData.myRecord == null) {
				challengeData.myRecord = new MyRecord();
			}
			bool isNewRecord = false;
			if (songData.songId.Equals(challengeData.song1.songId)) {
				if(score > challengeData.myRecord.score1) {
					challengeData.myRecord.score1 = score;
					isNewRecord = true;
				}
				// Only a raise is written. For example, a stored 1 becomes 12 after finishing song
				// 2, while a stored 123 is kept when song 1 is finished again.
				if(gameManager.isCompletionPointCollected && challengeData.completion < 1) {
					completionPoint = 1;
				}
			} else if(songData.songId.Equals(challengeData.song2.songId)){
				if(score > challengeData.myRecord.score2) {
					challengeData.myRecord.score2 = score;
					isNewRecord = true;
				}
				if(gameManager.isCompletionPointCollected && challengeData.completion < 12) {
					completionPoint = 12;
				}
			} else if(songData.songId.Equals(challengeData.song3.songId)){
				if(score > challengeData.myRecord.score3) {
					challengeData.myRecord.score3 = score;
					isNewRecord = true;
				}	
				if(gameManager.isCompletionPointCollected && challengeData.completion < 123) {
					completionPoint = 123;
				}
			} 


			print("goback to challenge scene: isNewRecord = " + isNewRecord + ", completionPoint = " + completionPoint);
			if(completionPoint != -1) {
				challengeData.completion = completionPoint;
			}

			if(isNewRecord || completionPoint != -1) {
				ParseClient.updateChallengeRecord(
					challengeData.challengeId, 
					challengeData.myRecord, 
					completionPoint);
			}

			if (isNewRecord) {
				// update my record to leaderboard
				ChallengeHelper.resyncMyRecordToLeaderboard(challengeData);
			} else if(completionPoint != -1) {
				ChallengeHelper.cacheChallengeData(challengeData);
			}

			SceneManager.LoadSceneAsync("TwistTheBall-PlatformJumper/Scene/ChallengeScene");
		}

		#endregion event from InputTouch.touchModeMovingForward() -> MenuScene.onGameOver() -> this.OnGameEnd()

		private void Update()
		{
			// Accumulates play time each frame during a run.
			if(isPlaying) {
				runningTime += Time.deltaTime;
			}
		}

		public static void setGameMode(int mode)
		{	
			gameMode = mode;
		}

		public static int getGameMode()
		{
			return gameMode;
		}

		/// <summary>
		/// Prepares the session before Start. It reads the music latency and picks the mode from
		/// songData, where null means endless. It then loads and analyses an encrypted song or
		/// starts parsing a random endless song. Last, it creates the platform and combo mappings,
		/// hooks the player's jump callbacks and reads expansion and continue settings from remote
		/// config.
		/// </summary>
		void Awake()
		{
			GameSystem.currentScene = "Ingame";
			musicLatency = PlayerPrefs.GetFloat("music_latency", SoundManager.instance.supportSuperpowered ? 0.25f : 0.4f);
			if (Utils.isPlayInTheFirstTime()) {
				Utils.setPlayedInTheFirstTime ();
			}
			renderedNoteIndex = -1;
			initHeadLengthOnContinue();
			string file = string.Empty;
			if (songData != null) {
				file = songData.file;
			} else {
				songData = new SongData();
				songData.file = SongData.END_LESS;
				gameMode = MODE_ENDLESS;
			}
			if(gameMode == MODE_CHALLENGE) {
				canvasManager.hideCheckpointStar();
			}

			if (gameMode == MODE_NOMAL || gameMode == MODE_CHALLENGE) {
				gameSpeed = DEFAULT_GAME_SPEED;
				// Only encrypted songs load here. Track 0 is played, and short-gap runs are found
				// at the speed just set, so minPlatformLength becomes EMThreshold times 5.
				if (songData.isEncrypted) {

					song = SongModel.Song.fromEncryptedFile(this, songData);
					mainTrack = song.tracks[0];
					initPlayedBackgroundNote ();
					findEMPlatforms ();

					canvasManager.initProgressBar();
					SoundManager.instance.loadSong(songData, false);
				}

				renderedNoteIndex = -1;


			} else {
				gameSpeed = DEFAUL_GAME_SPEED_ENDLESS_MODE;
				genNewEndlessSong ();
			}

			checkPlayInTheFirstTime ();
			
			platformNoteMapping = new Dictionary<int, PlatformData>();
			comboPositionMapping = new Dictionary<int, float>();

			player.onJump = onPlayerJump;
			player.dlg_onJumpDone = onPlayerJumpDone;
			showComboHolder = true;
			player.freePlay = true;
			// Uses the mode's starting speed; later speed-ups do not change it.
			distanceOverAnimation = player.animationTime * gameSpeed;
			comboHolderPrefab = Resources.Load("ComboHolder 2") as GameObject;

			endLessModeDistanceExtend = endLessModeDistanceExtendDefault;

			headLength = RemoteConfig.getInstance ().getPlatformHeadExpansion ();
			tailLength = RemoteConfig.getInstance ().getPlatformTailExpansion ();
			// Challenge mode ignores the remote setting and always resumes where the ball fell.
			continueAtCheckpoint = gameMode == MODE_CHALLENGE ? false : RemoteConfig.getInstance ().getConfigContinueAtCheckpoint ();
			enableEndlessMode = RemoteConfig.getInstance ().getConfigEnableEndlessMode ();

			player.setStartPosition ();
		}

		/// <summary>
		/// Sets the "unlimit_continue_for_free" pref to 1 if it is still unset, saving prefs only
		/// then.
		/// </summary>
		private void checkPlayInTheFirstTime ()
		{
			int firstTime = PlayerPrefs.GetInt("unlimit_continue_for_free", 0);
			if (firstTime == 0) {
				PlayerPrefs.SetInt ("unlimit_continue_for_free", 1);
				PlayerPrefs.Save ();
			}
		}

		/// <summary>
		/// Reads the continue-head settings and tints the shared continue-head material: mode 1
		/// gives alpha 0.3, and other non-zero modes give alpha 1. The head length itself stays 0
		/// until a continue sets it.
		/// </summary>
		private void initHeadLengthOnContinue() {
			enableHeadOnContinue = RemoteConfig.getInstance ().getTypeHeadLengthOnContinue();
			headLengthOnContinue = RemoteConfig.getInstance ().getHeadLengthOnContinue();
			decrementPerPlatformOnContinue = RemoteConfig.getInstance ().getDecrementPerPlatformOnContinue();

			currentHeadLengthOnContinue = enableHeadOnContinue != 0 ? 0 : 0;

			if (enableHeadOnContinue != 0) {
				float alpaha = 1;
				if (enableHeadOnContinue == 1) {
					alpaha = 0.3f;
				}
				CSPlatformMaterial.SetColor ("_Color", Utils.setAlpha (Color.white, alpaha));
			}
		}

		#region scene appearance effect


		// for scene appearance effect
		private void setupAppearanceValues()
		{
			// The exit height is 60 units above the camera's resting height.
			int changeY = 60;
			cameraPosYIn = mainCam.localPosition.y;
			cameraPosYOut = cameraPosYIn + changeY;
			canvasManager.setAppearanceValues ();
		}

		public void setDisappeared() {
			// Snaps the camera to the exit height so the entry tween can move it down.
			Vector3 pos = mainCam.localPosition;
			pos.y = cameraPosYOut;
			mainCam.localPosition = pos;
		}

		/// <summary>
		/// Camera and canvas slide in together; onComplete, which may be null as Start passes,
		/// fires when the 0.35 s camera tween ends.
		/// </summary>
		public void startAppearanceEffect(TweenCallback onComplete) {
			setDisappeared ();
			moveIn (onComplete);
			canvasManager.moveIn ();
		}

		private void moveIn(TweenCallback onComplete) {
			mainCam.DOLocalMoveY (cameraPosYIn, 0.35f).OnComplete (onComplete);
		}

		private void startDisappearanceEffect(TweenCallback onComplete) {
			// The callback runs after the camera's 0.35 s rise, and OnGameEnd switches scenes
			// there.
			canvasManager.moveOut ();
			moveOut (onComplete);
		}

		private void moveOut(TweenCallback onComplete) {
			mainCam.DOLocalMoveY (cameraPosYOut, 0.35f).OnComplete (onComplete);
		}

		#endregion scene appearance effect

		/// <summary>
		/// Collects runs of at least two consecutive short gaps into EMPlatformIndexes; a lone
		/// short gap is skipped. For example, gaps short, short, long, short, long from note 0 add
		/// notes 0 and 1 and resume the scan at 3. Note 3 is then skipped because note 4's gap is
		/// long.
		/// </summary>
		private void findEMPlatforms() {
			// Converts the gap threshold into a platform length at the current speed.
			minPlatformLength = songData.EMThreshold * gameSpeed;
			Log ("minPlatformLength = " + minPlatformLength);
			for (int i = 0; i < mainTrack.notes.Count - 2;) {
				if (isEMPlatform (i) && isEMPlatform (i + 1)) {
					for (int j = i; j < mainTrack.notes.Count - 1; j++) {
						if (isEMPlatform (j)) {
							EMPlatformIndexes.Add (j);
							i = j + 1;
						} else {
							i = j + 1;
							break;
						}
					}
				} else {
					i++;
				}
			}
		}

		private bool isEMPlatform(int noteIndex) {
			// A note counts as short when the gap to the next note is under EMThreshold seconds;
			// noteIndex + 1 must be a valid note.
			return mainTrack.notes [noteIndex + 1].time - mainTrack.notes [noteIndex].time < songData.EMThreshold;
		}

		private void initPlayedBackgroundNote() {
			playedBgNoteIndexes = new Dictionary<int, int> ();
			for (int i = 0; i < song.tracks.Count; i++) {
				// Track 0 is the played track and has no background entry.
				if (i == 0) continue;
				playedBgNoteIndexes [i] = -1;
			}
		}

		/// <summary>
		/// Picks and removes a random endless entry and loads its JSON text on the calling thread,
		/// then parses it on a new thread. The thread sets nextTrack. On the very first parse,
		/// while endlessModePlayNoteIndex is still -1, it also makes that track both mainTrack and
		/// endLessGenTrack. Code that reads these fields joins endlessSongThread first.
		/// </summary>
		private void genNewEndlessSong() {
			if (endlessSongData == null || endlessSongData.Count == 0) {
				endlessSongData = new List<object[]>();
				endlessSongData.AddRange (SongData.endlessSongData);
			}
			string file;
			// The int overload of Range excludes the upper bound, so i is always a valid index.
			int i = UnityEngine.Random.Range (0, endlessSongData.Count);
			file = "SongEndless/" + endlessSongData[i][0];
			int trackIndex = (int)endlessSongData [i] [1];
			endlessSongData.RemoveAt (i);

			TextAsset asset = (TextAsset)Resources.Load(file);

			string text = asset.text;
			endlessSongThread = new Thread(new ThreadStart(() => {
				song = JsonReader.Deserialize<SongModel.Song>(text);
				nextTrack = song.tracks[trackIndex];
				if(endlessModePlayNoteIndex < 0) {
					endlessModePlayNoteIndex = 0;
					mainTrack = nextTrack;
					endLessGenTrack = mainTrack;
				}
			}));
			endlessSongThread.Start();
		}

		/// <summary>
		/// Handles the restart event. It clears checkpoint, continue and diamond state and shows
		/// the player; in normal mode only, it also resets speed and progress and rebuilds the
		/// platforms.
		/// </summary>
		private void onRestart()
		{
			GameSystem.currentScene = "Ingame";
			endlessModeContinueCount = 0;
			timeContinue = 0;
			checkpointNoteIndex = 0;
			checkpoint = 0;
			checkpointScore = 0;
			comingNoteIndex = 0;
			lastIndexHasDiamond = 0;
			showComboHolder = true;

			player.freePlay = true;
			canvasManager.hideScore();
			fadeInPlayer();

			if (gameMode == MODE_NOMAL) {
				initGame ();
				restartGame ();
			}

			DiamondUIDirector.updateAllObjects ();
		}

		/// <summary>
		/// Resets speed, the menu camera and the combo sound index; endless continue passes false
		/// to keep the progress stars.
		/// </summary>
		private void initGame(bool resetProgressBar = true) {
			gameSpeed = DEFAULT_GAME_SPEED;
			cameraMenu.GetComponent<Camera> ().enabled = true;
			comboSoundIndex = 0;

			currentHeadLengthOnContinue = 0;

			if (resetProgressBar) {
				canvasManager.resetProgressStar ();
			}
		}

		/// <summary>
		/// Destroys both pools and stops every coroutine, including the spawner. It clears the
		/// mappings, returns the player to its start pose and resets the spawn counters, so
		/// rendering begins again from the start platform.
		/// </summary>
		private void restartGame()
		{
			lastCheckpoint = 0;
			lastScore = 0;
			continueCount = 0;
			player.isStarted = false;
			numCollectedDiamonds = 0;
			maxComboLevelReached = 0;
			isCompletionPointCollected = false;

			foreach (GameObject obj in listPlatform) {
				Destroy (obj);
			}
			foreach (GameObject obj in listRapidPlatform) {
				Destroy (obj);
			}
			StopAllCoroutines ();
			listPlatform.Clear ();
			listRapidPlatform.Clear ();
			platformNoteMapping.Clear();
			initPlayedBackgroundNote ();

			player.transformParent.position = player.parentOriginalPos;
			player.transformParent.eulerAngles = new Vector3(0, 0, 0);
			player.setStartPosition();
			spawnCount = 1;
			positionCube = 0;
			lastDistanceChannel = 0;
			renderedNoteIndex = -1;
			endlessLap = 0;
			currentSpeedPercent = 1f;

		firstPlatform.gameObject.SetActive(true);

		// Every platform is placed from endOfLastPlatform, so it must be taken from the start
		// platform's far end before rendering starts.
		endOfLastPlatform = firstPlatform.position.z + firstPlatform.GetChild(0).localScale.z / 2;
		startRenderPlatforms();

		canvasManager.gettingReady();
		canvasManager.setSeedColor(Color.white);
		canvasManager.setPoint(checkpointScore);
		canvasManager.setValueToProgressBar(0);
		}


		/// <summary>
		/// Resumes after a fall. During an endless lap with all stars, or in challenge mode, it
		/// hands off to continueEndlessMode. Otherwise it returns to the song at the checkpoint or
		/// fall-point note, builds one long platform for that note and hides the rest. It then sets
		/// the ball 10.3 units before that platform's end and seeks the music once the camera
		/// re-centres.
		/// </summary>
		private void onContinueNormalMode() {
			Log ("lap = " + endlessLap + ": checkpoint: " + checkpoint);
			if (endlessLap > 0) {
				if (checkpoint == 3 || gameMode == MODE_CHALLENGE) {
					continueEndlessMode ();
					return;
				}
			}

			GameSystem.currentScene = "Ingame";
			int noteIndex = 0;
			continueCount++;	

			lastCheckpoint = checkpoint;
			lastScore = Mathf.Max (lastScore, canvasManager.getPoint());
			canvasManager.showScore();

			// from endless to normalMode
			if (this.endlessLap > 0) {
				this.endlessLap = 0;
				currentSpeedPercent = 1f;
				spawnCount = 10;
			}

			if (continueAtCheckpoint)
			{
				// Platforms resume at the note after the saved one, while comingNoteIndex stays on
				// the saved note.
				noteIndex = checkpointNoteIndex + 1;
				comingNoteIndex = checkpointNoteIndex;
			}
			else
			{
				noteIndex = (int)noteIndexOnContinue + 1;
				comingNoteIndex = (int)noteIndexOnContinue;
			}
			lastIndexHasDiamond = comingNoteIndex;

			// The seek runs after the camera re-centres plus 0.5 s, with the last argument true
			// making the delay ignore time scale.
			Camera.main.transform.DOLocalMoveX (0, 0.6f).SetEase (Ease.OutQuad).OnComplete (() => {
				DOVirtual.DelayedCall(0.5f, () => {
					fadeInPlayer();

					GameObject.FindObjectOfType<InputTouch>().OnGameContinue();
					isWaitingForContinueGame = true;
					if (songData.isEncrypted) {
						delayedToStartMusic = 0;
						// Music seeks to 2 s before the resume note plus latency. For example, a
						// note at 1.2 s with latency 0.4 gives -0.4, so playback starts at 0 after
						// a 0.4 s delay.
						float supportSongTime = mainTrack.notes[noteIndex].time - timeLoopbackOnRestart + musicLatency;
						if (supportSongTime < 0) {
							delayedToStartMusic = - supportSongTime;
							SoundManager.instance.seekTo(0);
						} else {
							SoundManager.instance.seekTo(supportSongTime);
						}
					}
				}, true);
			});

			gameSpeed = DEFAULT_GAME_SPEED;
			cameraMenu.GetComponent<Camera> ().enabled = true;
			comboSoundIndex = 0;
			positionCube = 0;
			lastDistanceChannel = 0;

			
			// At 12 units plus basicLength, the platform holds the 10-unit run-up at speed 5.
			Transform platform = SpawnPlatform(firstPlatformLengthOnRestart, noteIndex);
			// SpawnPlatform has just incremented spawnCount, so this is the new platform's
			// mapping.
			setPlatformPositionByTwistMode(platform, platformNoteMapping[spawnCount]);
			createComboHolder(platform, noteIndex);
			platform.Find("ComboHolder").gameObject.SetActive(true);
			platform.GetChild(0).gameObject.SetActive(true);

			findPlatformRollingOn (spawnCount);
			for (int i = 0; i < listPlatform.Count; i++) {
				if (!listPlatform [i].Equals (platform.gameObject)) {
					listPlatform [i].SetActive (false);
				}
			}

			// Platforms from the resume note on carry the continue head, which shrinks per note in
			// SpawnPlatform.
			currentHeadLengthOnContinue = enableHeadOnContinue != 0 ? headLengthOnContinue : 0;

			// An index at the last note means the spawner returned -1 and ended, so it is
			// restarted; otherwise the running loop continues from the resume note.
			if (renderedNoteIndex >= mainTrack.notes.Count - 1) {
				renderedNoteIndex = noteIndex - 1;
				StartCoroutine(CoroutSpawnCube());
			} else {
				renderedNoteIndex = noteIndex - 1;
			}

			Vector3 playerPos = player.transformParent.position;
			playerPos.z = platform.position.z + platform.GetChild(0).localScale.z / 2
				- timeLoopbackOnRestart * gameSpeed - player.originalPosition.z;
			playerPos.z -= 0.3f;
			playerPos.x = 0;
			player.transformParent.position = playerPos;
			player.transformParent.eulerAngles = new Vector3(0, 0, 0);
			player.setStartPosition();

			if (continueAtCheckpoint)
			{
				canvasManager.setPoint(checkpointScore);
			}
			else
			{
			}

			// Progress is the resume note's time over the last note's time.
			float progress = mainTrack.notes[noteIndex].time / mainTrack.notes[mainTrack.notes.Count - 1].time;
			canvasManager.setValueToProgressBar(progress);
			DiamondUIDirector.updateAllObjects ();
			canvasManager.readyToTap();
		}

		private void playBgOnContinue() {
		}

		/// <summary>
		/// Returns 100 in an endless lap after all stars or in challenge mode. Otherwise it returns
		/// the song percent at the note last left, and 0 before the first note.
		/// </summary>
		public int getCompleteNotePercent() {
			if (endlessLap > 0) {
				if (checkpoint == 3 || gameMode == MODE_CHALLENGE) {
					return 100;
				}
			}

			int percent = getPercentOfNote (comingNoteIndex);
			if (comingNoteIndex <= 0) {
				percent = 0;
			}
			return percent;
		}

		/**
		 * @return percent between [0, 100], 100 mean complete this lap
		 */
		private int getPercentOfNote(int noteIndex) {
			// For example, a note at 30 s in a song whose last note is at 120 s gives 25. An index
			// past the end gives 100, which drops to 99 until the third star.
			int res = 0;
			if (noteIndex < mainTrack.notes.Count) {
				float firstNoteTime = mainTrack.notes [noteIndex].time;
				float endTime = mainTrack.notes [mainTrack.notes.Count - 1].time;
				res = (int)(100f * (firstNoteTime / endTime));
			} else {
				res = 100;
			}

			// 100 mean complete this lap 
			if (res > 100) {
				res = 100;
			} 
			// star3 must be >= 99
			if (checkpoint != 3 && res == 100) {
				res = 99;
			}
			return res;
		}

		public int getPercentToNextCheckPoint() {
			// The result is at least 1 when both points fall on the same percent. It is 0 when no
			// next checkpoint exists, because the out-of-range index is caught.
			int percent = 0;
			try {
				int currentPercent = getCompleteNotePercent();
				int nextCheckpointPercent = getPercentOfNote (mainTrack.checkPoints[checkpoint]);
				percent = nextCheckpointPercent - currentPercent;
				if (percent == 0) {
					percent = 1;
				}
			} catch {
				percent = 0;
			}
			return percent;
		}


		private void onPlayerJump(int direction) {
			if (gameMode == MODE_NOMAL || gameMode == MODE_CHALLENGE) {
				onPlayerJumpNomalMode (direction);
			} else {
				onPlayerJumpEndLessMode ();
			}
		}

		/// <summary>
		/// Casts a 10-unit ray down from the ball and acts on the first hit named Cube0. The
		/// parent's name is read as the platform id, with the start cube counting as 2. Through
		/// that id it records the note, spawns a seed, scores the take-off and tells the platform
		/// and listeners.
		/// </summary>
		private void onPlayerJumpNomalMode(int direction)
		{
			Vector3 downDirection = player.transform.TransformDirection(Vector3.down);
			RaycastHit[] hits = Physics.RaycastAll(player.transform.position, downDirection, 10);
			for (int i = 0; i < hits.Length; i++) {
				if (hits[i].transform.name.Equals("Cube0")) {
					Transform platform = hits[i].transform.parent;

					string id = platform.name;
					if (id.Equals("CubeStart")) {
						id = "2";
					}

					int platformId = int.Parse(id);
					comingNoteIndex = platformNoteMapping[platformId].noteIndex;
					if (comingNoteIndex < mainTrack.notes.Count - 1) {
						SongModel.Note note = mainTrack.notes[comingNoteIndex];
						SongModel.Note nextNote = mainTrack.notes[comingNoteIndex + 1];
						playBackgroundNote(note.time, nextNote.time);
					} else if(comingNoteIndex == mainTrack.notes.Count - 1) {
						SongModel.Note note = mainTrack.notes[comingNoteIndex];
						playBackgroundNote(note.time, song.duration);
					}
						
					createProgressSeed(direction, platform, platformId);

					bool isCombox = checkComboxNormalMode(comingNoteIndex);

					platform.GetComponent<AnimationCube>().onJumpOut(player.transform, isCombox);
					EventManager.TriggerEvent(new PlayerJumpingEvent(direction, isCombox));


					break;
				}
			}
		}

		/// <summary>
		/// A take-off is perfect when the ball's z lies strictly within comboDistance / 2 = 0.3 of
		/// the note's combo position; a centre at 50 accepts 49.7 to 50.3. A perfect extends the
		/// streak and anything else resets it. The level is recomputed and announced only when it
		/// changes.
		/// </summary>
		private bool checkComboxNormalMode(int noteIndex) {
			bool isCombox = false;
			if (comboPositionMapping.ContainsKey (noteIndex)) {
				float middlePosZ = comboPositionMapping [noteIndex];
				float playerPosZ = player.transform.position.z;
				float maxZ = middlePosZ + comboDistance / 2;
				float minZ = middlePosZ - comboDistance / 2;

				if (playerPosZ > minZ && playerPosZ < maxZ) {
					comboSoundIndex++;

					comboDirector.fadeInComboGain(comboSoundIndex + 1);
					checkAchievementPerfectInARow(comboSoundIndex);
					isCombox = true;
				} else {
					comboSoundIndex = 0;
				}
			} else {
				comboSoundIndex = 0;
			}
			comboDirector.fillProgress (comboSoundIndex);
			int comboLevel = 0;
			// For example, a streak of 16 passes 5 and 15 but not 30, giving level 2.
			while(comboLevel < comboLevels.Count && comboSoundIndex >= comboLevels[comboLevel]) {
				comboLevel++;
			}
			if (comboLevel != this.comboLevel) {
				onComboChange (comboLevel);
			}

			return isCombox;
		}

		private void createProgressSeed(int direction, Transform platform, int id) {
			// While on the song or before the third star, the seed sits at the note's share of the
			// song length; otherwise a point seed is used.
			if (endlessLap == 0 || checkpoint < 3) {
				float percent = mainTrack.notes [comingNoteIndex].time / mainTrack.notes [mainTrack.notes.Count - 1].time;
				canvasManager.createProgressSeed (percent);
			} else {
				canvasManager.createPointSeed();
			}
		}

		private void updateJumpingSpeed(int noteIndex) {
			if (noteIndex < restoreJumpingSpeedAt) {
				return;
			}
			if (noteIndex == restoreJumpingSpeedAt) {
				player.animationTime = 0.2f;
				restoreJumpingSpeedAt = 0;
			}
			int startIndex = EMPlatformIndexes.IndexOf (noteIndex);
			if (startIndex < 0) {
				player.animationTime = 0.2f;
				return;
			}
			int endIndex = startIndex;
			while (endIndex < EMPlatformIndexes.Count - 1 && EMPlatformIndexes[endIndex + 1] - EMPlatformIndexes[endIndex] == 1) {
				endIndex++;
			}
			Log ("startIndex = " + startIndex + ", endIndex = " + endIndex);
			int length = endIndex - startIndex;
			if (length > 3) {
				float duration = mainTrack.notes [EMPlatformIndexes [endIndex]].time - mainTrack.notes [EMPlatformIndexes [startIndex]].time;
				float gapTime = duration / length;
				float reducePercent = 0.8f;
				if (gapTime >= 0.25f) {
					reducePercent = 0.6f;
				} else if (gapTime >= 2) {
					reducePercent = 0.7f;
				}
				player.animationTime = gapTime * reducePercent;

				restoreJumpingSpeedAt = endIndex - 2;
			} else {
				player.animationTime = 0.2f;
				restoreJumpingSpeedAt = EMPlatformIndexes [endIndex];
			}
		}

		private void createTakeoffEffect(Transform platform) {
		}

		/// <summary>
		/// Landing callback that uses the same downward ray but accepts Cube0 or Cube1. It tells
		/// the platform the ball landed, shows its completion point and updates platformRollingOn.
		/// It also advances the tutorial on ids 5, 6 and 7 and clears the twist flag on ids
		/// divisible by 10. Returns whether a platform was found.
		/// </summary>
		private bool onPlayerJumpDone() {
			Vector3 downDirection = player.transform.TransformDirection(Vector3.down);
			RaycastHit[] hits = Physics.RaycastAll(player.transform.position, downDirection, 10);
			for (int i = 0; i < hits.Length; i++) {
				if (hits[i].transform.name.Equals("Cube0") || hits[i].transform.name.Equals("Cube1")) {
					Transform platform = hits[i].transform.parent;
					AnimationCube anim = platform.GetComponent<AnimationCube>();
					anim.onJumpIn(player.transform);
					if (anim.completionPoint != null) {
						anim.completionPoint.GetComponent<EndlessCheckPoint>().show();
					}

					// The platform name must be numeric here; unlike the take-off path, there is
					// no CubeStart mapping.
					int id = int.Parse(platform.name);
					findPlatformRollingOn (id);

					if (tutorialObjects != null) {
						if (id == 5 || id == 6) {
							int index = id == 5 ? 1 : 2;
							tutorialObjects [index].SetActive (true);
							tutorialObjects [index].GetComponent<TutorialController> ().fadeIn ();
						}
						if (id == 7) {
							TutorialController.setLaunchedTutorial (true);
							tutorialObjects = null;

							RubyAnalytics.logFirebaseEvent (new FirebaseEventBuilder ("tutorial_finish"));
						}
					}

					if (id % 10 == 0) {
						switchingTwistMode = false;
					}

					return true;
				}
			}
			return false;
		}

		private void switchTwistMode() {
			List<Transform> aliveCubes = new List<Transform> ();
			foreach (Transform platform in transform) {
				if (platform.gameObject.activeInHierarchy) {
					try {
						int.Parse (platform.name);
						aliveCubes.Add (platform);
					} catch {
					}
				}
			}

			PlatformData current = platformNoteMapping [platformRollingOn];
			int increaseValue = current.distanceChannel;
			print ("switch diff = " + increaseValue + ", current mode = " + twistMode);
			positionCube -= increaseValue;
			lastDistanceChannel -= increaseValue;

			if (twistMode == TwistMode.Twist) {
				player.transformParent.eulerAngles = Vector3.zero;
				for (int i = 0; i < aliveCubes.Count; i++) {
					Transform platform = aliveCubes [i];
					int index = int.Parse (platform.name);
					PlatformData data = platformNoteMapping [index];

					data.distanceChannel -= increaseValue;
					setPlatformPositionByTwistMode (platform, data);
					float delay = Mathf.Max(Mathf.Abs(index - platformRollingOn) - 1, 0) * player.animationTime;
					platform.DOLocalMoveX (data.distanceChannel * platformSpaceFlatMode, player.animationTime).SetDelay(delay);
					platform.DOLocalRotate (Vector3.zero, player.animationTime).SetDelay(delay);
				}
				twistMode = TwistMode.Flat;
			} else if(twistMode == TwistMode.Flat) {

				player.transformParent.localPosition -= Vector3.right 
					* player.transformParent.localPosition.x;
				for (int i = 0; i < aliveCubes.Count; i++) {
					Transform platform = aliveCubes [i];
					int index = int.Parse (platform.name);
					PlatformData data = platformNoteMapping[index];
					data.distanceChannel -= increaseValue;

					setPlatformPositionByTwistMode (platform, data);
					float delay = Mathf.Max(Mathf.Abs(index - platformRollingOn) - 1, 0) * player.animationTime;
					platform.DOLocalMoveX (0, player.animationTime).SetDelay(delay);
					platform.DOLocalRotate (Vector3.forward * data.distanceChannel * 45, player.animationTime).SetDelay(delay);
				}
				twistMode = TwistMode.Twist;
			}
		}

		/// <summary>
		/// Sets the platform the ball counts as on. A negative id picks 4 in endless mode; in other
		/// modes it picks 4 when the first note is after 0 (one extra lead platform) and 3
		/// otherwise. A platform whose note is 0 or past the track's end gets the same 4-or-3
		/// choice, and any other id is kept.
		/// </summary>
		private void findPlatformRollingOn(int platformIndex) {
			if (platformIndex < 0) {
				if (gameMode == MODE_ENDLESS) {
					platformRollingOn = 4;
				} else {
					platformRollingOn = mainTrack.notes [0].time > 0 ? 4 : 3;
				}
			} else {
				int nextId = platformNoteMapping [platformIndex].noteIndex;
				List<SongModel.Note> notes = gameMode == MODE_ENDLESS ? endLessGenTrack.notes : mainTrack.notes;
				if (nextId == 0 || nextId >= notes.Count) {
					platformRollingOn = mainTrack.notes [0].time > 0 ? 4 : 3;
				} else {
					platformRollingOn = platformIndex;
				}
			}
		}

		/// <summary>
		/// Advances the endless note counter. Past the end of mainTrack it waits for the parsing
		/// thread, switches to nextTrack and adds speedUpEndless, so 4 becomes 4.5. It then scores
		/// the take-off against the platform under the ball and counts the jump.
		/// </summary>
		private void onPlayerJumpEndLessMode()
		{	
			endlessModePlayNoteIndex++;
			if (endlessModePlayNoteIndex >= mainTrack.notes.Count) {
				endlessModePlayNoteIndex = 0;
				endlessSongThread.Join();
				mainTrack = nextTrack;
				gameSpeed += speedUpEndless;
			}

			#region findPlatform

			RaycastHit cubeHit;
			Vector3 downDirection = player.transform.TransformDirection(Vector3.down);
			Physics.Raycast (player.transform.position, downDirection, out cubeHit, 10);
			Transform platform = cubeHit.transform.parent;
			checkCombox (platform);
			#endregion findPlatform

			platformsPass++;
		}

		/// <summary>
		/// Endless perfect test: the window is centred half a jump distance before the platform's
		/// far end and is comboDistance wide. For example, an end at 20 with distanceOverAnimation
		/// 1 accepts 19.2 to 19.8.
		/// </summary>
		private void checkCombox(Transform platform) {
			float middlePosZ = platform.position.z + platform.GetChild(0).localScale.z / 2;
			float maxZ = middlePosZ - distanceOverAnimation / 2 + comboDistance / 2;
			float minZ = middlePosZ - distanceOverAnimation / 2 - comboDistance / 2;
			float playerPosZ = player.transform.position.z;
			if (playerPosZ > minZ && playerPosZ < maxZ) {
				comboSoundIndex++;
				comboDirector.fadeInComboGain(comboSoundIndex + 1);
				checkAchievementPerfectInARow(comboSoundIndex);
			} else {
				comboSoundIndex = 0;
			}
			comboDirector.fillProgress(comboSoundIndex);
			int comboLevel = 0;
			while(comboLevel < comboLevels.Count && comboSoundIndex >= comboLevels[comboLevel]) {
				comboLevel++;
			}
			if (comboLevel != this.comboLevel) {
				onComboChange (comboLevel);
			}
		}

		/// <summary>
		/// Clamps the level to 0 through 3, announces it, scales the background cube speed (level 2
		/// gives 6) and keeps the highest level reached.
		/// </summary>
		private void onComboChange(int combo) {
			comboLevel = Mathf.Clamp(combo, 0, 3);

			EventManager.TriggerEvent (new ComboGainEvent (comboLevel));
			bgCubeSpeed = BG_CUBE_DEFAULT_SPEED * (comboLevel + 1);
			if (combo > maxComboLevelReached) {
				maxComboLevelReached = combo;
			}
		}

		private void checkAchievementPerfectInARow(int numPerfect)
		{
			// Achievements unlock only at exactly 5, 10 or 30 perfects, and only when not already
			// held locally.
			if (numPerfect == 5 && CloudOnce.Achievements.get_5_perfects_in_a_row.getLocalLevel() == 0) {
				AchievementHelper.unlockAchievement ("perfect_5");
			} else if (numPerfect == 10 && CloudOnce.Achievements.get_10_perfects_in_a_row.getLocalLevel() == 0) {
				AchievementHelper.unlockAchievement ("perfect_10");
			} else if (numPerfect == 30 && CloudOnce.Achievements.get_30_perfects_in_a_row.getLocalLevel() == 0) {
				AchievementHelper.unlockAchievement ("perfect_30");
			}
		}

		private void playBackgroundNote(float minTime, float maxTime) {
		}

		/// <summary>
		/// Coroutine run after Awake. It plays the entry tween, caps the frame rate and forces a
		/// collection. It then waits a frame and waits again until any endless parsing thread
		/// finishes. Next it measures the start platform, logs play counts for songs and starts the
		/// spawner.
		/// </summary>
		private IEnumerator Start() 
		{
			setupAppearanceValues ();
			startAppearanceEffect (null);

			Application.targetFrameRate = 60;
			GC.Collect ();
			yield return null;
			// The endless song is read on a thread (genNewEndlessSong); its first track is laid out below.
			while (endlessSongThread != null && !endlessSongThread.Join(0))
				yield return null;

			firstPlatform = GameObject.Find("CubeStart").transform;

			platformHeight = firstPlatform.GetComponentInChildren<Renderer>().bounds.size.y;
			twistCircleRadius = 3 - platformHeight / 2;

			updatePlatformPosY();
			// Aligns the start cube with the height every spawned platform uses.
			firstPlatform.GetChild(0).localPosition = Vector3.up * platformCubePosY;
			endOfLastPlatform = firstPlatform.position.z + firstPlatform.GetChild(0).localScale.z / 2;

			itemManager = GetComponent<ItemManager> ();


			if (gameMode == MODE_ENDLESS) {
				canvasManager.hideOnEndlessMode();

			} else {
				UserProperties.totalSongStart++;
				ingameStartTime = Time.realtimeSinceStartup;
				int played = UserProperties.checkTotalSongPlayed (songData.songId);
				// The first ten plays of a song log a per-count event; later plays log only for
				// the ids SongData.getLastSongId returns for 2 and 0.
				if (played <= 10) {
					RubyAnalytics.logAppFlyerEvent("lvup_" + played.ToString());
				} else {
					if (songData.songId.Equals (SongData.getLastSongId (2))) {
						RubyAnalytics.logAppFlyerEvent ("lvup_maxminus2");
					}
					if (songData.songId.Equals (SongData.getLastSongId (0))) {
						RubyAnalytics.logAppFlyerEvent ("lvup_max");
					}
				}
			}
			checkpointNoteIndex = 0;

			DiamondUIDirector.updateAllObjects ();


			checkToSetupQuickPlay ();
			startRenderPlatforms();

			ParseClient.checkToFetchFriendLeaderboard(songData.file);
		}

		private void checkToSetupQuickPlay() {
			if (testQuickPlay) {
				checkpoint = 2;
				renderedNoteIndex = mainTrack.notes.Count - 5;
			}
		}

		public void updatePlatformPosY() {
			// Puts the cube's top just under the ball: 3 units down, less half the platform
			// height, half the ball size and 0.025. Height 0.5 with ball 0.4 gives -3.475.
			platformCubePosY = -3 
				- platformHeight / 2 
				- player.getBallSize() / 2 
				- 0.025f;
		}

		internal void startRenderPlatforms() {
			// Starts the spawner, sets the platform the ball starts on and tells the input handler
			// play can begin.
			StartCoroutine(CoroutSpawnCube());
			findPlatformRollingOn(-1);

			canvasManager.readyToTap();
			GameObject.FindGameObjectWithTag("InputTouch").GetComponent<InputTouch>().OnGameStarted();
		}

		// Creates a new platform placed after the last one
		// distance: length of the new platform
		// returns: the new platform
		public Transform SpawnPlatform(float distance, int noteIndex) {
			// The length is the requested distance plus basicLength, raised to minPlatformLength,
			// plus the previous note's head and tail. For example, with end 10, distance 5, head
			// 0.6 and tail 0.4, the length is 6 centred at 12.4, spanning 9.4 to 15.4, and
			// endOfLastPlatform becomes 15.
			distance += basicLength;

			calculateExpansionLength (noteIndex - 1);
			float realLength = Mathf.Max (distance, minPlatformLength);
			// A platform clamped to the minimum comes from the rapid pool, except for note 0 and
			// for notes at or after the continue point while the continue head is active.
			bool isRapidPlatform = realLength == minPlatformLength && noteIndex > 0 && (currentHeadLengthOnContinue == 0 || noteIndex < noteIndexOnContinue);
			Transform platform = GetPooledPlatform (isRapidPlatform);
			platform.SetParent (transform, true);
			float vectZ = realLength + currentHeadLength + currentTailLength;
			if (!isRapidPlatform) {
				Vector3 platformSize = platform.GetChild (0).localScale;
				platformSize.z = vectZ;
				platform.GetChild (0).localScale = platformSize;
			}
			platform.position = Vector3.forward * (endOfLastPlatform + distance + currentTailLength - vectZ / 2);

			// Incremented before naming, so ids run consecutively, and platformNoteMapping uses
			// the same key.
			spawnCount += 1;

			// Rename
			platform.name = spawnCount.ToString();


			platformNoteMapping[spawnCount] = new PlatformData (noteIndex);

			endOfLastPlatform += distance;
			// Regular platforms from the continue note on show child 1 as a shrinking head just
			// before the cube's near end, overlapping it by 0.01; otherwise child 1 is hidden.
			if(!isRapidPlatform && currentHeadLengthOnContinue > 0 && noteIndex >= noteIndexOnContinue) {
				reCalculateCurrentHeadLengthOnContinue(noteIndex);
				Transform headCSTransform = platform.GetChild (1);
				headCSTransform.gameObject.SetActive(true);
				Vector3 headCSScale = headCSTransform.localScale;
				headCSScale.z = currentHeadLengthOnContinue;
				headCSTransform.localScale = headCSScale;
				Vector3 pos = platform.GetChild(0).position;
				pos.z = platform.position.z - vectZ / 2 - currentHeadLengthOnContinue / 2 + 0.01f;
				headCSTransform.position = pos;
			} else if(!isRapidPlatform) {
				platform.GetChild(1).gameObject.SetActive(false);
			}

			// A reused platform may still hold the completion point from an earlier lap, so the
			// point is hidden and detached.
			if (platform.GetComponent<AnimationCube> ().completionPoint != null) {
				platform.GetComponent<AnimationCube> ().completionPoint.gameObject.SetActive (false);
				platform.GetComponent<AnimationCube> ().completionPoint = null;
			}

			return platform;
		}

		/// <summary>
		/// Shrinks head and tail from their configured lengths by note index or by note time, and
		/// floors each at minExpansionLength. Head 0.6 with 0.02 per platform at note 10 gives 0.4.
		/// Indexes at or past the track's end keep the previous values.
		/// </summary>
		private void calculateExpansionLength(int noteIndex) {
			if (noteIndex >= mainTrack.notes.Count) {
				return;
			}
			float decrementDependOnPlatform;
			if (headExpansionDecreaseByPlatform) {
				decrementDependOnPlatform = decrementPerPlatformHead * noteIndex;
			} else {
				float noteTime = mainTrack.notes[noteIndex].time;
				decrementDependOnPlatform = noteTime * decrementPerSecondHead;
			}
			if (headLength - decrementDependOnPlatform >= minExpansionLength) {
				currentHeadLength = headLength - decrementDependOnPlatform;
			} else {
				currentHeadLength = minExpansionLength;
			}
			if (tailExpansionDecreaseByPlatform) {
				decrementDependOnPlatform = decrementPerPlatformTail * noteIndex;
			} else {
				float noteTime = mainTrack.notes[noteIndex].time;
				decrementDependOnPlatform = noteTime * decrementPerSecondTail;
			}
			if (tailLength - decrementDependOnPlatform >= minExpansionLength) {
				currentTailLength = tailLength - decrementDependOnPlatform;
			} else {
				currentTailLength = minExpansionLength;
			}
		}

		private void reCalculateCurrentHeadLengthOnContinue(int noteIndex) {
			// For example, head 1 with 0.05 per note, six notes after the continue note, gives
			// 0.7.
			float length = headLengthOnContinue - (noteIndex - noteIndexOnContinue) * decrementPerPlatformOnContinue;
			currentHeadLengthOnContinue = Mathf.Max (0, length);
		}

		private Transform GetPooledPlatform(bool isRapidPlatform)
		{
			if (isRapidPlatform) {
				return getAvailablePlatform(listRapidPlatform, prefabRapidPlatform);
			}
			return getAvailablePlatform(listPlatform, platformPrefab);
		}

		/// <summary>
		/// Reuses the first non-destroyed inactive entry and kills tweens left on its transform, or
		/// instantiates a new one under this object. Either way the platform is activated and moved
		/// last among its siblings.
		/// </summary>
		private Transform getAvailablePlatform(List<GameObject> list, GameObject prefab) {
			GameObject platform = list.Find (item => item != null && !item.activeSelf);
			if (platform == null) {
				platform = Instantiate (prefab, transform);
				list.Add (platform);
			} else {
				DOTween.Kill (platform.transform, false);
			}
			platform.SetActive (true);
			platform.transform.SetAsLastSibling ();
			return platform.transform;
		}

		/// <summary>
		/// Twist mode rotates the platform about z by 45 degrees per channel with the cube hanging
		/// at platformCubePosY, so channel 2 sits at 90 degrees. Flat mode keeps it upright and
		/// shifts it by channel times platformSpaceFlatMode. TwistInverse lifts it by twice
		/// platformCubePosY, flips the cube above the axis and reverses the rotation.
		/// </summary>
		private void setPlatformPositionByTwistMode(Transform platform, PlatformData platformData) {
			if (twistMode == TwistMode.Twist) {
				platform.transform.GetChild (0).localPosition = Vector3.up * platformCubePosY;
				platform.eulerAngles = Vector3.forward * platformData.distanceChannel * 45;
			} else if(twistMode == TwistMode.Flat) {
				platform.transform.GetChild (0).localPosition = Vector3.up * platformCubePosY;

				Vector3 platformLocalPos = platform.transform.localPosition;
				platformLocalPos.x = platformData.distanceChannel * platformSpaceFlatMode;
				platform.transform.localPosition = platformLocalPos;
				platform.eulerAngles = Vector3.zero;
			} else if (twistMode == TwistMode.TwistInverse) {
				Vector3 pos = platform.localPosition;
				pos.y = platformCubePosY * 2;
				platform.localPosition = pos;

				platform.transform.GetChild (0).localPosition = Vector3.up * -platformCubePosY;
				platform.eulerAngles = Vector3.forward * platformData.distanceChannel * -45;
			} 

		}

		internal enum TwistMode {
			Twist = 0, Flat = 1, TwistInverse = 2
		};

		/// <summary>
		/// Main spawn loop: each pass spawns one platform through the mode's spawner and waits 0.2
		/// s after a note platform. The loop stops when the song ends with endless off, and a pass
		/// may add a diamond. It fades the player in once enough track exists, then pauses while
		/// the last platform is over platformsSize ahead or more than platformsNumber regular
		/// platforms are active.
		/// </summary>
		private IEnumerator CoroutSpawnCube()
		{		
			while (true) {
				WaitForSeconds delay = new WaitForSeconds (0.2f);
				int spawnedNext = 0;
				Transform platform = null;
				if (gameMode == MODE_NOMAL || gameMode == MODE_CHALLENGE) {
					spawnedNext = CoroutSpawnCubeNomalMode (out platform);
				} else {
					spawnedNext = CoroutSpawnCubeEndlessMode (out platform);
				}

				if (spawnedNext == 1) {
					yield return delay;
				} else if (spawnedNext == -1) {
					yield break;
				}
				// Checkpoint notes get a checkpoint item from the spawner, so they skip the
				// diamond roll.
				if (!isCheckPoint (renderedNoteIndex)) {
					if (needAddItemDiamond (spawnCount)) {
						itemManager.addNewItemDiamond (platform.gameObject);
					}
				}

				// wait until create more platforms in front of the player
				if (!playerVisibled) {
					// Reaching the last note also counts, so a short song still shows the player.
					if (endOfLastPlatform > (player.transform.position.z + GameManagerSetting.platformsSize)
						|| listPlatform.FindAll (o => o.activeInHierarchy == true).Count > GameManagerSetting.platformsNumber
						|| renderedNoteIndex == mainTrack.notes.Count - 1) {
						playerVisibled = true;
						fadeInPlayer ();
					}
				}

				while (endOfLastPlatform > (player.transform.position.z + GameManagerSetting.platformsSize)
					|| listPlatform.FindAll (o => o.activeInHierarchy == true).Count > GameManagerSetting.platformsNumber) {
					yield return delay; 
				}
			}
		}

		/**
		 * @return 0: first platforms spawned, 1: note platform spawned, -1: rendering finished
		 */
		private int CoroutSpawnCubeNomalMode(out Transform t)
		{
			// spawn the first platforms
			if (spawnCount < 3) {
				// Opening platforms are 2 units long, or 3 during an endless lap. When the first
				// note is at time 0, the platform that brings the count to 3 carries the first
				// perfect point and starts the music trigger and tutorial; any other opening
				// platform loses its perfect point.
				t = SpawnPlatform(endlessLap > 0 ? 3 : 2, 0);
				platformNoteMapping[spawnCount].distanceChannel = positionCube;
				setPlatformPositionByTwistMode(t, platformNoteMapping[spawnCount]);

				if (spawnCount == 3 && mainTrack.notes [0].time == 0) {
					StartCoroutine (playFirstBackgroundNotes (endOfLastPlatform));
					createComboHolder (t);

					StartCoroutine (checkToShowTutorial ());
				} else {
					Transform perfectPoint = t.GetComponent<AnimationCube>().perfectPoint;
					if (perfectPoint != null) {
						UnityEngine.Object.Destroy (perfectPoint.gameObject);
					}
				}
			} else if (spawnCount == 3 && mainTrack.notes [0].time > 0) {
				// first note start time larger than 0.
				Log ("first note start time > 0: " + mainTrack.notes [0].time);
				// A first note after time 0 gets a lead platform covering that time (0.8 s gives 4
				// units), and music is timed from where that lead begins.
				float distanceAtTimeZero = endOfLastPlatform;
				t = SpawnPlatform (timeToDistance (mainTrack.notes [0].time), 0);
				platformNoteMapping [spawnCount].distanceChannel = positionCube;
				setPlatformPositionByTwistMode (t, platformNoteMapping [spawnCount]);

				Log ("distanceAtTimeZero = " + distanceAtTimeZero);
				StartCoroutine (playFirstBackgroundNotes (distanceAtTimeZero));
				createComboHolder (t);

				StartCoroutine (checkToShowTutorial ());
			} else {
				renderedNoteIndex += 1;
				int noteIndex = renderedNoteIndex;

				// A short-gap note with nothing pending takes a random step and remembers it, and
				// later short-gap notes repeat it. The first normal note after the run repeats it
				// and reverses it; the next repeats the reversed step and clears it. Other notes
				// step randomly.
				bool checkNote = EMPlatformIndexes.IndexOf (noteIndex) >= 0;
				if (checkNote && nextDirection == 0) {
					int direction = getRandomDirection ();
					positionCube += direction;
					nextDirection = direction;
				} else if(checkNote) {
					positionCube += nextDirection;
					clearNextDirection = false;
				} else if(nextDirection != 0) {
					positionCube += nextDirection;
					nextDirection = clearNextDirection ? 0 : -nextDirection;
					clearNextDirection = true;
				} else {
					int direction = getRandomDirection ();
					positionCube += direction;
					nextDirection = 0;
				}
				
				SongModel.Note note = mainTrack.notes[noteIndex];
				float distance;
				// The last note's platform covers the rest of the song, at least 1 s, plus 10
				// units; 3 s left gives 25.
				bool isEndOfSong = noteIndex + 1 >= mainTrack.notes.Count;
				if (isEndOfSong) {
					float endSongTime = Mathf.Max (1, song.duration - mainTrack.notes [mainTrack.notes.Count - 1].time);
					distance = timeToDistance(endSongTime) + 10;
				} else {
					float durationToNextPlatform = mainTrack.notes [noteIndex + 1].time - note.time;
					distance = timeToDistance (durationToNextPlatform);
				}
				
				t = this.SpawnPlatform (distance, noteIndex + 1);
				// When this platform would start within 0.8 of the end of the platform two back on
				// the same channel, the step is reversed; 1 to 2 beside an old 2 becomes 0.
				Transform previousPlatform = this.transform.Find ((spawnCount - 2).ToString());
				if (previousPlatform != null) {
					if ((previousPlatform.position.z + previousPlatform.GetChild (0).localScale.z / 2 + 0.8f) 
						> (t.position.z - t.GetChild (0).localScale.z / 2) 
						&& positionCube == platformNoteMapping [spawnCount - 2].distanceChannel) {
						positionCube += -2 * (positionCube - lastDistanceChannel);
					} 
				}
				PlatformData platformNote = platformNoteMapping[spawnCount];
				platformNote.distanceChannel = positionCube;
				platformNote.direction = positionCube - lastDistanceChannel;
				lastDistanceChannel = positionCube; 
				setPlatformPositionByTwistMode(t, platformNote);

				// The last platform gets the completion point instead of a perfect marker.
				if (isEndOfSong) {
					Transform combo = t.Find ("ComboHolder");
					if (combo != null) {
						Destroy (combo.gameObject);
					}
					createCompletionPoint (t);
				} else {
					createComboHolder (t);
				}

				// Checkpoint items appear only on the song itself, not on endless laps; on
				// platforms over 4 units they sit 2 units in from the near end.
				if (itemManager != null & endlessLap == 0 && isCheckPoint (noteIndex)) {
					float zAxisAddictionPosition = 0;
					if (t.GetChild (0).localScale.z > 4) {
						zAxisAddictionPosition = -t.GetChild (0).localScale.z /2 + 2;
					}
					itemManager.addNewItemCheckPoint(t.gameObject, noteIndex, zAxisAddictionPosition);
				}

				t.GetComponent<AnimationCube>().DoPosition();

				// At the song's end the spawner stops when endless is off. Otherwise it restarts
				// notes from -1 with spawnCount 0 and raises the lap and its multiplier; lap 1
				// plays at 1.2.
				if (renderedNoteIndex >= mainTrack.notes.Count - 1) {
					GameManager.Log("No more platforms to render");
					if (!enableEndlessMode) {
						return -1;
					}
					renderedNoteIndex = -1;
					spawnCount = 0;
					lastIndexHasDiamond = 0;
					endlessLap++;
					currentSpeedPercent = 1 + (endlessLap) * INCREASED_SPEED_STEP;
				} 
				return 1;
			}

			t.GetComponent<AnimationCube> ().DoPosition ();
			return 0;
		}

		/// <summary>
		/// Attaches the shared completion point 2 units before the platform's far end, at cube
		/// height. With endless on it shows the lap title and a speed gain of (lap + 1) times 20
		/// percent, which is 20 for lap 0. Otherwise it shows the finish text and flag.
		/// </summary>
		private void createCompletionPoint(Transform platform) {
			completionPoint.SetActive (false);
			completionPoint.transform.SetParent (platform);
			platform.GetComponent<AnimationCube>().completionPoint = completionPoint;

			Transform cube0 = platform.GetChild(0);
			completionPoint.transform.localPosition = new Vector3(0, cube0.localPosition.y, cube0.localScale.z / 2 - 2);
			completionPoint.transform.rotation = new Quaternion (0, 0, 0, 0);

			if (enableEndlessMode) {
				float percentFaster = (endlessLap + 1) * INCREASED_SPEED_STEP * 100;
				completionPoint.GetComponent<EndlessCheckPoint> ().setLevel (endlessLap);
				string content = "Speed +" + percentFaster + "%";
				int endlessTitleIndex = endlessLap;
				if (endlessTitleIndex >= endlessTitles.Count - 1) {
					endlessTitleIndex = endlessTitles.Count - 1;
				}
				completionPoint.GetComponent<EndlessCheckPoint> ().setText (endlessTitles [endlessTitleIndex], content);
				completionPoint.GetComponent<EndlessCheckPoint> ().flag.SetActive (false);
			} else {
				completionPoint.GetComponent<EndlessCheckPoint> ().setText ("FINISH", string.Empty);
				completionPoint.GetComponent<EndlessCheckPoint> ().flag.SetActive (true);
			}
		}

		/// <summary>
		/// For the tutorial song, when the tutorial has not run, it creates three overlays as the
		/// ball passes 3.5 s of travel before each of the first three perfect points. Only the
		/// first fades in here, and the last shows cheering text. It exits if the first position is
		/// below 0.
		/// </summary>
		private IEnumerator checkToShowTutorial() {
			if (!TutorialController.launchedTutorial() && "Emotional EDM".Equals(songData.songId)) {
				float[] pos = new float[] { comboPositionMapping [0] - GameManager.gameSpeed * 3.5f, 0, 0 };
				if (pos [0] < 0) {
					yield break;
				}
				int loadingIndex = 0;

				tutorialObjects = new GameObject[3];
				while (true) {
					if (player.transform.position.z >= pos [loadingIndex]) {
						GameManager.Log ("show tutorial " + loadingIndex);
						GameObject tutObject = GameObject.Instantiate (Resources.Load ("Tutorial") as GameObject, canvasManager.transform, false);
						tutObject.SetActive (true);
						tutObject.GetComponent<TutorialController> ().initialize ();
						if (loadingIndex == 0) {
							tutObject.GetComponent<TutorialController> ().fadeIn ();
							RubyAnalytics.logFirebaseEvent(new FirebaseEventBuilder("tutorial_start"));
						}
						tutorialObjects [loadingIndex] = tutObject;
						loadingIndex++;
						if (loadingIndex == pos.Length) {
							tutObject.GetComponent<TutorialController> ().showCheeringText ();
							break;
						}
						pos [loadingIndex] = comboPositionMapping [loadingIndex] - GameManager.gameSpeed * 3.5f;
					}
					yield return null;
				}
			}
		}

		private int getRandomDirection() {
			// Returns -1 or +1 with equal odds, since the int Range excludes 2.
			return UnityEngine.Random.Range (0, 2) == 0 ? -1 : 1;
		}
		
		private void createComboHolder(Transform t) {
			// In the normal spawner, the note after the last rendered one is the note this
			// platform was spawned for.
			int nextPlatformNoteIndex = renderedNoteIndex + 1;
			createComboHolder (t, nextPlatformNoteIndex);
		}

		/// <summary>
		/// Records the note's perfect z as half a jump distance before endOfLastPlatform, then
		/// reuses or creates the platform's ComboHolder. The holder sits on the cube's top at the
		/// same offset from its far end, less the tail, and starts hidden.
		/// </summary>
		private void createComboHolder(Transform t, int noteIndex) {
			if (comboPositionMapping.ContainsKey (noteIndex)) {
				comboPositionMapping [noteIndex] = endOfLastPlatform - distanceOverAnimation / 2;
			} else {
				comboPositionMapping.Add (noteIndex, endOfLastPlatform - distanceOverAnimation / 2);
			}
			
			Transform combobox = t.Find ("ComboHolder");
			if (combobox == null) {
				combobox = Instantiate (comboHolderPrefab, t, false).transform;
				combobox.name = "ComboHolder";
				t.GetComponent<AnimationCube> ().perfectPoint = combobox;
			}
			combobox.GetComponent<PerfectPoint> ().setInitState ();

			Vector3 ltPosition = new Vector3(0, t.GetChild(0).localPosition.y + platformHeight / 2 + 0.01f, t.GetChild(0).localScale.z/2 - distanceOverAnimation/2 - currentTailLength);
			combobox.localPosition = ltPosition;
			
			combobox.gameObject.SetActive(false);
		}

		private bool needAddItemDiamond(int spawnCount) {
			// Only a passing roll moves the spacing start to this id.
			if (spawnCount >= lastIndexHasDiamond + MIN_DISTANCE_HAS_DIAMOND) {
				float random = UnityEngine.Random.Range(0F, 99F);
				if (random <= RATIO_DIAMOND) {				
					lastIndexHasDiamond = spawnCount;
					return true;
				}
			}
			return false;
		}

		/**
		*	@return 1: note platform spawned, 0: first platforms spawned
		*/
		private int CoroutSpawnCubeEndlessMode(out Transform t)
		{
			// The three opening endless platforms are a fixed length on channel 0 and named 2 to 4
			// after a reset to 1.
			if (spawnCount < 4) {
				positionCube = 0;
				t = SpawnPlatform (platformDistanceEndlesMode, 0);
				setPlatformPositionByTwistMode(t, platformNoteMapping[spawnCount]);
			} else {
				renderedNoteIndex += 1;
				int noteIndex = renderedNoteIndex;

				// The next song is parsed 10 notes before this one ends; the switch waits until
				// nextTrack is set.
				if (noteIndex == endLessGenTrack.notes.Count - 10) {
					genNewEndlessSong();
				}
				float duration;
				// At the generated song's end it waits for the next parse and continues on that
				// track after a 0.5 s gap, shrinking the extra gap.
				bool isEndOfSong = noteIndex + 1 >= endLessGenTrack.notes.Count;
				if (isEndOfSong) {
					duration = 0.5f;
					renderedNoteIndex = -1;
					endlessSongThread.Join();
					this.endLessGenTrack = nextTrack;
					endLessModeDistanceExtend -= endLessModeDistanceExtendChange;
					endLessModeDistanceExtend = Math.Max(0, endLessModeDistanceExtend);
				} else {
					duration = endLessGenTrack.notes [noteIndex + 1].time - endLessGenTrack.notes [noteIndex].time;
				}
				// Gap time times 5 plus the extra gap; 0.4 s with extend 1 gives 3 units.
				float distance = getDistanceEndllessMode (duration);

				if (UnityEngine.Random.Range (0, 2) == 0) {
					positionCube -= 1;
				} else {
					positionCube += 1;
				}

				t = this.SpawnPlatform(distance, noteIndex);
				Transform previousPlatform = this.transform.Find ((spawnCount - 2).ToString());
				if (previousPlatform != null) {
					// Same reversal check as the normal spawner, with a 0.2 margin instead of 0.8.
					if ((previousPlatform.position.z + previousPlatform.GetChild (0).localScale.z / 2 + INCREASED_SPEED_STEP) 
						> (t.position.z - t.GetChild (0).localScale.z / 2) && positionCube == platformNoteMapping [spawnCount - 2].distanceChannel) {
						positionCube += -2 * (positionCube - lastDistanceChannel);
					}
				}
				PlatformData platformNote = platformNoteMapping[spawnCount];
				platformNote.distanceChannel = positionCube;
				platformNote.direction = positionCube - lastDistanceChannel;
				lastDistanceChannel = positionCube; 
				setPlatformPositionByTwistMode(t, platformNote);

				createComboHolder(t);
				t.GetComponent<AnimationCube> ().DoPosition ();
				return 1;
			}

			t.GetComponent<AnimationCube> ().DoPosition ();
			return 0;
		}

		/// <summary>
		/// Waits for the ball to near distanceToStart. Music starts musicLatency seconds of travel
		/// early (0.4 s at speed 5 is 2 units): it seeks to 0, applies the lap's multiplier and
		/// plays encrypted songs. With autoplay on, autoplay starts 0.5 units early too, and the
		/// coroutine ends only once both have started.
		/// </summary>
		private IEnumerator playFirstBackgroundNotes(float distanceToStart) {
			Log("playFirstBgNotes: distance = " + distanceToStart);
			bool autoplayStarted = false;
			bool backgroundNoteStarted = false;
			while (true) {
				if (GameSystem.instance.isAutoplay && !autoplayStarted) {
					if (player.transform.position.z >= distanceToStart - 0.5f) {
						autoplayStarted = true;
						StartCoroutine(startAutoplay());
						if (backgroundNoteStarted) {
							yield break;
						}
						yield return null;
						continue;
					}
				}
				if (!backgroundNoteStarted && player.transform.position.z > distanceToStart - musicLatency * gameSpeed) {
					Log("playMp3 song: offsetTime = " + songData.offsetTime);
					playBackgroundNote(0, mainTrack.notes[ 0 ].time);
					SoundManager.instance.seekTo(0);

					SoundManager.instance.setMusicSpeed(currentSpeedPercent);
					SoundManager.instance.resetVelocity ();
					if (songData.isEncrypted) {
						SoundManager.instance.playMp3();
					}

					backgroundNoteStarted = true;
					if (!GameSystem.instance.isAutoplay || autoplayStarted) {
						yield break;
					}
					yield return null;
				} else {
					yield return null;
				}
			}
		}

		/// <summary>
		/// Taps once for each note whose time, at the lap's speed, has passed since autoplay began.
		/// </summary>
		private IEnumerator startAutoplay() {
			// Elapsed time is scaled by gameSpeed / 5, so faster laps reach note times sooner:
			// after 2 s at speed 6, a note at 2.4 s is due. At most one tap happens per frame.
			float startTime = Time.time;
			player.freePlay = true;
			int noteIndex = 0;
			while (true) {
				if ((Time.time - startTime) * gameSpeed / DEFAULT_GAME_SPEED >= mainTrack.notes[noteIndex].time) {
					noteIndex++;
					player.MoveLeft();
				}
				if (noteIndex >= mainTrack.notes.Count) {
					yield break;
				}
				yield return null;
			}
		}

		private void fadeInPlayer() {
			player.fadeIn();
			canvasManager.startFadeInMenu();
		}
			
		private bool isCheckPoint(int noteIndex) {
			// Only normal mode has checkpoints; challenge and endless return false.
			if (gameMode != MODE_NOMAL) {
				return false;
			}
			for (int i = 0; i < mainTrack.checkPoints.Count; i++) {
				if (mainTrack.checkPoints [i] == noteIndex) {
					return true;
				}
			}
			return false;
		}

		private float timeToDistance(float time) {
			// Uses the default speed, so layout is 5 units per second regardless of endless
			// speed-ups.
			return time * DEFAULT_GAME_SPEED;
		}

		private float getDistanceEndllessMode(float time) {
			return time * 5 + endLessModeDistanceExtend;
		}

		private void OnEnable()
		{
			// Paired with OnDisable, so a disabled manager receives no back presses or events.
			BackPressHandler.addListener (this);
			EventRegister.StartEventListener<GameEvent> (this);
			EventRegister.StartEventListener<CollectingItemEvent> (this);

		}
		private void OnDisable()
		{
			BackPressHandler.removeListener (this);
			EventRegister.StopEventListener<GameEvent> (this);
			EventRegister.StopEventListener<CollectingItemEvent> (this);
		}

		public bool onBackPress() {
			// Returns false for every back press.
			return false;
		}

		/// <summary>
		/// Records the checkpoint note and score, counts the star, plays its sound and shows it. At
		/// the third star with endless off it locks touch and fades the music; otherwise it sets
		/// the twist flag. Logs a per-star event.
		/// </summary>
		internal void onGetCheckPointItem(int noteIndex) {
			checkpointNoteIndex = noteIndex;
			checkpoint++;
			Log ("get checkpoint: " + checkpoint);
			checkpointScore = canvasManager.getPoint ();
			SoundManager.instance.playClip (audioOnCollectCheckPoint);
			canvasManager.createCheckPointSeed (checkpoint);
			if (checkpoint == 3 && !enableEndlessMode) {
				player.lockTouch ();
				SoundManager.instance.fadeOutMusic (1);
			} else {
				switchingTwistMode = true;
			}

			string eventName = "song_star" + checkpoint + "_" + songData.songId;
			RubyAnalytics.logFirebaseEvent (new FirebaseEventBuilder (eventName));
		}

		/// <summary>
		/// Dispatches by name. Complete and over both end the game, with complete playing a sound
		/// first, and both log a song result outside endless. Continue and restart go to their
		/// handlers, and other names are ignored.
		/// </summary>
		public void OnEvent (GameEvent newEvent)
		{
			if (newEvent.EventName.Equals ("GameComplete")) {
				SoundManager.instance.playClip (audioOnCompleteGame);
				OnGameEnd ();
				if (gameMode != MODE_ENDLESS) {
					FirebaseEventBuilder eventBuilder = new FirebaseEventBuilder ("song_end")
						.addStringValue ("song_id", songData.songId)
						.addStringValue ("song_name", songData.title)
						.addLongValue("song_star", checkpoint)
						.addStringValue("song_type", SongHelper.currentUnlockedType);
					RubyAnalytics.logFirebaseEvent (eventBuilder);
				}
			} else if (newEvent.EventName.Equals ("GameOver")) {
				OnGameEnd ();
				if (gameMode != MODE_ENDLESS) {
					FirebaseEventBuilder eventBuilder = new FirebaseEventBuilder ("song_fail")
						.addStringValue ("song_id", songData.songId)
						.addStringValue ("song_name", songData.title)
						.addStringValue("song_type", SongHelper.currentUnlockedType)
						.addDoubleValue("song_time", SoundManager.instance.currentMp3Time())
						.addLongValue("song_star", checkpoint)
						.addLongValue("song_lap", endlessLap);
					RubyAnalytics.logFirebaseEvent (eventBuilder);
				}
			} else if (newEvent.EventName.Equals ("GameContinue")) {
				onContinueNormalMode ();
			} else if (newEvent.EventName.Equals ("GameRestart")) {
				onRestart ();
			}
		}

		public int getCheckpoint() {
			return checkpoint;
		}

		internal void onGetItemDimond()
		{
			SoundManager.instance.playClip (audioOnCollectDiamond);
			canvasManager.createDiamondSeed ();
			numCollectedDiamonds++;
		}

		#region getters and setters

		public List<GameObject> getListPlatform ()
		{
			return this.listPlatform;
		}

		#endregion getters and setters

		internal float timeToNextPlatform() {
			// Seconds until the ball reaches the near end of the next platform at the current
			// speed; 3 units at speed 5 is 0.6. Returns 0 if that platform is missing.
			Transform platform = this.transform.Find ((platformRollingOn + 1).ToString());
			if (platform != null) {
				float distanceToNextPlatform = platform.position.z - platform.GetChild (0).localScale.z / 2
				                               - player.transform.position.z;
				return distanceToNextPlatform / gameSpeed;
			}
			return 0;
		}


		public void OnEvent (CollectingItemEvent newEvent)
		{
			// Item type 2 takes the completion-point path. With endless on it hides the item after
			// 1 s, fades the music, applies the lap speed, caches the score on lap 1 and marks the
			// point collected. With endless off it raises GameComplete.
			if (newEvent.itemType == 2) {
				if (enableEndlessMode) {
					DOVirtual.DelayedCall (1, () => {
						newEvent.gameObject.SetActive(false);
					});
					SoundManager.instance.fadeOutMusic(1);
					updateGameSpeed();
					if (endlessLap == 1) {
						canvasManager.cacheEndlessScore ();
					}
					canvasManager.setSeedColor (Color.yellow);
					isCompletionPointCollected = true;
				} else {
					EventManager.TriggerEvent (new GameEvent ("GameComplete"));
				}
			}
		}

		private void updateGameSpeed() {
			// For example, lap 2's multiplier of 1.4 gives speed 7.
			gameSpeed = DEFAULT_GAME_SPEED * currentSpeedPercent;
			player.updateJumpingSpeed (currentSpeedPercent);
		}

		/// <summary>
		/// Handles a fall during endless laps by rebuilding the course at lap 1 speed (1.2, so
		/// speed 6). It restores the cached endless score, destroys both pools, stops coroutines
		/// and resets the player and channels. It then renders from the start platform with
		/// spawnCount 0, so three opening platforms come before notes.
		/// </summary>
		public void continueEndlessMode ()
		{
			GameSystem.currentScene = "Ingame";
			endlessModeContinueCount += 1;
			lastIndexHasDiamond = 0;

			player.freePlay = true;
			canvasManager.hideScore();
			canvasManager.setCachedEndlessScore ();
			fadeInPlayer();

			initGame (false);
			renderedNoteIndex = -1;
			spawnCount = 0;
			endlessLap = 1;
			currentSpeedPercent = 1 + (endlessLap) * INCREASED_SPEED_STEP;
			
			updateGameSpeed ();

			player.isStarted = false;



			foreach (GameObject obj in listPlatform) {
				Destroy (obj);
			}
			foreach (GameObject obj in listRapidPlatform) {
				Destroy (obj);
			}
			StopAllCoroutines ();
			listPlatform.Clear ();
			listRapidPlatform.Clear ();
			platformNoteMapping.Clear();
			player.transformParent.position = player.parentOriginalPos;
			player.transformParent.eulerAngles = new Vector3(0, 0, 0);
			player.setStartPosition();
			positionCube = 0;
			lastDistanceChannel = 0;

			firstPlatform.gameObject.SetActive(true);

			endOfLastPlatform = firstPlatform.position.z + firstPlatform.GetChild(0).localScale.z / 2;
			startRenderPlatforms ();

			canvasManager.gettingReady();
			DiamondUIDirector.updateAllObjects ();
		}
	}
}
