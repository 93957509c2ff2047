/*
 * Template merge field with a friendly name, a fully qualified name and a ReplaceIfNull text.
 */
namespace DocumentBuilder.Core.Model.Template.Parts
{
    public class MergeField
    {
        public string FriendlyName { get; set; }
        public string FullyQualifiedName { get; set; }
        public string ReplaceIfNull { get; set; }
    }
}
