namespace LanreTec
{
	/// <summary>
	/// A named game event: "GameComplete", "GameOver", "GameContinue", "GameRestart",
	/// "PlayerStartRunning".
	/// </summary>
	public struct GameEvent
	{
		public string EventName;

		public GameEvent(string eventName)
		{
			EventName = eventName;
		}
	}
}
