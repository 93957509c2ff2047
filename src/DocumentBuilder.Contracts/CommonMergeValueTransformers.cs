/*
 * Supplies fixed search-and-replace pairs that escape characters in merge values, one set for HTML
 * and a smaller one for XML, and picks a set from a MergeType.
 */
namespace DocumentBuilder.Contracts;

public static class CommonMergeValueTransformers
{
    /// <summary>
    /// Returns the shared static array itself, not a copy; Text, or any other value besides XML and
    /// HTML, gets a new empty array.
    /// </summary>
    public static MergeValueTransformer[] GetMergeValueTransformersBasedOnType(MergeType mergeType)
    {
        if (mergeType == MergeType.XML)
        {
            return MergeValueTransformersForSharePointXML;
        }

        if (mergeType == MergeType.HTML)
        {
            return MergeValueTransformersForHTML;
        }

        return [];
    }

    public static MergeValueTransformer[] MergeValueTransformersForHTML = new[]
    {
        new MergeValueTransformer("&", "&amp;"),
        new MergeValueTransformer("\"", "&quot;"),
        new MergeValueTransformer("'", "&apos;"),
        new MergeValueTransformer("<", "&lt;"),
        new MergeValueTransformer(">", "&gt;")
    };

    /// <summary>
    /// Unlike the HTML set, quote characters pass through unchanged.
    /// </summary>
    public static MergeValueTransformer[] MergeValueTransformersForSharePointXML = new[]
    {
        new MergeValueTransformer("&", "&amp;"),
        new MergeValueTransformer("<", "&lt;"),
        new MergeValueTransformer(">", "&gt;")
    };
}
