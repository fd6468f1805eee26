/*
 * Builds a link-management dialog in code from a snapshot: a usage line, an optional entitlement
 * refresh button, one panel per phone row, a live-state line, and a horizontal strip of setup
 * entries. Each action button is made by ActionButton, whose click stores the action, the row and
 * that row's director target in the Requested properties and then hides the dialog. The caller
 * reads those properties once the dialog has closed, and it can push status text into the open
 * dialog through PublishLiveState.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Studio;

namespace SelvoNor.Views;

/// <summary>
/// The Link hub that SidebarPanel.ShowAndroidPhoneSourceAsync opens: a line for each phone row with
/// the actions its flags allow, and the setup entries. Choosing an action records it
/// (RequestedAction, RequestedRow, RequestedDirectorTarget) and closes the hub; the sidebar carries
/// it out and rebuilds the hub when it has to.
/// </summary>
internal sealed class PririliaLinkHubDialog : ContentDialog
{
    /// <summary>
    /// Added below the rows and above the setup strip, so published live text appears there; it
    /// stays empty until PublishLiveState is first called.
    /// </summary>
    private readonly TextBlock _liveState = new() { TextWrapping = TextWrapping.Wrap, Opacity = 0.74 };

    public PririliaLinkHubDialog(
        XamlRoot ownerRoot,
        PririliaLinkHubSnapshot snapshot,
        bool canOpenDirectorControls,
        bool directorMutationAllowed)
    {
        // A ContentDialog in WinUI 3 needs a XamlRoot before it can be shown, so the owner's root
        // is taken here.
        XamlRoot = ownerRoot;
        Title = L10n.L("windows/link_hub/add_manage");
        CloseButtonText = L10n.L("common/cancel");
        AutomationProperties.SetAutomationId(this, "PririliaLinkHub");

        var content = new StackPanel { Spacing = 12, MinWidth = 420 };
        // Shows usage against the allowance, for example Used 2 and Limit 3 render as "2 / 3".
        content.Children.Add(new TextBlock { Text = $"{snapshot.Used} / {snapshot.Limit}", Opacity = 0.74 });
        if (snapshot.EntitlementRefreshNeeded)
            content.Children.Add(ActionButton("windows/link_hub/refresh_entitlements", PririliaLinkHubAction.RefreshEntitlements, null));
        foreach (var row in snapshot.Rows)
            content.Children.Add(RowPanel(row, canOpenDirectorControls, directorMutationAllowed));
        content.Children.Add(_liveState);

        var setup = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        var newConnection = ActionButton("windows/link_hub/new_connection", PririliaLinkHubAction.OpenConnectionSetup, null);
        // The button stays visible but is disabled when the policy refuses, for example when the
        // limit is reached or admission is poisoned.
        newConnection.IsEnabled = PririliaLinkHubStatusPolicy.CanConnectNewDevice(snapshot.Used, snapshot.Limit, snapshot.AdmissionPoisoned);
        setup.Children.Add(newConnection);
        setup.Children.Add(ActionButton("windows/link_hub/usb_setup", PririliaLinkHubAction.OpenUsbSetup, null));
        setup.Children.Add(ActionButton("windows/link_hub/desktop_share_setup", PririliaLinkHubAction.OpenDesktopShareSetup, null));
        setup.Children.Add(ActionButton("windows/link_hub/capture_card_setup", PririliaLinkHubAction.OpenCaptureCardSetup, null));
        // The director entry needs both the caller's permission and at least one director session
        // in the snapshot.
        if (canOpenDirectorControls && snapshot.HasDirectorSessions)
            setup.Children.Add(ActionButton("windows/link_hub/open_director", PririliaLinkHubAction.OpenDirector, null));
        // Horizontal scrolling keeps the setup buttons on one line instead of letting them push
        // the dialog wider.
        content.Children.Add(new ScrollViewer
        {
            Content = setup,
            HorizontalScrollMode = ScrollMode.Enabled,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
            VerticalScrollBarVisibility = ScrollBarVisibility.Disabled,
        });

        // The outer vertical scroller lets a long row list fit inside the dialog.
        Content = new ScrollViewer { Content = content, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
    }

    /// <summary>The action chosen; None when the hub closed without one (or was hidden to rebuild).</summary>
    public PririliaLinkHubAction RequestedAction { get; private set; } = PririliaLinkHubAction.None;

    /// <summary>The row the action was chosen on; null for the setup entries.</summary>
    public PririliaLinkHubRow? RequestedRow { get; private set; }

    /// <summary>The chosen row's director source, when it has one.</summary>
    public PririliaLinkDirectorTarget? RequestedDirectorTarget { get; private set; }

    /// <summary>Shows the phone source's live state while the hub is open.</summary>
    public void PublishLiveState(string text) => _liveState.Text = text;

    private StackPanel RowPanel(PririliaLinkHubRow row, bool canOpenDirectorControls, bool directorMutationAllowed)
    {
        var panel = new StackPanel { Spacing = 4 };
        panel.Children.Add(new TextBlock { Text = row.Entry.DisplayName, FontWeight = Microsoft.UI.Text.FontWeights.SemiBold });
        panel.Children.Add(new TextBlock { Text = row.Destination, TextWrapping = TextWrapping.Wrap, FontSize = 12, Opacity = 0.74 });

        var actions = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
        var state = row.Entry.State;
        // A row counts as live while Active or Connecting; this decides whether status
        // configuration is offered and whether Disconnect or the reconnect pair is shown.
        bool live = state is PririliaLinkDeviceDirectoryState.Active or PririliaLinkDeviceDirectoryState.Connecting;
        if (row.IsSingleSession || row.DirectorTarget is not null)
            actions.Children.Add(ActionButton("windows/link_hub/open_selected_source", PririliaLinkHubAction.ShowSingleSource, row));
        if (row.CanLocateDirectorSource && row.DirectorTarget is not null)
            actions.Children.Add(ActionButton("windows/link_hub/locate_source", PririliaLinkHubAction.LocateDirectorSource, row));
        // Adding to the director needs three things at once: the row's own flag, the caller's
        // mutation permission, and a director target to act on.
        if (row.CanAddToDirectorSource && directorMutationAllowed && row.DirectorTarget is not null)
            actions.Children.Add(ActionButton("windows/link_hub/add_to_director", PririliaLinkHubAction.AddToDirector, row));
        if (live && (row.IsSingleSession || row.AdbTarget is not null))
            actions.Children.Add(ActionButton("windows/link_hub/status_configuration", PririliaLinkHubAction.OpenStatusConfiguration, row));
        // Both control buttons are added together, and only when the caller may open director
        // controls or the row has its own director target.
        if (row.ShowsControlConfiguration && row.CanUseControlActions && (canOpenDirectorControls || row.DirectorTarget is not null))
        {
            actions.Children.Add(ActionButton("windows/link_hub/configure_control", PririliaLinkHubAction.ConfigureControl, row));
            actions.Children.Add(ActionButton("windows/link_hub/configure_manual_control", PririliaLinkHubAction.ConfigureManualControl, row));
        }
        if (row.NeedsAdbControlSetup || row.AdbTarget is not null)
            actions.Children.Add(ActionButton("windows/link_hub/adb_settings", PririliaLinkHubAction.OpenAdbSettings, row));
        // A live row gets Disconnect, while a row that is not live gets the two reconnect variants
        // only if it has a saved device; otherwise it gets neither.
        if (live)
            actions.Children.Add(ActionButton("windows/link_hub/disconnect", PririliaLinkHubAction.Disconnect, row));
        else if (row.Entry.SavedDevice is not null)
        {
            actions.Children.Add(ActionButton("windows/link_hub/reconnect", PririliaLinkHubAction.ReconnectWithoutScan, row));
            actions.Children.Add(ActionButton("windows/link_hub/reconnect_scan", PririliaLinkHubAction.ReconnectWithScan, row));
        }
        // Remove is offered whenever the row holds something that can be removed: a saved device,
        // a single session, a director target or an ADB target.
        if (row.Entry.SavedDevice is not null || row.IsSingleSession || row.DirectorTarget is not null || row.AdbTarget is not null)
            actions.Children.Add(ActionButton("windows/link_hub/remove", PririliaLinkHubAction.Remove, row));
        panel.Children.Add(new ScrollViewer
        {
            Content = actions,
            HorizontalScrollMode = ScrollMode.Enabled,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
            VerticalScrollBarVisibility = ScrollBarVisibility.Disabled,
        });
        return panel;
    }

    private Button ActionButton(string labelKey, PririliaLinkHubAction action, PririliaLinkHubRow? row)
    {
        var button = new Button { Content = L10n.L(labelKey) };
        // Hide makes ShowAsync report no button result, so the choice travels only through these
        // properties, and all three are set before Hide so the caller sees them when it resumes.
        // Setup entries pass a null row, which leaves both RequestedRow and
        // RequestedDirectorTarget null.
        button.Click += (_, _) =>
        {
            RequestedAction = action;
            RequestedRow = row;
            RequestedDirectorTarget = row?.DirectorTarget;
            Hide();
        };
        return button;
    }
}
