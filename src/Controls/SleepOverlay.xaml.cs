/*
 * A user control that shows an overlay with localized title, reason, hint and reconnect texts.
 * Show makes it visible and picks the reason text from a SleepReason, Hide collapses it, and the
 * button click is passed on to subscribers through ReconnectRequested.
 */
using System;
using SelvoNor.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SelvoNor.Helpers;

namespace SelvoNor.Controls;

public sealed partial class SleepOverlay : UserControl
{
    /// <summary>
    /// Raised with EventArgs.Empty; nothing here hides the overlay, so a listener has to call Hide
    /// itself.
    /// </summary>
    public event EventHandler? ReconnectRequested;

    public SleepOverlay()
    {
        InitializeComponent();

        // Set localized texts
        TitleText.Text = L10n.L("sleep/title");
        ReasonText.Text = L10n.L("sleep/signal_lost");
        HintText.Text = L10n.L("sleep/hint");
        ReconnectButton.Content = L10n.L("sleep/reconnect");

        // Wire up reconnect button
        ReconnectButton.Click += (_, _) => ReconnectRequested?.Invoke(this, EventArgs.Empty);
    }

    public void Show(SleepReason reason)
    {
        OverlayRoot.Visibility = Visibility.Visible;
        // Any other SleepReason falls back to the signal-lost text, the same one the constructor
        // sets.
        ReasonText.Text = reason switch
        {
            SleepReason.NoFrame => L10n.L("sleep/no_frame"),
            SleepReason.BlackFrame => L10n.L("sleep/black_frame"),
            _ => L10n.L("sleep/signal_lost")
        };
    }

    public void Hide()
    {
        OverlayRoot.Visibility = Visibility.Collapsed;
    }
}
