using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Nameplate.Ui.Logic.Main;

namespace Nameplate.App.Windows;

/// <summary>The rules rail: the steps, Add a rule, the Presets menu and the paste box.</summary>
public sealed partial class MainWindow
{
    /// <summary>The drag data a rule's grip carries: the rule's index.</summary>
    private const string StepFormat = "Nameplate.StepIndex";

    private readonly TextBlock _stepsSummary = new();
    private readonly TextBlock _stepProblem = new();
    private StepCard? _openCard;
    private Point _gripStart;
    private int _gripIndex = -1;

    // The paste box stays one element while it is open, so the text being typed keeps its
    // focus when the model redraws the rail.
    private bool _pasting;
    private bool _fillingPaste;
    private StackPanel _pastePanel = new();
    private TextBox _pasteBox = new();
    private TextBlock _pasteHeading = new();
    private TextBlock _pasteCount = new();

    private bool Pasting => _pasting || _model.PasteMode;

    private string FirstName => _model.Items.Count > 0 ? _model.Items[0].Name : string.Empty;

    private void DrawRail()
    {
        // While the paste box is on show it stays where it is, so typing in it keeps its focus.
        if (Pasting && _pastePanel.Parent is FrameworkElement { Parent: var host } && host == _rail)
        {
            DrawRailPlan();
            return;
        }
        _openCard = null;
        var header = new StackPanel { Margin = new Thickness(16, 14, 16, 8) };
        header.Children.Add(Theme.Section("Rules", 0));
        Reparent(_stepsSummary, header);
        Reparent(_stepProblem, header);
        DrawRailPlan();

        var rail = new DockPanel();
        DockPanel.SetDock(header, Dock.Top);
        rail.Children.Add(header);
        if (Pasting)
        {
            Reparent(_pastePanel, rail);
            DrawPaste();
        }
        else
        {
            var steps = new StackPanel { Margin = new Thickness(12, 0, 12, 16) };
            foreach (var view in _model.DescribeSteps())
            {
                var index = view.Index;
                UIElement element = view.IsOpen
                    ? _openCard = new StepCard(view, FirstName, Grip(index), step => _model.UpdateStep(index, step), () => _model.RemoveStep(index))
                    : StepVisuals.Closed(view, Grip(index), () =>
                    {
                        _model.ClearJustAdded();
                        _model.Open(index);
                    }, () => _model.RemoveStep(index));
                steps.Children.Add(DropTarget(element, index));
            }
            var add = Theme.DashedButton("Add a rule", "M6,2.5 L6,9.5 M2.5,6 L9.5,6");
            add.HorizontalAlignment = HorizontalAlignment.Stretch;
            add.Click += (_, _) => Open(AddMenu(), add);
            steps.Children.Add(add);
            rail.Children.Add(new ScrollViewer
            {
                Content = steps,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            });
        }
        _rail.Child = rail;
    }

    /// <summary>What the plan changes in the rail: its header lines and the open rule's example.</summary>
    private void DrawRailPlan()
    {
        var summary = _model.StepsSummary;
        _stepsSummary.Text = summary;
        _stepsSummary.Foreground = Theme.Muted;
        _stepsSummary.TextWrapping = TextWrapping.Wrap;
        _stepsSummary.Visibility = summary.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
        var problem = _model.StepProblem;
        _stepProblem.Text = problem ?? string.Empty;
        _stepProblem.Foreground = Theme.Bad;
        _stepProblem.TextWrapping = TextWrapping.Wrap;
        _stepProblem.Margin = new Thickness(0, 4, 0, 0);
        _stepProblem.Visibility = problem != null ? Visibility.Visible : Visibility.Collapsed;
        if (_openCard != null && _model.OpenStep >= 0) _openCard.Refresh(_model.Describe(_model.OpenStep));
        if (Pasting) DrawPaste();
    }

    private ContextMenu AddMenu()
    {
        var menu = new ContextMenu();
        foreach (var entry in StepCatalog.Menu)
        {
            var kind = entry.Kind;
            menu.Items.Add(Item(entry.Title, entry.Description, () =>
            {
                ClosePaste();
                _model.AddStep(kind);
            }));
        }
        return menu;
    }

    // === reordering =================================================================

