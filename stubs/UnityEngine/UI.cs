// Stand-in for Unity's UI (UnityEngine.UI) and click events (UnityEngine.EventSystems); not the engine.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
	/// <summary>Something drawn on a canvas, with a color.</summary>
	[RequireComponent(typeof(RectTransform))]
	public class Graphic : MonoBehaviour
	{
		[SerializeField]
		Color graphicColor = Color.white;

		public Color color {
			get { return graphicColor; }
			set { graphicColor = value; }
		}
	}

	public class Text : Graphic
	{
		[SerializeField]
		string value = "";

		public string text {
			get { return value; }
			set { this.value = value; }
		}
	}

	public class Image : Graphic
	{
		[SerializeField]
		Sprite imageSprite;

		public Sprite sprite {
			get { return imageSprite; }
			set { imageSprite = value; }
		}

		/// <summary>No art here: nothing to size to.</summary>
		public void SetNativeSize() { }
	}

	public struct SpriteState
	{
		public Sprite pressedSprite { get; set; }
	}

	public class Selectable : MonoBehaviour
	{
		[SerializeField]
		SpriteState sprites;

		public SpriteState spriteState {
			get { return sprites; }
			set { sprites = value; }
		}
	}

	public class Button : Selectable
	{
		/// <summary>The listeners a press calls; a copied button calls the copied objects' methods.</summary>
		public class ButtonClickedEvent
		{
			readonly List<Action> listeners = new List<Action>();

			public void AddListener(Action call) => listeners.Add(call);

			public void Invoke()
			{
				foreach (Action call in listeners.ToArray()) call();
			}

			internal ButtonClickedEvent copy(Dictionary<Object, Object> map)
			{
				ButtonClickedEvent e = new ButtonClickedEvent();
				foreach (Action call in listeners) {
					if (call.Target is Object o && map.TryGetValue(o, out Object target)) {
						e.listeners.Add((Action)Delegate.CreateDelegate(typeof(Action), target, call.Method));
					} else {
						e.listeners.Add(call);
					}
				}
				return e;
			}
		}

		[SerializeField]
		ButtonClickedEvent clicked = new ButtonClickedEvent();

		public ButtonClickedEvent onClick {
			get { return clicked; }
			set { clicked = value; }
		}
	}

	[RequireComponent(typeof(RectTransform))]
	public class HorizontalLayoutGroup : MonoBehaviour { }

	public static class LayoutRebuilder
	{
		/// <summary>Nothing is laid out on this machine's screen-less player.</summary>
		public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
	}
}

namespace UnityEngine
{
	/// <summary>Fades a UI subtree (alpha).</summary>
	public class CanvasGroup : Behaviour
	{
		[SerializeField]
		float groupAlpha = 1;

		public float alpha {
			get { return groupAlpha; }
			set { groupAlpha = Mathf.Clamp01(value); }
		}
	}
}

namespace UnityEngine.EventSystems
{
	public class PointerEventData { }

	public interface IPointerClickHandler
	{
		void OnPointerClick(PointerEventData eventData);
	}
}
