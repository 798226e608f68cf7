using UnityEngine;

namespace TapBattle
{
	/// <summary>
	/// Base of popup screens.
	/// </summary>
	public class Popup : MonoBehaviour
	{
	}
}
