/*
 * Routable page that renders MessageTemplateContent with the configured tenant code and sample
 * data store name, with grouping by category and audience display switched on.
 */
using DocumentBuilder.UI.Components.Configuration;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Options;

namespace DocumentBuilder.UI.Components.Pages;

[Route("/document-builder/message-templates")]
public class MessageTemplatesPage : ComponentBase
{
    [Inject]
    private IOptions<DocumentBuilderBlickConfiguration> Options { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers 0–4 are fixed per call site so the renderer can match frames between
        // renders.
        builder.OpenComponent<MessageTemplateContent>(0);
        builder.AddAttribute(1, "TenantCode", Options.Value.TenantCode);
        builder.AddAttribute(2, "SampleDataStoreName", Options.Value.SampleDataStoreName);
        builder.AddAttribute(3, "GroupByCategory", true);
        builder.AddAttribute(4, "ShowAudience", true);
        builder.CloseComponent();
    }
}
