using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using DocumentBuilder.Core.Configuration;
using DocumentBuilder.Core.Model;
using DocumentBuilder.Core.Model.Template.Parts;
using Newtonsoft.Json.Linq;

namespace DocumentBuilder.Core.Extensions
{
    public static class MergeHelperStringExtensions
    {
        /// <summary>
        /// Handles a specific input JSON object string and ensure it is not a list with only one element in the list.
        ///
        /// Since we are given the data list "Get Record" JSON response, we need to handle the parsing just a little bit differently.
        /// </summary>
        /// <param name="nestedJson">A JSON string, both the format from the DataList "Get Record" and "Get Expanded" JSON endpoints are supported.</param>
        /// <param name="prefix">An optional Root below which the flattened Merge Fields will be children.</param>
        /// <returns>Returns a <see cref="Dictionary{TKey,TValue}"/> that is the flattened Merge Fields.</returns>
        public static Dictionary<string, object> ToFlattenedDictionary(this string nestedJson, string prefix = null)
        {
            if (string.IsNullOrEmpty(nestedJson)) return null;
            
            var jObject = default(JObject);
            if (nestedJson.StartsWith("[") && nestedJson.EndsWith("]"))
            {
                var jsonArray = JArray.Parse(nestedJson);
                if (jsonArray.Count == 0) return new Dictionary<string, object>();
                jObject = JObject.Parse(jsonArray[0].ToString());
            }
            else
            {
                jObject = JObject.Parse(nestedJson);
            }

            // If we have a root (or prefix), we must put everything under that 'root'
            if (prefix is not null)
                jObject = new JObject(new JProperty(prefix, jObject));
            
            return jObject
                .Descendants()
                .Where(jToken => jToken is JValue)
                .Aggregate(new Dictionary<string, object>(), (props, jtoken) =>
                {
                    props.Add(jtoken.Path, jtoken.ToString());
                    return props;
                });
        }
        
        public static string CaseInsensitiveReplace(this string str, string from, string to)
        {
            if (string.IsNullOrEmpty(to))
                to = "";
            str = Regex.Replace(str, Regex.Escape(from), to.Replace("$", "$$"), RegexOptions.IgnoreCase);
            return str;
        }

        public static string CaseInsensitiveReplaceNullable(this string str, MergeField mergeFieldToCheck, IEnumerable<MergeFieldWithValue> mergeFieldsWithValues)
        {
            var toFind = DocumentBuilderConfiguration.PreDelimiter
                         + DocumentBuilderConfiguration.ReplaceIfNull
                         + "(" + mergeFieldToCheck.FullyQualifiedName + ")"
                         + DocumentBuilderConfiguration.PostDelimiter;

            string? replaceIfNullToCheck = mergeFieldToCheck.FullyQualifiedName.Replace(DocumentBuilderConfiguration.PreDelimiter, "").Replace(DocumentBuilderConfiguration.PostDelimiter, "");
            
            var mergeFieldWithValue = mergeFieldsWithValues?.FirstOrDefault(n => n.Name == replaceIfNullToCheck);
            // A field that is not supplied at all counts as null too.
            var replaceIfNull = (string.IsNullOrEmpty(mergeFieldWithValue?.Value)) ? mergeFieldToCheck.ReplaceIfNull : "";
            str = str.Replace(toFind, replaceIfNull);
            
            return str;
        }

        public static bool IsValidURL(this string str)
        {
            if(string.IsNullOrEmpty(str)) return false;
            
            var urlPattern = "^(?:http(s)?:\\/\\/)?[\\w.-]+(?:\\.[\\w\\.-]+)+[\\w\\-\\._~:/?#[\\]@!\\$&'\\(\\)\\*\\+,;=.]+$";
            
            return Regex.IsMatch(str, urlPattern);
        }
        
    }
}
