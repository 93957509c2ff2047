/*
 * Routable page that reads templateContentID and group from the query string and passes them, with
 * the configured sample data store, to ViewMergeSample. Without a template ID it shows a hint
 * linking to the templates page instead.
 */
using DocumentBuilder.UI.Components.Configuration;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Options;

namespace DocumentBuilder.UI.Components.Pages;

[Route("/document-builder/view-merge")]
public class ViewMergePage : ComponentBase
{
    [Parameter]
    [SupplyParameterFromQuery]
    public Guid TemplateContentID { get; set; }

    [Parameter]
    [SupplyParameterFromQuery]
    public string? Group { get; set; }

    [Inject]
    private IOptions<DocumentBuilderBlickConfiguration> Options { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // With no templateContentID in the query the Guid stays Empty, so the hint is shown rather
        // than querying an empty ID.
        if (TemplateContentID == Guid.Empty)
        {
            builder.AddMarkupContent(
                0,
                "<div class=\"alert alert-info\">\n        Select a template from <a href=\"/document-builder/message-templates\">Message Templates</a>, or deep-link with\n        <code>?templateContentID=&lt;guid&gt;</code> (optional <code>&amp;group=&lt;name&gt;</code>) to preview its merged output.\n    </div>\n"
            );
            return;
        }

        builder.OpenComponent<ViewMergeSample>(1);
        builder.AddAttribute(2, "TemplateContentID", TemplateContentID);
        builder.AddAttribute(3, "SampleDataStoreName", Options.Value.SampleDataStoreName);
        // A null group becomes an empty string, so the child always gets a non-null Group.
        builder.AddAttribute(4, "Group", Group ?? string.Empty);
        builder.CloseComponent();
    }
}
