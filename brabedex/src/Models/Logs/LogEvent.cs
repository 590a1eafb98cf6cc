using System.Collections.Generic;
using Newtonsoft.Json;

namespace brabedex.Models.Logs
{
    /// <summary>
    /// One record of the JSON layout set up in Utils.SetupLogger, one per line of the log file and
    /// per entry of the "podium" memory target.
    /// </summary>
    public class LogEvent
    {
        [JsonProperty("time")]
        public string Time { get; set; }

        [JsonProperty("level")]
        public string Level { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        /// <summary>
        /// The event properties, each value as text (numbers and booleans too).
        /// </summary>
        [JsonProperty("properties")]
        public Dictionary<string, string> Properties { get; set; }

        [JsonProperty("exception")]
        public LogException Exception { get; set; }
    }

    /// <summary>
    /// The "exception" object of a record: type, message and the full exception text.
    /// </summary>
    public class LogException
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("stacktrace")]
        public string StackTrace { get; set; }

        public override string ToString() => StackTrace ?? Message ?? Type ?? string.Empty;
    }
}
