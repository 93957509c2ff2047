/*
 * Renders the DocumentBuilder pages and components with bUnit on top of the seeded screens
 * database, and checks both what they show and what they store. The constructor registers the
 * Blick configuration, then the Blick's own services, then the back end through
 * AddDocumentBuilder, so components resolve UI and data services from one container. Tests act on
 * the markup through On, which finds an element and fires its event on the renderer's dispatcher.
 * They then wait for the re-render and read results back through the query services. Later tests
 * cover the Blick's metadata and licence registration, the templates API client and query-string
 * binding.
 */
using Bunit;
using DocumentBuilder.Builder.Configuration;
using DocumentBuilder.Builder.StartupExtensions;
using DocumentBuilder.Core.Commands;
using DocumentBuilder.Core.Model;
using DocumentBuilder.Core.Model.Template;
using DocumentBuilder.Core.Queries;
using DocumentBuilder.UI.Components;
using DocumentBuilder.UI.Components.BlazorQueryStringHandling;
using DocumentBuilder.UI.Components.Operations;
using DocumentBuilder.UI.Components.Pages;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Syncfusion.Licensing;

namespace DocumentBuilder.Tests;

/// <summary>
/// The Blick's screens as a host joins them: its own services, then the back end's start work.
/// </summary>
public class ScreenTests : BunitContext, IClassFixture<SeededScreensDatabase>
{
    /// <summary>
    /// Used by tests to read back, through the query services, what the screens stored.
    /// </summary>
    private readonly SeededScreensDatabase _database;

    public ScreenTests(SeededScreensDatabase database)
    {
        _database = database;
        // Loose mode makes JS interop calls that no test has planned return defaults instead of
        // failing the render. The ten-second timeout covers waits on data that loads
        // asynchronously.
        JSInterop.Mode = JSRuntimeMode.Loose;
        DefaultWaitTimeout = TimeSpan.FromSeconds(10);
        // The configuration is registered as a singleton so the Blick's services can read its
        // DocumentBuilderBlick section from the container.
        Services.AddSingleton(BlickConfiguration(TestEnvironment.RemoteServices + "/"));
        new DocumentBuilderBlick().ConfigureServices(Services);
        Services.AddDocumentBuilder(database.AppConfiguration, new FileHandlerConfiguration(), new RecordingErrorLogger());
    }

