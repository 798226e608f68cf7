namespace LanreTec
{
	/// <summary>
	/// A receiver of events of type T from the EventManager.
	/// </summary>
	public interface EventListener<T>
	{
		void OnEvent(T e);
	}
}
