/*
 * Builds a command palette in code. PickAsync creates, sizes and awaits the dialog, then returns
 * whatever Choose stored in Chosen. Each keystroke runs Refresh, which rebuilds the list from the
 * full entry list and preselects the first hit. A click, or Enter in the query box, calls Choose,
 * which takes the Entry from the item's Tag and hides the dialog. Up and Down in the box move the
 * list selection, so focus can stay in the text field.
 */
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.System;

namespace SelvoNor.Views;

/// <summary>Feature search: filters the given commands, with shortcut keys displayed alongside.</summary>
public sealed class FeatureSearchDialog : ContentDialog
{
    /// <summary>
    /// The unfiltered entries. Refresh always filters from this list, so clearing the query brings
    /// every entry back.
    /// </summary>
    private readonly IReadOnlyList<Entry> _all;
    private readonly TextBox _query;
    private readonly ListView _results;
    private readonly TextBlock _empty;

    /// <summary>
    /// Stays null unless Choose runs, for example when the dialog is closed with the close button.
    /// </summary>
    public Entry? Chosen { get; private set; }

    /// <summary>A searchable command entry.</summary>
    public sealed record Entry(string Label, string Shortcut, AppCommandId? Command, string Keywords = "")
    {
        /// <summary>Display text, appending the key on the right: "Label    Ctrl+S".</summary>
        public string Display => string.IsNullOrEmpty(Shortcut) ? Label : $"{Label}    {Shortcut}";
        /// <summary>Whether the query hits the label or search keywords (case-insensitive).</summary>
        internal bool Matches(string query) =>
            Label.Contains(query, StringComparison.OrdinalIgnoreCase) ||
            Keywords.Contains(query, StringComparison.OrdinalIgnoreCase);
    }

    private FeatureSearchDialog(IReadOnlyList<Entry> entries)
    {
        _all = entries;
        Title = L10n.L("palette/title");
        CloseButtonText = L10n.L("common/close");
        // With no default button, Enter is left to OnKeyDown to pick a result.
        DefaultButton = ContentDialogButton.None;

        AutomationProperties.SetAutomationId(this, "FeatureSearchDialog");

        // Query box: filter immediately while typing.
        _query = new TextBox
        {
            PlaceholderText = L10n.L("palette/placeholder"),
        };
        AutomationProperties.SetAutomationId(_query, "FeatureSearchQuery");

        _results = new ListView
        {
            IsItemClickEnabled = true, SelectionMode = ListViewSelectionMode.Single,
            MaxHeight = 360,
        };
        AutomationProperties.SetAutomationId(_results, "FeatureSearchResults");

        _empty = new TextBlock
        {
            Text = L10n.L("palette/empty"),
            Opacity = 0.7, Visibility = Visibility.Collapsed,
        };

        Content = new StackPanel
        {
            Spacing = 10,
            Children = { _query, _empty, _results },
        };

        _query.TextChanged += (_, _) => Refresh();
        _query.KeyDown += OnKeyDown;
        // ClickedItem may be the container itself or its Display string, so both are compared to
        // find the ListViewItem whose Tag holds the entry.
        _results.ItemClick += (_, args) =>
            Choose(_results.Items.OfType<ListViewItem>()
                .FirstOrDefault(item => item == args.ClickedItem
                                        || item.Content == args.ClickedItem));
        // Focusing the query box on open lets the user start typing at once.
        Opened += (_, _) => _query.Focus(FocusState.Programmatic);

        // The query is still empty here, so every entry is listed at first.
        Refresh();
    }

    /// <summary>Re-filters the result list according to the current query text.</summary>
    private void Refresh()
    {
        // Trimming makes a blank query show all entries, and "  save " matches a label containing
        // "Save".
        var query = _query.Text.Trim();
        _results.Items.Clear();
        foreach (var entry in _all.Where(entry => query.Length == 0 || entry.Matches(query)))
        {
            _results.Items.Add(new ListViewItem { Content = entry.Display, Tag = entry });
        }
        if (_results.Items.Count > 0)
        {
            // The first hit is preselected so that an immediate Enter picks it.
            _results.SelectedIndex = 0;
        }
        _empty.Visibility = _results.Items.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
    }

    private void Choose(ListViewItem? item)
    {
        // If no container was found, or its Tag is not an Entry, nothing happens and the dialog
        // stays open.
        if (item?.Tag is not Entry entry)
        {
            return;
        }
        Chosen = entry;
        Hide();
    }
    /// <summary>Displays the search and returns the command to execute, or returns null if canceled/empty result.</summary>
    public static async Task<Entry?> PickAsync(XamlRoot root, IReadOnlyList<Entry> entries)
    {
        var dialog = new FeatureSearchDialog(entries) { XamlRoot = root };
        // Width is capped at 560 and kept inside the window; height is 360.
        DialogSizer.Apply(dialog, Math.Min(560, root.Size.Width - 48), 360);
        await DialogHelper.ShowAsync(dialog);
        return dialog.Chosen;
    }

    /// <summary>In the search box: arrow keys move selection, Enter executes the selected item.</summary>
    private void OnKeyDown(object sender, KeyRoutedEventArgs args)
    {
        if (args.Key == VirtualKey.Enter && _results.Items.Count > 0)
        {
            args.Handled = true;
            // If nothing is selected (index -1), the first result is used.
            int index = _results.SelectedIndex >= 0 ? _results.SelectedIndex : 0;
            Choose(_results.Items[index] as ListViewItem);
        }
        else if (args.Key == VirtualKey.Down && _results.Items.Count > 0)
        {
            args.Handled = true;
            // From -1 this moves to 0, and it stops at the last item.
            _results.SelectedIndex = Math.Min(_results.SelectedIndex + 1, _results.Items.Count - 1);
        }
        else if (args.Key == VirtualKey.Up && _results.Items.Count > 0)
        {
            args.Handled = true;
            // Stops at the first item rather than wrapping around.
            _results.SelectedIndex = Math.Max(_results.SelectedIndex - 1, 0);
        }
    }

}
