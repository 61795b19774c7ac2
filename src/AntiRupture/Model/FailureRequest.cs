/*
 * Turns a failed HTTP response into an alert identifier plus localization keys for the alert's
 * message and title. SetResponse picks these from the status code. The Message and Title
 * properties translate the keys on every read, using the session's language code. Callers check
 * AlertIdentifier to react to specific failures.
 */
using System;
using System.Net.Http;

namespace AntiRupture
{
    public class FailureRequest
    {
        private String message = String.Empty;
        private String alertIdentifier = String.Empty;

        /// <summary>
        /// Default title key; 400, 404 and unlisted codes keep it, while the other cases override
        /// it.
        /// </summary>
        private String messageTitle = "generic.message.error";

        public HttpResponseMessage response { get; set; }

        public FailureRequest() { }

        /// <summary>
        /// Sets the response.
        /// </summary>
        /// <param name="_response">Response.</param>
        public void SetResponse(HttpResponseMessage _response)
        {
            this.response = _response;

            // The response must be set and non-null. 408 and 503 share the timeout alert, and 999,
            // which is not an HTTP status, is given a no-network meaning here. Example: a 500
            // falls to the default and yields DEFAULT_ERROR with the service-unavailable message.
            switch ((Int32)this.response.StatusCode)
            {

                case 400:
                    alertIdentifier = "INVALID_REQUEST";
                    message = "generic.invalid.request";
                    break;
                case 401:
                    alertIdentifier = "INVALID_CREDENTIALS";
                    message = "login.message.invalid.login";
                    messageTitle = "login.login";
                    break;
                case 404:
                    alertIdentifier = "NOT_FOUND";
                    message = "generic.not.found";
                    break;

                case 408:
                case 503:
                    alertIdentifier = "TIMEOUT";
                    message = "login.message.service-unnavailable";
                    messageTitle = "generic.attention";
                    break;
                
                case 999:
                    alertIdentifier = "NO_NETWORK";
                    message = "generic.no.network";
                    messageTitle = "generic.attention";
                    break;
                
                default:
                    alertIdentifier = "DEFAULT_ERROR";
                    message = "login.message.service-unnavailable";
                    break;
            }
        }

        public String AlertIdentifier
        {
            get
            {
                return alertIdentifier;
            }
        }

        public String Message
        {
            get
            {
                return LocalizableHelper.GetInstance().Get(message, Session.GetInstance().LanguageIsoCode);
            }
        }

        public String Title
        {
            get
            {
                return LocalizableHelper.GetInstance().Get(messageTitle, Session.GetInstance().LanguageIsoCode);
            }
        }
            
        /// <summary>
        /// Sets the message.
        /// </summary>
        /// <param name="_message">Message.</param>
        public void SetMessage(String _message)
        {
            // Replaces the message key, which Message then translates like any other key.
            message = _message;
        }
    }
}
