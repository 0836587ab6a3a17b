using System.Collections.Generic;
using System.Linq;

namespace MelroLor
{
    /// <summary>
    /// The speech recognition languages the add-in knows: code and English name.
    /// </summary>
    public class TranscriptionLanguageList
    {
        private readonly Dictionary<string, string> languages = new Dictionary<string, string>
        {
            { "en-US", "English" },
            { "ru-RU", "Russian" },
            { "de-DE", "German" },
            { "fr-FR", "French" },
            { "es-ES", "Spanish" },
            { "it-IT", "Italian" },
            { "pt-BR", "Portuguese" }
        };

        public string[] GetCodes()
        {
            return languages.Keys.ToArray();
        }

        /// <summary>
        /// "" for a code the list does not hold.
        /// </summary>
        public string FromCodeToEnName(string code)
        {
            return code != null && languages.TryGetValue(code, out string name) ? name : "";
        }

        /// <summary>
        /// "" for a name the list does not hold.
        /// </summary>
        public string FromEnNameToCode(string name)
        {
            return languages.FirstOrDefault(language => language.Value == name).Key ?? "";
        }
    }
}
