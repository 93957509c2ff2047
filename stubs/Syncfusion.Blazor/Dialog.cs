// Stand-in for Syncfusion's Blazor components (not served here): plain Blazor markup, no licence logic.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Syncfusion.Blazor.Popups;

public class BeforeCloseEventArgs
{
}

public class OverlayModalClickEventArgs
{
}

/// <summary>
/// A dialog. Its <see cref="ChildContent"/> (holding <see cref="DialogTemplates"/> and
/// <see cref="DialogEvents"/>) is always rendered so those children can register; the header,
/// close button and content are only rendered while <see cref="Visible"/>.
/// </summary>
public class SfDialog : ComponentBase
{
    [Parameter] public string? ID { get; set; }
    [Parameter] public string? Width { get; set; }
    [Parameter] public string? MinHeight { get; set; }
    [Parameter] public bool IsModal { get; set; }
    [Parameter] public bool Visible { get; set; }
    [Parameter] public EventCallback<bool> VisibleChanged { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }

    internal DialogTemplates? Templates { get; set; }
    internal DialogEvents? Events { get; set; }

    public Task ShowAsync() => SetVisibleAsync(true);

    public Task HideAsync() => SetVisibleAsync(false);

    private async Task SetVisibleAsync(bool visible)
    {
        Visible = visible;
        await VisibleChanged.InvokeAsync(visible);
        await InvokeAsync(StateHasChanged);
    }

    internal async Task CloseFromButtonAsync()
    {
        if (Events is not null)
        {
            await Events.OnClose.InvokeAsync(new BeforeCloseEventArgs());
        }

        await HideAsync();
    }

    private Task OnOverlayClickAsync() =>
        Events?.OnOverlayModalClick.InvokeAsync(new OverlayModalClickEventArgs()) ?? Task.CompletedTask;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The children come first, so they have their new parameters before DialogBody
        // (queued after them) reads the templates.
        builder.OpenComponent<CascadingValue<SfDialog>>(0);
        builder.AddAttribute(1, "Value", this);
        builder.AddAttribute(2, "IsFixed", true);
        builder.AddAttribute(3, "ChildContent", ChildContent);
        builder.CloseComponent();

        if (!Visible)
        {
            return;
        }

        if (IsModal)
        {
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "e-dlg-overlay");
            builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnOverlayClickAsync));
            builder.CloseElement();
        }

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "id", ID);
        builder.AddAttribute(9, "class", "e-dialog");
        builder.AddAttribute(10, "role", "dialog");
        builder.AddAttribute(11, "style", $"width: {Width}; min-height: {MinHeight};");
        builder.OpenComponent<DialogBody>(12);
        builder.AddAttribute(13, "Dialog", this);
        builder.CloseComponent();
        builder.CloseElement();
    }
}

/// <summary>Header and content of the enclosing <see cref="SfDialog"/>; renders nothing itself.</summary>
public class DialogTemplates : ComponentBase, IDisposable
{
    [CascadingParameter] private SfDialog? Dialog { get; set; }

    [Parameter] public RenderFragment? Header { get; set; }
    [Parameter] public RenderFragment? Content { get; set; }

    protected override void OnParametersSet()
    {
        if (Dialog is not null)
        {
            Dialog.Templates = this;
        }
    }

    public void Dispose()
    {
        if (Dialog?.Templates == this)
        {
            Dialog.Templates = null;
        }
    }
}

/// <summary>Event handlers of the enclosing <see cref="SfDialog"/>; renders nothing itself.</summary>
public class DialogEvents : ComponentBase, IDisposable
{
    [CascadingParameter] private SfDialog? Dialog { get; set; }

    [Parameter] public EventCallback<BeforeCloseEventArgs> OnClose { get; set; }
    [Parameter] public EventCallback<OverlayModalClickEventArgs> OnOverlayModalClick { get; set; }

    protected override void OnParametersSet()
    {
        if (Dialog is not null)
        {
            Dialog.Events = this;
        }
    }

    public void Dispose()
    {
        if (Dialog?.Events == this)
        {
            Dialog.Events = null;
        }
    }
}

/// <summary>
/// The visible part of a dialog. A separate component so that it renders after the dialog's
/// children have received their latest Header/Content.
/// </summary>
internal sealed class DialogBody : ComponentBase
{
    [Parameter] public SfDialog Dialog { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "e-dlg-header-content");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "e-dlg-header");
        builder.AddContent(4, Dialog.Templates?.Header);
        builder.CloseElement();
        builder.OpenElement(5, "button");
        builder.AddAttribute(6, "type", "button");
        builder.AddAttribute(7, "class", "e-dlg-closeicon-btn");
        builder.AddAttribute(8, "aria-label", "Close");
        builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(Dialog, Dialog.CloseFromButtonAsync));
        builder.AddContent(10, "\u00D7");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "e-dlg-content");
        builder.AddContent(13, Dialog.Templates?.Content);
        builder.CloseElement();
    }
}
