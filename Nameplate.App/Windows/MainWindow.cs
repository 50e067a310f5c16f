using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using Microsoft.Win32;
using Nameplate.App.Platform;
using Nameplate.Ui.Logic;
using Nameplate.Ui.Logic.Main;

namespace Nameplate.App.Windows;

/// <summary>
/// The main window: the rules rail on the left, the file list in the middle, the offer for a
/// typed name on the right, and the bottom sentence with Rename. Every click goes to
/// <see cref="MainModel"/>, and the window draws again what its Changed event names.
/// </summary>
public sealed partial class MainWindow : Window
{
    private readonly MainModel _model;
    private readonly SettingsModel _settings;
    private readonly PresetsModel _presets;
    private readonly IReadOnlyList<string> _startPaths;
    private NoticeText? _pending;

    // Built by Build and built again when the theme changes, since every element holds the
    // brushes of the theme it was made in.
    private DockPanel _root = new();
    private DockPanel _toolbar = new();
    private StackPanel _leftTools = new();
    private StackPanel _rightTools = new();
    private readonly List<(Button Button, UIElement Label, string Text)> _labels = new();
    private double _withLabels;
    private double _iconsOnly;
    private Border _rail = new();
    private Border _offerHost = new();
    private TextBlock _sentence = new();
    private Button _rename = new();
    private Button _clear = new();

    public MainWindow(MainModel model, SettingsModel settings, PresetsModel presets, IReadOnlyList<string> paths)
    {
        _model = model ?? throw new ArgumentNullException(nameof(model));
        _settings = settings ?? throw new ArgumentNullException(nameof(settings));
        _presets = presets ?? throw new ArgumentNullException(nameof(presets));
        _startPaths = paths ?? Array.Empty<string>();
        Title = PopupRules.Title(null);
        Icon = Icons.WindowIcon();
        Theme.Apply(this, true);
        WindowStartupLocation = WindowStartupLocation.CenterScreen;
        Width = 1200;
        Height = 760;
        // The narrow rail beside the narrowest middle column is the least the window can hold.
        MinWidth = LayoutMetrics.RailNarrowWidth + LayoutMetrics.CenterMinWidth;
        MinHeight = 480;
        AllowDrop = true;
        Build();

        _model.Changed += OnChanged;
        _settings.OptionsChanged += OnOptionsChanged;
        SystemTheme.Changed += OnThemeChanged;
        // Settings and the theme outlive this window (a later launch can open another), so their
        // handlers come off when it closes.
        Closed += (_, _) =>
        {
            _model.Changed -= OnChanged;
            _settings.OptionsChanged -= OnOptionsChanged;
            SystemTheme.Changed -= OnThemeChanged;
        };
        Loaded += (_, _) =>
        {
            // The paths it was started with are added once the window shows, so the subfolder
            // question has a window to sit on.
            if (_startPaths.Count > 0) AddPaths(_startPaths);
            Fit();
            if (_pending is { } notice) { _pending = null; Show(notice); }
        };
        SizeChanged += (_, _) => Fit();
        DragOver += (_, e) =>
        {
            e.Effects = e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.Copy
                : e.Data.GetDataPresent(StepFormat) ? DragDropEffects.Move : DragDropEffects.None;
            e.Handled = true;
        };
        Drop += (_, e) =>
        {
            if (e.Data.GetData(DataFormats.FileDrop) is string[] dropped) AddPaths(dropped);
        };
        KeyDown += CloseInnermost;
    }

    /// <summary>
    /// Adds files and folders: asks about subfolders first when a folder has them, then adds.
    /// Used for the start paths, drops, the Add buttons and paths handed over by a later launch.
    /// </summary>
    public void AddPaths(IReadOnlyList<string> paths)
    {
        var question = _model.AskBeforeAdding(paths);
        // Without a question there are no subfolders to include.
        var include = question != null && Messages.Ask(this, question.Heading, question.Text, question.Include, question.ThisFolderOnly);
        _model.Add(paths, include);
    }

    /// <summary>Shows a notice (the recovery result) once the window is open.</summary>
    public void ShowWhenOpen(NoticeText notice)
    {
        if (IsLoaded) Show(notice);
        else _pending = notice;
    }

    // === building ===================================================================

    private void Build()
    {
        _root = new DockPanel();
        _root.Children.Add(Toolbar());
        _root.Children.Add(BottomBar());
        _rail = new Border
        {
            Background = Theme.Surface,
            BorderBrush = Theme.Divider,
            BorderThickness = new Thickness(0, 0, 1, 0),
        };
        DockPanel.SetDock(_rail, Dock.Left);
        _root.Children.Add(_rail);
        _offerHost = new Border
        {
            Background = Theme.Surface,
            BorderBrush = Theme.Divider,
            BorderThickness = new Thickness(1, 0, 0, 0),
            Visibility = Visibility.Collapsed,
        };
        DockPanel.SetDock(_offerHost, Dock.Right);
        _root.Children.Add(_offerHost);
        _root.Children.Add(Files());
        BuildPaste();
        Content = _root;
        // The toolbar is measured again on the next fit, with this theme's styles.
        _withLabels = 0;
        DrawRail();
        DrawAll();
    }

