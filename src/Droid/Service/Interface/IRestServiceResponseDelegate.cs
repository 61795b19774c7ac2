/*
 * Callback contract for REST requests. Success gets the raw response text, and Failure gets the
 * failure details.
 */
namespace AntiRupture
{
    public abstract class IRestServiceResponseDelegate
    {
        /// <summary>
        /// The identifier lets one delegate tell apart replies to different requests.
        /// </summary>
        public abstract void Success(string response, string identifier);

        public abstract void Failure(FailureRequest failureRequest, string identifier);

        public abstract bool IsNetworkAvailable();

        /// <summary>
        /// View and Context are untyped, so the caller must cast them.
        /// </summary>
        public object View
        {
            get;
            set;
        }

        public object Context
        {
            get;
            set;
        }

    }
}
