using System.Collections.Generic;

namespace DocumentBuilder.Core.Model.Template
{
    /// <summary>
    /// Compares content records by _id alone; two nulls are treated as equal.
    /// </summary>
    public class TemplateContentComparer : IEqualityComparer<TemplateContent>
    {
        public bool Equals(TemplateContent x, TemplateContent y)
        {
            var xID = x?._id;
            var yID = y?._id;
            return xID == yID;
        }

        public int GetHashCode(TemplateContent obj)
        {
            // Throws for a null item.
            return obj._id.GetHashCode();
        }
    }
}
