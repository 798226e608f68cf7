using Facebook.Unity;
using Soomla.Levelup;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>
/// Class use to store in-development code. Should not be used in release codes.
/// </summary>
[Serializable]
public class Testing : MonoBehaviour
{
    public bool clearData;
    public bool signOut;

    // Use this for initialization
    IEnumerator Start()
    {
        // Deleting the whole persistent data folder also removes songs extracted there, so they
        // are copied out of streaming assets again on next load.
        if (clearData)
        {
            PlayerPrefs.DeleteAll();

            DirectoryInfo dir = new DirectoryInfo(Application.persistentDataPath);
            dir.Delete(true);
        }
        yield return new WaitForSeconds(0.2f);
        // The short wait lets the reset settle before signing out.
        if (signOut)
        {
            if (MusicTwist.User.isSignedIn())
            {
                MusicTwist.User.main.onSignOut();
            }
        }
    }
}
