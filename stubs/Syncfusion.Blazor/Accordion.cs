// Stand-in for Syncfusion's Blazor components (not served here): plain Blazor markup, no licence logic.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Syncfusion.Blazor.Navigations;

public class SfAccordion : ComponentBase
{
    [Parameter] public string? Width { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// Renders a plain div with no expand or collapse handling, unlike Syncfusion's accordion,
    /// which toggles items when their header is clicked.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "e-accordion");
        builder.AddAttribute(2, "style", Width is null ? null : $"width: {Width};");
        builder.AddContent(3, ChildContent);
        builder.CloseElement();
    }
}

public class AccordionItems : ComponentBase
{
    [Parameter] public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder) => builder.AddContent(0, ChildContent);
}

/// <summary>One always-expanded item: a header div and a content div holding the text.</summary>
public class AccordionItem : ComponentBase
{
    [Parameter] public string? Header { get; set; }
    [Parameter] public string? Content { get; set; }
    [Parameter] public string? CssClass { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "e-acrdn-item");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "e-acrdn-header");
        builder.AddContent(4, Header);
        builder.CloseElement();
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", $"e-acrdn-content {CssClass}".TrimEnd());
        builder.AddContent(7, Content);
        builder.CloseElement();
        builder.CloseElement();
    }
}
