namespace SelvoNor.Entitlement;

/// <summary>캡처 창 첫 프레임 관찰 신호.</summary>
public static class FirstFrameActivationSignal
{
    /// <summary>캡처 창 첫 프레임 시각. 구독자가 없으면 조용히 dropped.</summary>
    public static event Action? FrameObserved;

    /// <summary>
    /// Raises FrameObserved on the calling thread; a handler exception is swallowed here and never
    /// reaches the capture path.
    /// </summary>
    public static void Notify()
    {
        try
        {
            FrameObserved?.Invoke();
        }
        catch
        {
        }
    }
}

/// <summary>캡처 창 최초 관찰 1회를 보고하는 클라이언트. 감지는 전적으로
/// 호출자가 담당하고, 이 클래스는 멱등 보고 + 빈도 제한 + fail-open만 맡는다.
/// 실패해도 예외를 호출자에게 전파하지 않고, store로 같은 계정 재실행 중복 호출을 막는다.</summary>
public sealed class FirstFrameActivationReporter
{
    /// <summary>서버 실패 시 첫 재시도 대기 — 캡처 시작 직후 반복 호출을 막는 바운드.</summary>
    public static readonly TimeSpan InitialBackoff = TimeSpan.FromSeconds(30);

    /// <summary>backoff 상한 — 네트워크 불량 구간에서 무한 지수 누적을 방지.</summary>
    public static readonly TimeSpan MaxBackoff = TimeSpan.FromMinutes(30);

    /// <summary>
    /// Supplies the current authenticated session; a throw, a null session or a blank AccountId
    /// ends the attempt with false and no backoff.
    /// </summary>
    private readonly Func<CancellationToken, Task<AuthenticatedAccountSession>> _captureSession;
    private readonly string _installId;
    private readonly Func<AuthenticatedAccountSession, CancellationToken, Task> _markFirstFrame;
    private readonly IFirstFrameActivationStore _store;
    private readonly Func<DateTimeOffset> _clock;

    // 캡처 시작 직후 대량 호출을 막기 위한 process-level in-flight / 실패 backoff 상태.
    private readonly object _lock = new();
    /// <summary>
    /// Set while one attempt runs, so overlapping calls return false instead of queuing behind it.
    /// </summary>
    private bool _inFlight;
    /// <summary>
    /// Account already known as reported in this process, so later signals skip the store lookup.
    /// </summary>
    private string? _reportedAccountId;
    private DateTimeOffset _nextAttemptAt = DateTimeOffset.MinValue;
    private TimeSpan _backoff = TimeSpan.Zero;
    /// <summary>
    /// Backoff belongs to this account only; a different account starts with no wait.
    /// </summary>
    private string? _backoffAccountId;

    public FirstFrameActivationReporter(
        Func<CancellationToken, Task<AuthenticatedAccountSession>> captureSession,
        string installId,
        Func<AuthenticatedAccountSession, CancellationToken, Task> markFirstFrame,
        IFirstFrameActivationStore store,
        Func<DateTimeOffset>? clock = null)
    {
        _captureSession = captureSession ?? throw new ArgumentNullException(nameof(captureSession));
        _installId = string.IsNullOrWhiteSpace(installId)
            ? throw new ArgumentException("installId required", nameof(installId))
            : installId;
        _markFirstFrame = markFirstFrame ?? throw new ArgumentNullException(nameof(markFirstFrame));
        _store = store ?? throw new ArgumentNullException(nameof(store));
        _clock = clock ?? (() => DateTimeOffset.UtcNow);
    }

    /// <summary>첫 캡처 프레임 관찰 신호 연결 — fire-and-forget, 예외는 삼킨다.</summary>
    public void OnFrameObserved()
    {
        // The task is discarded, which is acceptable only because TryReportAsync catches every
        // failure of the session, the server call and the store write.
        _ = TryReportAsync(CancellationToken.None);
    }

    /// <summary>이 계정이 이미 보고됐는지(로컬) 확인하고, 아니면 세션을 확보해 markFirstFrame을 호출한다.
    /// 캡처 시작 직후 반복 호출 바운드 — process-level in-flight guard(동시 시도 합침) +
    /// 실패 backoff(첫 재시도 30초, 지수적 증가, 상한 30분). 반환값: 이번 호출에서 서버
    /// 보고가 성공했으면 true. 결코 예외를 던지지 않는다 — 성공했을 때만 로컬 store에 그
    /// 계정+설치를 기록해 이후 재실행/신호 경로에서 중복 호출하지 않게 한다.</summary>
    public async Task<bool> TryReportAsync(CancellationToken cancellationToken = default)
    {
        lock (_lock)
        {
            // in-flight 시도는 하나만 진행한다 — 캡처 시작 직후 경합하는 여러 첫 프레임 호출이
            // 서버에 중복으로 날아가지 않도록 합친다.
            if (_inFlight)
            {
                // Overlapping calls are dropped, not merged into the running attempt's result, so
                // they return false even if that attempt succeeds.
                return false;
            }

            _inFlight = true;
        }

        try
        {
            AuthenticatedAccountSession session;
            try
            {
                session = await _captureSession(cancellationToken).ConfigureAwait(false);
            }
            catch
            {
                return false;
            }

            if (session is null || string.IsNullOrWhiteSpace(session.AccountId))
            {
                return false;
            }

            lock (_lock)
            {
                // Checked after the session is resolved because the signed-in account can change
                // between calls.
                if (_reportedAccountId == session.AccountId)
                {
                    return false;
                }
            }

            // A record in the store from an earlier run ends the attempt before any server call or
            // backoff check.
            if (_store.IsReported(session.AccountId, _installId))
            {
                lock (_lock)
                {
                    _reportedAccountId = session.AccountId;
                }

                return false;
            }

            lock (_lock)
            {
                // 계정이 바뀌면 backoff 상태도 새로 시작한다.
                if (_backoffAccountId != session.AccountId)
                {
                    _backoffAccountId = session.AccountId;
                    _backoff = TimeSpan.Zero;
                    _nextAttemptAt = DateTimeOffset.MinValue;
                }

                // While inside the backoff window the attempt returns false without contacting the
                // server.
                if (_clock() < _nextAttemptAt)
                {
                    return false;
                }
            }

            try
            {
                await _markFirstFrame(session, cancellationToken).ConfigureAwait(false);
            }
            catch
            {
                lock (_lock)
                {
                    // Doubles per failure up to the cap: 30 s, 1 min, 2 min, 4 min, 8 min, 16 min,
                    // then 30 min and stays there.
                    _backoff = _backoff == TimeSpan.Zero
                        ? InitialBackoff
                        : TimeSpan.FromTicks(Math.Min(_backoff.Ticks * 2L, MaxBackoff.Ticks));
                    _nextAttemptAt = _clock() + _backoff;
                }

                return false;
            }

            try
            {
                // A failed store write is ignored; the server call already succeeded, so this
                // process still counts it as reported.
                _store.MarkReported(session.AccountId, _installId);
            }
            catch
            {
            }

            lock (_lock)
            {
                _reportedAccountId = session.AccountId;
                _backoff = TimeSpan.Zero;
                _nextAttemptAt = DateTimeOffset.MinValue;
            }

            return true;
        }
        finally
        {
            lock (_lock)
            {
                // Released in finally so every early return and exception path lets the next
                // attempt run.
                _inFlight = false;
            }
        }
    }
}
