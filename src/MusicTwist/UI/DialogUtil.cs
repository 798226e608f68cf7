using UnityEngine;

namespace MusicTwist.UI
{
	/// <summary>
	/// Opens a Dialog (Resources prefab "Dialog") with a title, a message and one to three buttons.
	/// </summary>
	public static class DialogUtil
	{
		public static Dialog showDialogConfirm(string title, string message, string okText)
		{
			return show(title, message, okText);
		}

		public static Dialog showDialog2Buttons(string title, string message, string button1, string button2)
		{
			return show(title, message, button1, button2);
		}

		public static Dialog showDialog3Buttons(string title, string message, string button1, string button2, string button3)
		{
			return show(title, message, button1, button2, button3);
		}

		static Dialog show(string title, string message, params string[] buttons)
		{
			GameObject dialog = Object.Instantiate(Resources.Load("Dialog") as GameObject);
			return dialog.GetComponent<Dialog>().setData(title, message, buttons);
		}
	}
}