    /// <summary>A rule's grip: dragging it carries the rule's index to the rule it is dropped on.</summary>
    private Border Grip(int index)
    {
        var grip = StepVisuals.Grip();
        grip.PreviewMouseLeftButtonDown += (_, e) =>
        {
            _gripStart = e.GetPosition(this);
            _gripIndex = index;
            // Handled here so the rule's own button underneath does not open on a drag.
            e.Handled = true;
        };
        grip.PreviewMouseMove += (_, e) =>
        {
            // Only a press that began on this grip drags its rule.
            if (e.LeftButton != MouseButtonState.Pressed || _gripIndex != index) return;
            var moved = e.GetPosition(this) - _gripStart;
            if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance
                && Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance) return;
            _gripIndex = -1;
            DragDrop.DoDragDrop(grip, new DataObject(StepFormat, index), DragDropEffects.Move);
        };
        return grip;
    }

    private UIElement DropTarget(UIElement element, int index)
    {
        element.AllowDrop = true;
        element.Drop += (_, e) =>
        {
            if (e.Data.GetData(StepFormat) is not int from) return;
            e.Handled = true;
            _model.MoveStep(from, index);
        };
        return element;
    }

    // === presets ====================================================================

    private ContextMenu PresetsMenu()
    {
        var menu = new ContextMenu();
        foreach (var preset in _presets.Presets)
        {
            var name = preset.Name;
            menu.Items.Add(Item(name, PresetsModel.StepCountText(preset), () =>
            {
                if (_presets.StepsOf(name) is not { } steps) return;
                ClosePaste();
                _model.UseSteps(steps);
            }));
        }
        if (_presets.Presets.Count > 0) menu.Items.Add(new Separator());
        var any = _model.Steps.Count > 0;
        menu.Items.Add(Item(PresetsModel.SaveText, null, SavePreset, any));
        menu.Items.Add(Item(PresetsModel.ClearText, null, () =>
        {
            ClosePaste();
            _model.ClearSteps();
        }, any));
        menu.Items.Add(Item(PresetsModel.ManageText, null, () => new PresetsWindow(this, _presets).ShowDialog(), _presets.Presets.Count > 0));
        return menu;
    }

    private void SavePreset()
    {
        var name = InputDialog.Ask(this, PresetsModel.SaveText, "Preset name", okText: "Save", check: n => _presets.CheckName(n));
        if (name is null) return;
        // A refused save has already been answered by the check; what is left is a failed write.
        if (!_presets.Save(name, _model.Steps) && !_presets.LastSaveWorked)
            Messages.Problem(this, PresetsModel.SaveText, SettingsModel.SaveFailedText);
    }

    // === paste names ================================================================

    private void BuildPaste()
    {
        _pasteHeading = Theme.Section(string.Empty, 0);
        _pasteBox = new TextBox
        {
            AcceptsReturn = true,
            TextWrapping = TextWrapping.NoWrap,
            MinHeight = 160,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
            FontFamily = Theme.MonoFont,
            Text = string.Join(Environment.NewLine, _model.PastedNames),
        };
        System.Windows.Automation.AutomationProperties.SetName(_pasteBox, PastedText.Prompt);
        // Every change of the text names the files again; the names follow the lines.
        _pasteBox.TextChanged += (_, _) =>
        {
            if (!_fillingPaste) _model.UsePastedNames(PastedText.Parse(_pasteBox.Text));
        };
        _pasteCount = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 8, 0, 0) };
        var stop = Theme.SmallButton("Stop");
        stop.HorizontalAlignment = HorizontalAlignment.Left;
        stop.Margin = new Thickness(0, 12, 0, 0);
        stop.Click += (_, _) => StopPaste();

        _pastePanel = new StackPanel { Margin = new Thickness(16, 0, 16, 16) };
        _pastePanel.Children.Add(_pasteHeading);
        _pastePanel.Children.Add(Theme.Hint(PastedText.Prompt));
        _pastePanel.Children.Add(new Border { Margin = new Thickness(0, 8, 0, 0), Child = _pasteBox });
        _pastePanel.Children.Add(_pasteCount);
        _pastePanel.Children.Add(Theme.Hint(PastedText.Hint));
        _pastePanel.Children.Add(stop);
    }

    private void DrawPaste()
    {
        _pasteHeading.Text = PastedText.Heading(_model.Items.Count);
        _pasteCount.Text = _model.PasteCountText;
        _pasteCount.Foreground = PastedText.CountsMatch(_model.PastedNames.Count, _model.Items.Count) ? Theme.Good : Theme.Muted;
        // Nothing counts until a name is typed.
        _pasteCount.Visibility = _model.PasteMode ? Visibility.Visible : Visibility.Collapsed;
    }

    private void OpenPaste()
    {
        if (!Pasting)
        {
            _pasting = true;
            DrawRail();
        }
        // The box takes focus once the rail it was just put in has been laid out.
        Dispatcher.BeginInvoke(DispatcherPriority.Input, () => _pasteBox.Focus());
    }

    /// <summary>Closes the paste box and empties it; the call that follows leaves paste mode.</summary>
    private void ClosePaste()
    {
        _pasting = false;
        _fillingPaste = true;
        _pasteBox.Clear();
        _fillingPaste = false;
    }

    private void StopPaste()
    {
        ClosePaste();
        // Leaving paste mode redraws the rail through Changed; without pasted names nothing
        // changes in the model, so the rail is drawn here.
        if (_model.PasteMode) _model.StopPastedNames();
        else DrawRail();
    }

    /// <summary>Moves a kept element into a new parent, out of the one it was drawn in last.</summary>
    private static void Reparent(UIElement element, Panel parent)
    {
        if (element is FrameworkElement { Parent: Panel old }) old.Children.Remove(element);
        parent.Children.Add(element);
    }
}
