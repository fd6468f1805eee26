using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SelvoNor.Helpers;       // L — localization
using SelvoNor.Services;       // MyTicketSummary, MyTicketListResponse, MyTicketsClient

namespace SelvoNor.Views;

/// <summary>
/// Inline panel that lists the user's support tickets.
/// ▸ Header: "X tickets" count
/// ▸ Banner when a refresh fails but earlier data is still shown + retry button
/// ▸ "Recover by email" link (for users who reinstalled)
/// ▸ Click any ticket row → raise TicketSelected event
/// ▸ Empty state has "Send new request" CTA button
/// </summary>
public sealed partial class MyTicketsPanel : UserControl
{
    private readonly string _installId;

    /// <summary>Raised when the user clicks a ticket row.</summary>
    public event EventHandler<MyTicketSummary>? TicketSelected;

    /// <summary>Raised when the user clicks the "Recover by email" link.</summary>
    public event EventHandler? RecoverByEmailRequested;

    /// <summary>Raised when the user clicks the "Send new request" CTA in the empty state.</summary>
    public event EventHandler? SendNewRequested;

    /// <summary>Bindable list — populated on load.</summary>
    public ObservableCollection<TicketRowVm> Tickets { get; } = new();

    private readonly DispatcherQueue _dispatcher = DispatcherQueue.GetForCurrentThread();

    public MyTicketsPanel()
    {
        InitializeComponent();
        _installId = AppSettings.Instance.GetOrCreateInstallId();
        TicketList.ItemsSource = Tickets;

        // On load → refresh + render list
        Loaded += async (_, _) => await RefreshAsync(force: true);
    }

    // ── UI Event Handlers ───────────────────────────────────────
    private async void OnRetryClick(object sender, RoutedEventArgs __) => await RefreshAsync(force: true);
    /// <summary>
    /// The panel only raises events for these actions; the host decides what sending a new request
    /// or recovering by email does.
    /// </summary>
    private void OnSendNewClick(object sender, RoutedEventArgs __) => SendNewRequested?.Invoke(this, EventArgs.Empty);
    private void OnRecoverByEmailClick(object sender, RoutedEventArgs __) => RecoverByEmailRequested?.Invoke(this, EventArgs.Empty);

    private void OnTicketClick(object sender, Microsoft.UI.Xaml.Controls.ItemClickEventArgs e)
    {
        // The type check drops a click on any item that is not a TicketRowVm instead of raising
        // TicketSelected.
        if (e.ClickedItem is TicketRowVm item)
            TicketSelected?.Invoke(this, item.ToSummary());
    }

    // ── State/Refresh logic ─────────────────────────────────────
    private async Task RefreshAsync(bool force = false)
    {
        // Hides the list before the request, so while a refresh is in flight the older rows are
        // not visible; the catch branch shows them again when Tickets is non-empty.
        SetState(loading: true, list: false, empty: false, error: false);

        MyTicketListResponse resp;
        try
        {
            resp = await MyTicketsClient.Instance.ListTicketsAsync(_installId, force: force);
            _dispatcher.TryEnqueue(() =>
            {
                // Clears and refills in place rather than swapping the collection, because
                // TicketList.ItemsSource is bound to this same instance once in the constructor.
                Tickets.Clear();
                foreach (var t in resp.Tickets)
                    Tickets.Add(TicketRowVm.From(t));
                // An empty response is a valid state that shows the empty panel with its button,
                // not the error panel.
                SetState(loading: false, list: Tickets.Count > 0, empty: Tickets.Count == 0, error: false);
                CountText.Text = Tickets.Count > 0
                    ? $"{Tickets.Count}{L.Get("my_tickets.tickets_count_suffix")}" : "";
                // Only a successful load hides the banner, so it stays up across repeated failures
                // until one refresh succeeds.
                StaleBanner.Visibility = Visibility.Collapsed;
            });
        }
        catch (Exception ex)
        {
            _dispatcher.TryEnqueue(() =>
            {
                // Tickets is only replaced on success, so on failure it still holds the last good
                // result; an error before any success leaves it empty and shows the error panel
                // instead.
                if (Tickets.Count > 0)
                {
                    StaleBanner.Visibility = Visibility.Visible;
                    SetState(loading: false, list: true, empty: false, error: false);  // Keep stale data
                }
                else
                {
                    SetState(loading: false, list: false, empty: false, error: true, errMsg: ex.Message);
                }
            });
        }
    }

