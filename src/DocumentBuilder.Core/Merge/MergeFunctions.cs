/*
 * Maps a free-text merge type name to MergeType, falling back to HTML for null or unrecognised
 * input.
 */
using DocumentBuilder.Contracts;
using DocumentBuilder.Core.Model;
using System;

namespace DocumentBuilder.Core.Merge
{
    public static class MergeFunctions
	{
		public static MergeType GetMergeTypeFromString(string? input)
		{
			if (input == null)
				return MergeType.HTML;

			// Enum names are tried first, case-insensitively and after trimming; the aliases below
			// cover only other spellings.
			if (Enum.TryParse<MergeType>(input.Trim(), true, out var mergeType))
				return mergeType;

			switch (input.Trim().ToLower())
			{
				case "xml":
					return MergeType.XML;
				case "web":
				case "website":
				case "online":
				case "internet":
					return MergeType.HTML;
				case "txt":
				case "document":
				case "text":
				case "plain":
					return MergeType.Text;
				default:
					return MergeType.HTML;
			}
		}
	}
}
