namespace DocumentBuilder.Core.Model;

/// <summary>
/// This is the result of the merging process, and typically described as merged content. This content has had the tokens subsituted for the real values, transformed as desired, etc.
/// </summary>
public class MergedContent
{
    /// <summary>
    /// Unlike DocumentResult, this carries no subject or template-found flag.
    /// </summary>
    public string? Content { get; set; }
    public string? IncludedImageUrl { get; set; }
}
