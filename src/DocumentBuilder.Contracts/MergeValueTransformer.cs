/*
 * Holds one search-and-replace pair; the parameterless constructor leaves both strings null, while
 * the other constructor sets both.
 */
namespace DocumentBuilder.Contracts;

public class MergeValueTransformer
{
    public MergeValueTransformer()
    {
    }

    public MergeValueTransformer(string searchForString, string replacementString)
    {
        SearchForString = searchForString;
        ReplacementString = replacementString;
    }

    public string? SearchForString { get; set; }

    public string? ReplacementString { get; set; }
}
