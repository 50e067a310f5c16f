/*
 * Asks for text by placing a TextBox inside a MessageDialog with an OK and a Cancel button. It
 * returns the box's text only when the dialog answers 0, the OK button, and any other answer gives
 * null.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using Nameplate.Ui.Logic;

namespace Nameplate.App.Windows;

/// <summary>
/// Single-prompt text entry through the shared shell. Returns the entered text, or null on cancel.
/// </summary>
public static class InputDialog
{
    public static string? Ask(
        Window owner,
        string title,
        string prompt,
        string initial = "",
        bool multiline = false,
        string okText = "OK",
        bool destructive = false,
        Func<string, string?>? check = null)
    {
        // Multiline boxes are 120 to 240 high and scroll past that, while single-line boxes have
        // no height cap.
        var box = new TextBox
        {
            Text = initial,
            AcceptsReturn = multiline,
            TextWrapping = multiline ? TextWrapping.Wrap : TextWrapping.NoWrap,
            MinHeight = multiline ? 120 : 32,
            MaxHeight = multiline ? 240 : double.PositiveInfinity,
        };
        if (multiline)
        {
            box.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
        }

        AutomationProperties.SetName(box, title);
        // OK must stay first, because index 0 is what the return line treats as acceptance. The
        // destructive flag only swaps its role.
        var buttons = new[] { new PopupButton(okText, destructive ? PopupRole.Destructive : PopupRole.Recommended), new PopupButton("Cancel", PopupRole.Cancel) };
        var plan = PopupRules.Plan(PopupKind.Question, buttons);
        // The owner is passed only once it has loaded, and otherwise the dialog gets null.
        var dialog = new MessageDialog(
            owner is { IsLoaded: true } ? owner : null,
            PopupKind.Question,
            title,
            prompt,
            details: null,
            buttons: buttons,
            choices: Array.Empty<PopupChoice>(),
            plan: plan,
            input: box,
            check: check);
        return dialog.Ask() == 0 ? box.Text : null;
    }
}
