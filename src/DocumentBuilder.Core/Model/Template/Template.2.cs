/*
 * Persistable template definition with a required TemplateName, a message type, the merge fields
 * it uses and who last updated it and when.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using TELTATRO.Data.Core;
using DocumentBuilder.Core.Model.Template.Parts;

namespace DocumentBuilder.Core.Model.Template
{
    public class Template : PersistableEntity
    {
        /// <summary>
        /// TemplateName doubles as the friendly ID; it is computed and left out of JSON by both
        /// serializers.
        /// </summary>
        [JsonIgnore]
        [System.Text.Json.Serialization.JsonIgnore]
        public override string FriendlyID
        {
            get => TemplateName;
        }

        [JsonIgnore]
        [System.Text.Json.Serialization.JsonIgnore]
        protected override Func<string> FriendlyIDFunc => () => TemplateName;
        
        [Required]
        public string TemplateName { get; set; }
        
        /// <summary>
        /// Serialized as the enum member's name rather than its number.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public MessageType MessageType { get; set; }

        public MergeField[] MergeFields { get; set; }

        public DateTime DateUpdated { get; set; }
        public string UpdatedBy { get; set; }
    }
}
