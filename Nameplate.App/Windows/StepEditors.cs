/*
 * Builds the WPF settings panel for one renaming step and reports each edit to the caller as a
 * fresh copy of the step record. Build picks the editor by the step's runtime type. Each editor
 * keeps one local copy of the step, and all of its event handlers share that copy. Each handler
 * replaces the copy with a `with` expression and passes the result to the callback, so edits in
 * different controls add up instead of overwriting one another. The shared helpers below set each
 * control's starting value before they attach its event handler, so building a panel never calls
 * the callback.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media;
using Nameplate.Core.Renaming;
using Nameplate.Ui.Logic.Main;

namespace Nameplate.App.Windows;

/// <summary>
/// Builds the settings controls for each kind of renaming step and reports every change as a new step.
/// </summary>
internal static class StepEditors
{
    /// <summary>What the chosen step's settings are, and wiring it to the given action.</summary>
    public static UIElement Build(Step step, Action<Step> changed)
    {
        // A step type that is not listed gets an empty TextBlock, so the editor area shows nothing
        // rather than throwing.
        return step switch
        {
            ReplaceTextStep s => Replace(s, changed),
            AddTextStep s => AddText(s, changed),
            RemoveStep s => Remove(s, changed),
            NumberStep s => Number(s, changed),
            ChangeCaseStep s => Case(s, changed),
            UseDateStep s => Date(s, changed),
            ReformatDateStep s => ReformatDate(s, changed),
            CleanUpStep s => CleanUp(s, changed),

            _ => new TextBlock(),
        };
    }

    private static UIElement Replace(ReplaceTextStep step, Action<Step> changed)
    {
        // Every lambda below captures this one variable. Each handler builds on the latest
        // version, so after editing Find and then Replace with, the reported step carries both
        // values. If each handler used `step`, the second edit would drop the first.
        var state = step;
        var panel = new StackPanel();
        panel.Children.Add(Field("Find", state.Find, value =>
        {
            state = state with { Find = value };
            changed(state);
        }));
        panel.Children.Add(Field("Replace with", state.ReplaceWith, value =>
        {
            state = state with { ReplaceWith = value };
            changed(state);
        }));

        var options = new StackPanel();
        options.Children.Add(Check(StepCatalog.MatchCaseLabel, state.MatchCase, value =>
        {
            state = state with { MatchCase = value };
            changed(state);
        }));
        options.Children.Add(Check(StepCatalog.PatternLabel, state.UsePattern, value =>
        {
            state = state with { UsePattern = value };
            changed(state);
        }));
        options.Children.Add(Theme.Hint(StepCatalog.ReplaceHint));

        // The options fold starts open only when one of its boxes is already ticked, so a setting
        // that is on is never hidden when the panel opens.
        Fold(panel, "Options", options, state.MatchCase || state.UsePattern);

        return panel;
    }

    /// <param name="panel">Where the fold is added.</param>
    /// <param name="text">The words on the heading.</param>
    /// <param name="content">What is in it.</param>
    /// <param name="open">Whether it starts out open.</param>
    private static void Fold(Panel panel, string text, UIElement content, bool open)
    {
        // The bordered box holds the content and is the part that is shown or collapsed. Its
        // starting visibility comes straight from `open`.
        var box = new Border
        {
            BorderBrush = Theme.Divider,
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(10, 6, 10, 8),
            Margin = new Thickness(0, 8, 0, 0),
            Child = content,
            Visibility = open ? Visibility.Visible : Visibility.Collapsed,
        };

        var toggle = Theme.MenuButton(text, glyph: null);
        toggle.HorizontalAlignment = HorizontalAlignment.Left;
        toggle.Margin = new Thickness(0, 10, 0, 0);

        // Rebuilds the whole heading each time, because the chevron glyph is chosen from the box's
        // current visibility and needs to change when the box opens or closes.
        void Heading()
        {
            var heading = new StackPanel { Orientation = Orientation.Horizontal };
            heading.Children.Add(new TextBlock { Text = text, VerticalAlignment = VerticalAlignment.Center });
            heading.Children.Add(new Border
            {
                Margin = new Thickness(6, 0, 0, 0),
                Child = Theme.Glyph(box.Visibility == Visibility.Visible ? "M3,7.5 L6,4.5 L9,7.5" : "M3,4.5 L6,7.5 L9,4.5",
                    Theme.Accent, 12),
            });
            toggle.Content = heading;
        }

        Heading();

        // Flips the box first and then redraws the heading, so the glyph matches the new state.
        // Doing it in the other order would leave the arrow one click behind.
        toggle.Click += (_, _) =>
        {
            box.Visibility = box.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
            Heading();
        };

        // The toggle goes in before the box, so the heading sits above the content it opens.
        panel.Children.Add(toggle);
        panel.Children.Add(box);
    }

    private static Visibility Show(bool visible) => visible ? Visibility.Visible : Visibility.Collapsed;

    private static UIElement AddText(AddTextStep step, Action<Step> changed)
    {
        var state = step;
        var panel = new StackPanel();
        panel.Children.Add(Field("Text to add", state.Text, value =>
        {
            state = state with { Text = value };
            changed(state);
        }));

        panel.Children.Add(Theme.Label("Where"));

        // The text is handed to StepCatalog.ParseNumber with bounds 0 to 255 and the current
        // count.
        var after = NumberRow(state.AfterCharacters.ToString(CultureInfo.InvariantCulture), "characters", value =>
        {
            state = state with { AfterCharacters = StepCatalog.ParseNumber(value, min: 0, max: 255, state.AfterCharacters) };
            changed(state);
        });
        // The character-count row is visible only while the place is AfterCharacters. The segment
        // handler below keeps it in step when the place changes.
        after.Visibility = state.Where == TextPlace.AfterCharacters ? Visibility.Visible : Visibility.Collapsed;

        // The segment is added before the row it controls, but the row variable has to exist first
        // because this handler captures it.
        panel.Children.Add(Segment(StepCatalog.TextPlaces, state.Where, value =>
        {
            after.Visibility = value == TextPlace.AfterCharacters ? Visibility.Visible : Visibility.Collapsed;
            state = state with { Where = value };
            changed(state);
        }));
        panel.Children.Add(after);

        return panel;
    }

    private static UIElement Remove(RemoveStep step, Action<Step> changed)
    {
        var state = step;
        var panel = new StackPanel();
        panel.Children.Add(Theme.Label("What to remove"));

        var characters = new StackPanel();
        characters.Children.Add(Theme.Label("Where"));

        // The position row applies only to RemoveFrom.Range. The StepCatalog.ParseNumber call gets
        // a lower bound of 1, which matches the label that counts the first character as 1.
        var position = NumberRow(state.Position.ToString(CultureInfo.InvariantCulture),
            "(1 is the first character)", value =>
            {
                state = state with { Position = StepCatalog.ParseNumber(value, min: 1, max: 255, state.Position) };
                changed(state);
            }, before: "Start at position");
        position.Visibility = Show(state.From == RemoveFrom.Range);

        characters.Children.Add(Segment(StepCatalog.RemovePlaces, state.From, value =>
        {
            position.Visibility = Show(value == RemoveFrom.Range);
            state = state with { From = value };
            changed(state);
        }));
        characters.Children.Add(position);

        // This count row is always visible inside the characters panel, whichever RemoveFrom
        // choice is picked.
        characters.Children.Add(NumberRow(state.Count.ToString(CultureInfo.InvariantCulture), "characters", value =>
        {
            state = state with { Count = StepCatalog.ParseNumber(value, min: 0, max: 255, state.Count) };
            changed(state);
        }));

        // The words, characters and kinds panels are all built up front. Lay then shows exactly
        // one of them, chosen by What.
        var words = new StackPanel();
        words.Children.Add(Field("Words to remove", state.Words, value =>
        {
            state = state with { Words = value };
            changed(state);
        }));
        words.Children.Add(Theme.Hint(StepCatalog.WordsHint));

        var kinds = new StackPanel { Margin = new Thickness(0, 6, 0, 0) };

        // This text box is not made by Field, so it gets its own automation name. It goes below
        // the kind checkboxes.
        var these = new TextBox { Text = state.These, Margin = new Thickness(24, 2, 0, 4) };
        AutomationProperties.SetName(these, "These characters");
        these.TextChanged += (_, _) =>
        {
            state = state with { These = these.Text };
            changed(state);
        };

        // Each checkbox stands for one flag in Kinds. It starts ticked when that bit is already
        // set.
        foreach (var entry in StepCatalog.CharacterKindChoices)
        {
            var kind = entry.Value;
            kinds.Children.Add(Check(entry.Label, (state.Kinds & kind) != 0, value =>
            {
                // Ticking ORs the bit in and unticking clears it with AND NOT. For example, Kinds
                // 0b011 with kind 0b010 unticked gives 0b001, and the other flags are left alone.
                state = state with
                {
                    Kinds = value ? state.Kinds | kind : state.Kinds & ~kind,
                };
                changed(state);
            }));
        }

        kinds.Children.Add(these);

        kinds.Children.Add(Theme.Label("Where"));
        kinds.Children.Add(Segment(StepCatalog.RemoveWheres, state.Where, value =>
        {
            state = state with { Where = value };
            changed(state);
        }));
        var keep = new StackPanel();
        keep.Children.Add(Check(StepCatalog.KeepOnlyLabel, state.KeepOnly, value =>
        {
            state = state with { KeepOnly = value };
            changed(state);
        }));

        // The KeepOnly option folds into the kinds panel itself, so it is hidden along with that
        // panel when another What is chosen.
        Fold(kinds, "Options", keep, state.KeepOnly);

        // The handler calls the local Lay before it is declared. C# allows this for local
        // functions, and Lay only runs once a choice is made.
        panel.Children.Add(Segment(StepCatalog.RemoveWhats, state.What, value =>
        {
            Lay(value);
            state = state with { What = value };
            changed(state);
        }));
        panel.Children.Add(characters);
        panel.Children.Add(words);
        panel.Children.Add(kinds);

        // Exactly one of the three panels is visible for each RemoveWhat value, and any other
        // value hides all three.
        void Lay(RemoveWhat what)
        {
            characters.Visibility = Show(what == RemoveWhat.Characters);
            words.Visibility = Show(what == RemoveWhat.Words);
            kinds.Visibility = Show(what == RemoveWhat.Kinds);
        }

        // Applies the starting layout for the step's current What. Without it all three panels
        // would show until the user picked a choice.
        Lay(state.What);

        return panel;
    }

    private static UIElement Number(NumberStep step, Action<Step> changed)
    {
        var state = step;
        var panel = new StackPanel();

        // Two equal columns with a fixed 10-unit gap between them. Start at stays in column 0 by
        // default, and Digits is placed in column 2.
        var top = new Grid();
        top.ColumnDefinitions.Add(new ColumnDefinition());
        top.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10) });
        top.ColumnDefinitions.Add(new ColumnDefinition());

        var startAt = Field("Start at", state.StartAt.ToString(CultureInfo.InvariantCulture), value =>
        {
            state = state with { StartAt = StepCatalog.ParseNumber(value, min: 0, max: 999999, state.StartAt) };
            changed(state);
        });

        var digits = new StackPanel();
        digits.Children.Add(Theme.Label("Digits"));
        digits.Children.Add(Combo(StepCatalog.Digits, state.Digits, value =>
        {
            state = state with { Digits = value };
            changed(state);
        }, name: "Digits"));
        Grid.SetColumn(digits, 2);

        top.Children.Add(startAt);
        top.Children.Add(digits);
        panel.Children.Add(top);

        panel.Children.Add(Theme.Label("Where"));

        var separator = new StackPanel();
        separator.Children.Add(Theme.Label("Between name and number"));
        separator.Children.Add(Combo(StepCatalog.Separators, state.Separator, value =>
        {
            state = state with { Separator = value };
            changed(state);
        }, name: "Between name and number"));

        var more = new StackPanel { Margin = new Thickness(0, 6, 0, 0) };
        // A separate GUID-based group name keeps these two sub-radios from unticking the segment
        // buttons or another editor's radios.
        var group = "place-" + System.Guid.NewGuid().ToString("N");

        // This radio covers every non-WholeName place, so it also starts ticked when a main
        // segment place is chosen. The sub-choice only counts once More is selected.
        var after = new RadioButton
        {
            Content = StepCatalog.NumberMorePlaces[0].Label,
            GroupName = group,
            IsChecked = state.Where != NumberPlace.WholeName,
            VerticalAlignment = VerticalAlignment.Center,
        };

        var afterBox = new TextBox
        {
            Text = state.AfterCharacters.ToString(CultureInfo.InvariantCulture),
            Width = 50,
            Margin = new Thickness(6, 0, 6, 0),
        };

        AutomationProperties.SetName(afterBox, "After how many characters");

        var placeRow = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 4, 0, 4) };
        placeRow.Children.Add(after);
        placeRow.Children.Add(afterBox);
        placeRow.Children.Add(new TextBlock { Text = "characters", VerticalAlignment = VerticalAlignment.Center, Foreground = Theme.Text });

        var wholeRadio = new RadioButton
        {
            Content = StepCatalog.NumberMorePlaces[1].Label,
            GroupName = group,
            IsChecked = state.Where == NumberPlace.WholeName,
            Margin = new Thickness(0, 4, 0, 4),
        };

        more.Children.Add(placeRow);
        more.Children.Add(wholeRadio);

        // The count is stored whenever the box changes, even while the place is not
        // AfterCharacters, so it is still there if that place is chosen later.
        afterBox.TextChanged += (_, _) =>
        {
            state = state with
            {
                AfterCharacters = StepCatalog.ParseNumber(afterBox.Text, min: 0, max: 255, state.AfterCharacters),
            };
            changed(state);
        };

        // The sub-radios only change Where while the current place is one of the More places. When
        // a main segment place is active, toggling them only changes what More will pick when it
        // is next selected.
        after.Checked += (_, _) =>
        {
            separator.Visibility = Visibility.Visible;
            if (StepCatalog.IsMorePlace(state.Where))
            {
                state = state with { Where = NumberPlace.AfterCharacters };
                changed(state);
            }
        };

        wholeRadio.Checked += (_, _) =>
        {
            separator.Visibility = Visibility.Collapsed;
            if (StepCatalog.IsMorePlace(state.Where))
            {
                state = state with { Where = NumberPlace.WholeName };
                changed(state);
            }
        };

        // The main places and the More button share this one group, so picking More unticks the
        // listed places and picking a place unticks More.
        var segment = "seg-" + System.Guid.NewGuid().ToString("N");
        var choices = new List<RadioButton>();
        foreach (var choice in StepCatalog.NumberPlaces)
        {
            var button = new RadioButton
            {
                Content = choice.Label,
                GroupName = segment,
                IsChecked = state.Where == choice.Value,
            };
            button.Checked += (_, _) =>
            {
                // A main segment place always shows the separator and hides the More sub-choices.
                more.Visibility = Visibility.Collapsed;
                separator.Visibility = Visibility.Visible;
                state = state with { Where = choice.Value };
                changed(state);
            };
            choices.Add(button);
        }

        var moreButton = new RadioButton
        {
            Content = StepCatalog.MorePlacesLabel,
            GroupName = segment,
            IsChecked = StepCatalog.IsMorePlace(state.Where),
        };
        // Reads the sub-radios to decide the place. If WholeName was ticked last time, choosing
        // More returns to WholeName and hides the separator, since there is then no gap between
        // name and number.
        moreButton.Checked += (_, _) =>
        {
            more.Visibility = Visibility.Visible;
            var place = wholeRadio.IsChecked == true ? NumberPlace.WholeName : NumberPlace.AfterCharacters;
            separator.Visibility = Show(place != NumberPlace.WholeName);
            state = state with { Where = place };
            changed(state);
        };
        choices.Add(moreButton);

        panel.Children.Add(Theme.Segmented(choices.ToArray()));

        // These starting visibilities repeat the rules in the handlers. At build time no Checked
        // event fires, so they have to be set here directly.
        more.Visibility = Show(StepCatalog.IsMorePlace(state.Where));
        separator.Visibility = Show(state.Where != NumberPlace.WholeName);
        panel.Children.Add(more);
        panel.Children.Add(separator);

        var moreOptions = new StackPanel();
        // Count by and Repeat both get a lower bound of 1 when parsed. Count by has no trailing
        // word, so NumberRow names its box from the leading text.
        moreOptions.Children.Add(NumberRow(state.CountBy.ToString(CultureInfo.InvariantCulture), string.Empty, value =>
        {
            state = state with { CountBy = StepCatalog.ParseNumber(value, min: 1, max: 999999, state.CountBy) };
            changed(state);
        }, before: "Count by"));

        moreOptions.Children.Add(NumberRow(state.Repeat.ToString(CultureInfo.InvariantCulture), "times", value =>
        {
            state = state with { Repeat = StepCatalog.ParseNumber(value, min: 1, max: 999999, state.Repeat) };
            changed(state);
        }, before: "Repeat each number"));

        moreOptions.Children.Add(Check(StepCatalog.EachFolderLabel, state.EachFolder, value =>
        {
            state = state with { EachFolder = value };
            changed(state);
        }));
        moreOptions.Children.Add(Theme.Hint(StepCatalog.MorePlacesHint));

        // The More fold starts open when StepCatalog.HasMore reports that the step already uses
        // any of these settings.
        Fold(panel, "More", moreOptions, StepCatalog.HasMore(state));

        // Numbering needs an order, and that is the list's own order, which the grid makes it easy to change.
        panel.Children.Add(Theme.Hint(StepCatalog.NumberHint));

        return panel;
    }

    private static UIElement Case(ChangeCaseStep step, Action<Step> changed)
    {
        var state = step;
        var panel = new StackPanel { Margin = new Thickness(0, 6, 0, 0) };
        // A fresh group name per editor instance keeps its case radios separate from any other
        // radio group in the window.
        var group = "case-" + System.Guid.NewGuid().ToString("N");

        foreach (var choice in StepCatalog.Cases)
        {
            var label = new StackPanel { Orientation = Orientation.Horizontal };
            label.Children.Add(new TextBlock { Text = choice.Label });
            // Next to each case label, a smaller muted monospaced example is shown, taken from
            // StepCatalog.CaseExample.
            label.Children.Add(new TextBlock
            {
                Text = StepCatalog.CaseExample(choice.Value),
                Foreground = Theme.Muted,
                FontFamily = Theme.MonoFont,
                FontSize = 12,
                Margin = new Thickness(12, 0, 0, 0),
                VerticalAlignment = VerticalAlignment.Center,
            });

            var button = new RadioButton
            {
                Content = label,
                GroupName = group,
                IsChecked = state.Case == choice.Value,
                Margin = new Thickness(0, 4, 0, 4),
            };
            // The radio's content is a panel rather than text, so the plain label is set as its
            // automation name for screen readers.
            AutomationProperties.SetName(button, choice.Label);

            // Only the Checked event is handled. The radio that gets unticked reports nothing, so
            // each choice sends one update.
            button.Checked += (_, _) =>
            {
                state = state with { Case = choice.Value };
                changed(state);
            };

            panel.Children.Add(button);
        }

        return panel;
    }

    private static UIElement ReformatDate(ReformatDateStep step, Action<Step> changed)
    {
        var state = step;
        var panel = new StackPanel();

        // It does not need to be told which bit of the name holds the date.
        var hint = Theme.Hint(StepCatalog.ReformatHint);
        // Overrides the hint's default margin to add a little space above it.
        hint.Margin = new Thickness(0, 6, 0, 0);
        panel.Children.Add(hint);

        panel.Children.Add(Theme.Label("Dates like 07-04-2026 are"));
        panel.Children.Add(Segment(StepCatalog.DateOrders, state.Order, value =>
        {
            state = state with { Order = value };
            changed(state);
        }));

        panel.Children.Add(Theme.Label("Write them as"));
        panel.Children.Add(Combo(StepCatalog.DateStyles, state.Write, value =>
        {
            state = state with { Write = value };
            changed(state);
        }, name: "Write them as"));

        return panel;
    }

    private static UIElement Date(UseDateStep step, Action<Step> changed)
    {
        var state = step;
        var panel = new StackPanel();

        panel.Children.Add(Theme.Label("Which date"));
        // All three settings write straight into the step. Source, Format and Where do not depend
        // on each other here, so no control is shown or hidden.
        panel.Children.Add(Combo(StepCatalog.DateSources, state.Source, value =>
        {
            state = state with { Source = value };
            changed(state);
        }, name: "Which date"));
        panel.Children.Add(Theme.Label("Format"));
        panel.Children.Add(Combo(StepCatalog.DateFormats, state.Format, value =>
        {
            state = state with { Format = value };
            changed(state);
        }, name: "Format"));
        panel.Children.Add(Theme.Label("Where"));
        panel.Children.Add(Segment(StepCatalog.DatePlaces, state.Where, value =>
        {
            state = state with { Where = value };
            changed(state);
        }));
        panel.Children.Add(Theme.Hint(StepCatalog.DateHint));

        return panel;
    }

    private static UIElement CleanUp(CleanUpStep step, Action<Step> changed)
    {
        var state = step;
        var panel = new StackPanel { Margin = new Thickness(0, 6, 0, 0) };
        // The labels are read by position. Entries 0 to 3 must be in the same order as
        // Underscores, Dots, DoubleSpaces and Trim, and the list needs at least four entries.
        var labels = StepCatalog.CleanUpLabels;

        panel.Children.Add(Check(labels[0], state.Underscores, value =>
        {
            state = state with { Underscores = value };
            changed(state);
        }));
        panel.Children.Add(Check(labels[1], state.Dots, value =>
        {
            state = state with { Dots = value };
            changed(state);
        }));
        panel.Children.Add(Check(labels[2], state.DoubleSpaces, value =>
        {
            state = state with { DoubleSpaces = value };
            changed(state);
        }));
        panel.Children.Add(Check(labels[3], state.Trim, value =>
        {
            state = state with { Trim = value };
            changed(state);
        }));

        return panel;
    }

    // === shared pieces =============================================================

    private static StackPanel Field(string label, string value, Action<string> changed)
    {
        // A labelled text box that passes on the raw text at every keystroke. Callers that need
        // numbers parse it themselves.
        var panel = new StackPanel();
        panel.Children.Add(Theme.Label(label));

        var box = new TextBox { Text = value };
        // The visible label also becomes the box's automation name, because the TextBlock above it
        // is not linked to the box.
        AutomationProperties.SetName(box, label);
        box.TextChanged += (_, _) => changed(box.Text);
        panel.Children.Add(box);

        return panel;
    }

    private static FrameworkElement NumberRow(string value, string after, Action<string> changed, string? before = null)
    {
        // Returns a horizontal row with optional leading text, a 70-wide box and trailing text.
        // The caller can still change the row's visibility.
        var row = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 8, 0, 0) };
        if (before is not null)
        {
            row.Children.Add(new TextBlock
            {
                Text = before,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 8, 0),
                Foreground = Theme.Text,
            });
        }

        var box = new TextBox { Text = value, Width = 70 };
        // Uses the leading text as the automation name when there is one, and the trailing text
        // otherwise.
        AutomationProperties.SetName(box, before ?? after);
        box.TextChanged += (_, _) => changed(box.Text);
        row.Children.Add(box);
        row.Children.Add(new TextBlock
        {
            Text = after,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(8, 0, 0, 0),
            Foreground = Theme.Text,
            TextWrapping = TextWrapping.Wrap,
        });

        return row;
    }

    private static CheckBox Check(string label, bool value, Action<bool> changed)
    {
        // Ticking calls the callback with true and unticking with false. The starting state is set
        // before either handler is attached.
        var box = new CheckBox { Content = label, IsChecked = value, Margin = new Thickness(0, 4, 0, 4) };
        box.Checked += (_, _) => changed(true);
        box.Unchecked += (_, _) => changed(false);
        return box;
    }

    private static Border Segment<T>(IReadOnlyList<Choice<T>> choices, T value, Action<T> changed)
    {
        // Grouped so that two of them in the same window do not untick each other.
        var group = "seg-" + System.Guid.NewGuid().ToString("N");
        var buttons = new List<RadioButton>();
        foreach (var choice in choices)
        {
            var button = new RadioButton
            {
                Content = choice.Label,
                GroupName = group,
                IsChecked = EqualityComparer<T>.Default.Equals(choice.Value, value),
            };
            // Each button captures its own choice from the foreach loop, so the handler reports
            // that button's value.
            button.Checked += (_, _) => changed(choice.Value);
            buttons.Add(button);
        }

        return Theme.Segmented(buttons.ToArray());
    }

    private static ComboBox Combo<T>(IReadOnlyList<Choice<T>> choices, T value, Action<T> changed, string name)
    {
        // The list items are the Choice objects themselves, so SelectedItem can be matched by
        // reference below.
        var combo = new ComboBox { ItemsSource = choices };
        AutomationProperties.SetName(combo, name);
        foreach (var choice in choices)
        {
            // If several choices match, the last one wins. If none matches, the combo starts
            // empty.
            if (EqualityComparer<T>.Default.Equals(choice.Value, value))
            {
                combo.SelectedItem = choice;
            }
        }

        // A null or non-Choice selection is ignored, so clearing the combo never reports a value.
        combo.SelectionChanged += (_, _) =>
        {
            if (combo.SelectedItem is Choice<T> choice)
            {
                changed(choice.Value);
            }
        };

        return combo;
    }
}
