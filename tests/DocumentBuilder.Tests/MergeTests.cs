using DocumentBuilder.Contracts;
using DocumentBuilder.Core;
using DocumentBuilder.Core.Model;
using DocumentBuilder.Core.Model.Template;
using DocumentBuilder.Core.Model.Template.Parts;

namespace DocumentBuilder.Tests;

[Collection(nameof(SeededDatabase))]
public class MergeTests(SeededDatabase database)
{
    private static TemplateContentWithTemplate Letter(string subject, string content, params MergeField[] mergeFields) =>
        new(new Template { TemplateName = "Letter", MergeFields = mergeFields }, new TemplateContent { Subject = subject, Content = content });

    [Fact]
    public async Task PerformMerge_fills_escapes_replaces_nulls_and_strips_unresolved_tokens()
    {
        var letter = Letter("For [[Name]]", "<p>[[name]] of [[=ReplaceIfNull(City)]][[Unknown]]</p>",
            new MergeField { FriendlyName = "Name", FullyQualifiedName = "Customer.Name" },
            new MergeField { FriendlyName = "City", FullyQualifiedName = "City", ReplaceIfNull = "your town" });

        var result = await database.Get<BuilderCommands>().PerformMerge(letter, null,
            [new MergeFieldWithValue { Name = "Customer.Name", Value = "Tom & <Jerry>" }, new MergeFieldWithValue { Name = "City", Value = "" }],
            CommonMergeValueTransformers.MergeValueTransformersForHTML);

        Assert.Equal("For Tom &amp; &lt;Jerry&gt;", result!.Subject);
        Assert.Equal("<p>Tom &amp; &lt;Jerry&gt; of your town</p>", result.Content);
        Assert.Equal("Tom & <Jerry>", result.MergeSourceData!["Customer.Name"]);
    }
}
