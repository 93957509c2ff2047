// Stand-in for Syncfusion's Blazor components (not served here): plain Blazor markup, no licence logic.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Syncfusion.Blazor.Popups;

public enum Position
{
    TopLeft,
    TopCenter,
    TopRight,
    BottomLeft,
    BottomCenter,
    BottomRight,
}

public class TooltipEventArgs
{
}

/// <summary>Wraps its content in a div whose <c>title</c> is the tooltip text.</summary>
public class SfTooltip : ComponentBase
{
    [Parameter] public string? ID { get; set; }
    [Parameter] public string? Target { get; set; }
    [Parameter] public string? OpensOn { get; set; }
    [Parameter] public string? Content { get; set; }
    [Parameter] public Position Position { get; set; } = Position.TopCenter;
    [Parameter] public bool WindowCollision { get; set; }
    [Parameter] public EventCallback<TooltipEventArgs> OnOpen { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// Target, OpensOn, Position and WindowCollision are ignored here: the browser's own title tip
    /// shows, and OnOpen fires on every mouse entry.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "id", ID);
        builder.AddAttribute(2, "class", "e-tooltip-wrap");
        builder.AddAttribute(3, "title", Content);
        builder.AddAttribute(4, "onmouseenter", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnOpen.InvokeAsync(new TooltipEventArgs())));
        builder.AddContent(5, ChildContent);
        builder.CloseElement();
    }
}
