/*
 * Response envelope around a CubsModel: status fields, a timestamp, an untyped error value and a
 * message sit beside the model in Data.
 */
using Newtonsoft.Json;
using System;

namespace brabedex.Dtos
{
    public class ModelDto
    {
        [JsonProperty("code")]
        public int Code { get; set; }

        [JsonProperty("status")]
        public int Status { get; set; }

        [JsonProperty("timestamp")]
        public DateTimeOffset Timestamp { get; set; }

        [JsonProperty("error")]
        public object Error { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("data")]
        public CubsModel Data { get; set; }
    }
}
