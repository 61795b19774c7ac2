using System;

namespace AntiRupture
{
    /// <summary>
    /// Regras da tela de login.
    /// </summary>
    public class LoginController
    {
        private string _languageIsoCode;

        public LoginController(string languageIsoCode)
        {
            _languageIsoCode = languageIsoCode;
        }

        /// <summary>
        /// Validates the login fields.
        /// </summary>
        /// <param name="username">Username.</param>
        /// <param name="password">Password.</param>
        /// <returns>String.Empty when both are filled, else the localized validation message.</returns>
        public string DoLoginValidation(string username, string password)
        {
            bool isUsernameEmpty = String.IsNullOrWhiteSpace(username);
            bool isPasswordEmpty = String.IsNullOrEmpty(password);

            if (isUsernameEmpty && isPasswordEmpty)
            {
                return LocalizableHelper.GetInstance().Get("login.message.empty.fields", _languageIsoCode);
            }

            if (isUsernameEmpty)
            {
                return LocalizableHelper.GetInstance().Get("login.message.empty.username", _languageIsoCode);
            }

            if (isPasswordEmpty)
            {
                return LocalizableHelper.GetInstance().Get("login.message.empty.password", _languageIsoCode);
            }

            return String.Empty;
        }
    }
}
