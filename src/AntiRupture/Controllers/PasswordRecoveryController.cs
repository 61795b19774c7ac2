using System;
using System.Net.Http;
using System.Text;

namespace AntiRupture
{
    /// <summary>
    /// Regras da tela de recuperação de senha.
    /// </summary>
    public class PasswordRecoveryController
    {
        private const int TIMEOUT = 60;

        private string _languageIsoCode;

        public PasswordRecoveryController(string languageIsoCode)
        {
            _languageIsoCode = languageIsoCode;
        }

        /// <summary>
        /// Validates the password recovery field.
        /// </summary>
        /// <param name="username">Username.</param>
        /// <returns>String.Empty when the username is filled, else the localized validation message.</returns>
        public string DoPasswordRecoveryValidation(string username)
        {
            if (String.IsNullOrWhiteSpace(username))
            {
                return LocalizableHelper.GetInstance().Get("password_recovery.message.empty.username", _languageIsoCode);
            }

            return String.Empty;
        }

        /// <summary>
        /// Sends the password recovery request of the username to the server (synchronous).
        /// </summary>
        /// <param name="username">Username.</param>
        /// <returns>String.Empty when the server accepted the request, else the localized failure message.</returns>
        public string DoPasswordRecovery(string username)
        {
            try
            {
                var url = BINamingHelper.GetInstance().CurrentEnvironment.Server + "/realtime/v001/password_recovery";

                using (HttpClient client = new HttpClient())
                {
                    client.Timeout = TimeSpan.FromSeconds(TIMEOUT);

                    HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, url);
                    request.Content = new StringContent(username ?? String.Empty, Encoding.UTF8, "text/plain");

                    //Requisição síncrona: o retorno é usado em seguida pela tela.
                    using (HttpResponseMessage response = client.Send(request))
                    {
                        if (response.IsSuccessStatusCode)
                        {
                            return String.Empty;
                        }
                    }
                }
            }
            catch (Exception)
            {
                //Falha de rede ou tempo esgotado: retorna a mensagem de falha abaixo.
            }

            return LocalizableHelper.GetInstance().Get("password_recovery.message.failure", _languageIsoCode);
        }
    }
}
