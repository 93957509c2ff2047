// Stand-in for Syncfusion's Blazor components (not served here): plain Blazor markup, no licence logic.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Syncfusion.Blazor.DropDowns;

/// <summary>Only declared by callers, never rendered: an empty <c>&lt;select&gt;</c>.</summary>
public class SfDropDownList<TValue, TItem> : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "select");
        builder.AddAttribute(1, "class", "e-dropdownlist");
        builder.CloseElement();
    }
}
