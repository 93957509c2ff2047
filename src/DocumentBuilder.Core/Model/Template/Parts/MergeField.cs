using Dapper;
using Newtonsoft.Json;

namespace DocumentBuilder.Core.Model.Template.Parts;

/// <summary>
/// Definition of a query that retrieves source data to drive a merge. This class is typically used for metadata about a source when rendering a template visually, such that it can be known what sources data is being accessed, and any default values (because property name doesn't match, or the property value is null).
/// </summary>
public class MergeField
{
    public string? FriendlyName { get; set; }
    public string? FullyQualifiedName { get; set; }
    public string? ReplaceIfNull { get; set; }
}

/// <summary>
/// Stores the whole array as one JSON text column. A null array is written as the text "null",
/// which Parse reads back as null.
/// </summary>
public class MergeFieldsTypeHandler : SqlMapper.TypeHandler<MergeField[]?>
{
    public override void SetValue(System.Data.IDbDataParameter parameter, MergeField[]? value)
    {
        parameter.Value = JsonConvert.SerializeObject(value);
    }

    public override MergeField[]? Parse(object value)
    {
        return JsonConvert.DeserializeObject<MergeField[]>(value.ToString());
    }
}
