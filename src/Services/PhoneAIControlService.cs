// Stand-in for the phone AI-control host: the local agent endpoint that drives a prepared Android or
// iOS device (ADB / WebDriverAgent). That host is not part of this build, so no device is ever
// prepared here: manual and AI control stay unavailable, and every device action fails with a
// localization key that the callers show. Access is never granted by this class: it only reports
// what the admission providers the app hands it say.
using System.Text.Json;
using SelvoNor.CoreLogic;

namespace SelvoNor.Services;

public sealed class PhoneAIControlService : IDisposable, IAsyncDisposable
{
    private const string NotPreparedKey = "phone_ai_control.prepare_first";
    private readonly AndroidPhoneSourceService _source;
    private readonly Guid? _instanceId;
    private readonly List<PhoneAIControlAuditEntry> _auditTrail = [];
    private string? _workspaceScope;
    private long _workspaceRevision = -1;
    private bool _iosDeviceMatchConfirmed;
    private bool _disposed;

    public PhoneAIControlService(AndroidPhoneSourceService source, Guid? instanceId = null)
    {
        ArgumentNullException.ThrowIfNull(source);
        _source = source;
        _instanceId = instanceId;
    }

    public event EventHandler? Changed;

    /// <summary>Answers, when asked, whether the account may control an iOS device now.</summary>
    public Func<Func<bool>>? IOSAdmissionProvider { get; set; }

    public string PreferredPlatform { get; private set; } = "android";
    public string Platform { get; private set; } = "android";
    public string StatusKey { get; private set; } = "phone_ai_control.disabled";
    public string? DeviceName { get; private set; }
    public PhoneControlOwner ControlOwner { get; private set; } = PhoneControlOwner.None;
    public bool DevicePrepared => false;
    public bool Enabled => false;
    public bool ServiceRunning => false;
    public bool Busy => false;
    public bool CanEnable => DevicePrepared && _iosDeviceMatchConfirmed;
    public bool ManualControlAvailable => DevicePrepared && ControlOwner == PhoneControlOwner.Manual;
    public bool AIControlAvailable => Enabled && ControlOwner == PhoneControlOwner.AI;
    public bool AgentRequestObserved => false;
    public IReadOnlyList<PhoneAIControlAuditEntry> AuditTrail => _auditTrail;

    /// <summary>
    /// Null while the answer is unknown (no admission provider handed in, or no Android device picked).
    /// </summary>
    public bool? AccessAvailable(string? serial) => Platform == "ios"
        ? IOSAdmissionProvider?.Invoke()?.Invoke()
        : null;

    public WindowsMembershipFeature RequiredFeature(string? serial) => Platform == "ios"
        ? WindowsMembershipFeature.IosControl
        : WindowsMembershipAccess.AndroidControlFeature(serial);

    public Task SelectPlatformAsync(string platform)
    {
        if (platform is not ("android" or "ios")) throw new ArgumentOutOfRangeException(nameof(platform));
        Platform = PreferredPlatform = platform;
        RaiseChanged();
        return Task.CompletedTask;
    }

    public Task PrepareAndroidAsync(string serial, bool manual) =>
        Task.FromException(new InvalidOperationException("phone_ai_control.preparation_failed"));

    public Task PrepareIOSAsync(int port, bool manual) =>
        Task.FromException(new InvalidOperationException("phone_ai_control.preparation_failed"));

    public void InvalidateForDeviceSelection()
    {
        _iosDeviceMatchConfirmed = false;
        ControlOwner = PhoneControlOwner.None;
        RaiseChanged();
    }

    public void SetIosDeviceMatchConfirmation(bool confirmed) => _iosDeviceMatchConfirmed = confirmed;

    public Task EnableAsync() => Task.FromException(new InvalidOperationException(NotPreparedKey));

    public void Pause(string statusKey)
    {
        StatusKey = statusKey;
        RaiseChanged();
    }

    public Task StopAsync()
    {
        ControlOwner = PhoneControlOwner.None;
        StatusKey = "phone_ai_control.disabled";
        RaiseChanged();
        return Task.CompletedTask;
    }

    public void SelectManualControl()
    {
        if (!DevicePrepared) throw new InvalidOperationException(NotPreparedKey);
        ControlOwner = PhoneControlOwner.Manual;
        RaiseChanged();
    }

    public bool SelectAIControl()
    {
        if (!Enabled) return false;
        ControlOwner = PhoneControlOwner.AI;
        RaiseChanged();
        return true;
    }

    public Task ManualPressButtonAsync(string button) =>
        Task.FromException(new UnauthorizedAccessException(NotPreparedKey));

    public Task ManualGestureAsync(double startX, double startY, double endX, double endY, double durationSeconds) =>
        Task.FromException(new UnauthorizedAccessException(NotPreparedKey));

    public Task<JsonElement> TaskEvidenceAsync(string action, bool includeImages) =>
        Task.FromException<JsonElement>(new InvalidOperationException(NotPreparedKey));

    /// <summary>The client configuration an agent would need; empty while no service runs.</summary>
    public string ClientHandoff() => ServiceRunning ? _instanceId?.ToString() ?? "" : "";

    /// <summary>
    /// Pins control to one workspace (null: no workspace); revision -1 means any source revision.
    /// </summary>
    public void SetWorkspaceScope(string? scope, long revision = -1)
    {
        if (_workspaceScope == scope && _workspaceRevision == revision) return;
        _workspaceScope = scope;
        _workspaceRevision = revision;
        RaiseChanged();
    }

    private void RaiseChanged()
    {
        if (!_disposed) Changed?.Invoke(this, EventArgs.Empty);
    }

    public void Dispose()
    {
        _disposed = true;
        Changed = null;
    }

    public ValueTask DisposeAsync()
    {
        Dispose();
        return ValueTask.CompletedTask;
    }
}
