/*
 * Holds a server-side creation slot for one signed-in account, keeps a log of applied downgrade
 * event ids, and stores a refresh token encrypted with Windows DPAPI. CreationReservation is built
 * only through AcquireAsync, which validates its inputs, pins the session and login epoch when a
 * refreshing token provider is given, posts an "acquire" action and then starts a periodic
 * heartbeat. DisposeAsync stops the heartbeat and posts "release". FileDowngradeEventLog maps
 * downgrade events to a JSON record shape and hands out snapshots of its id set under a lock.
 * DpapiTokenStore writes credentials through a temporary file and keeps a logout tombstone keyed
 * by a SHA-256 fingerprint of the credential.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace SelvoNor.Entitlement;
public sealed class CreationReservation : IAsyncDisposable {
	readonly HttpClient _http;
	readonly AccountEndpoint _endpoint;
	readonly AuthenticatedAccountSession _session;
	readonly HttpMessageHandler? _handler;
	readonly Uri _url;
	/// <summary>
	/// Starts as the session's access token. It is replaced with Volatile.Write after each token
	/// capture that passes the checks, and "release" reads it without asking the provider again.
	/// </summary>
	string _token;
	/// <summary>
	/// These four fields are assigned together and only when a token provider is passed, so
	/// _loginGuard is non-null whenever _loginOwner is set.
	/// </summary>
	readonly IRefreshingAccessTokenProvider? _tokenProvider;
	readonly IAtomicAccountSessionCommitGuard? _sessionGuard;
	readonly IAccountLoginEpochGuard? _loginGuard;
	readonly AccountLoginEpoch? _loginOwner;
	/// <summary>
	/// The caller's predicate must hold, and when a login epoch was pinned at construction, that
	/// epoch must still be the current one.
	/// </summary>
	bool IsOwnerCurrent() => _isCurrent() && (_loginOwner is null || _loginGuard!.IsCurrentLoginEpoch(_loginOwner));
	readonly string _account, _install, _resource, _kind;
	readonly Func<bool> _isCurrent;
	readonly TimeSpan _heartbeatInterval;
	readonly CancellationTokenSource _stopping = new();
	readonly object _disposeGate = new();
	Task? _heartbeat;
	/// <summary>
	/// _released and _healthy are ints so they can go through Volatile and Interlocked. CanAdmit
	/// needs _released == 0, _healthy == 1 and a current owner.
	/// </summary>
	int _released;
	int _healthy = 1;
	Task? _disposeTask;
	public bool CanAdmit => Volatile.Read(ref _released) == 0 && Volatile.Read(ref _healthy) == 1 && IsOwnerCurrent();
	CreationReservation(AccountEndpoint endpoint, AuthenticatedAccountSession session, string install, string resource, CreationReservationKind kind, Func<bool> isCurrent, HttpMessageHandler? handler, TimeSpan heartbeatInterval, IRefreshingAccessTokenProvider? tokenProvider) {
		// With a provider, it must also implement both guard interfaces. The captured session must
		// equal the one passed in, the login epoch's account must match, and the commit must
		// succeed; otherwise construction throws before any field is set.
		if (tokenProvider is not null) {
			if (tokenProvider is not IAtomicAccountSessionCommitGuard sessionGuard
				|| tokenProvider is not IAccountLoginEpochGuard loginGuard
				|| !sessionGuard.TryCaptureAuthenticatedSession(out var current) || current != session
				|| !loginGuard.TryCaptureLoginEpoch(out var login) || login.AccountId != session.AccountId
				|| !sessionGuard.TryCommitForSession(session, () => loginGuard.IsCurrentLoginEpoch(login))) throw new OperationCanceledException("Creation login changed");
			_tokenProvider = tokenProvider; _sessionGuard = sessionGuard; _loginGuard = loginGuard; _loginOwner = login;
		}
		_endpoint = endpoint; _session = session; _handler = handler; _url = new(endpoint.ApiBaseUri.ToString().TrimEnd('/') + "/me/creation-reservations");
		if (_url.Scheme != Uri.UriSchemeHttps || !string.IsNullOrEmpty(_url.UserInfo)) throw new ArgumentException("invalid quota endpoint");
		_token = session.AccessToken; _account = session.AccountId; _install = install; _resource = resource; _isCurrent = isCurrent; _heartbeatInterval = heartbeatInterval;
		// Maps the enum to the wire strings sent as "kind". Any other value throws.
		_kind = kind switch { CreationReservationKind.Workstation => "workstation", CreationReservationKind.LinkSender => "link_sender", CreationReservationKind.LinkReceiver => "link_receiver", _ => throw new ArgumentOutOfRangeException(nameof(kind))};
		// The default handler does not follow redirects. A handler from the caller is not disposed
		// with _http, so AcquireRelatedReceiverAsync can hand it to the receiver reservation.
		_http = handler is null ? new(new HttpClientHandler { AllowAutoRedirect = false }) : new(handler, false);
		_http.Timeout = TimeSpan.FromSeconds(8);
	}
	// Authorizes a sender's separate receiver slot from the SAME exact signed-in owner.
	public Task<CreationReservation> AcquireRelatedReceiverAsync(CancellationToken cancellationToken) {
		// Only a sender reservation that can still admit may open a receiver slot.
		if (_kind != "link_sender" || !CanAdmit) throw new CreationReservationException("QUOTA_UNAVAILABLE");
		// When a guard exists, the newest authenticated session is captured so the receiver starts
		// with the current token. That session must still be for the same account and owner.
		var current = _session; if (_sessionGuard is not null && (!_sessionGuard.TryCaptureAuthenticatedSession(out current) || current.AccountId != _account || !IsOwnerCurrent())) throw new OperationCanceledException("Creation login changed");
		// The receiver's isCurrent is this sender's CanAdmit, so the receiver stops admitting once
		// the sender is released or unhealthy. The install id is reused, and the resource gets a
		// fresh id because none is passed.
		return AcquireAsync(_endpoint, current, _install, CreationReservationKind.LinkReceiver, () => CanAdmit, cancellationToken, _handler, _heartbeatInterval, tokenProvider: _tokenProvider);
	}
	public static async Task<CreationReservation> AcquireAsync(AccountEndpoint endpoint, AuthenticatedAccountSession session, string install, CreationReservationKind kind, Func<bool> isCurrent, CancellationToken cancellationToken = default, HttpMessageHandler? handler = null, TimeSpan? heartbeatInterval = null, string? resourceId = null, IRefreshingAccessTokenProvider? tokenProvider = null) {
		// The install id must be 8 to 128 letters, digits, underscores or hyphens. The \A and \z
		// anchors reject a trailing newline.
		if (!CanonicalAccountId.IsValid(session.AccountId) || string.IsNullOrWhiteSpace(session.AccessToken) || !System.Text.RegularExpressions.Regex.IsMatch(install, "\\A[A-Za-z0-9_-]{8,128}\\z")) throw new CreationReservationException("QUOTA_UNAVAILABLE");
		// The default resource id is a Guid in "N" format, 32 hex digits, which fits the same
		// pattern.
		var resource = resourceId ?? Guid.NewGuid().ToString("N"); if (!System.Text.RegularExpressions.Regex.IsMatch(resource, "\\A[A-Za-z0-9_-]{8,128}\\z")) throw new CreationReservationException("QUOTA_UNAVAILABLE");
		var interval = heartbeatInterval ?? TimeSpan.FromSeconds(30); if (interval <= TimeSpan.Zero) throw new ArgumentOutOfRangeException(nameof(heartbeatInterval));
		// If the constructor throws, no instance exists, so there is nothing to dispose.
		var owner = new CreationReservation(endpoint, session, install, resource, kind, isCurrent, handler, interval, tokenProvider);
		try {
			// Currency is checked before and after the network call. The heartbeat starts only
			// after a successful acquire. On any failure, DisposeAsync posts "release" and frees
			// the client before the exception is rethrown.
			if (!isCurrent()) throw new OperationCanceledException("Creation identity changed");
			await owner.SendAsync("acquire", cancellationToken).ConfigureAwait(false);
			cancellationToken.ThrowIfCancellationRequested();
			if (!isCurrent()) throw new OperationCanceledException("Creation identity changed");
			owner._heartbeat = owner.HeartbeatAsync(); return owner;
		} catch { await owner.DisposeAsync().ConfigureAwait(false); throw; }
	}
	/// <summary>
	/// CreationReservationException passes through unchanged. Cancellation passes through only if
	/// the caller cancelled or the owner changed, so an HttpClient timeout becomes
	/// QUOTA_UNAVAILABLE, as do the listed transport and parse errors. Any other exception
	/// propagates as is.
	/// </summary>
	async Task SendAsync(string action, CancellationToken cancellationToken) {
		try {
			await SendCoreAsync(action, cancellationToken).ConfigureAwait(false);
		} catch (CreationReservationException) {
			throw;
		} catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested || !IsOwnerCurrent()) {
			throw;
		} catch (Exception ex) when (ex is HttpRequestException or JsonException or InvalidOperationException or OperationCanceledException or IOException) {
			throw new CreationReservationException("QUOTA_UNAVAILABLE");
		}
	}
	/// <summary>
	/// With rejected null it fetches a token; with a rejected token it asks the provider to refresh
	/// after a 401. The result must be non-blank and match the captured session's account and
	/// access token, and the commit must succeed before it is cached.
	/// </summary>
	async Task<string> CaptureTokenAsync(string? rejected, CancellationToken cancellationToken) {
		if (!IsOwnerCurrent()) throw new OperationCanceledException("Creation login changed");
		if (_tokenProvider is null) return Volatile.Read(ref _token);
		var token = rejected is null ? await _tokenProvider.GetAccessTokenAsync(cancellationToken).ConfigureAwait(false) : await _tokenProvider.RefreshAfterUnauthorizedAsync(rejected, cancellationToken).ConfigureAwait(false);
		if (string.IsNullOrWhiteSpace(token) || !IsOwnerCurrent() || !_sessionGuard!.TryCaptureAuthenticatedSession(out var current) || current.AccountId != _account || current.AccessToken != token
			|| !_sessionGuard.TryCommitForSession(current, () => IsOwnerCurrent())) throw new OperationCanceledException("Creation login changed");
		Volatile.Write(ref _token, token);
		return token;
	}
	async Task<HttpResponseMessage> SendRequestAsync(string action, string token, CancellationToken cancellationToken) {
		using var request = new HttpRequestMessage(HttpMethod.Post, _url);
		request.Headers.Authorization = new("Bearer", token);
		request.Headers.Accept.ParseAdd("application/json");
		// The install id is sent as idempotency_key, together with the action, kind and resource
		// id.
		request.Headers.CacheControl = new() { NoStore = true }; request.Content = new StringContent(JsonSerializer.Serialize(new { action, kind = _kind, idempotency_key = _install, resource_id = _resource, device_kind = "windows" }), Encoding.UTF8, "application/json");
		// Only the headers are awaited here, so SendCoreAsync can read the body itself with a size
		// cap.
		return await _http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
	}
	async Task SendCoreAsync(string action, CancellationToken cancellationToken) {
		// "release" uses the cached token and skips the provider and the owner checks, so cleanup
		// still posts after the login has changed.
		var cleanup = action == "release"; var token = cleanup ? Volatile.Read(ref _token) : await CaptureTokenAsync(null, cancellationToken).ConfigureAwait(false);
		var response0 = await SendRequestAsync(action, token, cancellationToken).ConfigureAwait(false);
		// Makes one retry after a 401 with a refreshed token, but not for release and only when a
		// provider exists.
		if (!cleanup && response0.StatusCode == HttpStatusCode.Unauthorized && _tokenProvider is not null) { response0.Dispose(); response0 = await SendRequestAsync(action, token = await CaptureTokenAsync(token, cancellationToken).ConfigureAwait(false), cancellationToken).ConfigureAwait(false); }
		using var response = response0;
		// Reading the body gets its own 8-second limit, linked to the caller's token.
		if (!cleanup && !IsOwnerCurrent()) throw new OperationCanceledException("Creation login changed"); using var timeout = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken); timeout.CancelAfter(TimeSpan.FromSeconds(8)); using var stream = await response.Content.ReadAsStreamAsync(timeout.Token).ConfigureAwait(false); using var body = new MemoryStream(); var buffer = new byte[4096];
		// Each read asks for at most 65537 minus the bytes held. A 65536-byte body is accepted; at
		// 65536 the next read asks for 1 byte, and if it arrives the length becomes 65537 and the
		// call fails. At 65000 bytes a read asks for min(4096, 537).
		do { var n = await stream.ReadAsync(buffer.AsMemory(0, Math.Min(buffer.Length, 65537 - (int)body.Length)), timeout.Token).ConfigureAwait(false); if (n == 0) break; body.Write(buffer, 0, n); if (body.Length > 65536) throw new CreationReservationException("QUOTA_UNAVAILABLE"); } while (true);
		// An empty or non-JSON body throws JsonException, which SendAsync maps to
		// QUOTA_UNAVAILABLE.
		using var doc = JsonDocument.Parse(body.ToArray()); var root = doc.RootElement; if (root.ValueKind != JsonValueKind.Object) throw new CreationReservationException("QUOTA_UNAVAILABLE");
		// On an error status, only the four listed server codes reach the caller. Any other code,
		// or a missing one, becomes QUOTA_UNAVAILABLE.
		if (!response.IsSuccessStatusCode) { var code = root.TryGetProperty("code", out var c) && c.ValueKind == JsonValueKind.String ? c.GetString() : null; throw new CreationReservationException(code is "QUOTA_BUSY" or "CREATION_LIMIT_REACHED" or "QUOTA_SENDER_REQUIRED" or "QUOTA_RESERVATION_EXPIRED" ? code : "QUOTA_UNAVAILABLE"); }
		// Success needs "ok": true and schema_version 2. account_id may be absent, but if present
		// it must be a string equal to this account.
		if (!root.TryGetProperty("ok", out var ok) || ok.ValueKind != JsonValueKind.True || !root.TryGetProperty("schema_version", out var version) || !version.TryGetInt32(out var schema) || schema != 2 || root.TryGetProperty("account_id", out var account) && (account.ValueKind != JsonValueKind.String || account.GetString() != _account)) throw new CreationReservationException("QUOTA_UNAVAILABLE");
	}
	async Task HeartbeatAsync() {
		using var timer = new PeriodicTimer(_heartbeatInterval);
		// PeriodicTimer first fires one interval after start. The first failed currency check or
		// heartbeat clears _healthy and ends the loop for good. Cancellation from disposal ends it
		// quietly.
		try { while (await timer.WaitForNextTickAsync(_stopping.Token).ConfigureAwait(false)) { if (!IsOwnerCurrent()) { Volatile.Write(ref _healthy, 0); return; } try { await SendAsync("heartbeat", _stopping.Token).ConfigureAwait(false); } catch { Volatile.Write(ref _healthy, 0); return; } } } catch (OperationCanceledException) { }
	}
	/// <summary>
	/// The lock makes DisposeCoreAsync run once; later calls return the same task.
	/// </summary>
	public ValueTask DisposeAsync() { lock (_disposeGate) return new(_disposeTask ??= DisposeCoreAsync()); }
	async Task DisposeCoreAsync() {
		// Marking released first makes CanAdmit false at once, and the cancel stops the heartbeat
		// timer.
		Interlocked.Exchange(ref _released, 1); _stopping.Cancel();
		// Awaiting the heartbeat keeps "release" from overlapping an in-flight heartbeat request.
		if (_heartbeat is not null) try { await _heartbeat.ConfigureAwait(false); } catch { }
		// Release failures are swallowed, and the client and cancellation source are disposed
		// either way.
		try { await SendAsync("release", CancellationToken.None).ConfigureAwait(false); } catch { } finally { _http.Dispose(); _stopping.Dispose(); }
	}
}
public sealed partial class FileDowngradeEventLog : IDowngradeEventLog {
	readonly string _path;
	/// <summary>
	/// Event ids are compared ordinally, so ids that differ only in case are kept apart.
	/// </summary>
	readonly HashSet<string> _ids = new(StringComparer.Ordinal);
	readonly object _gate = new();
	public FileDowngradeEventLog(string? path = null) {
		var dir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
		_path = path ?? Path.Combine(dir, "SelvoNor", "downgrade-events.jsonl");
		LoadExisting();
	}
	/// <summary>
	/// Returns a copy made under the lock, so callers can enumerate it while writes continue.
	/// </summary>
	public IReadOnlyCollection<string> AppliedEventIds { get { lock (_gate) return new List<string>(_ids); } }
	/// <summary>
	/// Enum fields are stored as the string ids from ReconciliationEvaluator. A null Recovery stays
	/// null.
	/// </summary>
	static StoredEvent ToStored(CoreLogic.DowngradeEvent ev) => new() {
		EventId = ev.EventId, Trigger = ev.Trigger, CapabilityKey = ev.CapabilityKey,
		Axis = CoreLogic.ReconciliationEvaluator.AxisId(ev.Axis), SourceId = ev.SourceId,
		FromStatus = CoreLogic.ReconciliationEvaluator.StatusId(ev.FromStatus),
		ToStatus = CoreLogic.ReconciliationEvaluator.StatusId(ev.ToStatus),
		Reason = CoreLogic.ReconciliationEvaluator.ReasonId(ev.Reason),
		At = ev.At, RevokeAt = ev.RevokeAt, AccountId = ev.AccountId,
		Claimable = ev.Claimable, HeldForAccountId = ev.HeldForAccountId,
		Recovery = ev.Recovery is null ? null : CoreLogic.ReconciliationEvaluator.RecoveryId(ev.Recovery.Value),
	};
	/// <summary>
	/// Null properties, such as revokeAt, accountId, heldForAccountId and recovery, are left out of
	/// the written JSON.
	/// </summary>
	static readonly JsonSerializerOptions JsonOptions = new() { DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull };
	private sealed class StoredEvent {
		[JsonPropertyName("eventId")] public string EventId { get; set; } = "";
		/// <summary>
		/// ToStored never sets Kind, so every record written from an event carries this default.
		/// </summary>
		[JsonPropertyName("kind")] public string Kind { get; set; } = "entitlement_downgraded";
		[JsonPropertyName("trigger")] public string Trigger { get; set; } = "";
		[JsonPropertyName("capabilityKey")] public string CapabilityKey { get; set; } = "";
		[JsonPropertyName("axis")] public string Axis { get; set; } = "";
		[JsonPropertyName("sourceId")] public string SourceId { get; set; } = "";
		[JsonPropertyName("fromStatus")] public string FromStatus { get; set; } = "";
		[JsonPropertyName("toStatus")] public string ToStatus { get; set; } = "";
		[JsonPropertyName("reason")] public string Reason { get; set; } = "";
		[JsonPropertyName("at")] public string At { get; set; } = "";
		[JsonPropertyName("revokeAt")] public string? RevokeAt { get; set; }
		[JsonPropertyName("accountId")] public string? AccountId { get; set; }
		[JsonPropertyName("claimable")] public bool Claimable { get; set; }
		[JsonPropertyName("heldForAccountId")] public string? HeldForAccountId { get; set; }
		[JsonPropertyName("recovery")] public string? Recovery { get; set; }
	}
}
public sealed class DpapiTokenStore : ITokenStore {
	readonly string _filePath;
	readonly string _logoutTombstonePath;
	/// <summary>
	/// The same entropy bytes are passed to Protect and Unprotect, so files written earlier only
	/// decrypt while this value stays unchanged.
	/// </summary>
	static readonly byte[] Entropy = Encoding.UTF8.GetBytes("pririlia-capture-v1-refresh-token");
	/// <summary>
	/// Invalid UTF-8 throws DecoderFallbackException, which Load and IsLogoutPending catch.
	/// </summary>
	static readonly UTF8Encoding StrictUtf8 = new(false, throwOnInvalidBytes: true);
	public DpapiTokenStore(string? directory = null) {
		var root = directory ?? Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
		// Falls back to the application's directory when the local app data path is empty.
		if (string.IsNullOrEmpty(root)) root = AppContext.BaseDirectory;
		_filePath = Path.Combine(root, "ElreRio", "auth", "refresh_token.bin");
		_logoutTombstonePath = Path.Combine(root, "ElreRio", "auth", "logout_pending");
	}
	/// <summary>
	/// The v2 plaintext is five newline-separated lines: version, region, endpoint URI, account id,
	/// token. It is encrypted for the current user, written to a temporary file and moved over the
	/// target, and then any logout tombstone is deleted.
	/// </summary>
	public void Save(string refreshToken, string accountId, AccountEndpoint endpoint) { var region = endpoint.Region == AccountRegion.Global ? "global" : "cn"; var plain = Encoding.UTF8.GetBytes($"v2\n{region}\n{endpoint.ApiBaseUri.AbsoluteUri}\n{accountId}\n{refreshToken}"); var encrypted = ProtectedData.Protect(plain, Entropy, DataProtectionScope.CurrentUser); Directory.CreateDirectory(Path.GetDirectoryName(_filePath)!); var tmp = _filePath + ".tmp"; File.WriteAllBytes(tmp, encrypted); File.Move(tmp, _filePath, overwrite: true); DeleteLogoutTombstoneFiles(); }
	public StoredAccountCredential? Load() {
		if (!File.Exists(_filePath)) return null;
		try {
			var plain = ProtectedData.Unprotect(File.ReadAllBytes(_filePath), Entropy, DataProtectionScope.CurrentUser);
			var s = StrictUtf8.GetString(plain);
			if (s.StartsWith("v2\n", StringComparison.Ordinal)) {
				// Splitting into at most 5 parts keeps everything after the fourth newline in the
				// token. The region must be "global" or "cn", the account and token non-blank, and
				// the endpoint an absolute URI.
				var p = s.Split('\n', 5); if (p.Length != 5 || p[1] is not ("global" or "cn") || string.IsNullOrWhiteSpace(p[3]) || string.IsNullOrWhiteSpace(p[4]) || !Uri.TryCreate(p[2], UriKind.Absolute, out var u)) return null;
				var region = p[1] == "global" ? AccountRegion.Global : AccountRegion.Cn;
				try { AccountEndpointResolver.ValidateEndpoint(region, u); } catch (InvalidOperationException) { return null; }
				// StoredAccountCredential takes the token first, then the account, region and
				// endpoint.
				return new StoredAccountCredential(p[4], p[3], region, u.AbsoluteUri);
			}
			// The older format is "account\ntoken" with Global region and no endpoint, so
			// "abc\nxyz" gives account "abc" and token "xyz". A newline at the start or end
			// returns null.
			var i = s.IndexOf('\n'); if (i <= 0 || i == s.Length - 1) return null; return new StoredAccountCredential(s[(i + 1)..], s[..i], AccountRegion.Global, null);
		} catch (Exception ex) when (ex is CryptographicException or IOException or UnauthorizedAccessException or DecoderFallbackException or FormatException) { return null; }
	}
	public void WriteLogoutTombstone(StoredAccountCredential? credential) {
		Directory.CreateDirectory(Path.GetDirectoryName(_logoutTombstonePath)!);
		// "*" marks a logout that applies to any credential.
		var text = credential is null ? "v1\n*" : "v1\n" + CredentialFingerprint(credential);
		var temporary = _logoutTombstonePath + ".tmp"; File.WriteAllText(temporary, text, StrictUtf8);
		File.Move(temporary, _logoutTombstonePath, overwrite: true);
	}
	public bool IsLogoutPending(StoredAccountCredential? credential) {
		if (!File.Exists(_logoutTombstonePath)) return false;
		try {
			var raw = File.ReadAllText(_logoutTombstonePath, StrictUtf8);
			// A tombstone in an unknown format, or one that cannot be read, counts as a pending
			// logout.
			if (!raw.StartsWith("v1\n", StringComparison.Ordinal)) return true;
			var token = raw[3..];
			if (token == "*" || credential is null) return true;
			var expected = Encoding.ASCII.GetBytes(CredentialFingerprint(credential));
			var actual = Encoding.ASCII.GetBytes(token);
			// Both sides are 64-character hex fingerprints, compared in fixed time.
			return actual.Length == expected.Length && CryptographicOperations.FixedTimeEquals(actual, expected);
		} catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or DecoderFallbackException) { return true; }
	}
	/// <summary>
	/// Removes the token file and any leftover temporary file, but leaves the tombstone.
	/// </summary>
	public void Clear() { File.Delete(_filePath); File.Delete(_filePath + ".tmp"); }
	// Sign-in/account rotation may proceed only for the exact durable lock's current preimage.
	public void ClearLogoutTombstone(StoredAccountCredential? credential) {
		// Deletes the tombstone only when it matches exactly; a "*" tombstone is cleared only by a
		// null credential. Read errors here propagate to the caller.
		if (!TombstoneExactlyMatches(credential)) return;
		DeleteLogoutTombstoneFiles();
	}
	private void DeleteLogoutTombstoneFiles() {
		File.Delete(_logoutTombstonePath); File.Delete(_logoutTombstonePath + ".tmp");
	}
	private bool TombstoneExactlyMatches(StoredAccountCredential? credential) {
		if (!File.Exists(_logoutTombstonePath)) return false;
		var raw = File.ReadAllText(_logoutTombstonePath, StrictUtf8);
		if (raw == "v1\n*") return credential is null;
		if (credential is null || !raw.StartsWith("v1\n", StringComparison.Ordinal)) return false;
		var token = raw[3..];
		return string.Equals(token, CredentialFingerprint(credential), StringComparison.Ordinal);
	}
	/// <summary>
	/// Hashes region, the endpoint without a trailing slash (empty when null), the account id and
	/// the refresh token, joined by newlines, and returns lowercase hex.
	/// </summary>
	static string CredentialFingerprint(StoredAccountCredential credential) => Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(Encoding.UTF8.GetBytes(string.Join('\n', credential.Region == AccountRegion.Global ? "global" : "cn", credential.EndpointAuthority?.TrimEnd('/') ?? "", credential.AccountId, credential.RefreshToken)))).ToLowerInvariant();
}
