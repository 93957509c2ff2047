/*
 * Turns merge data into YAML for display. Keys listed in excludeKeys are dropped at every nesting
 * level, and remaining keys are titleized. Nested JSON objects become dictionaries and are
 * scrubbed the same way before serializing.
 */
using Humanizer;

namespace DocumentBuilder.UI.Components.PresentationLogic;

internal static class DictionaryToYAML
{
    public static string ToYAML(this IDictionary<string, object> source, string[] excludeKeys)
    {
        var scrubbedData = ScrubDictionaryRecursively(source, excludeKeys);
        return YamlConverter.YamlConvert.SerializeObject(scrubbedData, null);
    }

    private static IDictionary<string, object> ScrubDictionaryRecursively(
        this IDictionary<string, object> source,
        string[] excludeKeys
    )
    {
        var cleanDictionary = new Dictionary<string, object>();

        // Exclusion compares the original keys exactly and case-sensitively, before titleizing.
        foreach (var keyValuePair in source.Where(x => !excludeKeys.Contains(x.Key)))
        {
            var valueAsJObject = keyValuePair.Value as Newtonsoft.Json.Linq.JObject;
            if (valueAsJObject is not null)
            {
                IDictionary<string, object>? valueAsIDictionary =
                    valueAsJObject.ToObject<IDictionary<string, object>>();

                // We build a new dictionary from scratch, can't replace the key
                cleanDictionary.Add(
                    keyValuePair.Key.Titleize(),
                    ScrubDictionaryRecursively(valueAsIDictionary!, excludeKeys)
                );
            }
            else
            {
                // Example: "first_name" becomes "First Name". Arrays and other values are kept as
                // they are, and two keys that titleize alike make Add throw.
                cleanDictionary.Add(keyValuePair.Key.Titleize(), keyValuePair.Value);
            }
        }

        return cleanDictionary;
    }
}
