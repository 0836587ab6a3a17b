using System;
using System.IO;
using System.Text.Json;

namespace MelroLor
{
    /// <summary>
    /// The signed-in session kept between starts of Outlook: server, user name and, when the user
    /// chose to stay logged in, the tokens.
    /// </summary>
    public class UserSettings
    {
        public string Server { get; set; } = "";
        public string UserName { get; set; } = "";
        public string AccessToken { get; set; } = "";
        public string RefreshToken { get; set; } = "";
        public DateTime TokenExpiration { get; set; } = DateTime.MinValue;
        public bool StayLogged { get; set; }

        /// <summary>
        /// The access token expires the given number of seconds from now.
        /// </summary>
        public void SetTokenExpirationDate(long expiresInSeconds)
        {
            TokenExpiration = DateTime.Now.AddSeconds(expiresInSeconds);
        }

        public void Save()
        {
            UserSettingsProvider.Save(this);
        }
    }

    /// <summary>
    /// Reads and writes the user's settings file in the user's application data folder.
    /// </summary>
    public static class UserSettingsProvider
    {
        private static string FilePath => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DalnoTix", "UserSettings.json");

        public static UserSettings GetSettings()
        {
            UserSettings settings = null;
            try
            {
                if (File.Exists(FilePath))
                {
                    settings = JsonSerializer.Deserialize<UserSettings>(File.ReadAllText(FilePath));
                }
            }
            catch (Exception e)
            {
                ThisAddIn.logger?.Error(e);
            }
            return settings ?? new UserSettings();
        }

        internal static void Save(UserSettings settings)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, JsonSerializer.Serialize(settings));
        }

        public static void Clear()
        {
            if (File.Exists(FilePath))
            {
                File.Delete(FilePath);
            }
        }
    }
}
