/*
 * Persistable content of a template for one group, linked to its parent through TemplateID, with
 * subject, body, archive flag and update stamp. Clone makes a detached copy under a new ID.
 */
using System;
using TELTATRO.Data.Core;
using TELTATRO.Data.Core.DapperContrib;
using Newtonsoft.Json;

namespace DocumentBuilder.Core.Model.Template
{
    public class TemplateContent : PersistableEntity
    {
        [ExplicitKey] //Dapper Contrib overrides the KeyAttribute from System.ComponentModel.DataAnnotations, so you have to use ExplicitKeyAttribute 
        public override Guid _id { get; set; }

        [JsonIgnore]
        [System.Text.Json.Serialization.JsonIgnore]
        public override string FriendlyID
        {
            get
            {
                // Falls back to the _id as text when Subject is null.
                return Subject ?? _id.ToString();
            }
        }

        [JsonIgnore]
        [System.Text.Json.Serialization.JsonIgnore]
        protected override Func<string> FriendlyIDFunc => () => Subject ?? _id.ToString();

        public bool IsArchived { get; set; }
        public Guid TemplateID { get; set; }
        public string GroupName { get; set; }
        public string Subject { get; set; }
        public string Content { get; set; }

        public DateTime DateUpdated { get; set; }
        public string UpdatedBy { get; set; }

        public TemplateContent Clone()
        {
            // MemberwiseClone copies every field, including inherited ones; the lines below then
            // give the copy a fresh _id and its own string instances.
            var copy = (TemplateContent)MemberwiseClone();
            copy._id = Guid.NewGuid();
            copy.IsArchived = IsArchived;
            copy.TemplateID = TemplateID;
            // The string copy goes through the ReadOnlySpan<char> constructor, so a null
            // GroupName, Subject, Content or UpdatedBy comes out as an empty string in the copy.
            copy.GroupName = new string(GroupName);
            copy.Subject = new string(Subject);
            copy.Content = new string(Content);
            copy.DateUpdated = DateUpdated;
            copy.UpdatedBy = new string(UpdatedBy);
            return copy;
        }
    }
}
