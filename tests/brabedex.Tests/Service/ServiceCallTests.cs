/*
 * Exercises three service calls against a local Podium server, each test starting its own server
 * and signing in through the shared session. The calls are the access check for building mode, the
 * scenario-loaded event, and the projects fetch, which is sent here as a hand-built RestSharp
 * request. The event test polls what the server recorded rather than reading a reply to the call.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using brabedex.Models.Project;
using brabedex.Services.AppConfig;
using brabedex.Services.Events;
using Newtonsoft.Json;
using Podium.Shared.Services;
using RestSharp;
using Xunit;
using Project = brabedex.Models.Project.Project;
using Scenario = brabedex.Models.Scenario.Scenario;

namespace brabedex.Tests.Service
{
    [Collection("Session")]
    public class ServiceCallTests
    {
        [Fact]
        public void AccessBuilding_IsDeniedWithTheServedMessage_AndAllowedWhenSignedOut()
        {
            using var server = PodiumStandIn.Start();
            var service = new AccessBuildingConfigService();

            // The auth returned by SignIn is passed in directly; for this user the served data
            // denies access with the server's message.
            var denied = service.EvaluateAccess(PodiumStandIn.SignIn(server));

            Assert.False(denied.CanAccess);
            Assert.Equal(PodiumServer.Server.AccessBuildingMessage, denied.DisabledMessage);
            // With no auth at all the check allows access.
            Assert.True(service.EvaluateAccess(null).CanAccess);
        }

        [Fact]
        public void ScenarioLoadedEvent_ArrivesWithItsProperties()
        {
            using var server = PodiumStandIn.Start();
            PodiumStandIn.SignIn(server);
            var project = new Project { Id = Guid.NewGuid(), Name = "Sample Office Park" };
            var scenario = new Scenario { Id = Guid.NewGuid(), Name = "Base scenario" };
            var modelId = Guid.Parse(PodiumStandIn.SiteModelId);

            new ScenarioEventService().TrackScenarioLoaded(project, scenario, modelId, "direct-shapes", "site",
                new Dictionary<string, object> { ["description"] = "Mapped Parameters, Room Tags" });

            var watch = Stopwatch.StartNew();
            // Waits up to 10 s, checking every 50 ms, for the server to record the event; if none
            // arrives, Assert.Single below fails on an empty list.
            while (server.Events.Count == 0 && watch.Elapsed < TimeSpan.FromSeconds(10))
                Thread.Sleep(50);
            var received = Assert.Single(server.Events);
            Assert.Equal("scenario_loaded", (string)received["eventName"]);
            // The user id is not passed to TrackScenarioLoaded; it is expected to come from the
            // signed-in session.
            Assert.Equal(PodiumStandIn.UserId, (string)received["userId"]);
            Assert.Equal(project.Id.ToString(), (string)received["projectId"]);
            Assert.Equal(scenario.Id.ToString(), (string)received["scenarioId"]);
            Assert.Equal(PodiumStandIn.SiteModelId, (string)received["modelId"]);
            // The two string arguments become importMode and modelType, the names come from the
            // project and scenario, and the extra dictionary entries are added alongside them.
            var properties = received["properties"];
            Assert.Equal("direct-shapes", (string)properties["importMode"]);
            Assert.Equal("site", (string)properties["modelType"]);
            Assert.Equal("Sample Office Park", (string)properties["projectName"]);
            Assert.Equal("Base scenario", (string)properties["scenarioName"]);
            Assert.Equal("Mapped Parameters, Room Tags", (string)properties["description"]);
        }

        /// <summary>
        /// ProjectService names MessageBox and can't run here: its request is sent the same way.
        /// </summary>
        [Fact]
        public void ProjectsFetch_WithTheDefaultPayload_GivesTheUsersPrivateAndSharedProjectsOfBothTypologies_NewestFirst()
        {
            using var server = PodiumStandIn.Start();
            var auth = PodiumStandIn.SignIn(server);

            var request = new RestRequest("/api/env/scenario/projects/v1/fetch", Method.Post);
            request.AddHeader("Authorization", $"Bearer {auth.IdToken}");
            request.AddStringBody(JsonConvert.SerializeObject(ProjectPayload.Default(auth.GetUserId())), DataFormat.Json);
            // The request goes to the tenant base URL carried by the auth, with its id token as
            // the bearer token.
            var response = new RestClient(auth.TenantInfo.BaseUrl).Execute(request);
            var projects = JsonConvert.DeserializeObject<ProjectDto>(response.Content);

            // Left out: another owner's project, a public one and a Commercial one.
            Assert.Equal(new[] { "Riverside Homes", "Sample Office Park" }, projects.Data.Select(p => p.Name));
            Assert.Equal(2, projects.Metadata.TotalRecords);
        }
    }
}
