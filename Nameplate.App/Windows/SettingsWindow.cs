/*
 * Builds the settings dialog in code: a heading, one toggle row per entry in SettingsModel.Rows, a
 * history section, and a warning line that starts hidden. Every toggle change goes through Apply,
 * which writes the value to the model, then shows or hides the warning from the result of that
 * save, and logs the change. The window is fixed at 520 wide and grows in height with the number
 * of rows. It closes on Escape or when Open History is clicked.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Nameplate.Ui.Logic;
using Nameplate.Ui.Logic.Main;

namespace Nameplate.App.Windows
{
    public sealed class SettingsWindow : Window
    {
        /// <summary>
        /// Apply sets its visibility after every change, so it reflects only the latest save; a
        /// later save that works hides it again.
        /// </summary>
        private readonly TextBlock _saveProblem = new TextBlock
        {
            Text = SettingsModel.SaveFailedText,
            Foreground = Theme.Warning, TextWrapping = TextWrapping.Wrap,
            Visibility = Visibility.Collapsed, Margin = new Thickness(0, 12, 0, 0)
        };

        /// <summary>
        /// With no owner the window gets a taskbar entry and is centred on the screen; otherwise it
        /// is centred over the owner. openHistory may be null, in which case the history button
        /// only closes the window.
        /// </summary>
        public SettingsWindow(Window? owner, SettingsModel model, Nameplate.Core.Renaming.INameplateEngine engine, Action? openHistory)
        {
            if (model is null) throw new ArgumentNullException(nameof(model));
            if (engine is null) throw new ArgumentNullException(nameof(engine));

            Title = PopupRules.Title(SettingsModel.Heading);
            Icon = Icons.WindowIcon();
            Theme.Apply(this, true);
            Owner = owner;
            ShowInTaskbar = owner is null;
            WindowStartupLocation = owner is null ? WindowStartupLocation.CenterScreen : WindowStartupLocation.CenterOwner;
            ResizeMode = ResizeMode.NoResize;
            Width = 520;
            // The height follows the content while the width stays fixed, so long hints wrap
            // instead of widening the window.
            SizeToContent = SizeToContent.Height;

            var panel = new StackPanel { Margin = new Thickness(24, 4, 24, 22) };
            panel.Children.Add(new TextBlock
            {
                Text = SettingsModel.Heading, FontSize = 20, FontWeight = FontWeights.SemiBold, Foreground = Theme.Text
            });
            panel.Children.Add(Theme.Hint(SettingsModel.Description));

            foreach (var row in SettingsModel.Rows)
            {
                var key = row.Key;
                // IsChecked is set here, before the Checked and Unchecked handlers are attached,
                // so the starting value does not call Apply or trigger a save.
                var checkBox = new CheckBox { IsChecked = model.Get(key), VerticalAlignment = VerticalAlignment.Top, Margin = new Thickness(14, 3, 0, 0) };
                var toggle = Theme.Toggle(checkBox);
                // The toggle has no visible label of its own; the row title lives in a separate
                // TextBlock, so it is given here as the screen-reader name.
                System.Windows.Automation.AutomationProperties.SetName(toggle, row.Title);
                toggle.Checked += (_, _) => Apply(model, key, true);
                toggle.Unchecked += (_, _) => Apply(model, key, false);

                var line = new DockPanel { Margin = new Thickness(0, 16, 0, 0) };
                // The toggle is docked right and added first, so the text stack, as the last
                // child, fills the remaining width.
                DockPanel.SetDock(toggle, Dock.Right);
                line.Children.Add(toggle);
                var text = new StackPanel();
                text.Children.Add(new TextBlock { Text = row.Title, FontSize = 14, FontWeight = FontWeights.SemiBold, Foreground = Theme.Text,
                    TextWrapping = TextWrapping.Wrap });
                text.Children.Add(Theme.Hint(row.Hint));
                line.Children.Add(text);
                panel.Children.Add(line);
            }

            var history = new DockPanel { Margin = new Thickness(0, 16, 0, 0) };
            var open = Theme.SmallButton("Open History");
            open.Margin = new Thickness(14, 0, 0, 0);
            open.VerticalAlignment = VerticalAlignment.Center;
            // The dialog closes before openHistory runs.
            open.Click += (_, _) => { Close(); openHistory?.Invoke(); };
            DockPanel.SetDock(open, Dock.Right);
            history.Children.Add(open);
            var historyText = new StackPanel();
            historyText.Children.Add(new TextBlock { Text = "History", FontSize = 14, FontWeight = FontWeights.SemiBold, Foreground = Theme.Text });
            // The history count is read once, when the window is built, and does not update while
            // the window stays open.
            historyText.Children.Add(Theme.Hint(SettingsModel.HistoryLine(engine.History().Count)));
            history.Children.Add(historyText);
            panel.Children.Add(new Border { BorderBrush = Theme.Divider, BorderThickness = new Thickness(0, 1, 0, 0), Margin = new Thickness(0, 18, 0, 0), Child = history });
            panel.Children.Add(_saveProblem);

            Content = panel;
            // PreviewKeyDown tunnels, so Escape is seen here before the focused control gets it; a
            // key already handled is left alone.
            PreviewKeyDown += (_, e) => { if (e.Key == Key.Escape && !e.Handled) { e.Handled = true; Close(); } };
        }

        private void Apply(SettingsModel model, SettingKey key, bool value)
        {
            model.Set(key, value);
            _saveProblem.Visibility = model.LastSaveWorked ? Visibility.Collapsed : Visibility.Visible;
            // The key is logged as its numeric enum value, and the two flags are logged as 1 or 0.
            App.Log.Info("settings.changed", ("key", (long)key), ("on", value ? 1 : 0),
                ("saved", model.LastSaveWorked ? 1 : 0));
        }
    }
}
