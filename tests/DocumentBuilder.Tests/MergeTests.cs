/*
 * Exercises the merge pipeline against a shared seeded database fixture. MergeTests builds a
 * template in memory and checks token substitution and HTML escaping through PerformMerge.
 * BuildDocumentTests goes through BuildDocument, which looks content up by friendly ID and group,
 * merges it and writes a history row that a later query reads back. MergeValueTests drives
 * MergeFieldQueryBuilder against a local HTTP endpoint by chaining Add calls before Build, and
 * checks merge-type parsing and transformer selection. All three classes sit in the SeededDatabase
 * collection, so xUnit runs them one after another against the same data.
 */
using DocumentBuilder.Contracts;
using DocumentBuilder.Core;
using DocumentBuilder.Core.Model;
using DocumentBuilder.Core.Model.Template;
using DocumentBuilder.Core.Merge;
using DocumentBuilder.Core.Model.Template.Parts;
using DocumentBuilder.Core.Queries;

namespace DocumentBuilder.Tests;

/// <summary>
/// Membership in the SeededDatabase collection makes xUnit hand the one shared fixture to the
/// primary constructor. Every test here therefore sees the same seeded rows, plus any rows that
/// earlier tests wrote.
/// </summary>
[Collection(nameof(SeededDatabase))]
public class MergeTests(SeededDatabase database)
{
    /// <summary>
    /// Builds a template and content pair in memory without touching the database, so PerformMerge
    /// can be checked on exact text. Each merge field maps the token name used in the text to the
    /// fully qualified name that values are supplied under.
    /// </summary>
    private static TemplateContentWithTemplate Letter(string subject, string content, params MergeField[] mergeFields) =>
        new(new Template { TemplateName = "Letter", MergeFields = mergeFields }, new TemplateContent { Subject = subject, Content = content });

    [Fact]
    public async Task PerformMerge_fills_escapes_replaces_nulls_and_strips_unresolved_tokens()
    {
        // Tokens match field names ignoring case, so [[name]] resolves through Name.
        // [[=ReplaceIfNull(X)]] falls back to the field's ReplaceIfNull both when the value is
        // empty (City is supplied as "") and when it is absent (Country gets no value).
        // [[Unknown]] matches no declared field and is removed from the output.
        var letter = Letter("For [[Name]]", "<p>[[name]] of [[=ReplaceIfNull(City)]] in [[=ReplaceIfNull(Country)]][[Unknown]]</p>",
            new MergeField { FriendlyName = "Name", FullyQualifiedName = "Customer.Name" },
            new MergeField { FriendlyName = "City", FullyQualifiedName = "City", ReplaceIfNull = "your town" },
            new MergeField { FriendlyName = "Country", FullyQualifiedName = "Country", ReplaceIfNull = "your land" });

        // Values are keyed by FullyQualifiedName, such as Customer.Name, not by the token name.
        // The HTML transformers escape each value as it is inserted.
        var result = await database.Get<BuilderCommands>().PerformMerge(letter, null,
            [new MergeFieldWithValue { Name = "Customer.Name", Value = "Tom & <Jerry>" }, new MergeFieldWithValue { Name = "City", Value = "" }],
            CommonMergeValueTransformers.MergeValueTransformersForHTML);

        // Escaping applies to the subject as well as the body: & becomes &amp;, and < and > become
        // &lt; and &gt;.
        Assert.Equal("For Tom &amp; &lt;Jerry&gt;", result!.Subject);
        Assert.Equal("<p>Tom &amp; &lt;Jerry&gt; of your town in your land</p>", result.Content);
        // MergeSourceData keeps the raw supplied value under its full name. Escaping therefore
        // changes only the merged text, not the record of what went in.
        Assert.Equal("Tom & <Jerry>", result.MergeSourceData!["Customer.Name"]);
    }
}

[Collection(nameof(SeededDatabase))]
public class BuildDocumentTests(SeededDatabase database)
{
    [Fact]
    public async Task BuildDocument_finds_by_template_or_content_friendly_id_and_records_history()
    {
        var builder = database.Get<BuilderCommands>();

        // TemplateFriendlyID accepts either a template's friendly ID (WelcomeEmail) or a content's
        // friendly ID (Reset Password SMS), and either one is resolved within the given group.
        var byTemplate = await builder.BuildDocument(new DocumentParameters
        {
            TemplateFriendlyID = "WelcomeEmail", Group = "acme",
            MergeFieldWithValues = [new MergeFieldWithValue { Name = "Customer.FirstName", Value = "Ada" }]
        });
        var byContent = await builder.BuildDocument(new DocumentParameters
        {
            TemplateFriendlyID = "Reset Password SMS", Group = "acme",
            MergeFieldWithValues = [new MergeFieldWithValue { Name = "Password", Value = "tulip-7" }]
        });

        Assert.True(byTemplate.TemplateWasFound);
        Assert.Equal("Welcome, Ada", byTemplate.Subject);
        Assert.Equal("Your temporary password is tulip-7", byContent.Content);
        // History rows are keyed by content ID, so the content is fetched first to get its _id.
        // MergeSourceDataJson holds the supplied values, which is why it contains the password.
        var content = await database.Get<ITemplateContentQueries>().GetByFriendlyIDAndByGroup("Reset Password SMS", "acme");
        var history = await database.Get<IDocumentResultHistoryQueries>().GetByTemplateContentID(content._id);
        Assert.Contains(history, h => h.Content == byContent.Content && h.MergeSourceDataJson!.Contains("tulip-7"));
    }