    private void SetState(bool loading, bool list, bool empty, bool error, string? errMsg = null)
    {
        LoadRing.IsActive    = loading;
        TicketList.Visibility= list   ? Visibility.Visible : Visibility.Collapsed;
        EmptyPanel.Visibility= empty  ? Visibility.Visible : Visibility.Collapsed;
        ErrorPanel.Visibility= error  ? Visibility.Visible : Visibility.Collapsed;
        if (error && errMsg != null)
            ErrorMessage.Text = errMsg;
    }
}

// ── ViewModel for one ticket row ──────────────────────────────────
/// <summary>
/// Represents one ticket row in the tickets panel.
/// Plain POCO.
/// </summary>
public sealed class TicketRowVm
{
    public string TicketId     { get; set; } = "";
    public string SubmittedAt  { get; set; } = "";
    public string? LastMessageAt { get; set; }
    public string UserDescription { get; set; } = "";
    public string Status       { get; set; } = "pending";
    public bool   HasNewReply  { get; set; }
    public int    UnreadCount  { get; set; }

    /// <summary>Localized status label — unknown status codes show as pending.</summary>
    public string StatusLabel => Status switch {
        "answered" => L.Get("my_tickets.status.answered"),
        "fixed"    => L.Get("my_tickets.status.fixed"),
        "archived" => L.Get("my_tickets.status.archived"),
        _          => L.Get("my_tickets.status.pending"),
    };

    /// <summary>"Updated X ago" human-readable text — uses LastMessageAt, falls back to SubmittedAt.</summary>
    public string LastUpdateLabel
    {
        get
        {
            // A null LastMessageAt falls back to SubmittedAt; an empty or unparsable value yields
            // an empty label rather than an exception.
            var src = LastMessageAt ?? SubmittedAt;
            if (string.IsNullOrEmpty(src)) return "";
            // Strings without an offset are read as UTC and the result is kept in UTC, so the
            // subtraction from UtcNow below compares like with like.
            if (!DateTime.TryParse(src, null, System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal, out var dt))
                return "";
            // A timestamp ahead of the local clock gives a negative span, which falls into the
            // first branch and reads as just now.
            var d = DateTime.UtcNow - dt;
            string ago;
            // Each unit is truncated, not rounded: 90 minutes shows 1 hour, 13 days shows 1 week,
            // and 20 days shows 2 weeks.
            if (d.TotalSeconds < 60)    ago = L.Get("my_tickets.time.just_now");
            else if (d.TotalMinutes < 60)  ago = $"{(int)d.TotalMinutes}{L.Get("my_tickets.time.min_ago_suffix")}";
            else if (d.TotalHours < 24)    ago = $"{(int)d.TotalHours}{L.Get("my_tickets.time.hour_ago_suffix")}";
            else if (d.TotalDays < 7)      ago = $"{(int)d.TotalDays}{L.Get("my_tickets.time.day_ago_suffix")}";
            else                    ago = $"{(int)(d.TotalDays / 7)}{L.Get("my_tickets.time.week_ago_suffix")}";
            return L.Get("my_tickets.last_update") + ": " + ago;
        }
    }

    public static TicketRowVm From(MyTicketSummary t) => new()
    {
        TicketId = t.TicketId, SubmittedAt = t.SubmittedAt, LastMessageAt = t.LastMessageAt,
        UserDescription = string.IsNullOrEmpty(t.UserDescription) ? L.Get("my_tickets.no_description") : t.UserDescription,
        Status = t.Status, HasNewReply = t.HasNewReply, UnreadCount = t.UnreadCount,
    };

    public MyTicketSummary ToSummary() =>
        new(TicketId, SubmittedAt, LastMessageAt, UserDescription, Status, HasNewReply, UnreadCount);
}
