/*
 * Lets the user keep a list of custom OCR keywords, each tied to a game event type. The
 * constructor localizes the picker labels, loads the saved list from app settings (stored as JSON)
 * into the bound collection, and refreshes the count and visibility. Adding and deleting change
 * only that in-memory collection. Nothing is stored until the save button runs SaveKeywords, which
 * writes the JSON back and passes the entries to the OCR service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SelvoNor.Helpers;
using SelvoNor.Models;
using SelvoNor.Services;

namespace SelvoNor.Views;

public sealed partial class UserKeywordDialog : ContentDialog
{
    private readonly OcrHighlightService _ocrService;
    private const string SettingsKey = "UserOcrKeywords";
    /// <summary>
    /// The UI binds to this collection; loading, adding, deleting and saving all go through it.
    /// </summary>
    public System.Collections.ObjectModel.ObservableCollection<UserKeywordDisplay> UserKeywords { get; } = new();

    public UserKeywordDialog(OcrHighlightService ocrService)
    {
        _ocrService = ocrService;
        this.InitializeComponent();
        Title = L10n.L("keywords/title");
        CloseButtonText = L10n.L("common/close");
        PrimaryButtonText = L10n.L("common/save");
        // Localize the event-type combobox labels
        foreach (var item in EventTypePicker.Items.OfType<ComboBoxItem>())
        {
            // An item with no string tag gets an empty tag, so its label is blank and its icon
            // falls back to "★".
            var tag = item.Tag as string ?? "";
            item.Content = $"{GetEventIcon(tag)} {GetEventLabel(tag)}";
        }
        LoadKeywords();
        UpdateUI();
    }

    private void LoadKeywords()
    {
        UserKeywords.Clear();
        try
        {
            // The default "" means no keywords were saved. Malformed JSON throws before anything
            // is added, so the error is logged and the list stays empty.
            var json = AppSettings.Instance.Get<string>(SettingsKey, "");
            if (!string.IsNullOrEmpty(json))
            {
                var items = JsonSerializer.Deserialize<List<UserKeywordJson>>(json);
                if (items != null)
                    foreach (var item in items)
                        UserKeywords.Add(new UserKeywordDisplay
                        {
                            Keyword = item.Keyword,
                            EventType = item.EventType,
                            EventLabel = GetEventLabel(item.EventType),
                            Icon = GetEventIcon(item.EventType)
                        });
            }
        }
        catch (Exception ex) { Logger.Log("UserKeyword", $"Load failed: {ex.Message}"); }
    }

    private void SaveKeywords()
    {
        try
        {
            // Only the keyword and event type are stored; the label and icon are rebuilt on load.
            var items = UserKeywords.Select(k => new UserKeywordJson { Keyword = k.Keyword, EventType = k.EventType }).ToList();
            var json = JsonSerializer.Serialize(items);
            // Settings are written before the OCR service is updated. Each entry becomes a single
            // lowercased term with a fixed 0.92 confidence.
            AppSettings.Instance.Set(SettingsKey, json);
            // Update OCR service with new keywords
            _ocrService.LoadUserKeywords(items.Select(e => new OcrKeywordEntry
            {
                Terms = new[] { e.Keyword.ToLowerInvariant() },
                Event = GameEventTypeExtensions.Parse(e.EventType),
                Confidence = 0.92
            }).ToList());
            Logger.Log("UserKeyword", $"Saved {items.Count} user keywords");
        }
        catch (Exception ex) { Logger.Log("UserKeyword", $"Save failed: {ex.Message}"); }
    }

    private void OnAddKeywordClick(object sender, RoutedEventArgs e)
    {
        // Trimming means a blank or all-space entry is ignored.
        var keyword = NewKeywordBox.Text?.Trim();
        if (string.IsNullOrEmpty(keyword)) return;

        var selected = EventTypePicker.SelectedItem as ComboBoxItem;
        // If nothing is picked, the keyword defaults to "kill".
        var eventType = selected?.Tag?.ToString() ?? "kill";

        // Duplicate check (case-insensitive)
        if (UserKeywords.Any(k => k.Keyword.Equals(keyword, StringComparison.OrdinalIgnoreCase))) return;

        // This is reached only for a non-empty keyword not already in the list, ignoring case; for
        // example, "Kill" is refused when "kill" exists.
        UserKeywords.Add(new UserKeywordDisplay
        {
            Keyword = keyword,
            EventType = eventType,
            EventLabel = GetEventLabel(eventType),
            Icon = GetEventIcon(eventType)
        });
        NewKeywordBox.Text = "";
        UpdateUI();
    }

    private void OnDeleteKeywordClick(object sender, RoutedEventArgs e)
    {
        // Each delete button carries its item in Tag; any other sender is ignored.
        if (sender is Button btn && btn.Tag is UserKeywordDisplay kw)
        {
            UserKeywords.Remove(kw);
            UpdateUI();
        }
    }

    /// <summary>
    /// Args are never cancelled, so the dialog closes even when saving fails; the failure is only
    /// logged.
    /// </summary>
    private void OnSaveClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
    {
        SaveKeywords();
    }

    private void UpdateUI()
    {
        // The count text is blank when the list is empty, and the empty-state panel and the list
        // are never visible together.
        KeywordCountText.Text = UserKeywords.Count > 0 ? L10n.L("user_keyword/count_format", UserKeywords.Count) : "";
        EmptyState.Visibility = UserKeywords.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        KeywordList.Visibility = UserKeywords.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>
    /// An unknown event type is shown as its raw string.
    /// </summary>
    private static string GetEventLabel(string eventType) => eventType switch
    {
        "kill" => L10n.L("game_event/kill"),
        "goal" => L10n.L("game_event/goal"),
        "victory" => L10n.L("game_event/victory"),
        "death" => L10n.L("game_event/death"),
        "defeat" => L10n.L("game_event/defeat"),
        _ => eventType
    };

    private static string GetEventIcon(string eventType) => eventType switch
    {
        "kill" => "🔥",
        "goal" => "⚽",
        "victory" => "🏆",
        "death" => "💔",
        "defeat" => "❌",
        _ => "★"
    };
}
