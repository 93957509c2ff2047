/*
 * Carries one built document's content, subject, image URL and merge source data, plus whether its
 * template was found.
 */
namespace DocumentBuilder.Core.Model;

public class DocumentResult
{
    public string? Content { get; set; }
    public string? Subject { get; set; }
    public bool TemplateWasFound { get; set; }
    public string? IncludedImageUrl { get; set; }
    public IDictionary<string, object>? MergeSourceData { get; set; }
}
