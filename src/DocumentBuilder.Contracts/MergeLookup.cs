/*
 * Describes one external lookup: root name, URI, optional access key or bearer token, content
 * type.
 */
namespace DocumentBuilder.Contracts;

public class MergeLookup
{
    public string? RootName { get; set; }

    public string? Uri { get; set; }

    public string? AccessKey { get; set; }

    public string? BearerToken { get; set; }

    public string? ContentType { get; set; }
}
