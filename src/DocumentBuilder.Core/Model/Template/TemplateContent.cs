using TELTATRO.Data.Core;
using TELTATRO.Data.Core.DapperContrib;

namespace DocumentBuilder.Core.Model.Template;

/// <summary>
/// This template content maps to a template, and contains the values that should be substituted when merging, and controls the flow of the document based on the state. Multiple content types can be attached to a single template, and this allows the same template to be used for a given outcome or event (the Template) while describing the information to be used in that outcome by the TemplateContent. This allows the outcome to use a pre-defined template such as an email or sms, or report format.
/// </summary>
public class TemplateContent : PersistableEntityMinimal
{
    /// <summary>
    /// ExplicitKey means Dapper.Contrib expects the caller to supply the Guid instead of the
    /// database generating it.
    /// </summary>
    [ExplicitKey]
    public override Guid _id { get; set; }

    public string? FriendlyID { get; set; }
    public bool IsArchived { get; set; }
    public Guid TemplateID { get; set; }
    public string? GroupName { get; set; }
    public string? Subject { get; set; }
    public string? Content { get; set; }
    /// <summary>
    /// Dapper.Contrib skips Computed properties on insert and update, so Category, Audience,
    /// IsEnabled and SortOrder are never written through it.
    /// </summary>
    [Computed]
    public string? Category { get; set; }
    [Computed]
    public string? Audience { get; set; }

    [Computed]
    public bool IsEnabled { get; set; } = true;

    [Computed]
    public int SortOrder { get; set; }
    
    public DateTime DateUpdated { get; set; }
    public string? UpdatedBy { get; set; }
    
    /// <summary>
    /// The clone gets a new _id so it can be inserted as a separate row. All other values come from
    /// this instance.
    /// </summary>
    public TemplateContent Clone()
    {
        var templateContent = (TemplateContent)MemberwiseClone();
        templateContent._id = Guid.NewGuid();
        templateContent.IsArchived = IsArchived;
        templateContent.TemplateID = TemplateID;
        templateContent.GroupName = new string(GroupName);
        templateContent.Subject = new string(Subject);
        templateContent.Content = new string(Content);
        templateContent.Category = Category == null ? null : new string(Category);
        templateContent.Audience = Audience == null ? null : new string(Audience);
        templateContent.SortOrder = SortOrder;
        templateContent.IsEnabled = IsEnabled;
        templateContent.DateUpdated = DateUpdated;
        templateContent.UpdatedBy = new string(UpdatedBy);
        return templateContent;
    }
}

/// <summary>
/// Used for deduping in collections (union)
/// </summary>
public class TemplateContentComparer : IEqualityComparer<TemplateContent>
{
    /// <summary>
    /// Equality is by _id only, and two nulls compare equal. GetHashCode expects a non-null item.
    /// </summary>
    public bool Equals(TemplateContent? x, TemplateContent? y) => x?._id == y?._id;

    public int GetHashCode(TemplateContent obj) => obj._id.GetHashCode();
}
