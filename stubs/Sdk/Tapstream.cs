// Stand-in for the Tapstream SDK (Tapstream, Tapstream.Config): prints what it is given.
using UnityEngine;

public class Tapstream
{
	public class Config { }

	public static void Create(string accountName, string developerSecret, Config conf)
	{
		Debug.Log("Tapstream: create for account " + accountName);
	}
}
