/*
 * Carries a built document's content and subject, whether its template was found, an included
 * image URL and the merge source data.
 */
using System.Collections.Generic;

namespace DocumentBuilder.Core.Model
{
    public class DocumentResult
    {
        public string Content { get; set; }
        public string Subject { get; set; }
        public bool TemplateWasFound { get; set; }
        public string IncludedImageUrl { get; set; }
        public IDictionary<string, object> MergeSourceData { get; set; }
    }
}
