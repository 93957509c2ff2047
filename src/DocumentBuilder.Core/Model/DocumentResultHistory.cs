using TELTATRO.Data.Core;
using Newtonsoft.Json;

namespace DocumentBuilder.Core.Model;

public class DocumentResultHistory : PersistableEntity
{
    /// <summary>
    /// Ignored by both Newtonsoft and System.Text.Json, so the derived id is never serialized.
    /// Falls back to the _id text when Subject is null.
    /// </summary>
    [JsonIgnore]
    [System.Text.Json.Serialization.JsonIgnore]
    public override string FriendlyID =>
        Subject ?? _id
            .ToString(); //Subject should always be defined by the caller when adding history, but update in case it isn't.

    [JsonIgnore]
    [System.Text.Json.Serialization.JsonIgnore]
    protected override Func<string> FriendlyIDFunc =>
        () => Subject ?? _id.ToString();

    public string? Content { get; set; }
    public string? Subject { get; set; }
    public Guid TemplateContentID { get; set; }
    public string? IncludedImageUrl { get; set; }
    public string? MergeSourceDataJson { get; set; }
    public DateTime DateCreated { get; set; }
}
