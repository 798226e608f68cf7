namespace LanreTec
{
	/// <summary>
	/// Subscribes and unsubscribes listeners, usually from OnEnable and OnDisable.
	/// </summary>
	public static class EventRegister
	{
		public static void StartEventListener<T>(EventListener<T> listener)
		{
			EventManager.AddListener(listener);
		}

		public static void StopEventListener<T>(EventListener<T> listener)
		{
			EventManager.RemoveListener(listener);
		}
	}
}
