using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

using Newtonsoft.Json;

namespace AntiRupture
{
    /// <summary>
    /// Textos localizados do app (inglês e português), lidos do recurso embutido Localizable.json.
    /// </summary>
    public class LocalizableHelper
    {
        private const string RESOURCE_NAME = "Localizable.json";
        private const string DEFAULT_LANGUAGE = "en";

        private static LocalizableHelper instance;

        private Dictionary<string, Dictionary<string, string>> _texts;

        private LocalizableHelper()
        {
            //Carregando os textos do arquivo embutido no app.
            using (Stream stream = typeof(LocalizableHelper).GetTypeInfo().Assembly.GetManifestResourceStream(RESOURCE_NAME))
            {
                using (StreamReader reader = new StreamReader(stream))
                {
                    _texts = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(reader.ReadToEnd());
                }
            }
        }

        public static LocalizableHelper GetInstance()
        {
            if (instance == null)
            {
                instance = new LocalizableHelper();
            }
            return instance;
        }

        /// <summary>
        /// Gets the text of the key in the language (English when the language is null or unknown).
        /// </summary>
        /// <param name="key">Key of the text.</param>
        /// <param name="languageIsoCode">Language ISO code (e.g. "pt", "en").</param>
        /// <returns>The localized text, or the key itself when it is unknown.</returns>
        public string Get(string key, string languageIsoCode)
        {
            string text;
            Dictionary<string, string> texts;

            if (_texts.TryGetValue(GetLanguage(languageIsoCode), out texts) && texts.TryGetValue(key, out text))
            {
                return text;
            }

            //Caso o texto não exista no idioma, usa o inglês.
            if (_texts.TryGetValue(DEFAULT_LANGUAGE, out texts) && texts.TryGetValue(key, out text))
            {
                return text;
            }

            return key;
        }

        /// <summary>
        /// Gets the language supported by the app for the ISO code: "pt" or "en" (default).
        /// </summary>
        /// <param name="languageIsoCode">Language ISO code (e.g. "pt", "pt-BR", "en_US").</param>
        public string GetLanguage(string languageIsoCode)
        {
            if (String.IsNullOrWhiteSpace(languageIsoCode))
            {
                return DEFAULT_LANGUAGE;
            }

            string language = languageIsoCode.Trim().Split('-', '_')[0].ToLowerInvariant();

            return language == "pt" ? "pt" : DEFAULT_LANGUAGE;
        }
    }
}
