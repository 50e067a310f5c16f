using System.ComponentModel;
using System.Windows;
using Nameplate.Ui.Logic;

namespace Nameplate.App.Windows;

/// <summary>
/// The sanctioned pop-ups. Every notice, confirmation and choice in the app goes through
/// these helpers; each builds a <see cref="PopupPlan"/> from <see cref="PopupRules"/> and
/// hosts it in the brand dialog, falling back to the stock message box only when no dialog
/// can be opened (for example no interactive desktop).
/// </summary>
public static class Messages
{
    /// <summary>Status or success: a lone OK.</summary>
    public static void Info(Window owner, string heading, string text, string? details = null)
    {
        // These single-button notices always return index 0, so their result is discarded.
        Show(owner, PopupKind.Information, heading, text, details, new PopupButton("OK", PopupRole.Normal));
    }

    /// <summary>Checkable blocker: review the details, then OK.</summary>
    public static void Problem(Window owner, string heading, string text, string? details = null)
    {
        Show(owner, PopupKind.Warning, heading, text, details, new PopupButton("OK", PopupRole.Normal));
    }

    /// <summary>Operation failed entirely: details offer the exception text.</summary>
    public static void Error(Window owner, string heading, string text, string? details = null)
    {
        Show(owner, PopupKind.Error, heading, text, details, new PopupButton("OK", PopupRole.Normal));
    }

    /// <summary>Plain yes or no.</summary>
    public static bool Ask(Window? owner, string heading, string text, string yes, string no, PopupKind kind = PopupKind.Question)
    {
        // The yes button is placed first, so index 0 means yes.
        return Show(owner, kind, heading, text, null, new PopupButton(yes, PopupRole.Recommended), new PopupButton(no, PopupRole.Cancel)) == 0;
    }

    /// <summary>
    /// The pop-up for every operation that may destroy local work; the lead button
    /// carries the destructive role.
    /// </summary>
    public static bool AskDestructive(Window? owner, string heading, string text, string destroy, string keep)
    {
        return Show(owner, PopupKind.Question, heading, text, null, new PopupButton(destroy, PopupRole.Destructive), new PopupButton(keep, PopupRole.Cancel)) == 0;
    }

    /// <summary>Shows one pop-up and returns the winning button's index.</summary>
    public static int Show(Window? owner, PopupKind kind, string heading, string text, string? details, params PopupButton[] buttons)
    {
        // The plan is built before the try block, so the fallback can reuse its cancel and default
        // positions.
        PopupPlan plan = PopupRules.Plan(kind, buttons);
        try
        {
            var dialog = new MessageDialog(Usable(owner), kind, heading, text, details, buttons, Array.Empty<PopupChoice>(), plan, input: null, check: null);
            return dialog.Ask();
        }
        catch (Exception ex) when (ex is InvalidOperationException or Win32Exception)
        {
            // Shell failure (no interactive desktop, native dialog refusing to open):
            // fall back to the stock box so the message still reaches the user.
            return Fallback(owner, kind, heading, text, details, buttons, plan);
        }
    }

    /// <summary>
    /// Several named alternatives plus Cancel. Returns the chosen link index, or -1 for other.
    /// </summary>
    public static int Choose(Window? owner, PopupKind kind, string heading, string text, string cancel, params PopupChoice[] choices)
    {
        PopupButton[] buttons = { new(cancel, PopupRole.Cancel) };
        PopupPlan plan = PopupRules.Plan(kind, buttons, choices);
        try
        {
            var dialog = new MessageDialog(Usable(owner), kind, heading, text, null, buttons, choices, plan, input: null, check: null);
            dialog.Ask();
            return dialog.Link;
        }
        catch (Exception ex) when (ex is InvalidOperationException or Win32Exception)
        {
            // On a shell failure there is no stock-box fallback for a list of choices; it reads as
            // -1, the same as cancelling.
            return -1;
        }
    }

    /// <summary>
    /// Only a loaded owner is passed to the dialog. The fallback still receives the raw owner.
    /// </summary>
    private static Window? Usable(Window? owner) => owner is { IsLoaded: true } ? owner : null;

    private static int Fallback(Window? owner, PopupKind kind, string heading, string text, string? details, PopupButton[] buttons, PopupPlan plan)
    {
        string copyable = PopupRules.CopyText(heading, text, details);
        MessageBoxImage icon = kind switch
        {
            PopupKind.Error => MessageBoxImage.Error,
            PopupKind.Warning => MessageBoxImage.Warning,
            PopupKind.Question => MessageBoxImage.Question,
            _ => MessageBoxImage.Information,
        };
        // One button maps to the stock OK box, and its result is always 0.
        if (buttons.Length == 1)
        {
            if (owner is not null)
            {
                MessageBox.Show(owner, copyable, PopupRules.Product, MessageBoxButton.OK, icon);
            }
            else
            {
                MessageBox.Show(copyable, PopupRules.Product, MessageBoxButton.OK, icon);
            }

            return 0;
        }

        // Yes/No by position: Yes is whichever of the first two buttons is not Cancel.
        int yes = plan.CancelIndex == 0 ? 1 : 0;
        // The real labels are appended to the text, because the stock box shows only the words Yes
        // and No.
        copyable = copyable + Environment.NewLine + Environment.NewLine + "Yes: " + buttons[yes].Label + ". No: " + buttons[plan.CancelIndex].Label + ".";
        // The stock box's default answer follows the plan: if the plan's default is the cancel
        // button, No is the default.
        var defaultResult = plan.DefaultIndex == plan.CancelIndex ? MessageBoxResult.No : MessageBoxResult.Yes;
        MessageBoxResult result = owner is not null
            ? MessageBox.Show(owner, copyable, PopupRules.Product, MessageBoxButton.YesNo, icon, defaultResult)
            : MessageBox.Show(copyable, PopupRules.Product, MessageBoxButton.YesNo, icon, defaultResult);
        return result == MessageBoxResult.Yes ? yes : plan.CancelIndex;
    }
}
