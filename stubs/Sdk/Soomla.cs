// Stand-in for the Soomla SDK (Soomla.Traceback): prints what it is given.
using UnityEngine;

namespace Soomla.Traceback
{
	public static class SoomlaTraceback
	{
		public static void Initialize(string appKey, string userId, bool debug)
		{
			Debug.Log("Soomla: Traceback initialize for user " + userId + " debug=" + debug);
		}
	}
}