    private UIElement Toolbar()
    {
        _labels.Clear();
        _leftTools = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
        _leftTools.Children.Add(Tool("Add files", IconKind.Import, AddFiles));
        _leftTools.Children.Add(Tool("Add folder", IconKind.OpenProject, AddFolder));
        _leftTools.Children.Add(Tool(StepCatalog.PastedSummary, IconKind.Entry, OpenPaste));
        _leftTools.Children.Add(Tool("Refresh", IconKind.Refresh, _model.Refresh));
        var presets = Theme.MenuButton("Presets");
        presets.Click += (_, _) => Open(PresetsMenu(), presets);
        _leftTools.Children.Add(presets);

        _rightTools = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
        _rightTools.Children.Add(Tool(HistoryModel.Heading, null, () => OpenHistory(string.Empty), label: false));
        _rightTools.Children.Add(Tool(SettingsModel.Heading, IconKind.Settings, OpenSettings, label: false));
        _rightTools.Children.Add(Tool("About", IconKind.License, () => new AboutWindow(this).ShowDialog(), label: false));
        DockPanel.SetDock(_rightTools, Dock.Right);

        _toolbar = new DockPanel { Height = LayoutMetrics.ToolbarHeight, Margin = new Thickness(16, 0, 8, 0) };
        _toolbar.Children.Add(_rightTools);
        _toolbar.Children.Add(_leftTools);
        var bar = new Border
        {
            Background = Theme.Background,
            BorderBrush = Theme.Divider,
            BorderThickness = new Thickness(0, 0, 0, 1),
            Child = _toolbar,
        };
        DockPanel.SetDock(bar, Dock.Top);
        return bar;
    }

    /// <summary>A toolbar button; its label is one ToolbarFit may hide when the window narrows.</summary>
    private Button Tool(string text, IconKind? icon, Action click, bool label = true)
    {
        var button = Theme.ToolButton(text, icon);
        button.Click += (_, _) => click();
        if (label && button.Content is StackPanel { Children.Count: 2 } panel) _labels.Add((button, panel.Children[1], text));
        return button;
    }

