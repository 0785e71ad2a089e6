/*
 * Body that describes a file in cloud storage: a name, a MIME type and a custom key-value map,
 * with keys left out of the JSON while their values are null.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace RegistroHorario.Models.Cloud
{
    public class CloudFileMetadata
    {
        [JsonProperty("name", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Name { get; set; }

        [JsonProperty("mimeType", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Mimetype { get; set; }

        /// <summary>
        /// The map starts out empty rather than null, so it is always written, as {} when nothing
        /// has been added.
        /// </summary>
        [JsonProperty("metadata", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public Dictionary<string, string> CustomMetada { get; set; } = new Dictionary<string, string>();
    }
}
