/*
 * Sets up NLog to write JSON log entries to a file and to an in-memory target, and shows the log
 * viewer dialog. It loads the mapper configuration from the remote service, then from a local
 * cache, then from an embedded resource, and each remote success overwrites the cache. It also
 * removes collinear points from a point list.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using NLog;
using brabedex.Models.Mapper;
using brabedex.Services.AppConfig;
using brabedex.ViewModels;
using brabedex.Views;
using System;
using System.Collections.Generic;
using System.Numerics;
using System.Reflection;
using System.Windows;
using System.IO;
using NLog.Config;
using NLog.Targets;
using NLog.Layouts;


namespace brabedex.Utils
{
    public class Utils
    {
        public static void SetupLogger()
        {
            // Assigning this new configuration at the end replaces any existing NLog configuration
            // and its rules.
            LoggingConfiguration config = new LoggingConfiguration();
            // The file name is the local time at setup, down to the minute: day, month and year,
            // then the hour and minute each followed by a literal letter. Setups in different
            // minutes therefore write separate files.
            string logFileName = DateTimeOffset.Now.ToString("ddMMyyyy-HH'H'mm'M'") + ".log";
            string appDataFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string relativeLogFilePath = $@"Autodesk\Revit\Addins\{Constants.REVIT_VERSION}\Podium\Logs\";
            string fullFilePath = Path.Combine(appDataFolderPath, relativeLogFilePath, logFileName);

            FileTarget logfile = new("file")
            {
                FileName = fullFilePath,
            };

            // The in-memory target named "podium" gets the same JSON lines as the file, so they
            // can be read back in the process.
            MemoryTarget logUI = new("podium");

            // Each entry is one JSON object with time, level, message, event properties up to two
            // levels deep, and exception type, message and stack trace.
            JsonLayout jsonLayout = new JsonLayout
            {
                Attributes =
                {
                    new JsonAttribute("time", "${longdate}"),
                    new JsonAttribute("level", "${level}"),
                    new JsonAttribute("message", "${message}"),
                    new JsonAttribute("properties", new JsonLayout
                    {
                        IncludeEventProperties = true,
                        MaxRecursionLimit = 2
                    }, false),
                    // Optional: If you were using traditional logging i.e Logger.Error.(ex, message, properties)
                    new JsonAttribute("exception", new JsonLayout {
                        Attributes = {
                          new JsonAttribute("type", "${exception:format=type}"),
                          new JsonAttribute("message", "${exception:format=message}"),
                          new JsonAttribute("stacktrace", "${exception:format=tostring}"),
                        }
                    }, false)
                }
            };


            logUI.Layout = jsonLayout;
            logfile.Layout = jsonLayout;

            //// Rules (what goes to which target)
            config.AddRule(LogLevel.Debug, LogLevel.Fatal, logfile, "*");
            // Both rules cover Debug to Fatal for all loggers, so Trace messages go to neither
            // target.
            config.AddRule(LogLevel.Debug, LogLevel.Fatal, logUI, "*");

            LogManager.Configuration = config;
        }


        /// <summary>
        /// The view model loads the current log before the dialog opens, and ShowDialog blocks
        /// until the user closes it.
        /// </summary>
        public static void DisplayLogs()
        {
            LogViewModel logViewModel = new();
            logViewModel.LoadCurrentLog();

            LogView logView = new()
            {
                DataContext = logViewModel
            };
            logView.ShowDialog();
        }

        public static MapperConfig LoadMappingConfigFile()
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            // The name must match the embedded resource's manifest name, which is the default
            // namespace followed by the folder and file name.
            string resourceName = "brabedex.Resources.MapperConfig.json";

            using Stream stream = assembly.GetManifestResourceStream(resourceName);
            using StreamReader reader = new StreamReader(stream);
            string jsonString = reader.ReadToEnd();
            return Newtonsoft.Json.JsonConvert.DeserializeObject<MapperConfig>(jsonString);
        }

        public static MapperConfig LoadMappingConfigFileFromFolder()
        {
            NLog.Logger Logger = LogManager.GetCurrentClassLogger();

            try
            {
                MapperConfigRemoteService remoteService = new();
                MapperConfig remoteConfig = remoteService.TryLoadRemoteMapperConfig();

                if (remoteConfig != null)
                {
                    Logger.Info("[MapperConfig] Using remote mapper config from app config service.");
                    // If writing the cache throws, the catch below logs it and the method goes on
                    // to the cache fallback instead of returning the remote config.
                    UpdateConfigFileFromFolder(remoteConfig);
                    return remoteConfig;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "[MapperConfig] Unexpected error during remote mapper config resolution.");
            }

            // Local cache from previous successful remote load
            var cachedConfigPath = GetMapperConfigCachePath();
            if (File.Exists(cachedConfigPath))
            {
                try
                {
                    using StreamReader reader = new StreamReader(cachedConfigPath);
                    string jsonString = reader.ReadToEnd();
                    MapperConfig cachedConfig = Newtonsoft.Json.JsonConvert.DeserializeObject<MapperConfig>(jsonString);
                    // A null result from deserializing the cache falls through to the embedded
                    // resource.
                    if (cachedConfig != null)
                    {
                        Logger.Info("[MapperConfig] Falling back to local cached MapperConfig.json.");
                        return cachedConfig;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, $"[MapperConfig] Failed reading local cache: {cachedConfigPath}");
                    // Continue to embedded fallback
                }
            }

            Logger.Warn("[MapperConfig] Falling back to embedded MapperConfig resource.");
            // This is the last resort and has no try block, so any failure here reaches the
            // caller.
            return LoadMappingConfigFile();
        }

        /// <summary>
        /// Creates the cache folder if needed and overwrites the cache file with indented JSON.
        /// </summary>
        public static void UpdateConfigFileFromFolder(MapperConfig updatedConfig)
        {
            var configFilePath = GetMapperConfigCachePath();
            var directory = Path.GetDirectoryName(configFilePath);
            if (!string.IsNullOrWhiteSpace(directory))
                Directory.CreateDirectory(directory);

            string updatedJson = Newtonsoft.Json.JsonConvert.SerializeObject(updatedConfig, Newtonsoft.Json.Formatting.Indented);
            File.WriteAllText(configFilePath, updatedJson);
        }

        /// <summary>
        /// The path lies under the roaming AppData folder and contains the Revit version constant,
        /// so each Revit version has its own cache.
        /// </summary>
        private static string GetMapperConfigCachePath()
        {
            string appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string configFilePath = $@"Autodesk\Revit\Addins\{Constants.REVIT_VERSION}\Podium\Resources\MapperConfig.json";
            return Path.Combine(appDataPath, configFilePath);
        }

        /// <summary>
        /// Always returns a new list. A null input gives an empty list, and fewer than three points
        /// are copied unchanged. The first and last points are always kept.
        /// </summary>
        public static List<Vector3> RemoveCollinearPoints(List<Vector3> points, double tolerance = 0.000001)
        {
            if (points == null || points.Count < 3)
                return points == null ? new List<Vector3>() : new List<Vector3>(points);



            var cleaned = new List<Vector3>();

            // Always keep the first point
            cleaned.Add(points[0]);

            for (int i = 1; i < points.Count - 1; i++)
            {
                // Each point is tested against the last kept point, not the previous input point,
                // so a straight run collapses to its end points. For example,
                // (0,0,0),(1,0,0),(2,0,0),(2,1,0) becomes (0,0,0),(2,0,0),(2,1,0).
                Vector3 prev = cleaned[^1];
                Vector3 curr = points[i];
                Vector3 next = points[i + 1];

                if (!IsCollinear(prev, curr, next, tolerance))
                {
                    cleaned.Add(curr);
                }
            }

            // Always keep the last point
            cleaned.Add(points[^1]);

            return cleaned;
        }

        /// <summary>
        /// The tolerance applies to the squared length of the cross product, which is twice the
        /// triangle's area squared. The test therefore depends on segment length, not only on
        /// angle. For example, ab=(1,0,0) and ac=(2,0.001,0) give 1e-6, which is not below the
        /// default, so the points are not collinear.
        /// </summary>
        private static bool IsCollinear(Vector3 a, Vector3 b, Vector3 c, double tolerance)
        {
            // Cross product of vectors (b - a) and (c - a)
            Vector3 ab = b - a;
            Vector3 ac = c - a;
            Vector3 cross = Vector3.Cross(ab, ac);

            // If the cross product is close to zero, points are collinear
            return cross.LengthSquared() < tolerance;
        }


    }
}
