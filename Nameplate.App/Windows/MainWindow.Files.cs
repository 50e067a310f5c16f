/*
 * Builds and redraws the main window's middle column: a heading row over a ListBox of files, both
 * laid out with the same three-column grid, plus the offer panel shown after a name is typed. Each
 * Draw method reads `_model` afresh and rebuilds its part. Typing a name refreshes only the two
 * lines kept in `_editTrack` and `_editHint`, through DrawEdit, so the text box is never rebuilt
 * mid-typing. Files must run before DrawHeadings and DrawList, which fill the grid and list it
 * creates. Clicks and keys change nothing here directly; they call the model, whose Changed event
 * brings the redraw.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Nameplate.Ui.Logic;
using Nameplate.Ui.Logic.Main;

namespace Nameplate.App.Windows;

/// <summary>The file list: its sortable headings, one line a file, typing a name, and the offer.</summary>
public sealed partial class MainWindow
{
    /// <summary>
    /// Path data for Theme.Glyph: the down and up chevrons mark the sort order on a heading, and
    /// the dots are the face of each row's menu button.
    /// </summary>
    private const string DownGlyph = "M3,4.5 L6,7.5 L9,4.5";
    private const string UpGlyph = "M3,7.5 L6,4.5 L9,7.5";
    private const string DotsGlyph = "M2.5,6 L2.6,6 M6,6 L6.1,6 M9.5,6 L9.6,6";

    /// <summary>
    /// Placeholders until Files runs; Files replaces them each time the window is built, including
    /// after a theme change.
    /// </summary>
    private DockPanel _files = new();
    private Grid _headings = new();
    private ListBox _list = new();

    // The line under the name being typed, kept so typing redraws only it.
    private TextBlock? _editTrack;
    /// <summary>
    /// DrawList resets both to null, and only EditCell sets them again, so DrawEdit does nothing
    /// while no row is being typed in.
    /// </summary>
    private TextBlock? _editHint;

    private UIElement Files()
    {
        _headings = new Grid { Height = LayoutMetrics.GroupRowHeight, Margin = new Thickness(12, 4, 12, 0) };
        Columns(_headings);
        _list = new ListBox
        {
            BorderThickness = new Thickness(0),
            Background = Theme.Background,
            Foreground = Theme.Text,
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            Margin = new Thickness(4, 0, 4, 0),
        };
        // Without a horizontal scroll bar the rows keep the list's width, so long names end in an
        // ellipsis instead of widening the list.
        ScrollViewer.SetHorizontalScrollBarVisibility(_list, ScrollBarVisibility.Disabled);
        VirtualizingPanel.SetIsVirtualizing(_list, true);
        AutomationProperties.SetName(_list, "Files");
        _list.KeyDown += (_, e) =>
        {
            // F2 types a name for the selected file, as a click on its new name does.
            if (e.Key != Key.F2 || _model.IsEditing || _list.SelectedIndex < 0) return;
            // Marked handled only when the model accepts the edit; a refused F2 passes on like any
            // other key.
            e.Handled = _model.StartEdit(_list.SelectedIndex);
        };
        _files = new DockPanel();
        // The DockPanel fills its remaining space with the last child added, so the list takes all
        // height below the headings.
        DockPanel.SetDock(_headings, Dock.Top);
        _files.Children.Add(_headings);
        _files.Children.Add(_list);
        return _files;
    }

    /// <summary>Current name, new name, and the row's menu: shared by the headings and every row.</summary>
    private static void Columns(Grid grid)
    {
        // The two star columns split what the fixed 36 leaves: a 636-wide grid gives 300 to each
        // name. The headings and every row use these same definitions so their columns keep the
        // same proportions.
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(36) });
    }

    private void DrawHeadings()
    {
        // Only the two name columns get a heading; the menu column stays empty.
        var (before, now) = _model.Headings;
        _headings.Children.Clear();
        _headings.Children.Add(Heading(before, SortColumn.CurrentName, 0));
        _headings.Children.Add(Heading(now, SortColumn.NewName, 1));
    }

    /// <summary>A column heading; a click sorts by it, a second click turns the order round.</summary>
    private Button Heading(string text, SortColumn column, int at)
    {
        var button = Theme.HeadingButton(text);
        // Only the column the model sorts by shows an arrow, down when descending, with the text
        // and arrow replacing the plain content.
        if (_model.SortedBy == column)
        {
            var face = new StackPanel { Orientation = Orientation.Horizontal };
            face.Children.Add(new TextBlock { Text = text, VerticalAlignment = VerticalAlignment.Center });
            face.Children.Add(new Border
            {
                Margin = new Thickness(6, 0, 0, 0),
                Child = Theme.Glyph(_model.SortDescending ? DownGlyph : UpGlyph, Theme.Accent),
            });
            button.Content = face;
        }
        // Set explicitly because the content may be a panel with a glyph; screen readers hear just
        // the heading text.
        AutomationProperties.SetName(button, text);
        // The model decides whether this sorts a new column or reverses the current one.
        button.Click += (_, _) => _model.SortBy(column);
        Grid.SetColumn(button, at);
        return button;
    }

    private void DrawList()
    {
        var rows = _model.Rows();
        _editTrack = null;
        _editHint = null;
        // The lines are kept and only their content replaced, so the list keeps its scroll
        // position and selection while the rules are edited.
        while (_list.Items.Count > rows.Count) _list.Items.RemoveAt(_list.Items.Count - 1);
        // Existing lines are reused by position. With 10 lines and 7 rows, 3 are removed above and
        // 7 refilled; with 12 rows, 10 are refilled and 2 added.
        for (var i = 0; i < rows.Count; i++)
        {
            var content = Row(rows[i]);
            if (i < _list.Items.Count) ((ListBoxItem)_list.Items[i]).Content = content;
            else _list.Items.Add(new ListBoxItem { Content = content, HorizontalContentAlignment = HorizontalAlignment.Stretch });
        }
        // A negative EditingRow means no row is being typed in; the bounds check keeps the index
        // inside the list.
        if (_model.EditingRow is var editing and >= 0 && editing < _list.Items.Count) _list.ScrollIntoView(_list.Items[editing]);
    }

    private UIElement Row(RowView row)
    {
        // A minimum rather than a fixed height, so a row grows when its note or problem wraps.
        var grid = new Grid { MinHeight = LayoutMetrics.RowHeight };
        Columns(grid);
        grid.Children.Add(new TextBlock
        {
            Text = row.OldName,
            ToolTip = row.OldName,
            Foreground = row.Dimmed ? Theme.Muted : Theme.Text,
            TextTrimming = TextTrimming.CharacterEllipsis,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(8, 0, 12, 0),
        });
        // Only the row being typed in swaps its name cell for the text box, always in the middle
        // column.
        var cell = row.IsEditing ? EditCell() : NameCell(row);
        Grid.SetColumn(cell, 1);
        grid.Children.Add(cell);
        // Rows whose naming cannot be chosen leave the menu column empty.
        if (row.CanChooseNaming)
        {
            var menu = Theme.RoundButton(DotsGlyph, EditTexts.MenuName, 24);
            menu.Click += (_, _) => Open(NamingMenu(row), menu);
            Grid.SetColumn(menu, 2);
            grid.Children.Add(menu);
        }
        // The row reads as its old name then its new one, since the cells alone would be read
        // separately.
        AutomationProperties.SetName(grid, row.OldName + ", " + row.NewName);
        return grid;
    }

    /// <summary>The new name with what changed marked, its chip, and the note or problem under it.</summary>
    private FrameworkElement NameCell(RowView row)
    {
        var name = new TextBlock
        {
            Foreground = row.Dimmed ? Theme.Muted : Theme.Text,
            TextTrimming = TextTrimming.CharacterEllipsis,
            VerticalAlignment = VerticalAlignment.Center,
            ToolTip = row.NewName,
        };
        // Without parts the whole new name shows plainly; otherwise it is built from parts, and
        // changed parts are bold in the accent color.
        if (row.Parts.Count == 0) name.Text = row.NewName;
        foreach (var part in row.Parts)
            name.Inlines.Add(part.Changed ? new Run(part.Text) { FontWeight = FontWeights.SemiBold, Foreground = Theme.Accent } : new Run(part.Text));
        var line = new DockPanel();
        // The chip is docked right and added before the name, so the name fills what is left and
        // is the one that trims.
        if (row.Chip.Length > 0)
        {
            var chip = Theme.Chip(row.Chip, Theme.Accent, dot: false);
            chip.Margin = new Thickness(8, 0, 0, 0);
            DockPanel.SetDock(chip, Dock.Right);
            line.Children.Add(chip);
        }
        line.Children.Add(name);

        var stack = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
        stack.Children.Add(line);
        var note = new TextBlock { FontSize = 12, Foreground = Theme.Muted, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 2, 0, 0) };
        // A problem replaces the note, and a fix link appears only beside a problem that has fix
        // text.
        if (!string.IsNullOrEmpty(row.Problem))
        {
            note.Inlines.Add(new Run(row.Problem) { Foreground = Theme.Bad });
            if (row.FixText is { Length: > 0 } fix)
            {
                note.Inlines.Add(new Run("  "));
                note.Inlines.Add(Link(fix, () => _model.ApplyFix(row.Index)));
            }
        }
        else note.Text = row.Note;
        // Setting Text fills Inlines, so a row with neither a problem nor a note adds no empty
        // line.
        if (note.Inlines.Count > 0) stack.Children.Add(note);

        // A transparent background, unlike none, makes the whole padded cell take clicks, not only
        // its text.
        var cell = new Border { Background = Brushes.Transparent, Padding = new Thickness(0, 4, 8, 4), Child = stack };
        if (row.CanChooseNaming)
        {
            cell.Cursor = Cursors.IBeam;
            cell.ToolTip = EditTexts.CellHint;
            // The click counts as handled only when the model starts the edit.
            cell.MouseLeftButtonUp += (_, e) => e.Handled = _model.StartEdit(row.Index);
        }
        return cell;
    }

    /// <summary>The row's menu: how this one file is named.</summary>
    private ContextMenu NamingMenu(RowView row)
    {
        var menu = new ContextMenu();
        // The disabled first item serves as the menu's title.
        menu.Items.Add(new MenuItem { Header = EditTexts.MenuName, IsEnabled = false });
        foreach (var choice in EditTexts.Choices)
        {
            var naming = choice.Naming;
            var item = Item(choice.Title, choice.Description, () => _model.SetNaming(row.Index, naming));
            // The tick marks the naming this row uses now.
            item.IsChecked = row.Naming == naming;
            menu.Items.Add(item);
        }
        return menu;
    }

    // === typing a name ==============================================================

    private FrameworkElement EditCell()
    {
        // Once the offer is made the typed name is frozen, so it cannot change while the choice is
        // pending.
        var box = new TextBox { Text = _model.EditText, IsReadOnly = _model.Offer != null };
        AutomationProperties.SetName(box, _model.Headings.Now);
        // Each keystroke goes to the model, which answers with an Edit change; OnChanged then
        // calls only DrawEdit, so this box survives.
        box.TextChanged += (_, _) => _model.UpdateEdit(box.Text);
        box.KeyDown += (_, e) =>
        {
            // Enter finishes and Escape cancels; any other key returns unhandled and reaches the
            // box as usual. Handling Escape here keeps the window's own Escape handler from acting
            // on it as well.
            if (e.Key == Key.Enter) _model.FinishEdit();
            else if (e.Key == Key.Escape) _model.CancelEdit();
            else return;
            e.Handled = true;
        };
        // Focus waits for the box to be in the window; once the offer is made it goes to the
        // offer instead.
        box.Loaded += (_, _) =>
        {
            if (_model.Offer != null) return;
            box.Focus();
            // The caret goes to the end so typing continues the name instead of starting at its
            // front.
            box.CaretIndex = box.Text.Length;
        };
        _editTrack = new TextBlock { FontSize = 12, TextTrimming = TextTrimming.CharacterEllipsis, Margin = new Thickness(0, 3, 0, 0) };
        _editHint = new TextBlock { FontSize = 12, TextWrapping = TextWrapping.Wrap };
        var stack = new StackPanel { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 4, 8, 4) };
        stack.Children.Add(box);
        stack.Children.Add(_editTrack);
        stack.Children.Add(_editHint);
        // Drawn once here, after both lines exist, so the cell shows its marks and hint from the
        // start.
        DrawEdit();
        return stack;
    }

    /// <summary>What is typed marked against what the row had, and the problem or how to finish.</summary>
    private void DrawEdit()
    {
        if (_editTrack == null || _editHint == null) return;
        _editTrack.Inlines.Clear();
        var segments = _model.EditSegments;
        foreach (var segment in segments)
            _editTrack.Inlines.Add(segment.Kind switch
            {
                DiffKind.Deleted => new Run(segment.Text) { TextDecorations = TextDecorations.Strikethrough, Foreground = Theme.Muted },
                DiffKind.Inserted => new Run(segment.Text) { TextDecorations = TextDecorations.Underline, Foreground = Theme.Accent },
                _ => new Run(segment.Text) { Foreground = Theme.Text },
            });
        // The marks show only once something differs from the name the row had. Screen readers
        // cannot hear the marks, so the line reads as the name before and after.
        _editTrack.Visibility = segments.Any(s => s.Kind != DiffKind.Kept) ? Visibility.Visible : Visibility.Collapsed;
        AutomationProperties.SetName(_editTrack, TrackChanges.Before(segments) + " to " + TrackChanges.After(segments));
        var problem = _model.EditProblem;
        // A problem wins and shows in the bad color; without one the hint explains how to finish,
        // unless the offer is already showing, which leaves the line empty.
        _editHint.Text = problem.Length > 0 ? problem : _model.Offer == null ? EditTexts.EnterHint : string.Empty;
        _editHint.Foreground = problem.Length > 0 ? Theme.Bad : Theme.Muted;
    }

    /// <summary>The offer after a typed name: use the change for the other files, or this one only.</summary>
    private void DrawOffer()
    {
        var offer = _model.Offer;
        // Fit reads this visibility to decide whether the detail column gets width.
        _offerHost.Visibility = offer != null ? Visibility.Visible : Visibility.Collapsed;
        if (offer == null)
        {
            _offerHost.Child = null;
            return;
        }
        var panel = new StackPanel { Margin = new Thickness(20, 16, 20, 16) };
        panel.Children.Add(Theme.Section(offer.Heading, 0));
        var (similar, exact) = offer.SwitchLabels;
        // Both options share one group, so checking one unchecks the other; offer.Similar decides
        // which starts checked.
        panel.Children.Add(Theme.Segmented(Switch(similar, offer.Similar, true), Switch(exact, !offer.Similar, false)));
        foreach (var rule in offer.RuleLines)
            panel.Children.Add(new TextBlock { Text = rule, Foreground = Theme.Text, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 10, 0, 0) });
        if (offer.ExampleText.Length > 0)
        {
            var example = Theme.Hint(offer.ExampleText);
            example.FontFamily = Theme.MonoFont;
            example.Margin = new Thickness(0, 8, 0, 0);
            panel.Children.Add(example);
        }
        if (offer.CountText.Length > 0) panel.Children.Add(Theme.Label(offer.CountText));
        if (offer.Problem != null)
            panel.Children.Add(new TextBlock { Text = offer.Problem, Foreground = Theme.Bad, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 10, 0, 0) });

        var buttons = new WrapPanel { Margin = new Thickness(0, 14, 0, 0) };
        if (offer.CanUseForAll) buttons.Children.Add(OfferButton(offer.UseForAllText, true, _model.UseForAll));
        // Only this file is the primary button when using the change for all is not offered, so
        // one primary button is shown in either case.
        buttons.Children.Add(OfferButton(offer.OnlyThisText, !offer.CanUseForAll, _model.OnlyThisFile));
        panel.Children.Add(buttons);
        panel.Children.Add(Theme.Hint(offer.Hint));
        _offerHost.Child = new ScrollViewer
        {
            Content = panel,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
        };
    }

    /// <summary>One side of the Similar names switch.</summary>
    private RadioButton Switch(string text, bool on, bool similar)
    {
        var option = new RadioButton { Content = text, GroupName = "offer-similar", IsChecked = on };
        // IsChecked is set before the handler is attached, so building the switch does not write
        // back to the model.
        option.Checked += (_, _) => _model.SimilarNames = similar;
        return option;
    }

    private static Button OfferButton(string text, bool primary, Action click)
    {
        var button = Theme.Button(text, primary);
        // Right and bottom gaps keep the buttons apart when the WrapPanel moves one to a new line.
        button.Margin = new Thickness(0, 0, Theme.Gap, Theme.Gap);
        button.Click += (_, _) => click();
        return button;
    }
}
