using System.Runtime.InteropServices;
using UnityEngine;

namespace Google.Impl {
/// <summary>
/// MonoBehaviour used by Google Sign In to assist with debalancing between the
/// Maim Thread and the Render Thread.
/// </summary>
public class SignInHelperObject : MonoBehaviour {
    /// <summary>Singleton instance.</summary>
    private static SignInHelperObject instance;

    /// <summary> Uses a singleton for safety.</summary>
    internal static SignInHelperObject Instance {
      get {
        // Unity's == treats a destroyed helper as null, so a new one is built on the next access.
        if (instance == null) {
          // In play mode the helper lives on its own GameObject that is kept across scene loads.
          if (Application.isPlaying) {
            var obj = new GameObject("GoogleSignInHelperObject");
            DontDestroyOnLoad(obj);
            instance = obj.AddComponent<SignInHelperObject>();
          } else {
            instance = new SignInHelperObject();
          }
        }
        return instance;
      }
    }
}
}
