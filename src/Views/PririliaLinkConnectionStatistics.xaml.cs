/*
 * Shows live statistics for one link connection as localized label and value pairs. It keeps the
 * latest snapshot and, whenever the snapshot or the display language changes, rebuilds every value
 * text from it through small static formatters. Numbers are always formatted with the invariant
 * culture, so decimal points do not change with the language. The language subscription exists
 * only between Loaded and Unloaded. FormatCompactSummary can be called without an instance to get
 * a one-line summary.
 */
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace SelvoNor.Views;

public sealed partial class PririliaLinkConnectionStatistics : UserControl
{
    /// <summary>
    /// Starts as an empty snapshot so that ApplySnapshot in the constructor has data to read.
    /// UpdateSnapshot replaces null with a new instance, so this field is never null.
    /// </summary>
    private PririliaLinkConnectionSnapshot _snapshot = new();
    private bool _showTitle = true;
    /// <summary>
    /// Loaded can fire more than once for the same control. This flag stops a second handler from
    /// being added and lets OnUnloaded remove only what was added.
    /// </summary>
    private bool _languageSubscribed;

    public PririliaLinkConnectionStatistics()
    {
        InitializeComponent();

        Loaded += OnLoaded;
        Unloaded += OnUnloaded;

        // Filling labels and values here means the control has text before it is loaded. OnLoaded
        // repeats both steps in case the language changed while the control was not subscribed.
        RefreshLanguage();
        ApplySnapshot();
    }

