/*
 * Checks reads against a local Podium server with a signed-in session. A model read returns the
 * served model and rejects an unknown id. The mapper config read takes the served config and
 * caches it under the config home. It then answers from that cache once the server stops or the
 * session is cleared, and from the embedded file once the cache is deleted.
 */
using System;
using System.IO;
using System.Net.Http;
using brabedex.Services.Model;
using Newtonsoft.Json;
using Podium.Shared.Services;
using Xunit;

namespace brabedex.Tests.Service
{
    /// <summary>
    /// The calls that read CUBS models and the mapper config.
    /// </summary>
    [Collection("Session")]
    public class ModelAndMapperConfigTests
    {
        [Fact]
        public void GetModel_ReturnsTheModelsElements_AndAnUnknownIdThrows()
        {
            using var server = PodiumStandIn.Start();
            PodiumStandIn.SignIn(server);
            var service = new ModelService();

            var model = service.GetModel(PodiumStandIn.BuildingModelId);

            Assert.Equal(Guid.Parse(PodiumStandIn.BuildingModelId), model.ModelId);
            Assert.Equal(9, model.Elements.Count);
            // A fresh random id is in no served data, so the read is expected to fail with an HTTP
            // error rather than return an empty model.
            Assert.Throws<HttpRequestException>(() => service.GetModel(Guid.NewGuid().ToString()));
        }

        [Fact]
        public void MapperConfig_UsesTheRemoteConfigAndCachesIt_ThenFallsBackToTheCacheAndTheEmbeddedFile()
        {
            // ApplicationData is $XDG_CONFIG_HOME off Windows: the cache goes to a temp folder.
            string home = Directory.CreateTempSubdirectory("appdata").FullName;
            // The variable is process-wide, so the old value is kept for the finally block; the
            // Session collection keeps other tests from running meanwhile.
            string oldHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
            Constants.REVIT_VERSION = "2025";
            try
            {
                using var server = PodiumStandIn.Start();
                PodiumStandIn.SignIn(server);
                // Serialized to JSON text so the last step can compare by content, not by
                // reference.
                string embedded = JsonConvert.SerializeObject(brabedex.Utils.Utils.LoadMappingConfigFile());

                var remote = brabedex.Utils.Utils.LoadMappingConfigFileFromFolder();
                Assert.Equal(6, remote.MappingItems.Count);
                // Exactly one cache file must appear anywhere under the temp home; its path is
                // kept so the file can be deleted later.
                string cache = Assert.Single(Directory.GetFiles(home, "*MapperConfig.json", SearchOption.AllDirectories));

                server.Stop();
                Assert.Equal(6, brabedex.Utils.Utils.LoadMappingConfigFileFromFolder().MappingItems.Count);

                SessionManager.Instance.SetAuth(null);
                Assert.Equal(6, brabedex.Utils.Utils.LoadMappingConfigFileFromFolder().MappingItems.Count);

                File.Delete(cache);
                Assert.Equal(embedded, JsonConvert.SerializeObject(brabedex.Utils.Utils.LoadMappingConfigFileFromFolder()));
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", oldHome);
                Directory.Delete(home, true);
            }
        }
    }
}
