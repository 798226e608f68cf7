/*
 * Wraps a native Google Sign-In future handle, held by BaseObject and read through SelfPtr, so
 * managed code can poll it. Pending and Status query the native side on every read. Result, once
 * the native side hands back a non-zero user pointer, reads each profile string through its own
 * native getter into a new GoogleSignInUser. Dispose releases the native future and then runs the
 * base disposal.
 */
using System;
using System.Runtime.InteropServices;
namespace Google.Impl {
/// <summary>
/// Native implementation of FutureAPI for Google Sign In.
/// </summary>
internal class NativeFuture : BaseObject, FutureAPIImpl<GoogleSignInUser> {
    internal NativeFuture(IntPtr ptr) : base(ptr) {}

    /// <summary>
    /// Dispose of this object.
    /// </summary>
    public override void Dispose() {
      // The native future is released first, while SelfPtr still returns this object's handle, and
      // only then does BaseObject run its own disposal.
      GoogleSignInImpl.GoogleSignIn_DisposeFuture(SelfPtr());
      base.Dispose();
    }

    /// <summary>
    /// This method returns false once the future is completed.
    /// </summary>
    public bool Pending {
      get {
        return GoogleSignInImpl.GoogleSignIn_Pending(SelfPtr());
      }
    }

    /// <summary>
    /// In the completed state, this method returns a valid result.  It will
    /// return an invalid result before then.
    /// </summary>
    public GoogleSignInUser Result {
      get {
        IntPtr userPtr = GoogleSignInImpl.GoogleSignIn_Result(SelfPtr());
        // A zero pointer means the native side has no user to give, as before completion, so the
        // getter returns null rather than an empty user object.
        if (userPtr != IntPtr.Zero) {
          GoogleSignInUser user = new GoogleSignInUser();
          // HandleRef ties the native user pointer to the managed user, so that object stays
          // reachable during each native getter call below.
          var handleRef = new HandleRef(user, userPtr);
          user.DisplayName =
              OutParamsToString((out_string, out_size) =>
                                 GoogleSignInImpl.GoogleSignIn_GetDisplayName(
                                    handleRef, out_string, out_size));
          user.Email =
              OutParamsToString((out_string, out_size) =>
                                 GoogleSignInImpl.GoogleSignIn_GetEmail(
                                    handleRef, out_string, out_size));
          user.FamilyName =
              OutParamsToString((out_string, out_size) =>
                                 GoogleSignInImpl.GoogleSignIn_GetFamilyName(
                                    handleRef, out_string, out_size));
          user.GivenName =
              OutParamsToString((out_string, out_size) =>
                                 GoogleSignInImpl.GoogleSignIn_GetGivenName(
                                     handleRef, out_string, out_size));
          user.IdToken =
              OutParamsToString((out_string, out_size) =>
                                 GoogleSignInImpl.GoogleSignIn_GetIdToken(
                                     handleRef, out_string, out_size));
          user.AuthCode =
              OutParamsToString((out_string, out_size) =>
                                 GoogleSignInImpl.GoogleSignIn_GetServerAuthCode(
                                     handleRef, out_string, out_size));
          var imageUrl =
              OutParamsToString((out_string, out_size) =>
                                 GoogleSignInImpl.GoogleSignIn_GetImageUrl(
                                     handleRef, out_string, out_size));
          // An empty image URL is skipped because constructing a Uri from an empty string throws,
          // so ImageUrl is simply not assigned in that case.
          if (imageUrl.Length > 0) {
            user.ImageUrl = new Uri(imageUrl);
          }
          user.UserId =
              OutParamsToString((out_string, out_size) =>
                                 GoogleSignInImpl.GoogleSignIn_GetUserId(
                                     handleRef, out_string, out_size));
          return user;
        }
        return null;
      }
    }

    /// <summary>
    /// Gets the status code of the silent sign in method.
    /// </summary>
    public GoogleSignInStatusCode Status {
      get {
        // The native integer status is cast directly, so its numeric values must line up with the
        // GoogleSignInStatusCode members.
        return
            (GoogleSignInStatusCode)GoogleSignInImpl.GoogleSignIn_Status(SelfPtr());
      }
    }
}
}
