using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SelvoNor.CoreLogic;
using SelvoNor.Entitlement;
using SelvoNor.Models;
using SelvoNor.Services;
using SelvoNor.Helpers;
using SelvoNor.Lut;
using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media.Imaging;
using SelvoNor.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.UI;
using Windows.Graphics;
using Windows.Graphics.DirectX;
using Windows.Graphics.Imaging;
using Windows.Storage.Streams;
using Windows.System;
using WinRT;

namespace SelvoNor.ViewModels;

public partial class MainViewModel : ObservableObject, IDisposable, IAsyncDisposable
{

    public async Task RefreshMembershipPolicyAsync(
        CancellationToken cancellationToken = default)
    {
        // Captured before any await. Results are dropped if a newer membership request started in
        // the meantime.
        var request = CreateMembershipRequest();
        try
        {
            var document = await _apiService.GetPublicApiDocumentAsync(cancellationToken);
            // Without a published document, the policy is cleared and quotas fall back to the
            // built-in tier defaults.
            if (document.Value is null)
            {
                _publishedMembershipPolicy = null;
                OnPropertyChanged(nameof(PublishedMembershipFeatures));
                OnPropertyChanged(nameof(CreationAllowance));
                NotifyMembershipPresentation();
                return;
            }
            if (!IsCurrentMembershipRequest(request))
                return;
            var parsed = WindowsPublishedMembershipWire.Parse(
                document.Value.PublicApi);
            // The cached file is rewritten only when its bytes differ. The request is checked
            // again afterwards because the write may have let a newer one start.
            if (!PublishedMembershipPolicyStore.FileMatches(document.Value.RawBytes))
                await PublishedMembershipPolicyStore.WriteAsync(document.Value.RawBytes);
            if (!IsCurrentMembershipRequest(request)) return;
            _publishedMembershipPolicy = parsed;
            OnPropertyChanged(nameof(PublishedMembershipFeatures));
            OnPropertyChanged(nameof(CreationAllowance));
            NotifyMembershipPresentation();
        }
        catch (Exception ex) when (ex is OperationCanceledException or IOException or JsonException)
        {
            System.Diagnostics.Debug.WriteLine(
                $"[membership] published policy unavailable: {ex.Message}");
        }
    }

    public async Task RefreshMembershipAccessAsync(
        CancellationToken cancellationToken = default)
    {
        // Entitlements are synced first, so the policy, profile and summary steps that follow see
        // the current membership. Cancellation stops the chain between steps.
        await SyncEntitlementsAsync(cancellationToken);
        if (cancellationToken.IsCancellationRequested) return;
        await RefreshMembershipPolicyAsync(cancellationToken);
        if (cancellationToken.IsCancellationRequested) return;
        await RefreshAccountProfileAsync(cancellationToken);
        if (cancellationToken.IsCancellationRequested) return;
        // Manual refresh updates the user-facing access snapshot in the same bounded step.
        await GetMembershipSummaryAsync(cancellationToken);
    }

    public IReadOnlyList<WindowsPublishedMembershipFeature> PublishedMembershipFeatures =>
        _publishedMembershipPolicy?.Features
        ?? Array.Empty<WindowsPublishedMembershipFeature>();

    public bool IsCurrentMembershipSummary(MembershipSummary summary)
    {
        lock (_membershipRequestGate)
        {
            // Reference equality: only the exact instance last accepted by the badge counts as
            // current.
            return ReferenceEquals(summary, _badgeSummary)
                   && _badgeLoginEpoch is not null
                   && _accessTokenProvider.IsCurrentLoginEpoch(_badgeLoginEpoch)
                   && _badgeRegion == AccountEndpoint.Region
                   && _badgeSnapshotRevision == _entitlementStore.SnapshotRevision
                   && WindowsMembershipReconciliationPolicy.IsSummaryCurrent(
                       summary.EntitlementRevision, _entitlementStore.SnapshotRevision,
                       _entitlementStore.Verified);
        }
    }
}
