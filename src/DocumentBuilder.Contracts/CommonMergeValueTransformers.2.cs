/*
 * Maps a merge type to search-and-replace pairs that escape markup characters in merged values.
 * HTML gets five escapes, including both quote characters, XML gets three, and Text or any other
 * value gets an empty array.
 */
using System;

namespace DocumentBuilder.Contracts
{
    public static class CommonMergeValueTransformers
    {
        public static MergeValueTransformer[] GetMergeValueTransformersBasedOnType(MergeType mergeType)
        {
            switch (mergeType)
            {
                case MergeType.HTML:
                    return MergeValueTransformersForHTML;
                case MergeType.XML:
                    return MergeValueTransformersForSharePointXML;
                default:
                    return Array.Empty<MergeValueTransformer>();
            }
        }

        /// <summary>
        /// These are public static arrays, so every caller shares one instance. Listing &amp; first
        /// means that, if pairs are applied in order, the ampersands added by later entries are not
        /// escaped again.
        /// </summary>
        public static MergeValueTransformer[] MergeValueTransformersForHTML = new[]
        {
            new MergeValueTransformer("&", "&amp;"),
            new MergeValueTransformer("\"", "&quot;"),
            new MergeValueTransformer("'", "&apos;"),
            new MergeValueTransformer("<", "&lt;"),
            new MergeValueTransformer(">", "&gt;"),
        };

        public static MergeValueTransformer[] MergeValueTransformersForSharePointXML = new[]
        {
            new MergeValueTransformer("&", "&amp;"),
            new MergeValueTransformer("<", "&lt;"),
            new MergeValueTransformer(">", "&gt;"),
        };
    }
}
