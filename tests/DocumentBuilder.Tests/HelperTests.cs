/*
 * Checks the small helpers: JSON round trips through the ToJson and FromJson extensions, and the
 * converter that writes a Keys list and reads objects held inside JSON strings. It also checks the
 * guard extensions, with the exception type and parameter name each one throws, and the string
 * helpers for flattening, case-insensitive replacing and URL checks. Sample is a record and
 * compares by value, so Assert.Equal can check a whole object read back.
 */
using DocumentBuilder.Contracts;
using DocumentBuilder.Core;
using DocumentBuilder.Core.Extensions;
using Newtonsoft.Json;

namespace DocumentBuilder.Tests;

public class HelperTests
{
    public record Sample(string Name, MergeType Type);

    [Fact]
    public void JsonExtensions_write_enums_as_names_and_read_back()
    {
        var json = new Sample("Ada", MergeType.Text).ToJson();

        // Enums come out as their names, so Type is "Text", not a number.
        Assert.Equal("""{"Name":"Ada","Type":"Text"}""", json);
        Assert.Equal(new Sample("Ada", MergeType.Text), json!.FromJson<Sample>());
        Assert.True(new Sample("A", MergeType.XML).JsonEquals(new Sample("A", MergeType.XML)));
        Assert.False(new Sample("A", MergeType.XML).JsonEquals(new Sample("A", MergeType.HTML)));
        // A null object gives null, not the text "null".
        Assert.Null(((object)null!).ToJson());
    }

    [Fact]
    public void TempJsonStringToTypeConverter_lists_the_keys_and_reads_json_held_in_a_string()
    {
        // Unlike ToJson, this converter writes the enum as a number (Text is 2) and puts a Keys
        // array of the property names first.
        var converter = new TempJsonStringToTypeConverter<Sample>();
        // Reads the single item of a one-item array, so the input may be a JSON string as well as
        // an object.
        Sample Read(string json) => JsonConvert.DeserializeObject<Sample[]>($"[{json}]", converter)![0];

        Assert.Equal("""{"Keys":["Name","Type"],"Name":"Ada","Type":2}""", JsonConvert.SerializeObject(new Sample("Ada", MergeType.Text), converter));
        // JsonConvert.ToString quotes and escapes the object text; the converter unwraps that
        // string, and on the next line a string wrapped twice, to the same Sample.
        Assert.Equal(new Sample("Ada", MergeType.Text), Read(JsonConvert.ToString("""{"Name":"Ada","Type":2}""")));
        Assert.Equal(new Sample("Ada", MergeType.Text), Read(JsonConvert.ToString(JsonConvert.ToString("""{"Name":"Ada","Type":2}"""))));
        // A JSON null must throw exactly Exception, because Assert.Throws does not accept
        // subclasses.
        Assert.Throws<Exception>(() => Read("null"));
    }

    [Fact]
    public void GuardExtensions_reject_blank_text_missing_objects_empty_ids_and_disallowed_values()
    {
        Assert.Equal("name", Assert.Throws<ArgumentNullException>(() => " ".ThrowIfNullOrEmpty("name")).ParamName);
        // The second argument becomes the message; splitting at " (" removes the "(Parameter
        // 'item')" suffix that .NET appends.
        Assert.Equal("a reason", Assert.Throws<ArgumentNullException>(() => ((object)null!).ThrowIfNull("item", "a reason")).Message.Split(" (")[0]);
        // Guid.Empty counts as missing.
        Assert.Throws<ArgumentNullException>(() => Guid.Empty.ThrowIfNull("id"));
        Assert.Equal("count", Assert.Throws<ArgumentException>(() => 0.ThrowIfNotAllowed(0, "count", "must not be zero")).ParamName);
        "text".ThrowIfNullOrEmpty("name");
        Guid.NewGuid().ThrowIfNull("id");
        1.ThrowIfNotAllowed(0, "count", "must not be zero");
    }

    [Fact]
    public void MergeHelperStringExtensions_flatten_replace_and_recognise_urls()
    {
        // Only the first array element is flattened, with dotted keys under the prefix and the
        // values as strings: A=1 becomes Root.A="1", and { "A": 2 } is dropped.
        Assert.Equal(new Dictionary<string, object> { ["Root.A"] = "1", ["Root.B.C"] = "x" }, """[{ "A": 1, "B": { "C": "x" } }, { "A": 2 }]""".ToFlattenedDictionary("Root"));
        Assert.Null("".ToFlattenedDictionary());
        // Matching ignores case, "$1" is inserted as written, and on the next line a null
        // replacement removes the match.
        Assert.Equal("Cost: $1 and $1", "Cost: [[PRICE]] and [[price]]".CaseInsensitiveReplace("[[Price]]", "$1"));
        Assert.Equal("Cost: ", "Cost: [[Price]]".CaseInsensitiveReplace("[[Price]]", null!));
        Assert.True("https://example.com/a?b=1".IsValidURL());
        // No scheme is needed; plain text with spaces fails.
        Assert.True("example.com/path".IsValidURL());
        Assert.False("not a link".IsValidURL());
    }
}
