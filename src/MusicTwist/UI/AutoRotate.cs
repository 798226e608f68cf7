using UnityEngine;

namespace MusicTwist.UI
{
	/// <summary>
	/// Turns the object by rotateVector degrees per second.
	/// </summary>
	public class AutoRotate : MonoBehaviour
	{
		public Vector3 rotateVector;

		void Update()
		{
			transform.eulerAngles += rotateVector * Time.deltaTime;
		}
	}
}
