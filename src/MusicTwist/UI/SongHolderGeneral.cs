using UnityEngine;

namespace MusicTwist.UI
{
	/// <summary>
	/// Base of a songbook row: the song it shows and its Play action.
	/// </summary>
	public class SongHolderGeneral : MonoBehaviour
	{
		public SongData songData;

		public virtual void onClickButtonPlay()
		{
		}
	}
}
