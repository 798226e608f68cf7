using System;
using System.Collections.Generic;

namespace LanreTec
{
	/// <summary>
	/// Synchronous event bus: TriggerEvent calls every listener of the event's type at once, in
	/// subscription order, over a copy of the list so listeners may subscribe or leave meanwhile.
	/// </summary>
	public static class EventManager
	{
		static readonly Dictionary<Type, List<object>> listeners = new Dictionary<Type, List<object>>();

		public static void AddListener<T>(EventListener<T> listener)
		{
			List<object> list;
			if (!listeners.TryGetValue(typeof(T), out list)) {
				list = new List<object>();
				listeners[typeof(T)] = list;
			}
			if (!list.Contains(listener)) {
				list.Add(listener);
			}
		}

		public static void RemoveListener<T>(EventListener<T> listener)
		{
			List<object> list;
			if (listeners.TryGetValue(typeof(T), out list)) {
				list.Remove(listener);
			}
		}

		public static void TriggerEvent<T>(T e)
		{
			List<object> list;
			if (!listeners.TryGetValue(typeof(T), out list)) {
				return;
			}
			foreach (EventListener<T> listener in list.ToArray()) {
				listener.OnEvent(e);
			}
		}
	}
}
