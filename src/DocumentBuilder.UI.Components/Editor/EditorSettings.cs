/*
 * Defines the Syncfusion rich text editor's main toolbar and table toolbar as static lists of
 * commands. Buttons appear in list order. Both lists are single shared static instances, so
 * changing one at run time alters the toolbar for every editor in the process that uses it.
 */
using System.Collections.Generic;
using Syncfusion.Blazor.RichTextEditor;

namespace DocumentBuilder.UI.Components.Editor;

public static class EditorSettings
{
    /// <summary>
    /// Separator entries draw dividers that split the buttons into groups. The groups are text
    /// formatting and printing, then insert and case tools, then lists and quotes, then history,
    /// source view and full screen, and last indentation.
    /// </summary>
    public static List<ToolbarItemModel> Tools =
    [
        new ToolbarItemModel { Command = ToolbarCommand.Bold },
        new ToolbarItemModel { Command = ToolbarCommand.Italic },
        new ToolbarItemModel { Command = ToolbarCommand.Underline },
        new ToolbarItemModel { Command = ToolbarCommand.Formats },
        new ToolbarItemModel { Command = ToolbarCommand.Alignments },
        new ToolbarItemModel { Command = ToolbarCommand.InsertLink },
        new ToolbarItemModel { Command = ToolbarCommand.FontName },
        new ToolbarItemModel { Command = ToolbarCommand.FontSize },
        new ToolbarItemModel { Command = ToolbarCommand.FontColor },
        new ToolbarItemModel { Command = ToolbarCommand.BackgroundColor },
        new ToolbarItemModel { Command = ToolbarCommand.ClearFormat },
        new ToolbarItemModel { Command = ToolbarCommand.Print },
        new ToolbarItemModel { Command = ToolbarCommand.Separator },
        new ToolbarItemModel { Command = ToolbarCommand.CreateTable },
        new ToolbarItemModel { Command = ToolbarCommand.Image },
        new ToolbarItemModel { Command = ToolbarCommand.SuperScript },
        new ToolbarItemModel { Command = ToolbarCommand.SubScript },
        new ToolbarItemModel { Command = ToolbarCommand.LowerCase },
        new ToolbarItemModel { Command = ToolbarCommand.UpperCase },
        new ToolbarItemModel { Command = ToolbarCommand.Separator },
        new ToolbarItemModel { Command = ToolbarCommand.OrderedList },
        new ToolbarItemModel { Command = ToolbarCommand.UnorderedList },
        new ToolbarItemModel { Command = ToolbarCommand.Blockquote },
        new ToolbarItemModel { Command = ToolbarCommand.Separator },
        new ToolbarItemModel { Command = ToolbarCommand.Undo },
        new ToolbarItemModel { Command = ToolbarCommand.Redo },
        new ToolbarItemModel { Command = ToolbarCommand.SourceCode },
        new ToolbarItemModel { Command = ToolbarCommand.FullScreen },
        new ToolbarItemModel { Command = ToolbarCommand.Separator },
        new ToolbarItemModel { Command = ToolbarCommand.Indent },
        new ToolbarItemModel { Command = ToolbarCommand.Outdent },
    ];

    /// <summary>
    /// Items for Syncfusion's table toolbar, in display order; the Separator divides structure
    /// commands from styling and removal.
    /// </summary>
    public static List<TableToolbarItemModel> TableItems =
    [
        new TableToolbarItemModel { Command = TableToolbarCommand.TableHeader },
        new TableToolbarItemModel { Command = TableToolbarCommand.TableRows },
        new TableToolbarItemModel { Command = TableToolbarCommand.TableColumns },
        new TableToolbarItemModel { Command = TableToolbarCommand.TableCell },
        new TableToolbarItemModel { Command = TableToolbarCommand.Separator },
        new TableToolbarItemModel { Command = TableToolbarCommand.BackgroundColor },
        new TableToolbarItemModel { Command = TableToolbarCommand.TableRemove },
        new TableToolbarItemModel { Command = TableToolbarCommand.TableCell },
        new TableToolbarItemModel { Command = TableToolbarCommand.TableCellVerticalAlign },
    ];
}