    public bool ShowTitle
    {
        get => _showTitle;
        set
        {
            _showTitle = value;
            // Only the header's visibility changes. The title text is still set by
            // RefreshLanguage.
            HeaderPanel.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    public void UpdateSnapshot(PririliaLinkConnectionSnapshot snapshot)
    {
        _snapshot = snapshot ?? new PririliaLinkConnectionSnapshot();
        ApplySnapshot();
    }

    /// <summary>
    /// Returns empty when disconnected, and only the rate when the round trip is unmeasured. For
    /// example, a round trip of 23.6 and 250000 bytes per second give "24 ms · 2.00 Mbps", because
    /// 250000 × 8 = 2,000,000 bits per second.
    /// </summary>
    public static string FormatCompactSummary(PririliaLinkConnectionSnapshot snapshot)
    {
        if (!snapshot.Connected)
            return string.Empty;

        var receiveRate = FormatReceiveRate(snapshot.ReceiveBytesPerSecond);
        if (!IsMeasured(snapshot.RoundTripMilliseconds))
            return receiveRate;

        return $"{snapshot.RoundTripMilliseconds!.Value.ToString("0", CultureInfo.InvariantCulture)} ms · {receiveRate}";
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        if (_languageSubscribed)
            return;

        // Subscribing only while loaded, and removing the handler in OnUnloaded, keeps language
        // changes from updating a control that is not in the tree.
        L10n.LanguageChanged += OnLanguageChanged;
        _languageSubscribed = true;
        RefreshLanguage();
        ApplySnapshot();
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        if (!_languageSubscribed)
            return;

        L10n.LanguageChanged -= OnLanguageChanged;
        _languageSubscribed = false;
    }

    private void OnLanguageChanged()
    {
        // The event may be raised off the UI thread, and the text elements may only be touched on
        // their dispatcher thread. The update runs inline when already on that thread and is
        // queued otherwise. If TryEnqueue fails, the update is skipped.
        if (DispatcherQueue.HasThreadAccess)
        {
            RefreshLanguage();
            ApplySnapshot();
            return;
        }

        DispatcherQueue.TryEnqueue(() =>
        {
            RefreshLanguage();
            ApplySnapshot();
        });
    }

    private void RefreshLanguage()
    {
        // Sets only the labels. Values such as "unmeasured" are also localized, so callers always
        // follow this with ApplySnapshot.
        TitleText.Text = L10n.L("link/stats/title");
        DurationLabelText.Text = L10n.L("link/stats/duration");
        RttLabelText.Text = L10n.L("link/stats/rtt");
        ReceiveRateLabelText.Text = L10n.L("link/stats/receive_rate");
        FpsLabelText.Text = L10n.L("link/stats/fps");
        FrameAgeLabelText.Text = L10n.L("link/stats/frame_age");
        EndToEndLabelText.Text = L10n.L("link/stats/end_to_end");
        LossLabelText.Text = L10n.L("link/stats/loss");
        TransportLabelText.Text = L10n.L("link/stats/transport");
        PeerLabelText.Text = L10n.L("link/stats/peer");
        VideoLabelText.Text = L10n.L("link/stats/video");
        AudioLabelText.Text = L10n.L("link/stats/audio");
        ClientLabelText.Text = L10n.L("link/stats/client");
        SystemLabelText.Text = L10n.L("link/stats/system");
        MeasurementHintText.Text = L10n.L("link/stats/measurement_hint");
    }

    private void ApplySnapshot()
    {
        var connected = _snapshot.Connected;
        StatusGlyphText.Text = connected ? "✓" : "○";
        ConnectionStateText.Text = L10n.L(connected ? "link/stats/connected" : "link/stats/disconnected");
        // The accessible name joins the title with the state text that was just set, so assistive
        // tools announce the connection state.
        AutomationProperties.SetName(this, $"{L10n.L("link/stats/title")}: {ConnectionStateText.Text}");

        // A disconnected snapshot still shows a positive duration. Only zero or less shows as
        // unmeasured.
        DurationValueText.Text = connected || _snapshot.DurationSeconds > 0
            ? FormatDuration(_snapshot.DurationSeconds)
            : Unmeasured();
        // Round trip, frame age, end-to-end latency and loss are not gated on the connected flag.
        // They depend only on IsMeasured of their nullable values.
        RttValueText.Text = FormatNullableMilliseconds(_snapshot.RoundTripMilliseconds);
        ReceiveRateValueText.Text = connected ? FormatReceiveRate(_snapshot.ReceiveBytesPerSecond) : Unmeasured();
        FpsValueText.Text = connected
            ? $"{FormatNullableFps(_snapshot.IngressFps)} / {FormatNullableFps(_snapshot.DecodedFps)}"
            : $"{Unmeasured()} / {Unmeasured()}";
        FrameAgeValueText.Text = FormatFrameAge(_snapshot.VideoFrameAgeSeconds);
        EndToEndValueText.Text = FormatNullableMilliseconds(_snapshot.EndToEndLatencyMilliseconds);
        LossValueText.Text = FormatPacketLoss(_snapshot.PacketLossPercent);
        TransportValueText.Text = connected ? FormatTransport(_snapshot.Transport) : Unmeasured();
        PeerValueText.Text = connected && !string.IsNullOrWhiteSpace(_snapshot.PeerEndpoint)
            ? _snapshot.PeerEndpoint.Trim()
            : Unmeasured();
        VideoValueText.Text = connected ? FormatVideo(_snapshot) : Unmeasured();
        AudioValueText.Text = connected ? FormatAudio(_snapshot) : Unmeasured();
        ClientValueText.Text = $"Windows · {AppVersion.Current}";
        SystemValueText.Text = $"Windows {Environment.OSVersion.Version}";
    }

    private static string FormatDuration(double seconds)
    {
        if (!double.IsFinite(seconds) || seconds < 0)
            return Unmeasured();

        // Floor drops the fractional seconds, and the hours come from TotalHours so they do not
        // wrap at a day. For example, 90061.7 seconds gives "25:01:01".
        var duration = TimeSpan.FromSeconds(Math.Floor(seconds));
        var hours = (long)duration.TotalHours;
        var invariant = CultureInfo.InvariantCulture;
        return $"{hours.ToString("00", invariant)}:{duration.Minutes.ToString("00", invariant)}:{duration.Seconds.ToString("00", invariant)}";
    }

    private static string FormatReceiveRate(double? bytesPerSecond)
    {
        if (!IsMeasured(bytesPerSecond))
            return Unmeasured();

        // Converts bytes to bits and steps through decimal units. For example, 1500 bytes per
        // second gives 12000 bits, shown as "12.0 Kbps", and 100 bytes per second gives "800 bps".
        var bitsPerSecond = bytesPerSecond!.Value * 8;
        var invariant = CultureInfo.InvariantCulture;
        if (bitsPerSecond >= 1_000_000)
            return $"{(bitsPerSecond / 1_000_000).ToString("0.00", invariant)} Mbps";
        if (bitsPerSecond >= 1_000)
            return $"{(bitsPerSecond / 1_000).ToString("0.0", invariant)} Kbps";
        return $"{bitsPerSecond.ToString("0", invariant)} bps";
    }

    private static string FormatFps(double value)
        => double.IsFinite(value) && value >= 0
            ? value.ToString("0.0", CultureInfo.InvariantCulture)
            : Unmeasured();

    private static string FormatNullableFps(double? value)
        => IsMeasured(value) ? FormatFps(value!.Value) : Unmeasured();

    private static string FormatNullableMilliseconds(double? value)
        => IsMeasured(value)
            ? $"{value!.Value.ToString("0.0", CultureInfo.InvariantCulture)} ms"
            : Unmeasured();

    private static string FormatFrameAge(double? seconds)
    {
        if (!IsMeasured(seconds))
            return Unmeasured();

        // Ages under one second are shown as whole milliseconds, so 0.0456 gives "46 ms". Longer
        // ages use seconds with two decimals, so 1.234 gives "1.23 s".
        if (seconds!.Value < 1)
            return $"{(seconds.Value * 1000).ToString("0", CultureInfo.InvariantCulture)} ms";

        return $"{seconds.Value.ToString("0.00", CultureInfo.InvariantCulture)} s";
    }

    /// <summary>
    /// The "0.##" format drops trailing zeros, so 2.5 shows as "2.5 %" and 3 shows as "3 %".
    /// </summary>
    private static string FormatPacketLoss(double? percent)
        => IsMeasured(percent)
            ? $"{percent!.Value.ToString("0.##", CultureInfo.InvariantCulture)} %"
            : Unmeasured();

    /// <summary>
    /// Only TcpLan has a localized text. Any other value shows its enum member name.
    /// </summary>
    private static string FormatTransport(PririliaLinkConnectionTransport transport)
        => transport == PririliaLinkConnectionTransport.TcpLan
            ? L10n.L("link/stats/tcp_lan")
            : transport.ToString();

    /// <summary>
    /// Joins whichever parts are present with " · ". The size is added only when both dimensions
    /// are positive, and 59.94 frames per second becomes "59.9 FPS". If no part is present, the
    /// result is the unmeasured text.
    /// </summary>
    private static string FormatVideo(PririliaLinkConnectionSnapshot snapshot)
    {
        var items = new List<string>();
        if (!string.IsNullOrWhiteSpace(snapshot.VideoCodec))
            items.Add(snapshot.VideoCodec.Trim());
        if (snapshot.VideoWidth > 0 && snapshot.VideoHeight > 0)
        {
            items.Add($"{snapshot.VideoWidth.ToString(CultureInfo.InvariantCulture)} × {snapshot.VideoHeight.ToString(CultureInfo.InvariantCulture)}");
        }
        if (double.IsFinite(snapshot.VideoFps) && snapshot.VideoFps > 0)
            items.Add($"{snapshot.VideoFps.ToString("0.0", CultureInfo.InvariantCulture)} FPS");
        return items.Count == 0 ? Unmeasured() : string.Join(" · ", items);
    }

    private static string FormatAudio(PririliaLinkConnectionSnapshot snapshot)
    {
        // Unavailable audio shows its own localized message instead of the unmeasured text.
        if (!snapshot.AudioAvailable)
            return L10n.L("android_source/audio_unavailable");

        var items = new List<string>();
        if (!string.IsNullOrWhiteSpace(snapshot.AudioCodec))
            items.Add(snapshot.AudioCodec!.Trim());
        // The "is > 0" pattern is false for null, so both missing and non-positive values are left
        // out.
        if (snapshot.AudioSampleRate is > 0)
            items.Add($"{snapshot.AudioSampleRate.Value.ToString(CultureInfo.InvariantCulture)} Hz");
        if (snapshot.AudioBitsPerSample is > 0)
            items.Add($"{snapshot.AudioBitsPerSample.Value.ToString(CultureInfo.InvariantCulture)}-bit");
        if (snapshot.AudioChannels is > 0)
            items.Add($"{snapshot.AudioChannels.Value.ToString(CultureInfo.InvariantCulture)} ch");

        return items.Count == 0 ? Unmeasured() : string.Join(" · ", items);
    }

    /// <summary>
    /// Null, NaN, infinities and negative values all count as unmeasured. Zero counts as measured,
    /// so a round trip of 0 shows as "0.0 ms".
    /// </summary>
    private static bool IsMeasured(double? value)
        => value is { } measurement &&
           double.IsFinite(measurement) &&
           measurement >= 0;

    /// <summary>
    /// The text is looked up on every call, so it follows the current language.
    /// </summary>
    private static string Unmeasured()
        => L10n.L("link/stats/unmeasured");
}
