using Facebook.Unity;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace MusicTwist
{
	/// <summary>
	/// The start: lives across scenes, starts the services nothing else starts and opens the songbook.
	/// </summary>
	public class GameSystem : MonoBehaviour
	{
		public enum THEME { THEME_1, THEME_2 }

		public static GameSystem instance;
		public static int graphicLevel = 2;
		public static string currentScene;
		public static int currentThemeId;
		public static THEME currentTheme;

		public bool bgLine = true;
		public bool isAutoplay;

		/// <summary>
		/// Set by the remote config callback, which runs on another thread; applied in Update.
		/// </summary>
		static volatile bool remoteConfigFetched;

		void Awake()
		{
			instance = this;
			DontDestroyOnLoad(gameObject);

			RemoteConfig.getInstance().init(() => remoteConfigFetched = true);
			FB.Init();
			RubyAnalytics.init();
			ThemeHelper.initTheme();
			IAPManager.loadProductsFromLocal();
			IAPManager.init(null);
			AdsService.Instance.ironSource.Initialize();
			AdsService.Instance.ironSource.LoadInterstitial(true);
		}

		/// <summary>
		/// Opens the songbook once the start scene's services are awake.
		/// </summary>
		void Start()
		{
			SceneManager.LoadSceneAsync("TwistTheBall-PlatformJumper/Scene/Songbook");
		}

		void Update()
		{
			if (remoteConfigFetched) {
				remoteConfigFetched = false;
				ThemeHelper.switchTheme();
				AdsService.Instance.updateBanner();
			}
		}
	}
}
