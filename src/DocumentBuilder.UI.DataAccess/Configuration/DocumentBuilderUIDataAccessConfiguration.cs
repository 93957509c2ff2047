namespace DocumentBuilder.UI.DataAccess.Configuration;

public class DocumentBuilderUIDataAccessConfiguration
{
    /// <summary>
    /// Base address of the DocumentBuilder API; relative request paths are resolved against it.
    /// </summary>
    public string DocumentBuilderAPIBaseURL { get; set; } = string.Empty;
}
