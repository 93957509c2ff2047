/*
 * A Blazor component, built with a hand-written render tree, that lists a tenant's template
 * contents in a table and lets users edit a content's subject and HTML body, preview a sample
 * merge and turn sending on or off. OnInitializedAsync loads the rows for the trimmed TenantCode
 * group and, when a TriggerDescriptionSelector is given, caches one trigger description per
 * content FriendlyID. Each row's buttons call OpenContentEditor or OpenViewSample, which point
 * CurrentTemplateContent at that row's content object and raise a flag that shows one of the
 * Syncfusion dialogs, which are always part of the render tree. SaveContent writes through the
 * commands service, and CancelAndClose closes the dialogs and queries the list again. The enabled
 * switch goes through OnEnabledSwitchChanged, a confirmation dialog when switching off, and
 * ApplyEnabledChange, which updates the row first and reverts it if the save fails; per-row status
 * is kept in EnabledSwitchRowState.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using TELTATRO.Common.Logging;
using TELTATRO.Common.OtherExtensions;
using DocumentBuilder.Core.Commands;
using DocumentBuilder.Core.Merge;
using DocumentBuilder.Core.Model;
using DocumentBuilder.Core.Model.Template;
using DocumentBuilder.Core.Model.Template.Parts;
using DocumentBuilder.Core.Queries;
using DocumentBuilder.UI.Components.Editor;
using Humanizer;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Http;
using Microsoft.JSInterop;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Popups;
using Syncfusion.Blazor.RichTextEditor;

namespace DocumentBuilder.UI.Components;

/// <summary>
/// Master list of all the various <see cref="TemplateContentWithTemplate"/>s.
/// </summary>
public class MessageTemplateContent : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Tenant whose template contents are listed; it is trimmed before being used as the query
    /// group and as the sample dialog's Group, but passed untrimmed to the error-log metadata.
    /// </summary>
    [Parameter] public string TenantCode { get; set; }

    /// <summary>
    /// The data store to pull placeholder values from when previewing a template's sample data.
    /// It is handed on to the preview dialog, together with the trimmed tenant code as its group.
    /// </summary>
    [Parameter] public string SampleDataStoreName { get; set; }

    /// <summary>
    /// When true, a header row is shown before each run of rows sharing the same
    /// <see cref="TemplateContent.Category"/>. Off by default.
    /// </summary>
    [Parameter] public bool GroupByCategory { get; set; }

    /// <summary>
    /// When true, an Audience column is shown after the Type column. Off by default.
    /// </summary>
    [Parameter] public bool ShowAudience { get; set; }

    /// <summary>
    /// When true, an Enabled column with an on/off switch is shown for each row: turning it on
    /// saves straight away through <see cref="ITemplateContentWithTemplateCommands.SetEnabled"/>,
    /// turning it off asks for confirmation first. Off by default.
    /// </summary>
    [Parameter] public bool ShowEnabledSwitch { get; set; }

    /// <summary>
    /// When true, each row's subject line and content are checked for merge tags that aren't
    /// declared on its template, and a warning naming them is shown under the subject.
    /// Off by default.
    /// </summary>
    [Parameter] public bool ShowUndeclaredTagWarnings { get; set; }

    /// <summary>
    /// Raised after an enabled/disabled flip has been saved, so a caller hosting a dependent
    /// control can reload it rather than keep the pre-flip state it loaded on open.
    /// </summary>
    [Parameter] public EventCallback<TemplateContent> OnEnabledChanged { get; set; }

    /// <summary>
    /// Optional lookup for a "When / Trigger" column describing when the message is sent, e.g.
    /// "Every night at 6:00 PM". Receives a <see cref="TemplateContent"/>'s FriendlyID; return
    /// null or empty when the content has no trigger. When null (the default), no column is shown.
    /// </summary>
    [Parameter] public Func<string, Task<string>> TriggerDescriptionSelector { get; set; }

    /// <summary>
    /// Optional resolver returning a color (e.g. "#f59e0b", or any CSS color string) for a
    /// row's <see cref="TemplateContent.Category"/>, shown as a stripe down each category's rows.
    /// Only has any effect alongside <see cref="GroupByCategory"/>; a null color leaves the stripe transparent.
    /// </summary>
    [Parameter] public Func<string, string> CategoryAccentColorSelector { get; set; }

    /// <summary>
    /// Optional content rendered in each category's header row, receiving that group's
    /// display label (the category, or "Uncategorized"). When null, the group
    /// label itself is shown unchanged. Only has any effect alongside <see cref="GroupByCategory"/>.
    /// </summary>
    [Parameter] public RenderFragment<string> CategoryHeaderTemplate { get; set; }

    /// <summary>
    /// Services supplied by dependency injection: JS interop for the merge-field helper module,
    /// error logging, the HTTP context used to stamp UpdatedBy, and the query and command services
    /// that read and write template contents.
    /// </summary>
    [Inject] private IJSRuntime JSRuntime { get; set; }
    [Inject] private IErrorLogger ErrorLogger { get; set; }
    [Inject] private IHttpContextAccessor HttpContextAccessor { get; set; }
    [Inject] private ITemplateContentWithTemplateCommands TemplateContentWithTemplateCommands { get; set; }
    [Inject] private ITemplateContentWithTemplateQueries TemplateContentWithTemplateQueries { get; set; }

    /// <summary>
    /// ID of the row whose Edit Content or View Sample button was clicked last; the sample dialog
    /// reads it as its TemplateContentID.
    /// </summary>
    private Guid _selectedTemplateContentID;
    /// <summary>
    /// Null until the first successful load, and while it is null BuildRenderTree shows
    /// "Loading..." in place of the table. If the first load throws, it stays null, so the loading
    /// text stays up under the error box.
    /// </summary>
    private List<TemplateContentWithTemplate> _templateContentWithTemplates;
    /// <summary>
    /// Trigger text keyed by content FriendlyID, ignoring case, so "Welcome" and "welcome" share
    /// one entry. LoadTriggerDescriptions replaces the whole dictionary, which drops entries for
    /// rows that are gone.
    /// </summary>
    private Dictionary<string, string> _triggerDescriptionsByContentFriendlyID = new(StringComparer.OrdinalIgnoreCase); 
    /// <summary>
    /// Model of the edit form. While editing it is the same object held in the row list, not a
    /// copy, so typing into the form changes the row in place until CancelAndClose queries the list
    /// again.
    /// </summary>
    private TemplateContent CurrentTemplateContent { get; set; }
    /// <summary>
    /// Merge fields of the opened row's template; null when that template has none, which the
    /// render check treats the same as empty.
    /// </summary>
    private MergeField[] _templateMergeFields;
    /// <summary>
    /// Captured reference to the edit dialog, used to call ShowAsync and HideAsync; it stays null
    /// until the dialog has rendered once.
    /// </summary>
    private SfDialog _editContentDialog;
    private SfRichTextEditor _contentEditor;
    private List<ToolbarItemModel> Tools = EditorSettings.Tools;
    /// <summary>
    /// Flags that drive each dialog's Visible parameter; each dialog writes back to its own flag
    /// through VisibleChanged when it closes itself.
    /// </summary>
    private SfDropDownList<string, MergeField> _mergeFieldDropDownList;
    private bool _showMessageTemplateContentDialog = false;
    private bool _showMergeSampleDialog = false;
    private bool _showAlertDialog = false;
    /// <summary>
    /// Last error from a load, open or save. It is shown above the table and inside the edit form,
    /// and cleared only by a successful SaveContent.
    /// </summary>
    protected string errorMessage;
    private static MessageTemplateContent _currentInstance;
    /// <summary>
    /// Bootstrap danger-alert classes when there is a non-blank error message, otherwise no class.
    /// </summary>
    protected string errorMessageCSS
    {
        get
        {
            if (!string.IsNullOrWhiteSpace(errorMessage))
            {
                return "alert alert-danger";
            }
            return "";
        }
    }
    private ComponentHelpersJsModule componentHelpersJsModule;
    public string textToClipboard { get; set; }
    /// <summary>
    /// One flag shared by every merge-field tooltip: a click sets it so the tooltip reads
    /// "Copied!", and OnOpen clears it the next time any tooltip opens.
    /// </summary>
    private bool _isCopied;

    // Per-row state for the enabled/disabled switch: whether it's currently saving, and any
    // error from the last attempted flip (which reverts the switch back). Keyed by the
    // template content's ID.
    private readonly Dictionary<Guid, EnabledSwitchRowState> _enabledSwitchState = new();

    // A flip to *off* is confirmed before it's saved, so a stray toggle can't silently stop a
    // message. The switch already shows the new (off) position by the time this dialog opens;
    // Cancel bumps SwitchVersion (in CancelStopSending) so it snaps back to where it really is.
    private bool _showStopSendingConfirmDialog = false;
    /// <summary>
    /// Row waiting on the stop-sending confirmation; ConfirmStopSending and CancelStopSending both
    /// clear it.
    /// </summary>
    private TemplateContentWithTemplate _pendingStopSendingRow;

    /// <summary>
    /// Classes used by the render methods below: the stripe column, category header rows, greyed
    /// disabled rows, undeclared-tag warnings and the merge-field button footer. The block is
    /// appended as markup at the end of each render.
    /// </summary>
    private const string Styles = """
<style>
    .templatelist-table td {
        vertical-align: middle;
    }

    .sf_btn {
        background: none;
        color: black;
        margin: 0px 10px 0px 0px;
    }

    .tooltip-pr {
        padding: 0px 12px 0px 0px;
    }

    .merge-fields-footer {
        background-color: #f0f0f0;
        padding: 7px;
        border: 1px;
        border-color: gray;
        border-style: outset;
    }

    .merge-fields-container {
        display: flex;
        flex-wrap: wrap;
        justify-content: center;
        gap: 6px 4px;
        width: 100%;
    }

    .merge-field-item {
        display: flex;
    }

    .btn-merge-field {
        font-size: 12px;
        min-width: 90px;
        min-height: 2.5em;
        height: auto;
        white-space: normal;
        word-break: break-word;
        padding: 3px 10px;
        line-height: 1.2;
    }

    .templatelist-stripe-col {
        width: 7px;
    }

    .templatelist-stripe {
        padding: 0 !important;
        width: 7px;
        min-width: 7px;
        border-right: none !important;
    }

    .templatelist-category-header td:not(.templatelist-stripe) {
        background-color: #f0f0f0;
        font-weight: 600;
        font-size: 0.85rem;
        letter-spacing: 0.02em;
        padding-top: 0.55rem;
        padding-bottom: 0.55rem;
    }

    .templatelist-row-disabled {
        color: #6c757d;
    }

    .templatelist-undeclared-tag-warning {
        color: #b02a37;
        font-size: 0.8rem;
        margin-top: 2px;
    }

</style>
""";

    /// <summary>
    /// Shared by the warning's tooltip text and its aria-label, so screen readers get the same
    /// reason that the tooltip shows.
    /// </summary>
    private const string UndeclaredTagExplanation =
        "This merge field is not declared for this template, so the sent message would carry a blank where it sits.";

    /// <summary>
    /// Opening a region lets each helper number its sequence from zero without clashing with the
    /// numbers here. The four dialogs are always rendered outside mainDiv, and each one's
    /// visibility comes only from its flag.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "id", "mainDiv");

        // The error box is shown whether or not the list has loaded, so a load failure appears
        // above the loading text.
        if (!string.IsNullOrEmpty(errorMessage))
        {
            builder.AddMarkupContent(2, "<br>");
            builder.OpenElement(3, "div");
            builder.OpenRegion(4);
            RenderErrorBox(builder);
            builder.CloseRegion();
            builder.CloseElement();
        }

        if (_templateContentWithTemplates is null)
        {
            builder.AddMarkupContent(5, "<p><em>Loading...</em></p>");
        }
        else
        {
            builder.OpenRegion(6);
            RenderTemplateTable(builder);
            builder.CloseRegion();
        }

        builder.CloseElement();

        builder.OpenRegion(7);
        RenderMergeSampleDialog(builder);
        builder.CloseRegion();

        builder.OpenRegion(8);
        RenderAlertDialog(builder);
        builder.CloseRegion();

        builder.OpenRegion(9);
        RenderStopSendingDialog(builder);
        builder.CloseRegion();

        builder.OpenRegion(10);
        RenderEditContentDialog(builder);
        builder.CloseRegion();

        builder.AddMarkupContent(11, Styles);
    }

    private void RenderErrorBox(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", errorMessageCSS);
        builder.AddContent(2, errorMessage);
        builder.CloseElement();
    }

    /// <summary>
    /// The header cells added here must stay in the same order as the cells RenderTemplateRow adds,
    /// and ComputeColumnCount must count the same optional columns, or category headers will span
    /// the wrong width.
    /// </summary>
    private void RenderTemplateTable(RenderTreeBuilder builder)
    {
        // The stripe column exists only when grouping is on and a color resolver is given;
        // RenderTemplateRow uses the same condition to add its stripe cell.
        bool showStripe = GroupByCategory && CategoryAccentColorSelector is not null;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "templatelist-scroll");
        builder.AddAttribute(2, "style", "max-width: 100%; min-width: 0; overflow-x: auto;");
        builder.OpenElement(3, "table");
        builder.AddAttribute(4, "class", "table templatelist-table");

        builder.OpenElement(5, "thead");
        builder.OpenElement(6, "tr");
        if (showStripe)
        {
            builder.AddMarkupContent(7, "<th class=\"templatelist-stripe-col\"></th>");
        }
        builder.AddMarkupContent(8, "<th>Name</th><th>Type</th>");
        if (ShowAudience)
        {
            builder.AddMarkupContent(9, "<th>Audience</th>");
        }
        if (TriggerDescriptionSelector is not null)
        {
            builder.AddMarkupContent(10, "<th>When / Trigger</th>");
        }
        builder.AddMarkupContent(11, "<th>Subject</th>");
        if (ShowEnabledSwitch)
        {
            builder.AddMarkupContent(12, "<th>Enabled</th>");
        }
        builder.AddMarkupContent(13, "<th> </th>");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(14, "tbody");

        string previousCategory = null;
        bool isFirstRow = true;
        // Example: with ShowAudience and ShowEnabledSwitch on and no trigger selector this is 6,
        // so one header cell spans Name, Type, Audience, Subject, Enabled and the actions column.
        int columnCount = ComputeColumnCount();

        foreach (TemplateContentWithTemplate row in _templateContentWithTemplates)
        {
            string category = row.TemplateContent.Category;
            // The color resolver is called once per row, not once per category, and receives the
            // raw category, which may be null.
            string accentColor = showStripe ? CategoryAccentColorSelector(category) : null;

            // A header is emitted whenever the category differs from the previous row, using an
            // ordinal, case-sensitive comparison. Rows are not sorted here, so a category split
            // across the list gets more than one header. The first row always gets one, "Uncategorized"
            // for a null category.
            if (GroupByCategory && (isFirstRow || !string.Equals(category, previousCategory, StringComparison.Ordinal)))
            {
                builder.OpenRegion(15);
                RenderCategoryHeader(builder, category, accentColor, columnCount);
                builder.CloseRegion();
                previousCategory = category;
            }
            isFirstRow = false;

            builder.OpenRegion(16);
            RenderTemplateRow(builder, row, accentColor);
            builder.CloseRegion();
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderCategoryHeader(RenderTreeBuilder builder, string category, string accentColor, int columnCount)
    {
        // Null, empty and whitespace categories all read "Uncategorized", but grouping compares
        // the raw values, so a row with null followed by a row with "" still gets two headers that
        // both say "Uncategorized".
        string label = string.IsNullOrWhiteSpace(category) ? "Uncategorized" : category;

        builder.OpenElement(0, "tr");
        builder.AddAttribute(1, "class", "templatelist-category-header");

        // The header adds its own stripe cell, outside the colspan, whenever a resolver is set;
        // callers only reach here with grouping on, which matches the stripe column in the table
        // head.
        if (CategoryAccentColorSelector is not null)
        {
            builder.OpenElement(2, "td");
            builder.AddAttribute(3, "class", "templatelist-stripe");
            builder.AddAttribute(4, "style", "background-color: " + (accentColor ?? "transparent") + ";");
            builder.CloseElement();
        }

        builder.OpenElement(5, "td");
        // Spans every column except the stripe, which was added as its own cell just above.
        builder.AddAttribute(6, "colspan", columnCount);
        if (CategoryHeaderTemplate is not null)
        {
            builder.AddContent(7, CategoryHeaderTemplate(label));
        }
        else
        {
            builder.AddContent(8, label);
        }
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Builds one table row: optional stripe, name with an "Off" badge, type, optional audience and
    /// trigger, subject with any undeclared-tag warning, optional switch, then the Edit Content and
    /// View Sample buttons.
    /// </summary>
    private void RenderTemplateRow(RenderTreeBuilder builder, TemplateContentWithTemplate row, string accentColor)
    {
        TemplateContent content = row.TemplateContent;
        // The ID is copied into a local so the button lambdas below capture just this Guid and not
        // the row.
        Guid templateContentID = content._id;
        // Looking up the state creates an entry on first use, so every rendered row gets one once
        // the switch column is on.
        EnabledSwitchRowState switchState = ShowEnabledSwitch ? GetEnabledSwitchState(templateContentID) : null;
        // Rows are greyed and badged "Off" only while the switch column is shown; with it hidden,
        // disabled rows look the same as enabled ones.
        bool isSwitchedOff = ShowEnabledSwitch && !content.IsEnabled;

        builder.OpenElement(0, "tr");
        builder.AddAttribute(1, "class", isSwitchedOff ? "templatelist-row-disabled" : null);

        if (GroupByCategory && CategoryAccentColorSelector is not null)
        {
            builder.OpenElement(2, "td");
            builder.AddAttribute(3, "class", "templatelist-stripe");
            builder.AddAttribute(4, "style", "background-color: " + (accentColor ?? "transparent") + ";");
            builder.CloseElement();
        }

        builder.OpenElement(5, "td");
        builder.AddContent(6, GetDisplayName(row));
        if (isSwitchedOff)
        {
            builder.AddMarkupContent(7, "<span class=\"badge bg-secondary ms-1\">Off</span>");
        }
        builder.CloseElement();

        builder.OpenElement(8, "td");
        // Sms is spelled out as "SMS"; every other message type shows its enum name unchanged.
        builder.AddContent(9, row.Template.MessageType == MessageType.Sms ? "SMS" : row.Template.MessageType.ToString());
        builder.CloseElement();

        if (ShowAudience)
        {
            builder.OpenElement(10, "td");
            builder.AddContent(11, content.Audience);
            builder.CloseElement();
        }

        if (TriggerDescriptionSelector is not null)
        {
            builder.OpenElement(12, "td");
            builder.AddContent(13, GetTriggerDescription(content.FriendlyID));
            builder.CloseElement();
        }

        builder.OpenElement(14, "td");
        builder.AddContent(15, content.Subject);
        if (ShowUndeclaredTagWarnings)
        {
            // The tags are parsed again on every render of every row while warnings are on.
            List<string> undeclaredTags = GetUndeclaredTags(row);
            if (undeclaredTags.Count > 0)
            {
                builder.OpenRegion(16);
                RenderUndeclaredTagWarning(builder, undeclaredTags);
                builder.CloseRegion();
            }
        }
        builder.CloseElement();

        if (ShowEnabledSwitch)
        {
            builder.OpenRegion(17);
            RenderEnabledSwitchCell(builder, row, switchState);
            builder.CloseRegion();
        }

        builder.OpenElement(18, "td");
        builder.AddAttribute(19, "class", "d-flex justify-content-end");

        builder.OpenComponent<SfButton>(20);
        builder.AddAttribute(21, "CssClass", "mx-2");
        builder.AddAttribute(22, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, _ => OpenContentEditor(templateContentID)));
        builder.AddAttribute(23, "ChildContent", (RenderFragment)(button => button.AddContent(0, "Edit Content")));
        builder.CloseComponent();

        builder.OpenComponent<SfButton>(24);
        builder.AddAttribute(25, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, _ => OpenViewSample(templateContentID)));
        builder.AddAttribute(26, "ChildContent", (RenderFragment)(button => button.AddContent(0, "View Sample")));
        builder.CloseComponent();

        builder.CloseElement();

        builder.CloseElement();
    }

    private void RenderUndeclaredTagWarning(RenderTreeBuilder builder, List<string> undeclaredTags)
    {
        // Each tag is shown in its bracketed form, e.g. tags Balance and Plan give "[[Balance]],
        // [[Plan]]".
        string formattedTags = string.Join(", ", undeclaredTags.Select(FormatField));

        builder.OpenComponent<SfTooltip>(0);
        builder.AddAttribute(1, "Content", UndeclaredTagExplanation + " Remove it from the content, or ask for it to be added as a merge field.");
        builder.AddAttribute(2, "Position", Position.TopLeft);
        builder.AddAttribute(3, "WindowCollision", true);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(tooltip =>
        {
            tooltip.OpenElement(0, "div");
            tooltip.AddAttribute(1, "class", "templatelist-undeclared-tag-warning");
            // Tabindex makes the warning focusable, so keyboard users can reach the tooltip too.
            tooltip.AddAttribute(2, "tabindex", "0");
            tooltip.AddAttribute(3, "aria-label", "There is a problem with template: remove " + formattedTags + " from content. " + UndeclaredTagExplanation);
            tooltip.AddContent(4, "There is a problem with template: remove ");
            tooltip.AddContent(5, formattedTags);
            tooltip.AddContent(6, " from content.");
            tooltip.CloseElement();
        }));
        builder.CloseComponent();
    }

    private void RenderEnabledSwitchCell(RenderTreeBuilder builder, TemplateContentWithTemplate row, EnabledSwitchRowState state)
    {
        TemplateContent content = row.TemplateContent;

        builder.OpenElement(0, "td");
        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "class", "d-flex align-items-center gap-2");

        builder.OpenComponent<SfSwitch<bool>>(3);
        // Checked mirrors the stored value. When the user flips it off, this stays true until the
        // save, so the confirmation step does not change the model.
        builder.AddAttribute(4, "Checked", content.IsEnabled);
        builder.AddAttribute(5, "ValueChange", EventCallback.Factory.Create<ChangeEventArgs<bool>>(this, args => OnEnabledSwitchChanged(row, args.Checked)));
        // Disabled while a save is running, so a second flip can't start before the first one
        // finishes.
        builder.AddAttribute(6, "Disabled", state.IsSaving);
        builder.AddAttribute(7, "HtmlAttributes", new Dictionary<string, object> { ["aria-label"] = "Send " + GetDisplayName(row) });
        // The key includes SwitchVersion, so raising the version makes Blazor throw away this
        // switch and build a fresh one at the Checked value, e.g. key "<id>-0" becomes "<id>-1"
        // after a cancelled or failed flip.
        builder.SetKey($"{content._id}-{state.SwitchVersion}");
        builder.CloseComponent();

        // Only one status shows, in this order: Saving, then Saved, then the last error. JustSaved
        // stays true after a success until the next flip starts.
        if (state.IsSaving)
        {
            builder.AddMarkupContent(8, "<span class=\"text-muted small\">Saving…</span>");
        }
        else if (state.JustSaved)
        {
            builder.AddMarkupContent(9, "<span class=\"text-success small\">Saved</span>");
        }
        else if (!string.IsNullOrEmpty(state.ErrorMessage))
        {
            builder.OpenElement(10, "span");
            builder.AddAttribute(11, "class", "text-danger small");
            builder.AddContent(12, state.ErrorMessage);
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderDialogTitle(RenderTreeBuilder builder, string prefix)
    {
        builder.OpenElement(0, "h3");
        builder.AddAttribute(1, "class", true);
        builder.AddContent(2, prefix);
        // FriendlyID is passed through Humanizer's Titleize, so an ID with underscores or dashes
        // shows as capitalized words; with no current content only the prefix is shown.
        builder.AddContent(3, CurrentTemplateContent?.FriendlyID?.Titleize());
        builder.CloseElement();
    }

    private void RenderOkayFooter(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "mt-4 mb-2 d-flex justify-content-end");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "me-auto");
        builder.OpenElement(4, "button");
        builder.AddAttribute(5, "type", "button");
        // Okay goes through CancelAndClose, which closes every dialog and reloads the list as well
        // as closing the one this footer sits in.
        builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelAndClose));
        builder.AddAttribute(7, "class", "mx-1 btn btn-primary btn-sm");
        builder.AddAttribute(8, "style", "min-width: 75px;");
        builder.AddContent(9, "Okay");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Sample-merge dialog; the child component gets the selected content ID, the sample data store
    /// and the trimmed tenant code each time the dialog renders.
    /// </summary>
    private void RenderMergeSampleDialog(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SfDialog>(0);
        builder.AddAttribute(1, "ID", "merge-sample-dialog");
        builder.AddAttribute(2, "Width", "900px");
        builder.AddAttribute(3, "MinHeight", "600px");
        builder.AddAttribute(4, "IsModal", true);
        builder.AddAttribute(5, "Visible", _showMergeSampleDialog);
        builder.AddAttribute(6, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => _showMergeSampleDialog = value));
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(dialog =>
        {
            dialog.OpenComponent<DialogTemplates>(0);
            dialog.AddAttribute(1, "Header", (RenderFragment)(header => RenderDialogTitle(header, "Sample Merge For: ")));
            dialog.AddAttribute(2, "Content", (RenderFragment)(body =>
            {
                body.OpenComponent<ViewMergeSample>(0);
                body.AddAttribute(1, "TemplateContentID", _selectedTemplateContentID);
                body.AddAttribute(2, "SampleDataStoreName", SampleDataStoreName);
                body.AddAttribute(3, "Group", TenantCode?.Trim());
                body.CloseComponent();

                body.OpenRegion(4);
                RenderOkayFooter(body);
                body.CloseRegion();
            }));
            dialog.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void RenderAlertDialog(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SfDialog>(0);
        builder.AddAttribute(1, "ID", "alert-dialog");
        builder.AddAttribute(2, "Width", "600px");
        builder.AddAttribute(3, "MinHeight", "180px");
        builder.AddAttribute(4, "IsModal", true);
        builder.AddAttribute(5, "Visible", _showAlertDialog);
        builder.AddAttribute(6, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => _showAlertDialog = value));
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(dialog =>
        {
            dialog.OpenComponent<DialogTemplates>(0);
            // Shown when OpenContentEditor refuses to open a content, in place of the editor.
            dialog.AddAttribute(1, "Header", (RenderFragment)(header => header.AddMarkupContent(0, "<h3 class>Not Supported</h3>")));
            dialog.AddAttribute(2, "Content", (RenderFragment)(body =>
            {
                body.AddMarkupContent(0, "<label>The template content is not valid HTML. Please ensure your content is properly formatted.</label>");

                body.OpenRegion(1);
                RenderOkayFooter(body);
                body.CloseRegion();
            }));
            dialog.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void RenderStopSendingDialog(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SfDialog>(0);
        builder.AddAttribute(1, "ID", "stop-sending-confirm-dialog");
        builder.AddAttribute(2, "Width", "480px");
        builder.AddAttribute(3, "MinHeight", "180px");
        builder.AddAttribute(4, "IsModal", true);
        builder.AddAttribute(5, "Visible", _showStopSendingConfirmDialog);
        builder.AddAttribute(6, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => _showStopSendingConfirmDialog = value));
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(dialog =>
        {
            // Closing the dialog by its own close action or by clicking the backdrop counts as
            // Cancel, so the switch snaps back however the dialog is dismissed.
            dialog.OpenComponent<DialogEvents>(0);
            dialog.AddAttribute(1, "OnClose", EventCallback.Factory.Create<BeforeCloseEventArgs>(this, CancelStopSending));
            dialog.AddAttribute(2, "OnOverlayModalClick", EventCallback.Factory.Create<OverlayModalClickEventArgs>(this, CancelStopSending));
            dialog.CloseComponent();

            dialog.OpenComponent<DialogTemplates>(3);
            dialog.AddAttribute(4, "Header", (RenderFragment)(header => header.AddMarkupContent(0, "<h3 class>Stop Sending?</h3>")));
            dialog.AddAttribute(5, "Content", (RenderFragment)(body =>
            {
                // Nothing is rendered while the dialog is hidden, so the body never shows a stale
                // or empty row name.
                if (!_showStopSendingConfirmDialog)
                {
                    return;
                }

                string displayName = _pendingStopSendingRow is not null ? GetDisplayName(_pendingStopSendingRow) : "";

                body.OpenElement(0, "label");
                body.AddContent(1, "Stop sending '" + displayName + "'? It won't be sent until you switch it back on.");
                body.CloseElement();

                body.OpenElement(2, "div");
                body.AddAttribute(3, "class", "mt-4 mb-2 d-flex justify-content-between");

                body.OpenElement(4, "div");
                body.AddAttribute(5, "class", "me-auto");
                body.OpenElement(6, "button");
                body.AddAttribute(7, "type", "button");
                body.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelStopSending));
                body.AddAttribute(9, "class", "mx-1 btn btn-light");
                body.AddAttribute(10, "style", "min-width: 110px;");
                body.AddContent(11, "Cancel");
                body.CloseElement();
                body.CloseElement();

                body.OpenElement(12, "div");
                body.AddAttribute(13, "class", true);
                body.OpenElement(14, "button");
                body.AddAttribute(15, "type", "button");
                // Confirm clears the pending row before saving, so if the close event then calls
                // CancelStopSending, it finds no row and leaves the switch version alone.
                body.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ConfirmStopSending));
                body.AddAttribute(17, "class", "mx-1 btn btn-danger");
                body.AddAttribute(18, "style", "min-width: 150px;");
                body.AddContent(19, "Stop sending");
                body.CloseElement();
                body.CloseElement();

                body.CloseElement();
            }));
            dialog.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void RenderEditContentDialog(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SfDialog>(0);
        builder.AddAttribute(1, "ID", "message-template-edit-content-dialog");
        builder.AddAttribute(2, "Width", "900px");
        builder.AddAttribute(3, "MinHeight", "600px");
        builder.AddAttribute(4, "IsModal", true);
        builder.AddAttribute(5, "Visible", _showMessageTemplateContentDialog);
        builder.AddAttribute(6, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => _showMessageTemplateContentDialog = value));
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(dialog =>
        {
            dialog.OpenComponent<DialogTemplates>(0);
            dialog.AddAttribute(1, "Header", (RenderFragment)(header => RenderDialogTitle(header, "Template: ")));
            dialog.AddAttribute(2, "Content", (RenderFragment)(body =>
            {
                // The form is only built while the dialog is open, so CurrentTemplateContent is
                // set by OpenContentEditor before the bindings below read it.
                if (!_showMessageTemplateContentDialog)
                {
                    return;
                }

                body.OpenComponent<EditForm>(0);
                body.AddAttribute(1, "Model", CurrentTemplateContent);
                // SaveContent runs only when the DataAnnotations validator finds the model valid;
                // otherwise the validation messages show and nothing is written.
                body.AddAttribute(2, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, SaveContent));
                body.AddAttribute(3, "id", "templateAddNewForm");
                body.AddAttribute(4, "ChildContent", (RenderFragment<EditContext>)(context => RenderEditFormBody));
                body.CloseComponent();
            }));
            dialog.CloseComponent();
        }));
        // The reference is captured once the dialog renders; OpenContentEditor and SaveContent
        // call ShowAsync and HideAsync on it.
        builder.AddComponentReferenceCapture(8, value => _editContentDialog = (SfDialog)value);
        builder.CloseComponent();
    }

    private void RenderEditFormBody(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DataAnnotationsValidator>(0);
        builder.CloseComponent();

        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "class", "d-flex flex-column justify-content-end");

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "mb-2");
        builder.AddMarkupContent(5, "<label for=\"subjectInput\" class=\"required mb-0\">Subject line (for email only):</label>");
        builder.OpenComponent<InputText>(6);
        builder.AddAttribute(7, "id", "subjectInput");
        builder.AddAttribute(8, "class", "form-control");
        // Value, ValueChanged and ValueExpression together make up a two-way binding written by
        // hand; ValueExpression is what lets the validation message below find this field's
        // errors.
        builder.AddAttribute(9, "Value", CurrentTemplateContent.Subject);
        builder.AddAttribute(10, "ValueChanged", EventCallback.Factory.Create<string>(this, value => CurrentTemplateContent.Subject = value));
        builder.AddAttribute(11, "ValueExpression", (Expression<Func<string>>)(() => CurrentTemplateContent.Subject));
        builder.CloseComponent();
        builder.OpenComponent<ValidationMessage<string>>(12);
        builder.AddAttribute(13, "id", "subjectInput");
        builder.AddAttribute(14, "For", (Expression<Func<string>>)(() => CurrentTemplateContent.Subject));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "flex-grow-1 mb-1");
        builder.AddMarkupContent(17, "<label for=\"contentInput\" class=\"mb-0\">Content:</label>");
        builder.OpenComponent<SfRichTextEditor>(18);
        builder.AddAttribute(19, "ID", "contentInput");
        builder.AddAttribute(20, "Height", "395px");
        builder.AddAttribute(21, "CssClass", "e-richtexteditor");
        // Edits from the rich text editor are written straight into
        // CurrentTemplateContent.Content, which is the row's own object.
        builder.AddAttribute(22, "Value", CurrentTemplateContent.Content);
        builder.AddAttribute(23, "ValueChanged", EventCallback.Factory.Create<string>(this, value => CurrentTemplateContent.Content = value));
        builder.AddAttribute(24, "ValueExpression", (Expression<Func<string>>)(() => CurrentTemplateContent.Content));
        builder.AddAttribute(25, "ChildContent", (RenderFragment)(editor =>
        {
            editor.OpenComponent<RichTextEditorToolbarSettings>(0);
            editor.AddAttribute(1, "Items", Tools);
            editor.CloseComponent();
        }));
        // Captured so OpenContentEditor can ask the editor to refresh its UI after the dialog has
        // opened.
        builder.AddComponentReferenceCapture(26, value => _contentEditor = (SfRichTextEditor)value);
        builder.CloseComponent();
        builder.OpenComponent<ValidationMessage<string>>(27);
        builder.AddAttribute(28, "id", "contentInput");
        builder.AddAttribute(29, "For", (Expression<Func<string>>)(() => CurrentTemplateContent.Content));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(30, "div");
        builder.AddAttribute(31, "class", "py-2");

        // Null or empty merge-field lists leave out the footer entirely.
        if (_templateMergeFields is { Length: > 0 })
        {
            builder.OpenRegion(32);
            RenderMergeFields(builder);
            builder.CloseRegion();
        }

        builder.OpenElement(33, "div");
        builder.AddAttribute(34, "class", "mt-3 mb-1 d-flex justify-content-between");

        builder.OpenElement(35, "div");
        builder.AddAttribute(36, "class", "me-auto");
        builder.OpenElement(37, "button");
        builder.AddAttribute(38, "type", "button");
        builder.AddAttribute(39, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelAndClose));
        builder.AddAttribute(40, "class", "mx-1 btn btn-light btn-sm");
        builder.AddAttribute(41, "style", "min-width: 75px;");
        builder.AddContent(42, "Cancel");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(43, "div");
        builder.AddAttribute(44, "class", true);
        builder.OpenElement(45, "button");
        // A submit button, so clicking it makes the EditForm validate and then call SaveContent.
        builder.AddAttribute(46, "type", "submit");
        builder.AddAttribute(47, "class", "mx-1 btn btn-primary btn-sm");
        builder.AddAttribute(48, "style", "min-width: 75px;");
        builder.AddContent(49, "Save");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();

        // The error box is repeated inside the form because the modal dialog covers the one above
        // the table, so a failed save is shown here.
        if (!string.IsNullOrEmpty(errorMessage))
        {
            builder.OpenElement(50, "div");
            builder.AddMarkupContent(51, "<br>");
            builder.OpenRegion(52);
            RenderErrorBox(builder);
            builder.CloseRegion();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Renders one button per merge field, each wrapped in a hover tooltip that reads "Click to
    /// copy" or, after a click, "Copied!".
    /// </summary>
    private void RenderMergeFields(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "merge-fields-footer");
        builder.AddMarkupContent(2, "<div class=\"mb-2\">CLICK to copy and paste <i>merge fields</i> into the content above</div>");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "merge-fields-container");

        foreach (MergeField item in _templateMergeFields)
        {
            // Dots are removed so the name works in an id and CSS selector, e.g.
            // "Customer.FirstName" becomes "CustomerFirstName", and the tooltip targets
            // "#target-CustomerFirstName", which is this button's id.
            string elementID = item.FullyQualifiedName.Replace(".", "");

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "merge-field-item");

            builder.OpenComponent<SfTooltip>(7);
            builder.AddAttribute(8, "ID", elementID);
            builder.AddAttribute(9, "Target", "#target-" + elementID);
            builder.AddAttribute(10, "OpensOn", "Hover");
            builder.AddAttribute(11, "Content", GetTooltipText("Click to copy", _isCopied));
            builder.AddAttribute(12, "OnOpen", EventCallback.Factory.Create<TooltipEventArgs>(this, OnOpen));
            builder.AddAttribute(13, "Position", Position.TopLeft);
            builder.AddAttribute(14, "WindowCollision", true);
            builder.AddAttribute(15, "ChildContent", (RenderFragment)(tooltip =>
            {
                tooltip.OpenElement(0, "button");
                tooltip.AddAttribute(1, "id", "target-" + elementID);
                tooltip.AddAttribute(2, "type", "button");
                // The click handler only sets the copied flag for the tooltip; the bracketed value
                // is carried on the button in data-copy-value, e.g. "[[FirstName]]".
                tooltip.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, _ => CopyMergeField(item.FriendlyName)));
                tooltip.AddAttribute(4, "class", "mx-1 btn btn-outline-info btn-sm sf_btn btn-merge-field");
                tooltip.AddAttribute(5, "data-copy-value", FormatField(item.FriendlyName));
                tooltip.AddContent(6, item.FriendlyName);
                tooltip.CloseElement();
            }));
            builder.CloseComponent();

            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Load errors are logged and shown, not thrown, and StateHasChanged runs either way so the
    /// error or the table appears.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        try
        {
            // Sets the static field to this instance each time a component of this type
            // initializes.
            _currentInstance = this;
            // Starts as empty rather than null, before any row is opened.
            _templateMergeFields = Array.Empty<MergeField>();
            await RefreshTemplates();
        }
        catch (Exception ex)
        {
            ErrorLogger.AddToErrorLog(ex, LogMetaData.Create(TenantCode));
            errorMessage = ex.GetAllMessages();
        }
        finally
        {
            StateHasChanged();
        }
    }

    /// <summary>
    /// Queries the tenant's rows again and replaces the list, then resets CurrentTemplateContent to
    /// a fresh, unattached object so the form no longer points at a listed row. Trigger
    /// descriptions are reloaded last, because they are keyed from the new list.
    /// </summary>
    private async Task RefreshTemplates()
    {
        IEnumerable<TemplateContentWithTemplate> templateContentWithTemplates = await TemplateContentWithTemplateQueries.GetByGroup(TenantCode?.Trim());
        _templateContentWithTemplates = templateContentWithTemplates.ToList();
        CurrentTemplateContent = new TemplateContent();

        await LoadTriggerDescriptions();
    }

    private async Task LoadTriggerDescriptions()
    {
        // A fresh dictionary each time, so descriptions of rows no longer listed do not linger.
        _triggerDescriptionsByContentFriendlyID = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        if (TriggerDescriptionSelector is null || _templateContentWithTemplates is null)
        {
            return;
        }

        // One lookup per distinct non-empty FriendlyID, ignoring case, e.g. "Reminder" and
        // "reminder" on two rows lead to a single selector call. The calls are awaited one after
        // another.
        IEnumerable<string> friendlyIDs = _templateContentWithTemplates
            .Select(t => t.TemplateContent.FriendlyID)
            .Where(friendlyID => !string.IsNullOrEmpty(friendlyID))
            .Distinct(StringComparer.OrdinalIgnoreCase);

        foreach (string contentFriendlyID in friendlyIDs)
        {
            try
            {
                // A null result is stored as empty so the cell renders blank.
                _triggerDescriptionsByContentFriendlyID[contentFriendlyID] =
                    await TriggerDescriptionSelector(contentFriendlyID) ?? "";
            }
            catch (Exception ex)
            {
                // A failed lookup just yields a blank cell for that row rather than failing
                // the whole list load.
                ErrorLogger.AddToErrorLog(ex, LogMetaData.Create(TenantCode));
                _triggerDescriptionsByContentFriendlyID[contentFriendlyID] = "";
            }
        }
    }

    /// <summary>
    /// Rows with a null or empty FriendlyID were never looked up and always show a blank cell.
    /// </summary>
    private string GetTriggerDescription(string contentFriendlyID)
    {
        return contentFriendlyID is not null && _triggerDescriptionsByContentFriendlyID.TryGetValue(contentFriendlyID, out string description)
            ? description
            : "";
    }

    /// <summary>
    /// Re-reads one content's trigger description, so the grid's "When" cell reflects the
    /// current schedule without a full list refresh.
    /// </summary>
    private async Task RefreshTriggerDescription(string contentFriendlyID)
    {
        // Without a selector there is no column to refresh, and an empty ID has no cache entry.
        if (TriggerDescriptionSelector is null || string.IsNullOrEmpty(contentFriendlyID))
        {
            return;
        }

        try
        {
            _triggerDescriptionsByContentFriendlyID[contentFriendlyID] =
                await TriggerDescriptionSelector(contentFriendlyID) ?? "";
        }
        catch (Exception ex)
        {
            ErrorLogger.AddToErrorLog(ex, LogMetaData.Create(TenantCode));
            _triggerDescriptionsByContentFriendlyID[contentFriendlyID] = "";
        }

        // Re-renders with the new description; the list itself is not reloaded.
        StateHasChanged();
    }

    /// <summary>
    /// Example: template "Welcome" with FriendlyID "welcome" and content FriendlyID "welcome-sms"
    /// shows "Welcome (welcome-sms)". The comparison is ordinal and case-sensitive, so "Welcome"
    /// and "welcome" count as different.
    /// </summary>
    private static string GetDisplayName(TemplateContentWithTemplate row)
    {
        // When the content's FriendlyID differs from its template's, the content's own ID is
        // shown alongside the template name, as "Name (content-id)".
        bool isSingleContent = row.Template.FriendlyID == row.TemplateContent.FriendlyID;
        return isSingleContent
            ? row.Template.TemplateName
            : $"{row.Template.TemplateName} ({row.TemplateContent.FriendlyID})";
    }

    /// <summary>
    /// Gets the row's state, creating and storing an empty one the first time an ID is seen.
    /// Entries are never removed, so a row's version and last status survive list reloads as long
    /// as its ID is unchanged.
    /// </summary>
    private EnabledSwitchRowState GetEnabledSwitchState(Guid templateContentID)
    {
        if (!_enabledSwitchState.TryGetValue(templateContentID, out EnabledSwitchRowState state))
        {
            state = new EnabledSwitchRowState();
            _enabledSwitchState[templateContentID] = state;
        }

        return state;
    }

    /// <summary>
    /// Entry point for the switch's <c>ValueChange</c>. Turning a message *on* saves straight
    /// away; turning one *off* opens a confirmation dialog before anything is written.
    /// </summary>
    private Task OnEnabledSwitchChanged(TemplateContentWithTemplate row, bool newValue)
    {
        // Switching off writes nothing yet: the row is parked and the confirmation dialog opens,
        // while the model still says enabled.
        if (!newValue)
        {
            _pendingStopSendingRow = row;
            _showStopSendingConfirmDialog = true;
            StateHasChanged();
            return Task.CompletedTask;
        }

        // Turning a message back on needs no confirmation.
        return ApplyEnabledChange(row, true);
    }

    /// <summary>
    /// The confirmation dialog's "Stop sending" button: closes the dialog, clears the pending
    /// row and writes its *off* state.
    /// </summary>
    private Task ConfirmStopSending()
    {
        // The flag is cleared first so the dialog hides on the next render, which StateHasChanged
        // in ApplyEnabledChange triggers.
        _showStopSendingConfirmDialog = false;

        TemplateContentWithTemplate row = _pendingStopSendingRow;
        _pendingStopSendingRow = null;

        // With no pending row, e.g. after the dialog was already cancelled, there is nothing to
        // save.
        return row is null ? Task.CompletedTask : ApplyEnabledChange(row, false);
    }

    /// <summary>
    /// The confirmation dialog's "Cancel" (or close/backdrop dismissal): the switch was already
    /// shown flipped off, so revert its displayed position back to where it actually is.
    /// </summary>
    private void CancelStopSending()
    {
        // Each way of dismissing the dialog lands here, and it is harmless to call again once the
        // pending row has been cleared.
        _showStopSendingConfirmDialog = false;

        if (_pendingStopSendingRow is not null)
        {
            // Force a fresh instance next time this row renders its switch, so its
            // displayed position snaps back to the real (on) position rather than
            // staying on the (off) state the click already left it showing.
            GetEnabledSwitchState(_pendingStopSendingRow.TemplateContent._id).SwitchVersion++;
        }

        _pendingStopSendingRow = null;
        StateHasChanged();
    }

    /// <summary>
    /// Shows the new value at once, saves it, and reverts the model and the switch if the save
    /// throws. Status fields are reset before the save so an old Saved or error text does not show
    /// alongside "Saving…".
    /// </summary>
    private async Task ApplyEnabledChange(TemplateContentWithTemplate row, bool newValue)
    {
        TemplateContent content = row.TemplateContent;
        EnabledSwitchRowState state = GetEnabledSwitchState(content._id);

        bool previousValue = content.IsEnabled;
        // The model changes before the save so the row's badge and greying update while the save
        // runs.
        content.IsEnabled = newValue;
        state.IsSaving = true;
        state.JustSaved = false;
        state.ErrorMessage = null;
        StateHasChanged();

        try
        {
            // The whole content object is passed to the command; only IsEnabled has been changed
            // here.
            await TemplateContentWithTemplateCommands.SetEnabled(content);
            state.JustSaved = true;
        }
        catch (Exception ex)
        {
            // On failure the previous value is restored and the version raised, so the switch is
            // rebuilt showing the stored state next to the error text.
            content.IsEnabled = previousValue;
            state.ErrorMessage = ex.GetAllMessages();
            state.SwitchVersion++;
            ErrorLogger.AddToErrorLog(ex, LogMetaData.Create(TenantCode));
        }
        finally
        {
            state.IsSaving = false;
            StateHasChanged();
        }

        // Only on a successful save: a failed flip was already reverted above.
        if (state.ErrorMessage is null)
        {
            // The caller is told about the change and the trigger cell is re-read only after a
            // save went through, because a schedule may depend on whether the message is enabled.
            await OnEnabledChanged.InvokeAsync(content);
            await RefreshTriggerDescription(content.FriendlyID);
        }
    }

    /// <summary>
    /// Opens the edit dialog for one row, unless its content contains "xml", in which case the
    /// not-supported alert opens instead.
    /// </summary>
    private async Task OpenContentEditor(Guid templateContentID)
    {
        try
        {
            _selectedTemplateContentID = templateContentID;

            // SingleOrDefault throws if two rows share the ID, and the catch below shows that as
            // an error. A click with no matching row does nothing.
            TemplateContentWithTemplate selected = _templateContentWithTemplates?
                .SingleOrDefault(t => t.TemplateContent._id == _selectedTemplateContentID);

            if (selected is not null)
            {
                // A plain substring test: any content containing "xml", in markup or in text,
                // opens the alert instead. Content that is null throws here and ends in the error
                // box.
                if (selected.TemplateContent.Content.Contains("xml"))
                {
                    _showAlertDialog = true;
                    StateHasChanged();
                    return;
                }

                // The form edits the listed object itself, so unsaved typing stays in the row
                // until CancelAndClose queries the list again.
                CurrentTemplateContent = selected.TemplateContent;
                _templateMergeFields = selected.Template.MergeFields?.ToArray();

                // The flag is set before ShowAsync so the dialog body, including the merge-field
                // buttons, renders before the JS listeners are attached to them.
                _showMessageTemplateContentDialog = true;
                await _editContentDialog.ShowAsync();

                // A fresh JS module is loaded on every open, replacing any earlier one, and then
                // click listeners are attached to the merge-field buttons now in the page.
                await InitializeJsModule();
                await componentHelpersJsModule.AddClickListenerToMergeFields();
                await Task.Delay(200); // small delay to ensure JS is initialized

                _contentEditor?.RefreshUIAsync(); //Easy way to fix the jankyness of the editor not initializing properly
            }
        }
        catch (Exception ex)
        {
            ErrorLogger.AddToErrorLog(ex, LogMetaData.Create(TenantCode));
            errorMessage = ex.GetAllMessages();
        }
        finally
        {
            StateHasChanged();
        }
    }

    /// <summary>
    /// Sets the copied flag when a non-empty name is given and re-renders so the tooltip switches
    /// to "Copied!". It does not write to the clipboard itself.
    /// </summary>
    public void CopyMergeField(string friendlyMergeFieldName)
    {
        if (!string.IsNullOrEmpty(friendlyMergeFieldName))
        {
            _isCopied = true;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Points the selection at the row and raises the sample dialog's flag. The dialog then renders
    /// ViewMergeSample for the selected ID. No JS module is loaded here.
    /// </summary>
    private void OpenViewSample(Guid templateContentID)
    {
        try
        {
            _selectedTemplateContentID = templateContentID;

            TemplateContentWithTemplate selected = _templateContentWithTemplates?.SingleOrDefault(t => t.TemplateContent._id == _selectedTemplateContentID);

            if (selected is not null)
            {
                CurrentTemplateContent = selected.TemplateContent;
                _templateMergeFields = selected.Template.MergeFields?.ToArray();

                _showMergeSampleDialog = true;
            }
        }
        catch (Exception ex)
        {
            ErrorLogger.AddToErrorLog(ex, LogMetaData.Create(TenantCode));
            errorMessage = ex.GetAllMessages();
        }
        finally
        {
            StateHasChanged();
        }
    }

    /// <summary>
    /// Wraps the content in an html element when it doesn't already start with one, stamps the user
    /// and UTC time, and saves. Only a successful update clears the error and closes the dialog.
    /// </summary>
    private async Task SaveContent()
    {
        try
        {
            // Example: "Hi <a href=\"x\">you</a>\r\n" becomes "<html>Hi <a
            // href='x'>you</a></html>": every double quote turns into a single quote and line
            // breaks are removed. Content already starting with "<html>" after leading whitespace
            // is saved exactly as it is.
            if (!CurrentTemplateContent.Content.TrimStart().StartsWith("<html>"))
            {
                string htmlContent = $"<html>{CurrentTemplateContent.Content}</html>";
                htmlContent = htmlContent.Replace("\"", "'");
                htmlContent = htmlContent.Replace("\n", "").Replace("\r", "");
                CurrentTemplateContent.Content = htmlContent;
            }

            // With no HTTP context or no signed-in name, "Unknown User" is recorded.
            CurrentTemplateContent.UpdatedBy = HttpContextAccessor.HttpContext?.User.Identity?.Name ?? "Unknown User";
            CurrentTemplateContent.DateUpdated = DateTime.UtcNow;

            await TemplateContentWithTemplateCommands.Update(CurrentTemplateContent);
            // The dialog stays open when the update throws, so the user can retry, and the error
            // shows inside the form until a save succeeds.
            errorMessage = null;
            _showMessageTemplateContentDialog = false;
            await _editContentDialog.HideAsync();
        }
        catch (Exception ex)
        {
            ErrorLogger.AddToErrorLog(ex, LogMetaData.Create(TenantCode));
            errorMessage = ex.GetAllMessages();
        }
        finally
        {
            StateHasChanged();
        }
    }

    /// <summary>
    /// Shared by Cancel, the Okay footers and the alert: releases the JS module, hides all three
    /// dialogs and reloads the list. The reload throws away unsaved edits made to the listed row
    /// object while the editor was open.
    /// </summary>
    private async Task CancelAndClose()
    {
        try
        {
            await DisposeJsModule();
            _showMessageTemplateContentDialog = false;
            _showMergeSampleDialog = false;
            _showAlertDialog = false;
            // The list is queried before hiding the dialog, so if the query throws, the edit
            // dialog is not hidden and the error shows.
            await RefreshTemplates();
            await _editContentDialog.HideAsync();
        }
        catch (Exception ex)
        {
            ErrorLogger.AddToErrorLog(ex, LogMetaData.Create(TenantCode));
            errorMessage = ex.GetAllMessages();
        }
        finally
        {
            StateHasChanged();
        }
    }

    /// <summary>
    /// The previous module is disposed first, so at most one loaded module is held at a time.
    /// </summary>
    private async Task InitializeJsModule()
    {
        await DisposeJsModule();
        componentHelpersJsModule = new ComponentHelpersJsModule(JSRuntime);
        await componentHelpersJsModule.LoadJsModule();
    }

    /// <summary>
    /// A JSDisconnectedException, thrown for example when the browser connection has already gone,
    /// is ignored. Any other failure propagates to the caller.
    /// </summary>
    private async Task DisposeJsModule()
    {
        try
        {
            if (componentHelpersJsModule != null)
            {
                await componentHelpersJsModule.DisposeAsync();
            }
        }
        catch (JSDisconnectedException)
        {
            //Will get this error regularly so just catch and clear out
        }
    }

    /// <summary>
    /// Called when the component is removed, so the JS module is released even when no dialog was
    /// cancelled.
    /// </summary>
    public async ValueTask DisposeAsync() => await DisposeJsModule();

    /// <summary>
    /// Formats merge field to have brackets on both sides
    /// </summary>
    /// <param name="friendlyMergeFieldName">The merge field to be formatted</param>
    /// <returns>Formatted merge field with brackets</returns>
    private string FormatField(string friendlyMergeFieldName)
    {
        return $"[[{friendlyMergeFieldName}]]";
    }

    /// <summary>
    /// Merge tags used in the row's subject line and content that aren't declared on its
    /// template. Declared names are compared case-insensitively.
    /// </summary>
    private List<string> GetUndeclaredTags(TemplateContentWithTemplate row)
    {
        // A null field list counts as no declared names, so every tag found is reported. Names are
        // matched ignoring case.
        HashSet<string> declaredNames = new(
            (row.Template.MergeFields is null ? Array.Empty<MergeField>() : row.Template.MergeFields).Select(f => f.FriendlyName),
            StringComparer.OrdinalIgnoreCase);

        // Subject tags come before content tags, and duplicates are dropped ignoring case while
        // keeping the first spelling. Example: declared FirstName, subject uses firstname and
        // Balance, content uses balance: the result is just "Balance".
        return MergeTokenParser
            .ExtractTokenNames(row.TemplateContent.Subject)
            .Concat(MergeTokenParser.ExtractTokenNames(row.TemplateContent.Content))
            .Where(tag => !declaredNames.Contains(tag))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    private string GetTooltipText(string itemText, bool isCopied)
    {
        // "Copied!" is padded with three non-breaking spaces on each side; any other state shows
        // the text passed in.
        return !isCopied ? itemText : "\u00A0\u00A0\u00A0Copied!\u00A0\u00A0\u00A0";
    }

    private void OnOpen(TooltipEventArgs args)
    {
        // Clears the shared flag whenever any merge-field tooltip opens, so the next hover reads
        // "Click to copy" again.
        _isCopied = false;
    }

    /// <summary>
    /// Column span for category header rows: always the name, type, subject and action
    /// columns -- plus each optional column shown
    /// (<see cref="ShowAudience"/>, <see cref="TriggerDescriptionSelector"/>,
    /// <see cref="ShowEnabledSwitch"/>).
    /// </summary>
    private int ComputeColumnCount()
    {
        // Four fixed columns: name, type, subject and actions. The stripe column is not counted
        // because the header adds its own stripe cell outside the colspan.
        int count = 4;
        if (ShowAudience) { count++; }
        if (TriggerDescriptionSelector is not null) { count++; }
        if (ShowEnabledSwitch) { count++; }

        return count;
    }

    /// <summary>
    /// Per-row state for the enabled/disabled switch:
    /// whether a save is in flight, whether it just succeeded, and any error message
    /// from the last failed save.
    /// </summary>
    private class EnabledSwitchRowState
    {
        /// <summary>
        /// IsSaving disables the switch and shows "Saving…"; JustSaved shows "Saved" until the next
        /// flip. ErrorMessage holds the text from the last failed save and is cleared when a new
        /// flip starts.
        /// </summary>
        public bool IsSaving { get; set; }
        public bool JustSaved { get; set; }
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Bumped every time this row's switch needs to be forced back to its real displayed
        /// position (see <c>CancelStopSending</c>) -- it is part of the switch's <c>@key</c>,
        /// so a new value makes the row render a fresh switch instance.
        /// </summary>
        public int SwitchVersion { get; set; }
    }
}
