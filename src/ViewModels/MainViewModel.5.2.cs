using System;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.Versioning;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.WinUI.Controls;
using Concentus;
using Concentus.Enums;
using Concentus.Structs;
using SelvoNor.ViewModels;
using SelvoNor.Helpers;
using SelvoNor.CoreLogic;
using SelvoNor.Models;
using ElreRio.InputCapture;
using SelvoNor.Services;
using SelvoNor.Entitlement;
using QRCoder;
using NAudio.CoreAudioApi;
using NAudio.Wasapi.CoreAudioApi;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Text;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;

namespace SelvoNor.ViewModels;

public partial class MainViewModel : ObservableObject, IDisposable, IAsyncDisposable
{

    /// <summary>
    /// Starting a request cancels and disposes the previous one under the lock, so at most one
    /// membership request source is live at a time.
    /// </summary>
    private MembershipSummaryRequest BeginMembershipRequest(
        string accessToken,
        CancellationToken cancellationToken)
    {
        var linked = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        CancellationTokenSource? replaced;
        lock (_membershipRequestGate)
        {
            replaced = _membershipRequestCts;
            _membershipRequestCts = linked;
            replaced?.Cancel();
            replaced?.Dispose();
            // The identity captures generation, token, region and account, so a reply is accepted
            // only if none of these changed before it arrived.
            var identity = new WindowsMembershipRequestIdentity(
                ++_membershipRefreshGeneration, accessToken, AccountEndpoint.Region,
                AccountProfile.Profile?.AccountId);
            return new(identity, linked.Token);
        }
    }

    private void InvalidateMembershipRequests()
    {
        lock (_membershipRequestGate)
        {
            // Bumping the generation makes every outstanding identity stale even if its task
            // ignores cancellation.
            _membershipRefreshGeneration++;
            _badgeLoginEpoch = null;
            _badgePresentation = null;
            var replaced = _membershipRequestCts;
            _membershipRequestCts = null;
            replaced?.Cancel();
            replaced?.Dispose();
        }
        // Called outside the lock so property-change handlers never run while the gate is held.
        NotifyMembershipPresentation();
    }

    private static MembershipSummaryRefreshResult StaleMembershipResult()
    {
        return new MembershipSummaryRefreshResult(null, false, false, false);
    }


    public async Task<bool> SelectAccountAvatarPresetAsync(
        string presetId,
        CancellationToken cancellationToken = default)
    {
        // Without an access token no request is made and no loading state is shown.
        if (string.IsNullOrWhiteSpace(_accessTokenProvider.AccessToken))
            return false;
        var request = BeginProfileRequest(cancellationToken);
        AccountProfile.IsLoading = true;
        AccountProfile.ErrorMessage = null;
        try
        {
            var profile = await _accountProfileClient.SelectAvatarPresetAsync(
                presetId,
                _accessTokenProvider,
                request.CancellationToken);
            if (!IsCurrentProfileRequest(request.Generation, request.CancellationToken))
                return false;
            AccountProfile.Update(profile);
            return true;
        }
        catch (Exception exception)
        {
            // A failure from a superseded request leaves the error text of the newer request
            // alone.
            if (IsCurrentProfileRequest(request.Generation, request.CancellationToken))
                AccountProfile.ErrorMessage = exception is AccountException accountException
                    ? accountException.ErrorCode
                    : "NETWORK";
            return false;
        }
        finally
        {
            // Only the newest request clears the loading flag, so an older one finishing late
            // cannot hide a spinner that still belongs to a running request.
            if (request.Generation == _profileRefreshGeneration)
                AccountProfile.IsLoading = false;
        }
    }

    private (int Generation, CancellationToken CancellationToken) BeginProfileRequest(
        CancellationToken cancellationToken)
    {
        var linked = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        // The exchange is atomic, so concurrent callers each cancel exactly the source they
        // replaced.
        var replaced = Interlocked.Exchange(ref _profileRequestCts, linked);
        replaced?.Cancel();
        replaced?.Dispose();
        // The generation is incremented after the new source is installed; a request compares its
        // generation with the field to tell whether it is still the latest.
        return (Interlocked.Increment(ref _profileRefreshGeneration), linked.Token);
    }

    public async Task LogoutAccountAsync(CancellationToken cancellationToken = default)
    {
        await TrialFlow.LogoutAsync(cancellationToken);
        // Switching back to the login market runs only after logout completes; a failed switch is
        // logged and does not fail sign-out.
        if (!SwitchAccountRegion(LoginMarketRegion))
            SelvoNor.Helpers.Logger.Log("Account", "Signed-out login entry could not return to the configured market");
    }
}
