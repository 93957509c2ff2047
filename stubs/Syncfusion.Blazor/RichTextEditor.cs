// Stand-in for Syncfusion's Blazor components (not served here): plain Blazor markup, no licence logic.
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;

namespace Syncfusion.Blazor.RichTextEditor;

public enum ToolbarCommand
{
    Bold, Italic, Underline, Formats, Alignments, InsertLink, FontName, FontSize, FontColor,
    BackgroundColor, ClearFormat, Print, Separator, CreateTable, Image, SuperScript, SubScript,
    LowerCase, UpperCase, OrderedList, UnorderedList, Blockquote, Undo, Redo, SourceCode,
    FullScreen, Indent, Outdent,
}

public enum TableToolbarCommand
{
    TableHeader, TableRows, TableColumns, TableCell, Separator, BackgroundColor, TableRemove,
    TableCellVerticalAlign,
}

public class ToolbarItemModel
{
    public ToolbarCommand Command { get; set; }
}

public class TableToolbarItemModel
{
    public TableToolbarCommand Command { get; set; }
}

/// <summary>Toolbar items of the enclosing editor; the stand-in shows no toolbar.</summary>
public class RichTextEditorToolbarSettings : ComponentBase
{
    [Parameter] public List<ToolbarItemModel>? Items { get; set; }
}

/// <summary>A plain <c>&lt;textarea&gt;</c> holding the HTML as text.</summary>
public class SfRichTextEditor : ComponentBase
{
    [CascadingParameter] private EditContext? EditContext { get; set; }

    [Parameter] public string? ID { get; set; }
    [Parameter] public string? Height { get; set; }
    [Parameter] public string? CssClass { get; set; }
    [Parameter] public string? Value { get; set; }
    [Parameter] public EventCallback<string> ValueChanged { get; set; }
    [Parameter] public Expression<Func<string>>? ValueExpression { get; set; }
    [Parameter] public bool ShowCharCount { get; set; }
    /// <summary>
    /// EnableHtmlEncode is accepted but ignored here, so Value passes through as typed;
    /// Syncfusion's editor returns HTML-encoded markup when it is set.
    /// </summary>
    [Parameter] public bool EnableHtmlEncode { get; set; }
    [Parameter] public bool Readonly { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// This only re-renders the component, whereas Syncfusion's RefreshUIAsync also recalculates
    /// the editor's layout.
    /// </summary>
    public Task RefreshUIAsync() => InvokeAsync(StateHasChanged);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", CssClass ?? "e-richtexteditor");
        builder.AddAttribute(2, "style", Height is null ? null : $"height: {Height};");
        builder.AddContent(3, ChildContent);
        builder.OpenElement(4, "textarea");
        builder.AddAttribute(5, "id", ID);
        builder.AddAttribute(6, "class", "e-rte-content");
        builder.AddAttribute(7, "readonly", Readonly);
        builder.AddAttribute(8, "value", Value);
        builder.AddAttribute(9, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnValueChangedAsync));
        builder.AddAttribute(10, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnValueChangedAsync));
        builder.CloseElement();
        if (ShowCharCount)
        {
            builder.OpenElement(11, "span");
            builder.AddAttribute(12, "class", "e-rte-character-count");
            builder.AddContent(13, Value?.Length ?? 0);
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    private async Task OnValueChangedAsync(ChangeEventArgs e)
    {
        if (Readonly)
        {
            return;
        }

        Value = e.Value?.ToString();
        await ValueChanged.InvokeAsync(Value);
        if (EditContext is not null && ValueExpression is not null)
        {
            EditContext.NotifyFieldChanged(FieldIdentifier.Create(ValueExpression));
        }
    }
}
