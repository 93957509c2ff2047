/*
 * Holds one merge lookup's root name and its optional URI, access key, bearer token and content
 * type, all set after construction.
 */
using System;

namespace DocumentBuilder.Contracts
{
    public class MergeLookup
    {
        public string RootName { get; set; }
        public string? Uri { get; set; }
        public string? AccessKey { get; set; }
        public string? BearerToken { get; set; }
        public string? ContentType { get; set; }

        public MergeLookup()
        {

        }
    }
}