    [Fact]
    public async Task A_template_without_content_in_the_group_is_not_found()
    {
        // The ResetPasswordSMS template has content in acme but none in globex. The result
        // therefore reports TemplateWasFound false with null Content rather than throwing.
        var result = await database.Get<BuilderCommands>().BuildDocument(new DocumentParameters { TemplateFriendlyID = "ResetPasswordSMS", Group = "globex" });

        Assert.False(result.TemplateWasFound);
        Assert.Null(result.Content);
    }

    [Fact]
    public async Task A_failing_history_write_is_logged_and_the_document_still_returned()
    {
        // A 1200-character value makes the history write fail, as the logged error below shows,
        // while the merge itself still succeeds.
        var tooLongForTheHistory = new string('x', 1200);

        var result = await database.Get<BuilderCommands>().BuildDocument(new DocumentParameters
        {
            TemplateFriendlyID = "WelcomeEmail", Group = "acme",
            MergeFieldWithValues = [new MergeFieldWithValue { Name = "Customer.FirstName", Value = tooLongForTheHistory }]
        });

        Assert.Equal("Welcome, " + tooLongForTheHistory, result.Subject);
        // The failure goes to the fixture's recording error logger with this message prefix, and
        // BuildDocument still returns the merged document instead of throwing.
        Assert.Contains(database.ErrorLogger.Errors, e => e.StartsWith("Could not save DocumentResultHistory...Proceeding without it"));
    }

    [Fact]
    public async Task The_four_link_fields_are_shortened_and_the_employee_image_is_lifted_out()
    {
        // Only these four names are replaced by short links. The same kind of URL under OtherLink
        // passes through unchanged, and EmployeeImageUrl is also reported on its own as
        // IncludedImageUrl.
        string[] links = ["EmployeeLink", "SignUpLink", "ServiceTermsLink", "RequestCarBackLink"];
        // The content is the six tokens joined by single spaces. Splitting the merged text on
        // spaces then gives one item per token in the same order, as long as no merged value
        // contains a space.
        var letter = new TemplateContentWithTemplate(
            new Template { TemplateName = "Links", MergeFields = [.. links.Append("EmployeeImageUrl").Append("OtherLink").Select(n => new MergeField { FriendlyName = n, FullyQualifiedName = n })] },
            new TemplateContent { Content = string.Join(" ", links.Append("EmployeeImageUrl").Append("OtherLink").Select(n => $"[[{n}]]")) });
        var values = links.Append("EmployeeImageUrl").Append("OtherLink").Select(n => new MergeFieldWithValue { Name = n, Value = $"https://example.com/{n}?a=1" });

        // Null transformers mean values are inserted without escaping, so the unshortened last URL
        // compares character for character.
        var result = await database.Get<BuilderCommands>().PerformMerge(letter, null, [.. values], null);

        var merged = result!.Content!.Split(' ');
        // Each of the first four merged values is a short link under the remote services base
        // address at /s/.
        Assert.All(merged.Take(4), link => Assert.StartsWith(TestEnvironment.RemoteServices + "/s/", link));
        Assert.Equal("https://example.com/OtherLink?a=1", merged[^1]);
        Assert.Equal("https://example.com/EmployeeImageUrl?a=1", result.IncludedImageUrl);
        // Redirects are turned off so the short link's own response can be inspected. Its Location
        // header must be the original SignUpLink URL, which shows that the short link maps back to
        // the value it replaced.
        using var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
        Assert.Equal("https://example.com/SignUpLink?a=1", (await client.GetAsync(merged[1])).Headers.Location!.ToString());
    }
}

