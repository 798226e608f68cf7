using System;
using UnityEngine;

namespace MusicTwist.Parse {
    /// <summary>
    /// Delegate for handling success Responses passing string responce
    /// </summary>
    /// <param name="responseSuccess">Success Responce message.</param>
    public delegate void OnSuccess(string responseSuccess);

    /// <summary>
    /// Delegate for handling error responess passing string reason and responce error
    /// </summary>
    /// <param name="reason">The error reason.</param>
    /// <param name="responseError">The error response.</param>
    public delegate void OnError(string reason, string responseError);

    /// <summary>
    /// Response for download task.
    /// </summary>
    public class Response {
        /// <summary>
        /// Public field, so callers can also set or overwrite the handler directly without the
        /// chaining setters.
        /// </summary>
        public OnSuccess onSuccess;
        public OnError onError;

        public Response() { }
        /// <summary>
        /// Assigns the On Success delegate.
        /// </summary>
        /// <returns>The success.</returns>
        /// <param name="onSuccess">On success.</param>
        public Response OnSuccess(OnSuccess onSuccess) {
            // Assignment replaces any handler set earlier rather than adding to it, so only the
            // last one passed is kept. Passing null clears it.
            this.onSuccess = onSuccess;
            // Returning this lets OnSuccess and OnError be chained in either order on the same
            // instance.
            return this;
        }
        /// <summary>
        /// Assigns the On Error.
        /// </summary>
        /// <returns>The error.</returns>
        /// <param name="onError">On error.</param>
        public Response OnError(OnError onError) {
            this.onError = onError;
            return this;
        }
    }

}