    private UIElement BottomBar()
    {
        _clear = Theme.SmallButton("Clear list");
        _clear.Click += (_, _) => _model.ClearList();
        _rename = Theme.Button(_model.RenameText, primary: true);
        _rename.Click += (_, _) => Show(_model.Rename());
        var buttons = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
        buttons.Children.Add(_clear);
        buttons.Children.Add(_rename);
        _sentence = new TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
            VerticalAlignment = VerticalAlignment.Center,
            MinHeight = LayoutMetrics.StatusBarHeight,
            Foreground = Theme.Muted,
        };
        return Theme.ButtonBar(buttons, _sentence);
    }

    // === drawing ====================================================================

    private void OnChanged(object? sender, ModelChange change)
    {
        // Typing a name redraws only the line under it, so the box keeps its focus and caret.
        if (change == ModelChange.Edit) { DrawEdit(); return; }
        if (change == ModelChange.Structure) DrawRail();
        else DrawRailPlan();
        DrawAll();
    }

    private void DrawAll()
    {
        DrawHeadings();
        DrawList();
        DrawOffer();
        DrawBottom();
        Fit();
    }

    private void DrawBottom()
    {
        var sentence = _model.Sentence;
        _sentence.Inlines.Clear();
        _sentence.Inlines.Add(new Run(sentence.Lead) { FontWeight = FontWeights.SemiBold, Foreground = Theme.Text });
        _sentence.Inlines.Add(new Run(sentence.Rest));
        if (sentence.Problem.Length > 0) _sentence.Inlines.Add(new Run(" " + sentence.Problem) { Foreground = Theme.Bad });
        if (sentence.SkipText.Length > 0)
        {
            _sentence.Inlines.Add(new Run(" "));
            _sentence.Inlines.Add(Link(sentence.SkipText, _model.SkipProblems));
        }
        AutomationProperties.SetName(_sentence, sentence.Text);
        _rename.Content = _model.RenameText;
        AutomationProperties.SetName(_rename, _model.RenameText);
        _rename.IsEnabled = _model.CanRename;
        _clear.IsEnabled = _model.Items.Count > 0;
    }

    /// <summary>
    /// Column widths from BodyFit (the offer is the detail column), and toolbar labels from
    /// ToolbarFit, for the window's width now.
    /// </summary>
    private void Fit()
    {
        if (!IsLoaded) return;
        var offer = _offerHost.Visibility == Visibility.Visible;
        var body = BodyFit.Choose(_root.ActualWidth, offer, LayoutMetrics.DetailWidth);
        _rail.Width = body.Rail;
        _offerHost.Width = body.Detail;
        _files.MinWidth = body.CenterMin;

        if (_withLabels <= 0)
        {
            _withLabels = Measured(_leftTools, true);
            _iconsOnly = Measured(_leftTools, false);
        }
        var plan = ToolbarFit.Choose(_toolbar.ActualWidth, _withLabels, _iconsOnly, 0, Measured(_rightTools, null), hasSearch: false);
        ShowLabels(plan.ShowLabels);
    }

    /// <summary>The width a panel asks for, with the toolbar labels shown or hidden (null: as they are).</summary>
    private double Measured(FrameworkElement panel, bool? labels)
    {
        if (labels is { } show) ShowLabels(show);
        panel.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
        return panel.DesiredSize.Width;
    }

    private void ShowLabels(bool show)
    {
        foreach (var (button, label, text) in _labels)
        {
            label.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
            // Without its label the button names itself in a tooltip.
            button.ToolTip = show ? null : text;
        }
    }

    // === keys, notices and the other windows =======================================

    private void CloseInnermost(object sender, KeyEventArgs e)
    {
        // Esc ends what is open, innermost first: a name being typed, then the open rule.
        if (e.Key != Key.Escape) return;
        if (_model.IsEditing) _model.CancelEdit();
        else
        {
            _model.ClearJustAdded();
            _model.CloseSteps();
        }
        e.Handled = true;
    }

    private void Show(NoticeText notice) => Notices.Show(this, notice, link => Follow(notice, link));

    private void Follow(NoticeText notice, NoticeLink link)
    {
        switch (link.Kind)
        {
            case NoticeLinkKind.Undo:
                // The batch may have been undone in History since the notice showed.
                try { if (Undo(this, notice.BatchId) is { } undone) Show(undone); }
                catch (InvalidOperationException) { }
                break;
            case NoticeLinkKind.ShowInHistory:
                OpenHistory(notice.BatchId);
                break;
            case NoticeLinkKind.TryAgain:
                // A notice can outlive the result it came from; once the list has moved on there
                // is nothing left to try again.
                try { Show(_model.TryFailedAgain()); }
                catch (InvalidOperationException) { }
                break;
        }
    }

    /// <summary>
    /// Undoes a batch, for a notice's Undo link and for History alike: the question the model
    /// asks comes first when part of the batch cannot be put back. Null when nothing was undone.
    /// </summary>
    private NoticeText? Undo(Window owner, string batchId)
    {
        UndoQuestion? question = _model.AskBeforeUndo(batchId);
        if (question != null)
        {
            if (question.NothingToUndo)
            {
                Messages.Problem(owner, question.Heading, question.Text, question.Details);
                return null;
            }
            var answer = Messages.Show(owner, PopupKind.Question, question.Heading, question.Text, question.Details,
                new PopupButton(question.Action, PopupRole.Recommended), new PopupButton("Cancel", PopupRole.Cancel));
            if (answer != 0) return null;
        }
        return _model.Undo(batchId);
    }

    /// <summary>History, with the batch selected when one is named.</summary>
    private void OpenHistory(string batchId)
    {
        HistoryWindow? history = null;
        history = new HistoryWindow(this, new HistoryModel(_model.Engine), id => Undo(history!, id));
        if (batchId.Length > 0) history.Select(batchId);
        history.ShowDialog();
    }

    private void OpenSettings() => new SettingsWindow(this, _settings, _model.Engine, () => OpenHistory(string.Empty)).ShowDialog();

    private void OnOptionsChanged(object? sender, Nameplate.Core.Renaming.RenameOptions options) => _model.Options = options;

    /// <summary>SystemTheme has applied the new theme to the window; its own elements are built again.</summary>
    private void OnThemeChanged(object? sender, EventArgs e) => Build();

    private void AddFiles()
    {
        var dialog = new OpenFileDialog { Multiselect = true };
        if (dialog.ShowDialog(this) == true) AddPaths(dialog.FileNames);
    }

    private void AddFolder()
    {
        var dialog = new OpenFolderDialog { Multiselect = true };
        if (dialog.ShowDialog(this) == true) AddPaths(dialog.FolderNames);
    }

    // === shared pieces ==============================================================

    /// <summary>An inline link inside a sentence.</summary>
    private static Hyperlink Link(string text, Action click)
    {
        var link = new Hyperlink(new Run(text)) { Foreground = Theme.Accent };
        link.Click += (_, _) => click();
        return link;
    }

    /// <summary>A menu line: its title, with a muted note under it when there is one.</summary>
    private static MenuItem Item(string title, string? note, Action click, bool enabled = true)
    {
        var header = new StackPanel();
        header.Children.Add(new TextBlock { Text = title, Foreground = Theme.Text });
        if (!string.IsNullOrEmpty(note)) header.Children.Add(new TextBlock { Text = note, Foreground = Theme.Muted, FontSize = 12 });
        var item = new MenuItem { Header = header, IsEnabled = enabled };
        AutomationProperties.SetName(item, title);
        item.Click += (_, _) => click();
        return item;
    }

    private static void Open(ContextMenu menu, UIElement target)
    {
        // A menu opened in code sits outside the window's tree, so it takes the theme's colors
        // itself.
        menu.Background = Theme.Surface;
        menu.Foreground = Theme.Text;
        menu.BorderBrush = Theme.Divider;
        menu.PlacementTarget = target;
        menu.Placement = PlacementMode.Bottom;
        menu.IsOpen = true;
    }
}