[Collection(nameof(SeededDatabase))]
public class MergeValueTests(SeededDatabase database)
{
    [Fact]
    public async Task Lookups_flatten_json_under_the_root_keep_html_whole_send_credentials_and_blank_a_failure()
    {
        // Serves each path with the given content type and body, and records the headers of each
        // request for the checks below.
        using var endpoint = new LocalHttpEndpoint(new()
        {
            ["/customer/42"] = ("application/json", """{ "Name": "Ada", "Address": { "City": "Paris" } }"""),
            ["/banner"] = ("text/html", "<b>Hi</b>"),
            ["/broken"] = ("application/json", "not json")
        });
        // [[Id]] in the Customer URI is filled from the dictionary passed to
        // AddMergeFieldsFromMergeLookups, which makes the path customer/42. AccessKey is sent as
        // an accessKey header and BearerToken as an Authorization header with the Bearer prefix.
        MergeLookup[] lookups =
        [
            new() { RootName = "Customer", Uri = endpoint.BaseUrl + "customer/[[Id]]", AccessKey = "key-1", BearerToken = "token-1" },
            new() { RootName = "Banner", Uri = endpoint.BaseUrl + "banner", ContentType = "text/html" },
            new() { RootName = "Broken", Uri = endpoint.BaseUrl + "broken" }
        ];

        // JSON is flattened into dotted names under RootName, so Address.City becomes
        // Customer.Address.City. The text/html body is kept whole under its root name, and a body
        // that cannot be parsed as JSON yields an empty string for its root name instead of an
        // exception.
        var values = new Core.Merge.MergeFieldQueryBuilder(database.Get<IHttpClientFactory>())
            .AddMergeFieldsFromMergeLookups(lookups, new Dictionary<string, string> { ["Id"] = "42" })
            .Build().ToDictionary(v => v.Name!, v => v.Value);

        Assert.Equal("Ada", values["Customer.Name"]);
        Assert.Equal("Paris", values["Customer.Address.City"]);
        Assert.Equal("<b>Hi</b>", values["Banner"]);
        Assert.Equal("", values["Broken"]);
        // The first recorded request is the Customer lookup, the only lookup that carries
        // credentials.
        Assert.Equal("key-1", endpoint.RequestHeaders[0]["accessKey"]);
        Assert.Equal("Bearer token-1", endpoint.RequestHeaders[0]["Authorization"]);
    }

    [Fact]
    public void The_first_source_of_a_name_wins()
    {
        using var endpoint = new LocalHttpEndpoint(new()
        {
            ["/lookup"] = ("application/json", """{ "Name": "from lookup" }"""),
            ["/record"] = ("application/json", """[{ "Name": "from record", "Id": 7 }, { "Id": 8 }]""")
        });

        // Sources are added in the order lookup, record URL, raw record, manual, and for a name
        // given by more than one source the earliest value wins. Name comes from the lookup. Id is
        // 7 from the record array's first element, not 8 from its second element or 9 from the raw
        // record. Extra is 5 from the raw record, not the manual value, and Other comes from the
        // manual list, the only source that has it.
        var values = new Core.Merge.MergeFieldQueryBuilder(database.Get<IHttpClientFactory>())
            .AddMergeFieldsFromMergeLookups([new MergeLookup { Uri = endpoint.BaseUrl + "lookup" }])
            .AddMergeFieldsFromDataListRecordURL(endpoint.BaseUrl + "record", null, null)
            .AddMergeFieldsFromRawDataListRecord(new Dictionary<string, object> { ["Id"] = 9, ["Extra"] = 5 })
            .AddMergeFieldsManually([new MergeFieldWithValue { Name = "Extra", Value = "manual" }, new MergeFieldWithValue { Name = "Other", Value = "manual" }])
            .Build().ToDictionary(v => v.Name!, v => v.Value);

        // After Build every value is a string, so the numbers 7 and 5 compare as "7" and "5". A
        // lookup without RootName contributes its keys with no prefix.
        Assert.Equal(new Dictionary<string, string?> { ["Name"] = "from lookup", ["Id"] = "7", ["Extra"] = "5", ["Other"] = "manual" }, values);
    }

    [Fact]
    public void Merge_types_transformers_and_parameter_defaults()
    {
        // The input is trimmed and case is ignored. Null, Website and any unknown name such as pdf
        // fall back to HTML, while both plain and text map to Text.
        Assert.Equal(MergeType.HTML, MergeFunctions.GetMergeTypeFromString(null));
        Assert.Equal(MergeType.HTML, MergeFunctions.GetMergeTypeFromString(" Website "));
        Assert.Equal(MergeType.XML, MergeFunctions.GetMergeTypeFromString("xml"));
        Assert.Equal(MergeType.Text, MergeFunctions.GetMergeTypeFromString("plain"));
        Assert.Equal(MergeType.Text, MergeFunctions.GetMergeTypeFromString("TEXT"));
        Assert.Equal(MergeType.HTML, MergeFunctions.GetMergeTypeFromString("pdf"));

        // XML selects the SharePoint XML transformer set and HTML selects the HTML set, each
        // returned as the same shared instance. Text gets an empty set, so text merges insert
        // values as given. The HTML set's first entry replaces with &amp;.
        Assert.Same(CommonMergeValueTransformers.MergeValueTransformersForSharePointXML, CommonMergeValueTransformers.GetMergeValueTransformersBasedOnType(MergeType.XML));
        Assert.Same(CommonMergeValueTransformers.MergeValueTransformersForHTML, CommonMergeValueTransformers.GetMergeValueTransformersBasedOnType(MergeType.HTML));
        Assert.Empty(CommonMergeValueTransformers.GetMergeValueTransformersBasedOnType(MergeType.Text));
        Assert.Equal("&amp;", CommonMergeValueTransformers.MergeValueTransformersForHTML[0].ReplacementString);

        // The parameterless DocumentParametersSource defaults to the HTML transformers, and
        // passing false leaves the list empty.
        Assert.Same(CommonMergeValueTransformers.MergeValueTransformersForHTML, new DocumentParametersSource().MergeValueTransformers);
        Assert.Empty(new DocumentParametersSource(false).MergeValueTransformers!);
    }
}
