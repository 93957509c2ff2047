// Stand-in for Syncfusion's Blazor components (not served here): plain Blazor markup, no licence logic.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Syncfusion.Blazor.Buttons;

/// <summary>A plain <c>&lt;button type="button"&gt;</c>.</summary>
public class SfButton : ComponentBase
{
    [Parameter] public string? CssClass { get; set; }
    [Parameter] public EventCallback<MouseEventArgs> OnClick { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        builder.AddAttribute(2, "class", CssClass);
        builder.AddAttribute(3, "onclick", OnClick);
        builder.AddContent(4, ChildContent);
        builder.CloseElement();
    }
}

/// <summary>Raised by <see cref="SfSwitch{TChecked}"/> when the user flips it.</summary>
public class ChangeEventArgs<T>
{
    public T Checked { get; set; } = default!;
}

/// <summary>
/// A checkbox. It keeps its own checked state after a click, and only takes a new value from
/// <see cref="Checked"/> when that parameter itself changes.
/// </summary>
public class SfSwitch<TChecked> : ComponentBase
{
    private TChecked _checked = default!;
    private TChecked _lastCheckedParameter = default!;
    private bool _hasParameters;

    [Parameter] public TChecked Checked { get; set; } = default!;
    [Parameter] public bool Disabled { get; set; }
    [Parameter] public Dictionary<string, object>? HtmlAttributes { get; set; }
    [Parameter] public EventCallback<ChangeEventArgs<TChecked>> ValueChange { get; set; }

    protected override void OnParametersSet()
    {
        if (!_hasParameters || !EqualityComparer<TChecked>.Default.Equals(Checked, _lastCheckedParameter))
        {
            _checked = Checked;
            _lastCheckedParameter = Checked;
            _hasParameters = true;
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "input");
        builder.AddAttribute(1, "type", "checkbox");
        builder.AddAttribute(2, "class", "e-switch");
        builder.AddMultipleAttributes(3, HtmlAttributes);
        // A TChecked that is not a bool, or a null bool?, renders unchecked.
        builder.AddAttribute(4, "checked", (object?)_checked is true);
        builder.AddAttribute(5, "disabled", Disabled);
        builder.AddAttribute(6, "onchange", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, OnChangeAsync));
        builder.CloseElement();
    }

    private Task OnChangeAsync(Microsoft.AspNetCore.Components.ChangeEventArgs e)
    {
        if (Disabled)
        {
            return Task.CompletedTask;
        }

        bool isChecked = e.Value switch
        {
            bool b => b,
            string s when bool.TryParse(s, out bool parsed) => parsed,
            _ => (object?)_checked is not true,
        };
        _checked = (TChecked)(object)isChecked;
        return ValueChange.InvokeAsync(new ChangeEventArgs<TChecked> { Checked = _checked });
    }
}
