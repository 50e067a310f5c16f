/*
 * Builds the two forms of a rule in the rule list. StepCard is the opened form: a header with the
 * grip, numbered ring, title and remove button, then the editors from StepEditors, then example
 * and problem lines. StepVisuals.Closed is a one-line clickable row that calls open. Both forms
 * take the grip from the caller and report edits and removal only through the callbacks they are
 * given. StepCard keeps its example and problem blocks, so Refresh can show a new StepView without
 * rebuilding the editors.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Nameplate.Ui.Logic.Main;

namespace Nameplate.App.Windows
{
    // One rule in the list, opened for editing.
    internal sealed class StepCard : Border
    {
        private readonly TextBlock _example = new TextBlock { FontSize = 12, Foreground = Theme.Muted,
                                                              TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 12, 0, 0) };
        private readonly TextBlock _problem = new TextBlock { FontSize = 12, Foreground = Theme.Bad,
                                                              TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 8, 0, 0) };
        /// <summary>
        /// Refresh uses this name to find the edited part of the example text.
        /// </summary>
        private readonly string _firstName;

        public StepCard(StepView view, string firstName, UIElement grip,
                        System.Action<Nameplate.Core.Renaming.Step> changed, System.Action remove)
        {
            _firstName = firstName;
            Background = Theme.Surface; BorderBrush = Theme.Divider;
            // A one-unit border is drawn only in high contrast; otherwise the card is set apart by
            // its surface colour alone.
            BorderThickness = new Thickness(Theme.HighContrast ? 1 : 0); CornerRadius = new CornerRadius(10);
            Padding = new Thickness(14, 10, 14, 14); Margin = new Thickness(0, 0, 0, 8);

            // Named for screen readers by the rule's number and title.
            System.Windows.Automation.AutomationProperties.SetName(this, "Rule " + view.Number + ", " + view.Title);

            var panel = new StackPanel();
            // The remove button is docked right and the grip and ring left, so the title, added
            // last, fills whatever width remains.
            var head = new DockPanel { LastChildFill = true };
            var delete = Theme.RoundButton("M3.5,3.5 L8.5,8.5 M8.5,3.5 L3.5,8.5", "Remove rule", 24);
            delete.Click += (_, _) => remove();
            DockPanel.SetDock(delete, Dock.Right);
            head.Children.Add(delete);
            DockPanel.SetDock(grip, Dock.Left);
            head.Children.Add(grip);
            var ring = StepVisuals.Ring(view.Number);
            DockPanel.SetDock(ring, Dock.Left);
            head.Children.Add(ring);
            head.Children.Add(new TextBlock { Text = view.Title, FontWeight = FontWeights.SemiBold, VerticalAlignment = VerticalAlignment.Center, Foreground = Theme.Text });
            panel.Children.Add(head);
            // Editors report each new Step through changed. The card does not update itself; only
            // a call to Refresh changes the example and problem lines it shows.
            panel.Children.Add(StepEditors.Build(view.Step, changed));
            panel.Children.Add(_example);
            panel.Children.Add(_problem);
            Child = panel;
            // The first Refresh runs once the example and problem blocks are in the panel.
            Refresh(view);
        }

        public void Refresh(StepView view)
        {
            // The Inlines are cleared first because the Add calls below append to whatever the
            // block already holds.
            _example.Inlines.Clear();
            var edited = _firstName + " to ";
            // Example: with firstName "a.jpg" and Example "a.jpg to b.jpg", "a.jpg to " stays
            // plain and "b.jpg" is drawn semibold in the text colour. Any other example is shown
            // whole, in plain text.
            if (view.Example.Length > 0 && view.Example.StartsWith(edited, System.StringComparison.Ordinal))
            {
                _example.Inlines.Add(new Run(edited));
                _example.Inlines.Add(new Run(view.Example[edited.Length..]) { FontWeight = FontWeights.SemiBold, Foreground = Theme.Text });
            }
            else _example.Text = view.Example;
            _example.Visibility = view.Example.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
            // A null Problem becomes an empty string; the block is hidden whenever Problem is null
            // or empty.
            _problem.Text = view.Problem ?? string.Empty;
            _problem.Visibility = string.IsNullOrEmpty(view.Problem) ? Visibility.Collapsed : Visibility.Visible;
        }
    }
    internal static class StepVisuals
    {
        /// <summary>
        /// A 20 by 20 border with a corner radius of 10 draws as a circle. The number is formatted
        /// with the invariant culture.
        /// </summary>
        public static Border Ring(int number) => new Border
        {
            Width = 20, Height = 20, CornerRadius = new CornerRadius(10), BorderBrush = Theme.Accent,
            BorderThickness = new Thickness(1), Margin = new Thickness(0, 0, 8, 0),
            VerticalAlignment = VerticalAlignment.Center,
            Child = Theme.RingText(number.ToString(CultureInfo.InvariantCulture), 20, 1, 11, FontWeights.SemiBold, Theme.Accent)
        };

        /// <summary>
        /// The transparent background makes the whole padded area respond to the mouse, not just
        /// the dots of the glyph.
        /// </summary>
        public static Border Grip() => new Border
        {
            Background = System.Windows.Media.Brushes.Transparent, Cursor = Cursors.SizeAll,
            Padding = new Thickness(0, 0, 6, 0), VerticalAlignment = VerticalAlignment.Center, ToolTip = "Drag to change the order",
            Child = Theme.Glyph("M4.5,3 L4.5,3.1 M7.5,3 L7.5,3.1 M4.5,6 L4.5,6.1 M7.5,6 L7.5,6.1 M4.5,9 L4.5,9.1 M7.5,9 L7.5,9.1", Theme.Muted, 12)
        };

        /// <summary>
        /// The row button and the remove button share one Grid cell, so remove sits over the row's
        /// right end. The row's right padding of 40 leaves room for the 24-wide button and its 8
        /// margin. Because remove is a sibling of the row and not its child, its click does not
        /// reach the row.
        /// </summary>
        public static System.Windows.UIElement Closed(StepView view, UIElement grip, System.Action open, System.Action remove)
        {
            var row = Theme.RowButton(Line(view, grip));
            row.Padding = new Thickness(12, 6, 40, 6);
            row.ToolTip = "Click to change this rule";
            // When there is no problem, the spoken name ends with the summary instead.
            System.Windows.Automation.AutomationProperties.SetName(row, "Rule " + view.Number + ", " + view.Title + ", " + (view.Problem ?? view.Summary));
            row.Click += (_, _) => open();
            // A freshly added rule gets a 1.5-wide accent border so it stands out in the list.
            if (view.JustAdded)
            {
                row.BorderBrush = Theme.Accent;
                row.BorderThickness = new Thickness(1.5);
            }

            var delete = Theme.RoundButton("M3.5,3.5 L8.5,8.5 M8.5,3.5 L3.5,8.5", "Remove rule", 24);
            delete.HorizontalAlignment = HorizontalAlignment.Right;
            delete.VerticalAlignment = VerticalAlignment.Center;
            delete.Margin = new Thickness(0, 0, 8, 0);
            delete.Click += (_, _) => remove();

            var panel = new Grid { Margin = new Thickness(0, 0, 0, 6) };
            panel.Children.Add(row);
            panel.Children.Add(delete);
            return panel;
        }

        /// <summary>
        /// The title is docked left; the last text block fills the rest of the line and is cut with
        /// an ellipsis. It shows the problem in the warning colour when there is one, and otherwise
        /// the summary in the muted colour.
        /// </summary>
        public static System.Windows.UIElement Line(StepView view, UIElement grip)
        {
            var line = new DockPanel();
            DockPanel.SetDock(grip, Dock.Left);
            line.Children.Add(grip);
            var ring = Ring(view.Number);
            DockPanel.SetDock(ring, Dock.Left);
            line.Children.Add(ring);
            var title = new TextBlock
            {
                Text = view.Title, FontWeight = FontWeights.SemiBold, Foreground = Theme.Text,
                VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 10, 0)
            };
            DockPanel.SetDock(title, Dock.Left);
            line.Children.Add(title);
            line.Children.Add(new TextBlock { Text = view.Problem ?? view.Summary, Foreground = view.Problem != null ? Theme.Bad : Theme.Muted, FontSize = 12,
                VerticalAlignment = VerticalAlignment.Center, TextTrimming = TextTrimming.CharacterEllipsis });
            return line;
        }
    }
}
