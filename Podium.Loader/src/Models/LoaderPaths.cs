/*
 * Carries two path strings, one for the settings and one for the state.
 */
namespace Podium.Loader.Models
{
    internal sealed class LoaderPaths
    {
        public string SettingsPath { get; set; }

        public string StatePath { get; set; }
    }
}
