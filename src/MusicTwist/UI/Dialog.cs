using System;
using UnityEngine;
using UnityEngine.UI;

namespace MusicTwist.UI
{
	/// <summary>
	/// A message dialog made by DialogUtil: a press on a button runs its action, then closes the dialog.
	/// </summary>
	public class Dialog : MonoBehaviour
	{
		public Text textTitle;
		public Text textMessage;
		public Button button1;
		public Button button2;
		public Button button3;

		readonly Action[] actions = new Action[3];
		Button[] buttons;

		void Awake()
		{
			buttons = new Button[] { button1, button2, button3 };
			for (int i = 0; i < buttons.Length; i++) {
				int index = i;
				buttons[i].onClick.AddListener(() => onButtonClick(index));
			}
		}

		void Start()
		{
			TransformEffect.zoomAndFadeIn(transform);
		}

		/// <summary>Shows the texts; a button is named after its label so it can be found by it.</summary>
		public Dialog setData(string title, string message, string[] labels)
		{
			textTitle.text = title;
			textMessage.text = message;
			for (int i = 0; i < buttons.Length; i++) {
				buttons[i].gameObject.SetActive(i < labels.Length);
				if (i < labels.Length) {
					buttons[i].gameObject.name = labels[i];
					buttons[i].GetComponentInChildren<Text>().text = labels[i];
				}
			}
			return this;
		}

		public Dialog setOnButton1Click(Action action)
		{
			actions[0] = action;
			return this;
		}

		public Dialog setOnButton2Click(Action action)
		{
			actions[1] = action;
			return this;
		}

		public Dialog setOnButton3Click(Action action)
		{
			actions[2] = action;
			return this;
		}

		void onButtonClick(int index)
		{
			SoundManager.playSoundOnClick();
			if (actions[index] != null) {
				actions[index]();
			}
			Destroy(gameObject);
		}
	}
}