    /// <summary>
    /// Builds the DocumentBuilderBlick settings in memory. The sample store name keeps a [[Group]]
    /// token. The licence key defaults to null, and the licence test shows that a null or blank key
    /// registers no licence.
    /// </summary>
    private static IConfiguration BlickConfiguration(string apiBaseURL, string? licenceKey = null) =>
        new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["DocumentBuilderBlick:APIBaseURL"] = apiBaseURL,
            ["DocumentBuilderBlick:TenantCode"] = "acme",
            ["DocumentBuilderBlick:SampleDataStoreName"] = TestEnvironment.RemoteServices + "/samples/[[Group]]",
            ["DocumentBuilderBlick:SyncfusionLicenseKey"] = licenceKey
        }).Build();

    /// <summary>
    /// Looks a content up by its content friendly ID in the acme group, the tenant the Blick is
    /// configured with.
    /// </summary>
    private Task<TemplateContent> Content(string friendlyID) =>
        _database.Get<ITemplateContentQueries>().GetByFriendlyIDAndByGroup(friendlyID, "acme");

    /// <summary>
    /// Renders the widget for acme and waits for the first body row, because contents arrive after
    /// the first render. Callers can then rely on the table being filled.
    /// </summary>
    private IRenderedComponent<MessageTemplateContent> RenderList(bool showEnabledSwitch = false)
    {
        var list = Render<MessageTemplateContent>(p => p.Add(c => c.TenantCode, "acme").Add(c => c.ShowEnabledSwitch, showEnabledSwitch));
        list.WaitForElement("tbody tr");
        return list;
    }

    /// <summary>
    /// Finds and triggers in one step on the renderer, so a render in between cannot go stale.
    /// </summary>
    private static Task On<T>(IRenderedComponent<T> component, string selector, Action<AngleSharp.Dom.IElement> trigger, string? text = null) where T : IComponent =>
        component.InvokeAsync(() => trigger(component.FindAll(selector).First(e => text is null || e.TextContent == text)));

    [Fact]
    public void The_message_templates_page_lists_the_tenant_contents_under_category_headers_with_their_audience()
    {
        var page = Render<MessageTemplatesPage>();

        // Waiting for a header row makes sure the data has loaded before any rows are counted.
        page.WaitForElement("tr.templatelist-category-header");
        // Rows are grouped under one header row per category, Onboarding before Account. The first
        // three cells hold the template name with the content friendly ID in parentheses, the
        // message type, and the audience.
        Assert.Equal(["Onboarding", "Account"], page.FindAll("tr.templatelist-category-header").Select(r => r.TextContent));
        Assert.Equal(["Name", "Type", "Audience", "Subject", " "], page.FindAll("th").Select(h => h.TextContent));
        var rows = page.FindAll("tbody tr:not(.templatelist-category-header)");
        Assert.Equal(["WelcomeEmail (Welcome Email - Default)", "Email", "Customers"], rows[0].Children.Take(3).Select(c => c.TextContent));
        Assert.Equal(["ResetPasswordSMS (Reset Password SMS)", "SMS", "Staff"], rows[1].Children.Take(3).Select(c => c.TextContent));
    }

    [Fact]
    public async Task Saving_edited_content_stores_it()
    {
        var list = RenderList();

        await On(list, "button", b => b.Click(), "Edit Content");
        list.WaitForElement("#subjectInput");
        // The open editor offers a copy button for each declared merge tag, here [[FirstName]].
        Assert.Contains(list.FindAll("[data-copy-value]"), button => button.GetAttribute("data-copy-value") == "[[FirstName]]");
        // Submitting a 1001-character subject shows an error alert and leaves the form open, so
        // the valid subject is entered into the same form.
        await On(list, "#subjectInput", i => i.Change(new string('x', 1001)));
        await On(list, "#templateAddNewForm", f => f.Submit());
        list.WaitForElement(".alert-danger");
        await On(list, "#subjectInput", i => i.Change("Welcome aboard, [[FirstName]]"));
        await On(list, "#templateAddNewForm", f => f.Submit());

        // A successful save closes the form and clears the alert. The stored row has the new
        // subject, and UpdatedBy reads Unknown User.
        list.WaitForAssertion(() => Assert.Empty(list.FindAll("#templateAddNewForm")));
        Assert.Empty(list.FindAll(".alert-danger"));
        var stored = await Content("Welcome Email - Default");
        Assert.Equal(("Welcome aboard, [[FirstName]]", "Unknown User"), (stored.Subject, stored.UpdatedBy));
    }

    [Fact]
    public async Task Switching_off_asks_first_cancel_puts_it_back_and_switching_on_saves()
    {
        var list = RenderList(showEnabledSwitch: true);

        // Turning the switch off first asks for confirmation and names the content. Cancel leaves
        // the switch checked and the stored row enabled, so nothing is saved before the user
        // confirms.
        await On(list, "input.e-switch", s => s.Change(false));
        list.WaitForAssertion(() => Assert.Contains("Stop sending 'WelcomeEmail (Welcome Email - Default)'?", list.Markup));
        await On(list, "button", b => b.Click(), "Cancel");
        Assert.True(list.Find("input.e-switch").HasAttribute("checked"));
        Assert.True((await Content("Welcome Email - Default")).IsEnabled);

        // Confirming with Stop sending stores IsEnabled false and shows Saved.
        await On(list, "input.e-switch", s => s.Change(false));
        await On(list, "button", b => b.Click(), "Stop sending");
        list.WaitForAssertion(() => Assert.Contains("Saved", list.Markup));
        Assert.False((await Content("Welcome Email - Default")).IsEnabled);

        // Awaited through to the end of the save, which runs without a dialog.
        await list.Find("input.e-switch").ChangeAsync(new ChangeEventArgs { Value = true });
        Assert.DoesNotContain("Stop Sending?", list.Markup);
        Assert.True((await Content("Welcome Email - Default")).IsEnabled);
    }

    [Fact]
    public async Task Tags_the_template_does_not_declare_are_named_in_a_warning()
    {
        var welcome = await Content("Welcome Email - Default");
        // A content in its own group, warned, uses tokens against the WelcomeEmail template's
        // fields. [[firstname]] matches a declared field ignoring case and stays out of the
        // warning. Nickname appears twice in different case and Pet sits inside ReplaceIfNull;
        // each is named once, in its first spelling.
        await _database.Get<ITemplateContentCommands>().Create(new TemplateContent { _id = Guid.NewGuid(), TemplateID = welcome.TemplateID, FriendlyID = "Welcome", GroupName = "warned", Subject = "Hi [[firstname]]", Content = "[[Nickname]] [[=ReplaceIfNull(Pet)]] [[nickname]]" });

        // ShowUndeclaredTagWarnings turns on the warning row for the warned tenant.
        var list = Render<MessageTemplateContent>(p => p.Add(c => c.TenantCode, "warned").Add(c => c.ShowUndeclaredTagWarnings, true));

        list.WaitForAssertion(() => Assert.Equal("There is a problem with template: remove [[Nickname]], [[Pet]] from content.", list.Find(".templatelist-undeclared-tag-warning").TextContent));
    }

    [Fact]
    public async Task View_merge_guides_without_an_id_and_shows_the_merged_sample_with_one()
    {
        // Without a templateContentID in the query string, the page shows guidance. After
        // navigation adds one, the page loads that content, merges it with the group's sample data
        // and shows the result.
        var page = Render<ViewMergePage>();
        var sms = await Content("Reset Password SMS");

        Assert.Contains("Select a template from", page.Markup);
        Services.GetRequiredService<NavigationManager>().NavigateTo($"/document-builder/view-merge?templateContentID={sms._id}&group=acme");
        // The merged body is placed in the textarea's value attribute, and the subject is shown in
        // the .row element.
        page.WaitForAssertion(() => Assert.Equal("Your temporary password is tulip-42", page.Find("textarea").GetAttribute("value")));
        Assert.Equal("Subject: Password reset", page.Find(".row").TextContent);
        var yaml = page.Find(".e-acrdn-content").TextContent;
        Assert.Contains("Company Name: Acme & Sons", yaml);
        Assert.DoesNotContain("acme-sample", yaml);

        // Navigating to a second content re-renders the same page instance with the new subject,
        // so the page follows query-string changes made after its first render.
        Services.GetRequiredService<NavigationManager>().NavigateTo($"/document-builder/view-merge?templateContentID={(await Content("Welcome Email - Default"))._id}&group=acme");
        page.WaitForAssertion(() => Assert.StartsWith("Subject: Welcome", page.Find(".row").TextContent));
    }

    [Fact]
    public void A_sample_that_cannot_be_merged_shows_the_error()
    {
        // A random content ID matches no stored content, so the sample component shows an error
        // alert rather than throwing.
        var sample = Render<ViewMergeSample>(p => p.Add(x => x.TemplateContentID, Guid.NewGuid()).Add(x => x.SampleDataStoreName, TestEnvironment.RemoteServices + "/samples/[[Group]]").Add(x => x.Group, "acme"));

        sample.WaitForElement(".alert-danger");
    }

    [Fact]
    public async Task The_blick_describes_itself_and_registers_a_licence_key_only_when_one_is_configured()
    {
        var blick = new DocumentBuilderBlick();
        // The Blick exposes one navigation item with two child routes, and one widget,
        // MessageTemplateContent.
        var navigation = Assert.Single(blick.GetNavItems());

        Assert.Equal(("DocumentBuilder", "TELTATRO"), (blick.Name, blick.Group));
        // Version must start with digits in major.minor form.
        Assert.Matches(@"^\d+\.\d+", blick.Version);
        Assert.Equal(["/document-builder/message-templates", "/document-builder/view-merge"], navigation.Children!.Select(c => c.Route));
        Assert.Equal(typeof(MessageTemplateContent), Assert.Single(blick.GetWidgets()).ComponentType);
        // For each key a fresh container is built and its hosted services are started, and then
        // the static SyncfusionLicenseProvider.LicenseKey is read. A blank key leaves it null,
        // while a real key is stored.
        foreach (var licenceKey in new[] { " ", "configured-key" })
        {
            var services = new ServiceCollection().AddSingleton(BlickConfiguration("http://127.0.0.1/", licenceKey));
            blick.ConfigureServices(services);
            foreach (var hostedService in services.BuildServiceProvider().GetServices<IHostedService>())
            {
                await hostedService.StartAsync(CancellationToken.None);
            }
            Assert.Equal(licenceKey == " " ? null : licenceKey, SyncfusionLicenseProvider.LicenseKey);
        }
    }

    [Fact]
    public async Task TemplatesQuery_reads_and_writes_the_templates_API_and_throws_on_a_failure()
    {
        var templatesQuery = Services.GetRequiredService<ITemplatesQuery>();
        var template = new Template { _id = Guid.NewGuid(), TemplateName = "From the screens", MessageType = MessageType.Sms };
        // A second container whose API base URL points at a path that serves no templates API. Its
        // GetAll must throw HttpRequestException rather than return an empty list.
        var elsewhere = new ServiceCollection().AddSingleton(BlickConfiguration(TestEnvironment.RemoteServices + "/nothing-here/"));
        new DocumentBuilderBlick().ConfigureServices(elsewhere);

        // Update writes through the templates API, and GetAll then returns the stored template
        // with its SMS message type.
        await templatesQuery.Update(template);

        Assert.Contains(await templatesQuery.GetAll(), t => t._id == template._id && t.MessageType == MessageType.Sms);
        await Assert.ThrowsAsync<HttpRequestException>(() => elsewhere.BuildServiceProvider().GetRequiredService<ITemplatesQuery>().GetAll());
    }

    [Fact]
    public void Marked_properties_are_read_from_and_written_to_the_query_string()
    {
        var component = Render<QueryComponent>().Instance;
        var navigation = Services.GetRequiredService<NavigationManager>();
        // From page=3&Q=a%20b&NotMarked=x&size=5, names match ignoring case: page goes to Page, Q
        // to Search (marked as q) and size to Size. Values are decoded and converted to int, and
        // NotMarked has no attribute, so it stays null.
        navigation.NavigateTo("/list?page=3&Q=a%20b&NotMarked=x&size=5");

        component.SetParametersFromQueryString(navigation);
        var read = (component.Page, component.Search, component.NotMarked, component.Size);
        // Writing back sets page=4 and removes q because Search is null. Unmarked parameters such
        // as NotMarked=x and unchanged ones such as size=5 stay in place.
        component.Page = 4;
        component.Search = null;
        component.UpdateQueryString(navigation);

        Assert.Equal((3, "a b", (string?)null, (int?)5), read);
        Assert.Equal("http://localhost/list?page=4&NotMarked=x&size=5", navigation.Uri);
    }

    /// <summary>
    /// Component used only by this test, with marked int, string and nullable int properties and
    /// one unmarked property. It covers conversion, a custom parameter name and exclusion.
    /// </summary>
    private sealed class QueryComponent : ComponentBase
    {
        [QueryStringParameter]
        public int Page { get; set; }

        [QueryStringParameter("q")]
        public string? Search { get; set; }

        public string? NotMarked { get; set; }

        [QueryStringParameter]
        public int? Size { get; set; }
    }
}
