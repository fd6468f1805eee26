/*
 * Keeps what is known about a phone link between reconnects, and counts failed reconnect attempts,
 * giving each failure a delay until stable streaming resets the count.
 */
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text.Json;

namespace SelvoNor.Services;


internal sealed record PririliaLinkRetainedSession(long Generation,string StableDeviceId,string DisplayName,string Host,int Port,bool ReconnectRequiresScan,string? PeerPlatform,bool ControlEligible);
internal readonly record struct PririliaLinkReadResult(bool EndedNormally,bool ReachedStableStreaming);
/// <summary>
/// Counts failed reconnect attempts; the retry decision itself is made by ShouldRetryPririliaLink.
/// </summary>
internal sealed class PririliaLinkReconnectBudget(int maximumAttempts)
{
    private int _completedAttempts;
    internal int CompletedAttempts=>_completedAttempts;
    internal bool CanRetry(Exception exception)=>AndroidPhoneSourceService.ShouldRetryPririliaLink(exception,_completedAttempts,maximumAttempts);
    internal int RecordFailure(IReadOnlyList<int> delays)
    {
        // The delay is read before the increment, so the first failure gets delays[0]. The index
        // stops at the last entry, so with delays [1, 2, 5] every failure from the third on gets
        // 5.
        int delay=delays[Math.Min(_completedAttempts,delays.Count-1)];
        _completedAttempts++;
        return delay;
    }
    internal void ResetAfterStableStreaming()=>_completedAttempts=0;
}
