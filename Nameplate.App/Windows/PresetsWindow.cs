using System.Windows;
using System.Windows.Controls;
using Nameplate.Ui.Logic.Main;

namespace Nameplate.App.Windows;

/// <summary>Manage presets: each saved preset, with Rename and Delete.</summary>
public sealed class PresetsWindow : DialogWindow
{
    private readonly PresetsModel _presets;
    private readonly StackPanel _list;

    public PresetsWindow(Window owner, PresetsModel presets)
        : base(owner, PresetsModel.ManageText, string.Empty, null, 480, 420)
    {
        _presets = presets ?? throw new ArgumentNullException(nameof(presets));
        var (scroll, stack) = Body();
        _list = stack;
        SetBody(scroll);
        AddButton("Close", false, Close, isDefault: true, isCancel: true);
        Fill();
    }

    private void Fill()
    {
        _list.Children.Clear();
        foreach (var preset in _presets.Presets) _list.Children.Add(Row(preset));
    }

    private UIElement Row(Preset preset)
    {
        var name = preset.Name;
        var line = new DockPanel { Margin = new Thickness(0, 14, 0, 0) };
        var delete = Theme.SmallButton("Delete");
        delete.Click += (_, _) => Delete(name);
        var rename = Theme.SmallButton("Rename");
        rename.Click += (_, _) => Rename(name);
        // Docked right in reverse order, so Rename sits left of Delete.
        foreach (var button in new[] { delete, rename })
        {
            button.VerticalAlignment = VerticalAlignment.Center;
            DockPanel.SetDock(button, Dock.Right);
            line.Children.Add(button);
        }
        var text = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
        text.Children.Add(new TextBlock
        {
            Text = name, FontWeight = FontWeights.SemiBold, Foreground = Theme.Text, TextTrimming = TextTrimming.CharacterEllipsis,
        });
        text.Children.Add(Theme.Hint(PresetsModel.StepCountText(preset)));
        line.Children.Add(text);
        return line;
    }

    private void Rename(string name)
    {
        // The check leaves the preset's own name free, so keeping it is not a clash.
        var newName = InputDialog.Ask(this, "Rename preset", "Preset name", name, okText: "Rename", check: n => _presets.CheckName(n, name));
        if (newName is null) return;
        _presets.Rename(name, newName);
        Saved();
    }

    private void Delete(string name)
    {
        var (heading, text, delete, keep) = PresetsModel.DeleteQuestion(name);
        if (!Messages.AskDestructive(this, heading, text, delete, keep)) return;
        _presets.Delete(name);
        Saved();
    }

    /// <summary>The change stands either way; a failed write is said in the button bar.</summary>
    private void Saved()
    {
        SetStatus(_presets.LastSaveWorked ? string.Empty : SettingsModel.SaveFailedText, Theme.Warning);
        Fill();
    }
}
