/*
 * Tests how LoaderConfigStore reads and writes its settings and state files. xUnit makes a new
 * instance for each test, so each test gets its own temporary folder holding both paths, and
 * Dispose deletes it.
 */
using Newtonsoft.Json;
using Podium.Loader.Models;
using Podium.Loader.Services;
using System;
using System.IO;
using Xunit;

namespace brabedex.Tests.Loader
{
    public sealed class LoaderConfigStoreTests : IDisposable
    {
        /// <summary>
        /// CreateTempSubdirectory makes a new, uniquely named folder whose name starts with the
        /// given prefix.
        /// </summary>
        private readonly string _dir = Directory.CreateTempSubdirectory("loadercfg").FullName;
        private readonly LoaderPaths _paths;
        private readonly LoaderConfigStore _store;

        public LoaderConfigStoreTests()
        {
            _paths = new LoaderPaths
            {
                SettingsPath = Path.Combine(_dir, "settings.json"),
                StatePath = Path.Combine(_dir, "state.json")
            };
            _store = new LoaderConfigStore(_paths);
        }

        /// <summary>
        /// The recursive delete removes whatever files the store wrote.
        /// </summary>
        public void Dispose() => Directory.Delete(_dir, true);

        [Fact]
        public void LoadSettings_FirstUseWritesDefaults_ThenReadsTheFile()
        {
            Assert.NotNull(_store.LoadSettings());
            Assert.True(File.Exists(_paths.SettingsPath));

            // A later load reads the file instead of writing defaults again.
            File.WriteAllText(_paths.SettingsPath, "{ broken");
            // Broken JSON now throws, which shows the second load parses the file rather than
            // writing defaults again.
            Assert.ThrowsAny<JsonException>(() => _store.LoadSettings());
        }

        [Fact]
        public void LoadSettings_NullFile_GivesDefaultsWithoutRewriting()
        {
            File.WriteAllText(_paths.SettingsPath, "null");

            Assert.NotNull(_store.LoadSettings());
            // The file still holds "null", so defaults are returned without being saved.
            Assert.Equal("null", File.ReadAllText(_paths.SettingsPath));
        }

        [Fact]
        public void LoadState_WithoutFile_DoesNotCreateOne()
        {
            Assert.NotNull(_store.LoadState());
            // Loading state only reads; it does not create the file.
            Assert.False(File.Exists(_paths.StatePath));
        }
    }
}
