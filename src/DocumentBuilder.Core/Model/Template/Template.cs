using System.ComponentModel.DataAnnotations;
using TELTATRO.Data.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace DocumentBuilder.Core.Model.Template;

/// <summary>
/// Represents the overall message template which contains named regions and attributes about the template. This class is a collection of properties related to the Template Definition's regions and their content.
/// </summary>
public class Template : PersistableEntity
{
    /// <summary>
    /// The friendly id is the name with spaces removed, e.g. "Welcome Email" gives "WelcomeEmail".
    /// Both JSON serializers ignore it, so it is never serialized.
    /// </summary>
    [JsonIgnore]
    [System.Text.Json.Serialization.JsonIgnore]
    protected override Func<string> FriendlyIDFunc =>
        () => TemplateName.Replace(" ", "").Trim();

    [Required] public string TemplateName { get; set; } = null!;

    /// <summary>
    /// Serialized as the enum name rather than its number.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public MessageType MessageType { get; set; }

    public Parts.MergeField[]? MergeFields { get; set; }

    public DateTime DateUpdated { get; set; }
    public string? UpdatedBy { get; set; }
}
