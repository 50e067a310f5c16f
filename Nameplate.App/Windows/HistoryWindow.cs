/*
 * Shows a list of past renames from a HistoryModel and lets the user undo one batch or clear the
 * whole list. Fill rebuilds every row from the model and copies the model's selection into the
 * list. User selections in the list flow back into the model, which decides whether undo is
 * allowed. Undo passes the selected batch id to the injected delegate, refreshes the model and
 * refills the list. Clear asks for confirmation before emptying the model.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Nameplate.Ui.Logic;
using Nameplate.Ui.Logic.Main;

namespace Nameplate.App.Windows;

/// <summary>
/// The history of renames, and the one place that can take a batch back.
/// </summary>
public sealed class HistoryWindow : Window
{
    private readonly HistoryModel _model;
    private readonly Func<string, NoticeText?> _undo;
    private readonly ListBox _list = new()
    {
        BorderThickness = new Thickness(0),
        HorizontalContentAlignment = HorizontalAlignment.Stretch,
    };
    private readonly TextBlock _empty = new()
    {
        TextWrapping = TextWrapping.Wrap,
        Foreground = Theme.Muted,
        Margin = new Thickness(16),
        HorizontalAlignment = HorizontalAlignment.Center,
        VerticalAlignment = VerticalAlignment.Center,
    };
    private readonly Button _undoButton;
    private readonly Button _clear = Theme.SmallButton("Clear history");
    /// <summary>
    /// True only while Fill rebuilds the list. Clearing Items and setting SelectedIndex both raise
    /// SelectionChanged, which would otherwise write temporary values such as -1 back into
    /// _model.Selected.
    /// </summary>
    private bool _filling;

    public HistoryWindow(Window? owner, HistoryModel model, Func<string, NoticeText?> undo)
    {
        _model = model ?? throw new ArgumentNullException(nameof(model));
        _undo = undo ?? throw new ArgumentNullException(nameof(undo));
        Title = PopupRules.Title(HistoryModel.Heading);
        Icon = Icons.WindowIcon();
        Theme.Apply(this, true);
        Owner = owner;
        // With no owner the window is independent, so it gets its own taskbar entry and is centred
        // on the screen instead of on the owner.
        ShowInTaskbar = owner is null;
        WindowStartupLocation = owner is null ? WindowStartupLocation.CenterScreen : WindowStartupLocation.CenterOwner;
        Width = 720;
        Height = 460;
        MinWidth = 560;
        MinHeight = 340;

        var heading = new DockPanel { Margin = new Thickness(20, 4, 20, 0) };
        _clear.Margin = new Thickness(0);
        _clear.VerticalAlignment = VerticalAlignment.Bottom;
        _clear.Click += (_, _) => Clear();
        DockPanel.SetDock(_clear, Dock.Right);
        heading.Children.Add(_clear);
        var intro = new StackPanel();
        intro.Children.Add(new TextBlock { Text = HistoryModel.Heading, FontSize = 20, FontWeight = FontWeights.SemiBold, Foreground = Theme.Text });
        intro.Children.Add(Theme.Hint(HistoryModel.Description));
        heading.Children.Add(intro);
        DockPanel.SetDock(heading, Dock.Top);

        _list.SelectionChanged += (_, _) =>
        {
            if (_filling) return;
            // The model works out CanUndo from the new selection, and the button simply mirrors
            // that result.
            _model.Selected = _list.SelectedIndex;
            _undoButton.IsEnabled = _model.CanUndo;
        };
        var surface = new Border
        {
            Margin = new Thickness(20, 14, 20, 16),
            Background = Theme.Field,
            BorderBrush = Theme.Divider,
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(10),
            Padding = new Thickness(4),
            Child = new Grid { Children = { _list, _empty } },
        };

        var close = Theme.Button("Close");
        close.IsCancel = true;
        close.Click += (_, _) => Close();
        // The SelectionChanged handler above already reads this field. It can only act after this
        // assignment, because the handler returns early during the Fill at the end of the
        // constructor.
        _undoButton = Theme.ToolButton(HistoryModel.UndoText, null, primary: true);
        _undoButton.Content = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Children =
            {
                new Border { Margin = new Thickness(-4, 0, 8, 0), Child = Theme.Glyph("M4,3 L1.8,5.2 L4,7.4 M2,5.2 L7.5,5.2 A2.5,2.5 0 0 1 7.5,10.2 L5,10.2", Theme.OnCoral, 12) },
                new TextBlock { Text = HistoryModel.UndoText, VerticalAlignment = VerticalAlignment.Center },
            },
        };
        _undoButton.Margin = new Thickness(8, 0, 0, 0);
        _undoButton.Click += (_, _) => Undo();
        AutomationProperties.SetAutomationId(_undoButton, "UndoThisRename");

        var footer = new StackPanel { Orientation = Orientation.Horizontal };
        footer.Children.Add(close);
        footer.Children.Add(_undoButton);

        // The surface is added last so that, with the DockPanel's default last-child fill, it
        // takes whatever space the heading and button bar leave.
        Content = new DockPanel
        {
            Children =
            {
                heading,
                Theme.ButtonBar(footer),
                surface,
            },
        };

        // Escape closes the window from anywhere in it, not only when Close has focus. Keys
        // already marked handled are left alone.
        PreviewKeyDown += (_, e) =>
        {
            if (e.Key != Key.Escape || e.Handled) return;
            e.Handled = true;
            Close();
        };
        Fill();
    }

    /// <summary>Select the batch a folder window came from.</summary>
    public void Select(string batchId)
    {
        // The list is rebuilt only when the model's Select returns true; otherwise the current
        // list stays as it is.
        if (_model.Select(batchId)) Fill();
    }

    private void Fill()
    {
        _filling = true;
        _list.Items.Clear();
        foreach (var row in _model.Rows) _list.Items.Add(Row(row));
        // When the model's selection is -1, nothing ends up selected, so SelectedItem is null and
        // no scrolling happens.
        _list.SelectedIndex = _model.Selected;
        if (_list.SelectedItem is not null) _list.ScrollIntoView(_list.SelectedItem);
        _filling = false;

        // An empty history swaps the list for the explanatory text and disables Clear. The undo
        // button always follows CanUndo.
        var any = _model.Rows.Count > 0;
        _empty.Text = _model.EmptyText;
        _empty.Visibility = any ? Visibility.Collapsed : Visibility.Visible;
        _list.Visibility = any ? Visibility.Visible : Visibility.Collapsed;
        _clear.IsEnabled = any;
        _undoButton.IsEnabled = _model.CanUndo;
    }

    /// <summary>
    /// Builds one row: two text pairs, a state chip and a toggle for the file list. The first two
    /// columns share the width left after the fixed 120 and the auto column in a 1.1 to 1.6 ratio.
    /// For example, 540 pixels left over gives 220 and 320.
    /// </summary>
    private UIElement Row(HistoryRow row)
    {
        var grid = new Grid { Margin = new Thickness(8, 6, 4, 6) };
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.1, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.6, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(120) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.Children.Add(Pair(row.When, row.Folder, row.FolderPath, 0));
        grid.Children.Add(Pair(row.Count, row.Steps, null, 1));
        // The chip is green-toned only for rows the model marks as undoable; all other rows use
        // the muted brush.
        var state = Theme.Chip(row.State, row.CanUndo ? Theme.Good : Theme.Muted, true);
        Grid.SetColumn(state, 2);
        grid.Children.Add(state);

        var files = new StackPanel { Visibility = Visibility.Collapsed, Margin = new Thickness(8, 0, 4, 8) };
        var show = Theme.SmallButton("Show files");
        show.Margin = new Thickness(8, 0, 0, 0);
        show.VerticalAlignment = VerticalAlignment.Center;
        show.Click += (_, _) =>
        {
            var open = files.Visibility == Visibility.Visible;
            // File pairs are fetched from the model only the first time the list opens. Later
            // toggles just show or hide the already built lines, so they never query the model
            // again.
            if (!open && files.Children.Count == 0)
            {
                foreach (var (from, to) in _model.Files(row.Id))
                    files.Children.Add(new TextBlock
                    {
                        Text = from + "  to  " + to,
                        FontFamily = Theme.MonoFont,
                        FontSize = 12,
                        Foreground = Theme.Muted,
                        TextTrimming = TextTrimming.CharacterEllipsis,
                    });
            }
            files.Visibility = open ? Visibility.Collapsed : Visibility.Visible;
            show.Content = open ? "Show files" : "Hide files";
        };
        Grid.SetColumn(show, 3);
        grid.Children.Add(show);

        var stack = new StackPanel();
        stack.Children.Add(grid);
        stack.Children.Add(files);
        // Combines the row's visible summary into a single spoken name, since the StackPanel
        // itself carries no text.
        AutomationProperties.SetName(stack, row.When + ", " + row.Folder + ", " + row.Count + ", " + row.State);
        return stack;
    }

    private static UIElement Pair(string top, string bottom, string? tip, int column)
    {
        // The tooltip is null for the count column, so only the folder column shows the full path
        // on hover.
        var pair = new StackPanel { Margin = new Thickness(0, 0, 12, 0), ToolTip = tip };
        pair.Children.Add(new TextBlock { Text = top, Foreground = Theme.Text, TextTrimming = TextTrimming.CharacterEllipsis });
        pair.Children.Add(new TextBlock { Text = bottom, Foreground = Theme.Muted, FontSize = 12, TextTrimming = TextTrimming.CharacterEllipsis });
        Grid.SetColumn(pair, column);
        return pair;
    }

    private void Undo()
    {
        // Does nothing unless the model currently allows undo, so the delegate is never called for
        // a batch that cannot be taken back.
        if (!_model.CanUndo) return;
        var notice = _undo(_model.SelectedId);
        // Refresh must run before Fill so the rebuilt rows show the batch's new state rather than
        // the stale one.
        _model.Refresh();
        Fill();
        // The delegate may return null, in which case no notice is shown after the list updates.
        if (notice is not null)
            Notices.Show(this, notice.Kind, notice.Heading, notice.Body, notice.Details);
    }

    private void Clear()
    {
        // The model supplies the dialog's title, body and both button labels. If the user
        // declines, neither the model nor the list changes.
        var (title, body, affirm, keep) = _model.ClearQuestion;
        if (!Messages.AskDestructive(this, title, body, affirm, keep)) return;
        _model.Clear();
        Fill();
    }
}
