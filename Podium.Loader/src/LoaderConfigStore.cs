/*
 * Persists loader settings and loader state as indented JSON in two files, whose locations come
 * from the injected paths object. A missing settings file is filled with defaults written to disk,
 * while a missing state file only yields a fresh object. Both loaders fall back to a new instance
 * when the JSON deserializes to null.
 */
using Newtonsoft.Json;
using Podium.Loader.Models;
using System.IO;

namespace Podium.Loader.Services
{
    internal sealed class LoaderConfigStore
    {
        private readonly LoaderPaths _paths;

        public LoaderConfigStore(LoaderPaths paths)
        {
            _paths = paths;
        }

        public LoaderSettings LoadSettings()
        {
            if (!File.Exists(_paths.SettingsPath))
            {
                var defaults = new LoaderSettings();
                // Writing the defaults here means the next load reads this file instead of
                // recreating it.
                SaveSettings(defaults);
                return defaults;
            }

            var json = File.ReadAllText(_paths.SettingsPath);
            return JsonConvert.DeserializeObject<LoaderSettings>(json) ?? new LoaderSettings();
        }

        public void SaveSettings(LoaderSettings settings)
        {
            var json = JsonConvert.SerializeObject(settings, Formatting.Indented);
            File.WriteAllText(_paths.SettingsPath, json);
        }

        public LoaderState LoadState()
        {
            // Unlike settings, a missing state file is not written here, so it appears only after
            // SaveState.
            if (!File.Exists(_paths.StatePath))
                return new LoaderState();

            var json = File.ReadAllText(_paths.StatePath);
            return JsonConvert.DeserializeObject<LoaderState>(json) ?? new LoaderState();
        }

        public void SaveState(LoaderState state)
        {
            var json = JsonConvert.SerializeObject(state, Formatting.Indented);
            File.WriteAllText(_paths.StatePath, json);
        }
    }
}
