/*
 * Reads log files that hold one JSON record per line into LogEvent objects, and merges records
 * that share a message. LoadLogFile does not throw when the file can't be opened or a line fails
 * to parse: it logs the error and returns an empty list. That result can be passed directly to
 * ConsolidateDuplicateLogMessage.
 */
using Autodesk.Revit.DB;
using Newtonsoft.Json;
using NLog;
using brabedex.Models.Logs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace brabedex.Services.Logging
{
    public class LoggerUtils
    {
        private static readonly NLog.Logger Logger = LogManager.GetCurrentClassLogger();

        public static List<LogEvent> LoadLogFile(string path)
        {
            try
            {
                // FileShare.ReadWrite lets the file open even while another process still holds it
                // open for writing.
                using (FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (StreamReader reader = new StreamReader(fileStream))
                {
                    var list = new List<string>();
                    string line;

                    while ((line = reader.ReadLine()) != null)
                    {
                        list.Add(line);
                    }
                    // Parsing starts only after every line has been read, so one malformed line
                    // sends the whole call to the catch block and no records are returned.
                    return list.Select(l => JsonConvert.DeserializeObject<LogEvent>(l)).ToList();
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error reading log file: " + ex.Message);
                return new List<LogEvent>();
            }
        }

        /// <summary>
        /// Merges records that share a Message into one record, keeping the Level, Time and
        /// Exception of the first record in each group.
        /// </summary>
        public static List<LogEvent> ConsolidateDuplicateLogMessage(List<LogEvent> logEvents)
        {
            // GroupBy keeps groups in the order each message first appears and accepts a null
            // Message as a key. A null list throws, and an empty list returns an empty result.
            var groupedLogs = logEvents.GroupBy(e => e.Message);
            var updatedLogs = new List<LogEvent>();

            foreach (var group in groupedLogs)
            {
                var combinedProperties = new Dictionary<string, string>();
                foreach (var groupLog in group.ToList()) {
                    if (groupLog.Properties != null)
                        foreach (var prop in groupLog.Properties)
                        {
                            if (combinedProperties.ContainsKey(prop.Key))
                            {
                                // Values for the same key are joined with newlines, and repeats
                                // are kept: two records with user "a" and one with user "b" give
                                // "a\na\nb".
                                combinedProperties[prop.Key] += $"\n{prop.Value}";
                            }
                            else
                            {
                                combinedProperties[prop.Key] = prop.Value;
                            }
                        }
                }

                // "First" means the earliest record in input order, so the merged Time is the one
                // from the first occurrence.
                var logEvent = new LogEvent
                {
                    Message = group.Key,
                    Properties = combinedProperties,
                    Level = group.First().Level,
                    Time = group.First().Time,
                    Exception = group.First().Exception
                };

                updatedLogs.Add(logEvent);
            }

            return updatedLogs;
        }
    }


}
