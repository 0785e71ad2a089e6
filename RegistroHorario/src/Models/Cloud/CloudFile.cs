/*
 * JSON models for files listed from cloud storage. Each file carries a name, id, update time,
 * content type and free-form metadata, alongside wrappers for a list response and for a group of
 * files with a heading. Display helpers derive a short name and read the description and title
 * from the metadata.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace RegistroHorario.Models.Cloud
{
    public class CloudFile
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("Id")]
        public string Id { get; set; }

        [JsonIgnore]
        public string Prefix { get; set; }

        /// <summary>
        /// Removes the prefix followed by a slash, so prefix "12" and name "12/a.pdf" give "a.pdf".
        /// Replace removes every occurrence, not only the leading one, and with no prefix the full
        /// name is shown.
        /// </summary>
        [JsonIgnore]
        public string DisplayName => !string.IsNullOrEmpty(Prefix) ? Name?.Replace(Prefix + "/", "") : Name;
        /// <summary>
        /// A missing metadata map or missing key gives an empty string rather than null, and Title
        /// below behaves the same way.
        /// </summary>
        [JsonIgnore]
        public string Description => Metadata != null && Metadata.ContainsKey("description") ? Metadata["description"] : "";
        [JsonIgnore]
        public bool HasDescription => !string.IsNullOrEmpty(Description);
        [JsonIgnore]
        public string Title => Metadata != null && Metadata.ContainsKey("title") ? Metadata["title"] : "";

        [JsonProperty("updated")]
        public DateTime Updated { get; set; }

        [JsonProperty("metadata")]
        public Dictionary<string, string> Metadata { get; set; }

        [JsonProperty("contentType")]
        public string ContentType { get; set; }
    }

    public class CloudFileList
    {
        [JsonProperty("items")]
        public List<CloudFile> Items { get; set; }
    }

    // CloudFileListMapping contain add additional property
    // Heading to List 
    public class CloudFileListMapping : List<CloudFile>
    {
        public string Heading { get; set; }
        /// <summary>
        /// Returns the list itself, so Items and the object are one collection; Heading labels the
        /// group.
        /// </summary>
        public List<CloudFile> Items => this;
    }
}
