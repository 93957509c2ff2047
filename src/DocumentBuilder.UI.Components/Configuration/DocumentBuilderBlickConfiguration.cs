/*
 * Holds the UI settings for the section named below; every value is an empty string until set.
 */
namespace DocumentBuilder.UI.Components.Configuration;

public sealed class DocumentBuilderBlickConfiguration
{
    public const string SectionName = "DocumentBuilderBlick";

    /// <summary>
    /// AddDocumentBuilderComponents copies this into the data-access API base URL.
    /// </summary>
    public string APIBaseURL { get; set; } = string.Empty;
    public string TenantCode { get; set; } = string.Empty;
    public string SampleDataStoreName { get; set; } = string.Empty;
    public string SyncfusionLicenseKey { get; set; } = string.Empty;
}
