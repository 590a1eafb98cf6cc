using System.IO;
using Newtonsoft.Json;

namespace Podium.Shared.Config
{
    public interface IAppConfig
    {
        string PodiumUrl { get; }
    }

    /// <summary>
    /// The login form's remembered values, kept as JSON in config.json.
    /// </summary>
    public class AppConfig : IAppConfig
    {
        public string PodiumUrl { get; set; } = string.Empty;
        public string UserEmail { get; set; } = string.Empty;

        /// <summary>
        /// Legacy plain-text password; the login form moves it to the credential store and blanks it.
        /// </summary>
        public string UserPassword { get; set; } = string.Empty;
        public bool RememberMe { get; set; }

        /// <summary>
        /// A missing, empty or unreadable file gives the defaults.
        /// </summary>
        public static AppConfig LoadFromFile(string path)
        {
            if (!File.Exists(path))
                return new AppConfig();

            try
            {
                return JsonConvert.DeserializeObject<AppConfig>(File.ReadAllText(path)) ?? new AppConfig();
            }
            catch (JsonException)
            {
                return new AppConfig();
            }
        }

        public void SaveToFile(string path)
        {
            File.WriteAllText(path, JsonConvert.SerializeObject(this, Formatting.Indented));
        }
    }
}
