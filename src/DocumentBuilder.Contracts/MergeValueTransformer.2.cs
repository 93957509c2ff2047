/*
 * Pairs a search string with its replacement string. The parameterless constructor leaves both
 * null until the properties are set.
 */
namespace DocumentBuilder.Contracts
{
    public class MergeValueTransformer
    {
        public string SearchForString { get; set; }
        public string ReplacementString { get; set; }

        public MergeValueTransformer()
        {
        }

        public MergeValueTransformer(string searchForString, string replacementString)
        {
            SearchForString = searchForString;
            ReplacementString = replacementString;
        }
    }
}
