/*
 * Maps free-text merge type names to MergeType. Enum names are tried first, ignoring case and
 * surrounding spaces, then a few aliases. Null or unknown input falls back to web; for example, "
 * TXT " trims and lowercases to txt and gives the text-document type. Enum.TryParse also accepts
 * numeric strings.
 */
using DocumentBuilder.Contracts;

namespace DocumentBuilder.Core.Merge
{
    public static class MergeFunctions
    {
        public static MergeType GetMergeTypeFromString(string input)
        {
            if (input == null)
                return MergeType.MergeTypeWeb;

            if(Enum.TryParse(input.Trim(), /* ignore case = */ true, out MergeType result))
                return result;

            switch(input.Trim().ToLower())
            {
                case "xml":
                    return MergeType.MergeTypeXml;

                case "web":
                case "website":
                case "online":
                case "internet":
                    return MergeType.MergeTypeWeb;

                case "text":
                case "txt":
                case "plain":
                case "document":
                    return MergeType.MergeTypeTextDocument;

                default:
                    return MergeType.MergeTypeWeb;
            }
        }
    }
}
