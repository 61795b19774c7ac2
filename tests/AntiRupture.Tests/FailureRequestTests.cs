/*
 * Checks how FailureRequest turns an HTTP status code into an alert identifier, title and message.
 * The session language is set to English so the texts are fixed. No server or device is needed, so
 * the class does not derive from AppTest.
 */
using System.Net;
using System.Net.Http;
using Xunit;

namespace AntiRupture.Tests
{
    public class FailureRequestTests
    {
        /// <summary>
        /// 408 and 503 share the TIMEOUT alert, 999 maps to NO_NETWORK, and 500 falls to
        /// DEFAULT_ERROR while keeping TIMEOUT's message.
        /// </summary>
        [Theory]
        [InlineData(400, "INVALID_REQUEST", "Error", "The request is invalid. Please try again.")]
        [InlineData(401, "INVALID_CREDENTIALS", "Login", "Invalid username or password.")]
        [InlineData(404, "NOT_FOUND", "Error", "The requested information was not found.")]
        [InlineData(408, "TIMEOUT", "Attention", "The service is unavailable at the moment. Please try again later.")]
        [InlineData(503, "TIMEOUT", "Attention", "The service is unavailable at the moment. Please try again later.")]
        [InlineData(999, "NO_NETWORK", "Attention", "No internet connection. Check your network and try again.")]
        [InlineData(500, "DEFAULT_ERROR", "Error", "The service is unavailable at the moment. Please try again later.")]
        public void StatusCodesMapToTheirAlert(int status, string identifier, string title, string message)
        {
            // Set before the response is handled, since the expected texts are the English ones.
            Session.GetInstance().LanguageIsoCode = "en";
            var failure = new FailureRequest();
            failure.SetResponse(new HttpResponseMessage((HttpStatusCode)status));
            Assert.Equal(identifier, failure.AlertIdentifier);
            Assert.Equal(title, failure.Title);
            Assert.Equal(message, failure.Message);
        }
    }
}
