/*
 * Persistable record of a generated document: its content and subject, the template content it
 * came from, an image URL, the merge data as JSON and when it was created.
 */
using System;
using System.Dynamic;
using TELTATRO.Data.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace DocumentBuilder.Core.Model
{
    public class DocumentResultHistory : PersistableEntity
    {
        /// <summary>
        /// Falls back to the entity _id as text when Subject is null, and is excluded from both
        /// Newtonsoft and System.Text.Json output, so it is computed, never stored.
        /// </summary>
        [JsonIgnore]
        [System.Text.Json.Serialization.JsonIgnore]
        public override string FriendlyID
        {
            get
            {
                return Subject ?? _id.ToString();
            }
        }

        /// <summary>
        /// Returns the same value as FriendlyID.
        /// </summary>
        [JsonIgnore]
        [System.Text.Json.Serialization.JsonIgnore]
        protected override Func<string> FriendlyIDFunc => () => Subject ?? _id.ToString();

        public string Content { get; set; }
        public string Subject { get; set; }
        public Guid TemplateContentID { get; set; }
        public string IncludedImageUrl { get; set; }
        public string MergeSourceDataJson { get; set; }
        public DateTime DateCreated { get; set; }
    }
}
