/*
 * Runs one hub firmware command at a time through an injected runner and checks its line-delimited
 * JSON replies. RequestAsync validates the command and serializes a schema-1 envelope with a fresh
 * request id. It then claims the busy flag, takes a shared maintenance lease for execute, and
 * parses each streamed line as either progress or a single final result. RecoveryRequired persists
 * across calls: a failed execute sets it, a status or history reply recomputes it from the
 * operation journal, and verify_device is accepted only while it is set. The static helpers read
 * result, offer and release JSON for those checks and for install decisions.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace SelvoNor.CoreLogic;

public sealed class HubFirmwareException : Exception
{
    public string Code { get; }
    public HubFirmwareException(string code) : base(code) => Code = code;
}

public sealed class HubFirmwareClient
{
    private readonly IHubFirmwareRunner _runner;
    /// <summary>
    /// Holds 1 while a request owns the client and 0 otherwise; the Interlocked swap stops two
    /// concurrent calls from both starting.
    /// </summary>
    private int _busy;
    private bool _stopped;
    public bool IsBusy => _busy != 0;
    public bool IsExecuting { get; private set; }
    public bool RecoveryRequired { get; private set; }
    public bool TrialMode { get; private set; }
    public event Action<JsonElement>? Progress;

    public HubFirmwareClient(IHubFirmwareRunner runner) => _runner = runner;
    /// <summary>
    /// Only makes later RequestAsync calls fail with stopped; a request already running carries on.
    /// </summary>
    public void Stop() => _stopped = true;

    public async Task<JsonElement> RequestAsync(string command, object? args = null)
    {
        if (_stopped) throw new HubFirmwareException("stopped");
        if (command is not ("status" or "history" or "prepare" or "execute" or "verify_device" or "export_diagnostics")) throw new HubFirmwareException("invalid_request");
        if (command == "verify_device" && !RecoveryRequired) throw new HubFirmwareException("invalid_request");
        string requestId = Guid.NewGuid().ToString();
        string request = JsonSerializer.Serialize(new { schema_version = 1, request_id = requestId, command, args = args ?? new { } });
        // The envelope is capped at 65,536 UTF-8 bytes before the busy flag is taken, so an
        // oversized request leaves the client free.
        if (Encoding.UTF8.GetByteCount(request) > 65_536) throw new HubFirmwareException("invalid_request");
        if (Interlocked.CompareExchange(ref _busy, 1, 0) != 0) throw new HubFirmwareException("busy");
        ApplicationMaintenanceGate.MaintenanceLease? maintenance =
            command == "execute" ? ApplicationMaintenanceGate.Shared.TryAcquireFirmware() : null;
        try
        {
            if (command == "execute" && maintenance is null)
            {
                // This throw comes before the inner try, whose finally would otherwise clear the
                // busy flag, so the flag is released here by hand.
                Interlocked.Exchange(ref _busy, 0);
                throw new HubFirmwareException("maintenance_busy");
            }
            IsExecuting = command == "execute";
            JsonElement? final = null;
            bool knownPreflightRejection = false;
            Exception? framingError = null;
            long totalBytes = 0;
            try
            {
                int exit = await _runner.RunAsync(request, IsExecuting, line =>
                {
                    // After the first bad line, later lines are skipped. The error is stored
                    // rather than thrown out of the callback, and it becomes invalid_response once
                    // the runner returns.
                    if (framingError is not null) return;
                    try
                    {
                        int lineBytes = Encoding.UTF8.GetByteCount(line);
                        totalBytes += lineBytes;
                        // The limits are 1,048,576 bytes per line and 16,777,216 bytes for the
                        // whole reply. Any line arriving after the result is rejected, so the
                        // result must be the last line.
                        if (lineBytes > 1_048_576 || totalBytes > 16_777_216 || final is not null) throw new HubFirmwareException("invalid_response");
                        using var document = JsonDocument.Parse(line);
                        JsonElement root = document.RootElement;
                        // Every line must carry schema_version 1 and echo this call's request id.
                        // Malformed JSON or a missing property throws and is stored like any other
                        // framing error.
                        if (root.GetProperty("schema_version").GetInt32() != 1 || Text(root, "request_id") != requestId) throw new HubFirmwareException("invalid_response");
                        switch (Text(root, "type"))
                        {
                            case "result":
                                bool ok = root.GetProperty("ok").GetBoolean();
                                if (ok && root.GetProperty("result").ValueKind != JsonValueKind.Object) throw new HubFirmwareException("invalid_response");
                                if (!ok && string.IsNullOrWhiteSpace(root.GetProperty("error").GetProperty("code").GetString())) throw new HubFirmwareException("invalid_response");
                                // The element is cloned because the parsed document is disposed
                                // when this callback ends.
                                final = root.Clone();
                                break;
                            case "progress":
                                // A progress line may omit progress or set it to null; otherwise
                                // the value must be a finite number from 0 to 1.
                                if (root.TryGetProperty("progress", out JsonElement value) && value.ValueKind != JsonValueKind.Null &&
                                    (!value.TryGetDouble(out double progress) || !double.IsFinite(progress) || progress < 0 || progress > 1))
                                    throw new HubFirmwareException("invalid_response");
                                Progress?.Invoke(root.Clone());
                                break;
                            default:
                                throw new HubFirmwareException("invalid_response");
                        }
                    }
                    catch (Exception ex) { framingError = ex; }
                });
                // A nonzero exit, a missing result line or any stored framing error all yield
                // invalid_response, whatever the lines contained.
                if (exit != 0 || final is null || framingError is not null) throw new HubFirmwareException("invalid_response");
                JsonElement root = final.Value;
                if (!root.GetProperty("ok").GetBoolean())
                {
                    JsonElement error = root.GetProperty("error");
                    string code = Text(error, "code");
                    // An error counts as a known preflight rejection only when its code is not
                    // recovery_required and execution_started is explicitly false. During execute,
                    // any other error is treated below as one that may have changed the device.
                    knownPreflightRejection = code != "recovery_required" && error.TryGetProperty("execution_started", out JsonElement started) && started.ValueKind == JsonValueKind.False;
                    throw new HubFirmwareException(code);
                }
                JsonElement result = root.GetProperty("result").Clone();
                // A successful execute reply must still report phase verified with outcome
                // success, or it is handled as needing recovery.
                if (IsExecuting && !IsVerified(result)) throw new HubFirmwareException("recovery_required");
                if (command == "status") TrialMode = result.TryGetProperty("trial_mode", out JsonElement flag) && flag.ValueKind == JsonValueKind.True;
                if (command == "verify_device")
                {
                    if (!IsReadOnlyResolution(result)) throw new HubFirmwareException("recovery_required");
                    RecoveryRequired = false;
                }
                // Status and history replies overwrite RecoveryRequired from the journal, so they
                // can clear it as well as set it.
                if (command is "status" or "history") RecoveryRequired = HasRecoveryJournal(result);
                return result;
            }
            catch (Exception ex)
            {
                // During execute, every failure except a known preflight rejection or
                // helper_missing sets RecoveryRequired and surfaces as recovery_required. For
                // other commands, HubFirmwareException codes pass through unchanged and any other
                // exception becomes worker_unavailable.
                if (IsExecuting && !knownPreflightRejection && ex is not HubFirmwareException { Code: "helper_missing" })
                {
                    RecoveryRequired = true;
                    throw new HubFirmwareException("recovery_required");
                }
                throw ex as HubFirmwareException ?? new HubFirmwareException("worker_unavailable");
            }
            finally { IsExecuting = false; Interlocked.Exchange(ref _busy, 0); }
        }
        finally { maintenance?.Dispose(); }
    }

    /// <summary>
    /// Returns an empty string, never null, when root is not an object, the key is missing or the
    /// value is not a string, so callers can compare the result directly.
    /// </summary>
    public static string Text(JsonElement root, string key) => root.ValueKind == JsonValueKind.Object && root.TryGetProperty(key, out JsonElement v) && v.ValueKind == JsonValueKind.String ? v.GetString() ?? "" : "";
    public static bool HasRecoveryJournal(JsonElement result)
    {
        if (result.ValueKind != JsonValueKind.Object || !result.TryGetProperty("operations", out JsonElement operations) || operations.ValueKind != JsonValueKind.Array) return false;
        foreach (JsonElement operation in operations.EnumerateArray())
        {
            string phase = Text(operation, "phase");
            // An operation in any of these phases, or with outcome recovery_required, marks the
            // journal as needing recovery.
            if (phase is "writing" or "reconnecting" or "verifying" or "recovery_required" or "quarantined" ||
                Text(operation, "outcome") == "recovery_required") return true;
        }
        return false;
    }
    /// <summary>
    /// Chooses the operation id to re-check. With one recovery_required operation, it returns that
    /// operation's id. With exactly two, it returns the id of the single one whose action is
    /// recover and whose recovery_for_operation_id names an operation in the pair. In every other
    /// case, including an ambiguous or unmatched pair, it returns an empty string.
    /// </summary>
    public static string RecoveryRecheckOperationId(JsonElement result)
    {
        if (result.ValueKind != JsonValueKind.Object || !result.TryGetProperty("operations", out JsonElement operations) || operations.ValueKind != JsonValueKind.Array) return "";
        var unresolved = new List<JsonElement>();
        foreach (JsonElement operation in operations.EnumerateArray())
        {
            if (Text(operation, "phase") == "recovery_required") unresolved.Add(operation);
        }
        if (unresolved.Count == 1) return Text(unresolved[0], "operation_id");
        if (unresolved.Count != 2) return "";
        JsonElement? recovery = null;
        foreach (JsonElement candidate in unresolved)
        {
            if (Text(candidate, "action") != "recover") continue;
            string failedId = Text(candidate, "recovery_for_operation_id");
            if (string.IsNullOrWhiteSpace(failedId) || !unresolved.Exists(item => Text(item, "operation_id") == failedId)) continue;
            if (recovery.HasValue) return "";
            recovery = candidate;
        }
        return recovery is { } selected ? Text(selected, "operation_id") : "";
    }
    public static bool IsVerified(JsonElement result) =>
        result.ValueKind == JsonValueKind.Object && result.TryGetProperty("operation", out JsonElement operation) &&
        Text(operation, "phase") == "verified" && Text(operation, "outcome") == "success";
    /// <summary>
    /// Accepts only a read-only version confirmation that resolves a recovery_required operation,
    /// where both sides share the same non-blank operation id and full_transaction_verified is
    /// explicitly false.
    /// </summary>
    public static bool IsReadOnlyResolution(JsonElement result) =>
        result.ValueKind == JsonValueKind.Object && result.TryGetProperty("operation", out JsonElement operation) &&
        Text(operation, "phase") == "version_confirmed" && Text(operation, "outcome") == "version_only" &&
        result.TryGetProperty("resolution", out JsonElement resolution) &&
        Text(resolution, "method") == "explicit_readonly_version_confirmation" &&
        Text(resolution, "prior_phase") == "recovery_required" &&
        !string.IsNullOrWhiteSpace(Text(operation, "operation_id")) &&
        Text(operation, "operation_id") == Text(resolution, "operation_id") &&
        resolution.TryGetProperty("full_transaction_verified", out JsonElement full) &&
        full.ValueKind == JsonValueKind.False;

    /// <summary>
    /// Trial mode narrows installs to one hard-coded product id. In every mode, the physical device
    /// must be confirmed, the risk accepted and exactly one device counted.
    /// </summary>
    public static bool SelectionAllowsInstall(bool trialMode, string productId, bool physicalConfirmed, bool riskAccepted, int deviceCount, bool productSupported) =>
        !string.IsNullOrWhiteSpace(productId) && productSupported &&
        (!trialMode || productId == "pririlia-4k144-hub") &&
        physicalConfirmed && riskAccepted && deviceCount == 1;

    public static bool IsInstallableOffer(JsonElement offer, JsonElement release, string deviceId, string catalogState, bool trialMode = false)
    {
        // An offer needs a ready catalog, matching device and release ids, a listed action,
        // available set to true and an empty blockers array. Published releases always qualify,
        // superseded ones only for downgrades, and qa_candidate ones only in trial mode for the
        // hard-coded product.
        bool allowed = catalogState == "ready" && !string.IsNullOrWhiteSpace(deviceId) &&
            Text(offer, "device_id") == deviceId &&
            Text(offer, "action") is "upgrade" or "downgrade" or "brand" or "restore" or "recover" &&
            !string.IsNullOrWhiteSpace(Text(release, "release_id")) &&
            Text(offer, "release_id") == Text(release, "release_id") &&
            (Text(release, "lifecycle") == "published" ||
             (Text(offer, "action") == "downgrade" && Text(release, "lifecycle") == "superseded") ||
             (trialMode && Text(release, "lifecycle") == "qa_candidate" && Text(release, "product_id") == "pririlia-4k144-hub")) &&
            offer.TryGetProperty("available", out JsonElement available) && available.ValueKind == JsonValueKind.True &&
            offer.TryGetProperty("blockers", out JsonElement blockers) && blockers.ValueKind == JsonValueKind.Array && blockers.GetArrayLength() == 0;
        return allowed;
    }
}
