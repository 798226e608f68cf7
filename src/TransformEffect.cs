/*
 * Static UI transition helpers that tween a set of transforms together over 0.3 s and return an
 * iTransform proxy. The caller attaches a callback through OnComplete after the call returns. Only
 * the last transform's tween fires it, which works because every tween in a call starts together
 * and has the same duration. With an empty array no tween carries the hook, and the callback never
 * runs.
 */
using DG.Tweening;
using UnityEngine;
using System;

public class TransformEffect
{
	public class iTransform{
		/// <summary>
		/// This is read only when the last tween finishes, so it may be set any time before then;
		/// if it is null, nothing is called.
		/// </summary>
		internal Action onComplete;
		public iTransform(){ }
		public void OnComplete(Action onComplete){
			this.onComplete = onComplete;
		}
	}
	public static iTransform zoomAndFadeIn(params Transform[] transforms)
	{
		float targetScale = 0.4f;
		float time = 0.3f;
		iTransform proxy = new iTransform ();
		for (int i = 0; i < transforms.Length; i++) {
			int index = i;
			// From() makes each transform start at alpha 0 and scale 0.4 and animate to its
			// current values. Each transform needs a CanvasGroup.
			transforms [i].GetComponent<CanvasGroup> ().DOFade(0, time).From ().SetEase (Ease.Linear);
			var tween = transforms [i].DOScale(targetScale, time).From ().SetEase (Ease.OutBack);
			if (index == transforms.Length - 1) {
				tween.onComplete = () => {
					if(proxy.onComplete != null){
						proxy.onComplete.Invoke();
					}
				};
			}
		}
		return proxy;
	}

	public static iTransform zoomAndFadeOut(params Transform[] transforms)
	{
		float targetScale = 0.4f;
		float time = 0.3f;
		iTransform proxy = new iTransform ();
		for (int i = 0; i < transforms.Length; i++) {
			int index = i;
			// Ends invisible at scale 0.4, the reverse of zoomAndFadeIn.
			transforms [i].GetComponent<CanvasGroup> ().DOFade(0, time).SetEase (Ease.Linear);
			var tween = transforms [i].DOScale(targetScale, time).SetEase (Ease.InBack);
			if (index == transforms.Length - 1) {
				tween.onComplete = () => {
					if(proxy.onComplete != null){
						proxy.onComplete.Invoke();
					}
				};
			}
		}
		return proxy;
	}

	public static iTransform slideDown(params Transform[] transforms)
	{
		float time = 0.3f;
		iTransform proxy = new iTransform ();
		for (int i = 0; i < transforms.Length; i++) {
			int index = i;
			Vector3 newLoc = transforms [index].localPosition;
			// Starts off screen above: a 400-unit-tall rect begins at local y 1100 + 200 = 1300,
			// then slides to y 0.
			newLoc.y = 1100f + 0.5f * transforms[index].GetComponent<RectTransform>().sizeDelta.y;
			transforms [index].localPosition = newLoc;
			var tween = transforms [index].DOLocalMoveY(0,time);
			if (index == transforms.Length - 1) {
				tween.onComplete = () => {
					if(proxy.onComplete != null){
						proxy.onComplete.Invoke();
					}
				};
			}
		}
		return proxy;
	}

	public static iTransform slideUp(params Transform[] transforms)
	{
		float time = 0.3f;
		iTransform proxy = new iTransform ();
		for (int i = 0; i < transforms.Length; i++) {
			int index = i;
			// Moves to the same off-screen height that slideDown starts from and leaves the
			// transform there.
			var tween = transforms [i].DOLocalMoveY(1100f + 0.5f * transforms[index].GetComponent<RectTransform>().sizeDelta.y, time).SetEase (Ease.InQuad);
			if (index == transforms.Length - 1) {
				tween.onComplete = () => {
					if(proxy.onComplete != null){
						proxy.onComplete.Invoke();
					}
				};
			}
		}
		return proxy;
	}

	public static iTransform slideDownForCanvasMatchedWidth(params Transform[] transforms)
	{
		float time = 0.3f;
		iTransform proxy = new iTransform ();
		for (int i = 0; i < transforms.Length; i++) {
			int index = i;
			Vector3 newLoc = transforms [index].localPosition;
			// The off-screen start scales with Device.matchedHeightHeight: for 1920 and a 400-tall
			// rect it is 960 + 100 + 200 = 1260.
			newLoc.y = Device.matchedHeightHeight / 2 + 100f + 0.5f * transforms[index].GetComponent<RectTransform>().sizeDelta.y;
			transforms [index].localPosition = newLoc;
			var tween = transforms [index].DOLocalMoveY(0,time);
			if (index == transforms.Length - 1) {
				tween.onComplete = () => {
					if(proxy.onComplete != null){
						proxy.onComplete.Invoke();
					}
				};
			}
		}
		return proxy;
	}

	public static iTransform slideUpForCanvasMatchedWidth(params Transform[] transforms)
	{
		float time = 0.3f;
		iTransform proxy = new iTransform ();
		for (int i = 0; i < transforms.Length; i++) {
			int index = i;
			var tween = transforms [i].DOLocalMoveY(Device.matchedHeightHeight / 2 + 100f + 0.5f * transforms[index].GetComponent<RectTransform>().sizeDelta.y, time).SetEase (Ease.InQuad);
			if (index == transforms.Length - 1) {
				tween.onComplete = () => {
					if(proxy.onComplete != null){
						proxy.onComplete.Invoke();
					}
				};
			}
		}
		return proxy;
	}
}
