using UnityEngine;

namespace Evvezo.Utils
{
	/// <summary>
	/// One object of T that lives across scenes: the one in the scene, or a new one.
	/// </summary>
	public class SingletonMono<T> : MonoBehaviour where T : MonoBehaviour
	{
		static T _instance;

		public static T Instance {
			get {
				if (_instance == null) {
					_instance = FindObjectOfType<T>();
					if (_instance == null) {
						_instance = new GameObject(typeof(T).Name).AddComponent<T>();
					}
					DontDestroyOnLoad(_instance.gameObject);
				}
				return _instance;
			}
		}

		public static T instance {
			get { return Instance; }
		}
	}
}
