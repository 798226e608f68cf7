using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MusicTwist.UI
{
	/// <summary>
	/// The home screen: a SongHolder (prefab "SongHolder") per song of the song list under list, the
	/// endless row, fade in and out, and the once-a-second tick of the holders' trial countdowns.
	/// </summary>
	public class Songbook : MonoBehaviour
	{
		const float FADE_TIME = 0.3f;

		public Transform list;
		public SongHolderEndless songHolderEndless;
		public bool isAnimating;

		readonly List<SongHolder> holders = new List<SongHolder>();
		CanvasGroup canvasGroup;

		void Start()
		{
			GameSystem.currentScene = "Songbook";
			canvasGroup = GetComponent<CanvasGroup>();
			GameObject prefab = Resources.Load("SongHolder") as GameObject;
			foreach (SongData songData in SongData.loadSongList()) {
				if (songData.isNewSong) {
					SongHelper.setUnplayedForNewSong(songData);
				}
				GameObject row = Instantiate(prefab, list);
				row.name = songData.title;
				SongHolder holder = row.GetComponent<SongHolder>();
				holder.setSongData(songData);
				holders.Add(holder);
			}
			TextShrinkDirector.updateAllObjects();
			songHolderEndless.setSongData(new SongData { songId = SongData.END_LESS, file = SongData.END_LESS, title = "Endless" });
			startAppearanceEffect();
			StartCoroutine(tickCountdown());
		}

		IEnumerator tickCountdown()
		{
			WaitForSeconds second = new WaitForSeconds(1);
			while (true) {
				foreach (SongHolder holder in holders) {
					holder.onCountdown();
				}
				yield return second;
			}
		}

		public void startAppearanceEffect(Action onDone = null)
		{
			StartCoroutine(fade(0, 1, delegate {
				isAnimating = false;
				if (onDone != null) {
					onDone();
				}
			}));
		}

		/// <summary>Fades out and stays locked (isAnimating) until it appears again.</summary>
		public void startDisappearanceEffect(Action onDone)
		{
			StartCoroutine(fade(1, 0, onDone));
		}

		/// <summary>Fades out, then destroys the songbook a little after the 0.7 s the endless row waits.</summary>
		public void disappearNDestroy()
		{
			StartCoroutine(fade(1, 0, delegate {
				StartCoroutine(destroyLater());
			}));
		}

		IEnumerator destroyLater()
		{
			yield return new WaitForSeconds(1);
			Destroy(gameObject);
		}

		IEnumerator fade(float from, float to, Action onDone)
		{
			isAnimating = true;
			for (float t = 0; t < FADE_TIME; t += Time.deltaTime) {
				canvasGroup.alpha = Mathf.Lerp(from, to, t / FADE_TIME);
				yield return null;
			}
			canvasGroup.alpha = to;
			if (onDone != null) {
				onDone();
			}
		}
	}
}
