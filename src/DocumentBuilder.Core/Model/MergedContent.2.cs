/*
 * Holds merged content text and the URL of any included image.
 */
using System.Dynamic;

namespace DocumentBuilder.Core.Model
{
    public class MergedContent
    {
        public string Content { get; set; }
        public string IncludedImageUrl { get; set; }
    }
}
