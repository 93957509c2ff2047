/*
 * Shows one template merged with sample data: its subject, its content in a read-only rich text
 * editor, and the raw merge data as YAML in an accordion, plus an alert when loading fails.
 * OnAfterRenderAsync loads the sample and fills the private fields, then calls StateHasChanged so
 * BuildRenderTree draws them. _loadedParameters stores the last parameter triple requested, which
 * keeps the re-renders that follow from loading again.
 */
using DocumentBuilder.Core.Queries;
using DocumentBuilder.UI.Components.PresentationLogic;
using TELTATRO.Common.Logging;
using TELTATRO.Common.OtherExtensions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Syncfusion.Blazor.Navigations;
using Syncfusion.Blazor.RichTextEditor;

namespace DocumentBuilder.UI.Components;

public class ViewMergeSample : ComponentBase
{
    [Parameter]
    public Guid TemplateContentID { get; set; }

    [Parameter]
    public string? SampleDataStoreName { get; set; }

    [Parameter]
    public string? Group { get; set; }

    [Inject]
    private IErrorLogger ErrorLogger { get; set; } = null!;

    [Inject]
    private IMergeSampleQueries MergeSampleQueries { get; set; } = null!;

    private string? _subject;
    private string? _content;
    private string? _yamlData;
    private (Guid, string?, string?) _loadedParameters;
    protected string? errorMessage;

    /// <summary>
    /// Bootstrap danger alert classes only while the error message has visible text.
    /// </summary>
    protected string errorMessageCSS =>
        (!string.IsNullOrWhiteSpace(errorMessage)) ? "alert alert-danger" : "";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "container");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "row");
        builder.AddContent(4, "Subject: ");
        builder.AddContent(5, _subject);
        builder.CloseElement();

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "row mt-4");
        builder.OpenComponent<SfRichTextEditor>(8);
        builder.AddAttribute(9, "ShowCharCount", true);
        builder.AddAttribute(10, "EnableHtmlEncode", true);
        builder.AddAttribute(11, "Readonly", true);
        // _content is null until the first load succeeds, so the editor starts empty.
        builder.AddAttribute(12, "Value", _content);
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "row");
        builder.OpenComponent<SfAccordion>(15);
        builder.AddAttribute(16, "Width", "100%");
        builder.AddAttribute(17, "ChildContent", (RenderFragment)(accordionBuilder =>
        {
            accordionBuilder.OpenComponent<AccordionItems>(18);
            accordionBuilder.AddAttribute(19, "ChildContent", (RenderFragment)(itemsBuilder =>
            {
                itemsBuilder.OpenComponent<AccordionItem>(20);
                itemsBuilder.AddAttribute(21, "Header", "Raw Merge Data");
                // Null while loading and when merge data is empty, so the item then shows no
                // content.
                itemsBuilder.AddAttribute(22, "Content", _yamlData);
                itemsBuilder.AddAttribute(23, "CssClass", "preformatted");
                itemsBuilder.CloseComponent();
            }));
            accordionBuilder.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();

        // The error block sits after the container, so any old subject and content stay visible
        // above it.
        if (!string.IsNullOrEmpty(errorMessage))
        {
            builder.AddMarkupContent(24, "<br>");
            builder.OpenElement(25, "div");
            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", errorMessageCSS);
            builder.AddContent(28, errorMessage);
            builder.CloseElement();
            builder.CloseElement();
        }

        // The .preformatted class, set on the accordion item, keeps the YAML's indentation and
        // line breaks by using white-space: pre.
        builder.AddMarkupContent(
            29,
            "<style>\n    .preformatted {\n        font-family: monospace;\n        white-space: pre;\n    }\n</style>"
        );
    }

    /// <summary>
    /// Loading runs after the first render, so the empty frame shows first and the data fills in
    /// once the query returns. It runs again when the page hands in other parameters.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender || _loadedParameters != (TemplateContentID, SampleDataStoreName, Group))
        {
            // Recorded before the await, so a render during the query doesn't start a second load
            // for the same parameters.
            _loadedParameters = (TemplateContentID, SampleDataStoreName, Group);
            // Stale YAML and error text are cleared, but subject and content keep their old values
            // until the new query replaces them.
            _yamlData = null;
            errorMessage = null;
            try
            {
                var sample = await MergeSampleQueries.GetMergeSampleDocumentResult(
                    TemplateContentID,
                    SampleDataStoreName,
                    Group
                );

                _subject = sample.Subject;
                _content = sample.Content;

                // Missing or empty merge data leaves _yamlData null; the "_id" key is dropped at
                // every nesting level.
                if (sample.MergeSourceData is not null && sample.MergeSourceData.Count > 0)
                {
                    _yamlData = sample.MergeSourceData.ToYAML(new[] { "_id" });
                }
            }
            catch (Exception ex)
            {
                // The exception is logged, then the text from GetAllMessages is shown in the
                // alert.
                ErrorLogger.AddToErrorLog(ex);
                errorMessage = ex.GetAllMessages();
            }
            finally
            {
                // Re-renders on both success and failure; the OnAfterRenderAsync call that follows
                // finds the parameters unchanged and does nothing.
                StateHasChanged();
            }
        }
    }
}
