using MusicTwist.UI;
using UnityEngine;

namespace MusicTwist
{
	/// <summary>
	/// Theme 1's star field: turns about the track at the background speed, which rises with the
	/// combo level; a new round starts it over.
	/// </summary>
	public class GalaxyBackGround2 : MonoBehaviour
	{
		public static GalaxyBackGround2 instance;

		void Awake()
		{
			instance = this;
		}

		void Update()
		{
			transform.eulerAngles += Vector3.forward * (GameManager.bgCubeSpeed * Time.deltaTime);
		}

		public void onRestart()
		{
			transform.eulerAngles = Vector3.zero;
		}
	}
}
