/*
 * Sends one JSON command at a time to a firmware worker through the injected runner and checks the
 * line-by-line JSON replies the runner streams back. It keeps shared state across calls: a busy
 * flag, whether an install is executing, and whether recovery is required. Status and history
 * calls refresh that recovery state, verify_device is refused until it is set, and execute also
 * needs the shared maintenance gate. The static helpers read a status result to decide the
 * detected hardware specification, rank releases, pick installable offers and build prepare
 * arguments.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Collections.Concurrent;
using System.IO.Pipes;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using SelvoNor.Services;

namespace SelvoNor.CoreLogic;

public sealed class HubFirmwareClient
{
    /// <summary>
    /// Matched as every pairing of these lists in IsSupportedHubUsbDeviceId, so any listed VID with
    /// any listed PID counts: 4 × 3 = 12 accepted combinations.
    /// </summary>
    private static readonly string[] SupportedHubVids = new[] { "343C", "1F29", "2222", "050D" };
    private static readonly string[] SupportedHubPids = new[] { "0000", "B361", "5361" };
    /// <summary>
    /// Per-chip allowlists used only by DetectedSpecification, which upper-cases the vid and pid
    /// before checking them here.
    /// </summary>
    private static readonly HashSet<string> Cs5366Vids = new(StringComparer.OrdinalIgnoreCase) { "1F29", "2222", "343C" };
    private static readonly HashSet<string> Cs5366Pids = new(StringComparer.OrdinalIgnoreCase) { "0000", "B361" };
    private static readonly HashSet<string> Cs5466Vids = new(StringComparer.OrdinalIgnoreCase) { "050D", "1F29", "2222", "343C" };
    private static readonly HashSet<string> Cs5466Pids = new(StringComparer.OrdinalIgnoreCase) { "0000", "5361", "B361" };

    private readonly IHubFirmwareRunner _runner;
    /// <summary>
    /// An int rather than a bool so Interlocked can use it as a 0/1 claim flag. Only one request
    /// runs at a time on each instance.
    /// </summary>
    private int _busy;
    /// <summary>
    /// Once set by Stop it is never cleared, so every later RequestAsync fails with "stopped". A
    /// request already running is not interrupted.
    /// </summary>
    private bool _stopped;

    public bool IsBusy => _busy != 0;
    /// <summary>
    /// True only while an execute request is inside the runner call. Its value is also passed to
    /// the runner.
    /// </summary>
    public bool IsExecuting { get; private set; }
    /// <summary>
    /// Set when an execute fails in a way that may have touched the device. Cleared only by a
    /// verify_device that proves a read-only resolution. Recomputed from the journal on every
    /// successful status or history call.
    /// </summary>
    public bool RecoveryRequired { get; private set; }
    public bool TrialMode { get; private set; }
    public bool MappingLabMode { get; private set; }
    public bool AutomaticMatching { get; private set; }
    public bool OemMode { get; private set; }
    /// <summary>
    /// Raised from inside the runner's line callback, on whatever thread the runner uses. Each
    /// element is a clone, so it outlives the parsed line.
    /// </summary>
    public event Action<JsonElement>? Progress;
    public HubFirmwareClient(IHubFirmwareRunner runner)
    {
        _runner = runner;
    }
    public void Stop()
    {
        _stopped = true;
    }
    /// <summary>
    /// Validates the command, claims the busy flag, runs the worker, and accepts exactly one
    /// "result" line, with any number of "progress" lines before it. Every failure surfaces as a
    /// HubFirmwareException whose code is either the worker's error code or a fixed code from this
    /// method.
    /// </summary>
    public async Task<JsonElement> RequestAsync(string command, object? args = null)
    {
        if (_stopped)
            throw new HubFirmwareException("stopped");
        if (command is not ("status" or "history" or "prepare" or "execute" or "verify_device" or "export_diagnostics"))
            throw new HubFirmwareException("invalid_request");
        // verify_device exists only to clear a pending recovery, so it is refused while none is
        // pending.
        if (command == "verify_device" && !RecoveryRequired)
            throw new HubFirmwareException("invalid_request");
        var requestId = Guid.NewGuid().ToString();
        // A null args value becomes an empty JSON object, so the worker always receives an object.
        var request = JsonSerializer.Serialize(new { schema_version = 1, request_id = requestId, command, args = args ?? new { } });
        // Size is checked before the busy flag is claimed, so an oversized request leaves all
        // state unchanged.
        if (Encoding.UTF8.GetByteCount(request) > 65536)
            throw new HubFirmwareException("invalid_request");
        // A concurrent second caller gets "busy" instead of waiting.
        if (Interlocked.CompareExchange(ref _busy, 1, 0) != 0)
            throw new HubFirmwareException("busy");
        // Only execute takes the shared maintenance gate. A null result means another holder has
        // it.
        var maintenance = command == "execute" ? ApplicationMaintenanceGate.Shared.TryAcquireFirmware() : null;
        try
        {
            if (command == "execute" && maintenance is null)
            {
                // This throw happens before the inner try, so the inner finally that resets the
                // flag never runs. Without this line the client would stay busy forever.
                Interlocked.Exchange(ref _busy, 0);
                throw new HubFirmwareException("maintenance_busy");
            }
            IsExecuting = command == "execute";
            JsonElement? final = null;
            var knownPreflightRejection = false;
            // Exceptions inside the callback are stored instead of thrown into the runner. Later
            // lines are then ignored, and the stored error is checked once the run ends.
            Exception? framingError = null;
            // Running total across all lines of one response, used for the 16 MiB overall cap.
            long totalBytes = 0;
            try
            {
                var status = await _runner.RunAsync(request, IsExecuting, line =>
                {
                    if (framingError is not null) return;
                    try
                    {
                        var lineBytes = Encoding.UTF8.GetByteCount(line);
                        totalBytes += lineBytes;
                        // Limits are 1 MiB per line and 16 MiB per response. Any line arriving
                        // after the result is also rejected, so the result must be the last line.
                        if (lineBytes > 1048576 || totalBytes > 16777216L || final.HasValue)
                            throw new HubFirmwareException("invalid_response");
                        // The document is disposed at the end of the callback, so every element
                        // kept beyond it is cloned.
                        using var document = JsonDocument.Parse(line);
                        var element = document.RootElement;
                        // A missing schema_version makes GetProperty throw. That error is caught
                        // below and ends as invalid_response, the same as a wrong version or a
                        // reply meant for another request.
                        if (element.GetProperty("schema_version").GetInt32() != 1
                            || Text(element, "request_id") != requestId)
                            throw new HubFirmwareException("invalid_response");
                        switch (Text(element, "type"))
                        {
                            case "result":
                                var ok = element.GetProperty("ok").GetBoolean();
                                // A success must carry an object result, and a failure must carry
                                // a non-blank error code.
                                if (ok && element.GetProperty("result").ValueKind != JsonValueKind.Object)
                                    throw new HubFirmwareException("invalid_response");
                                if (!ok && string.IsNullOrWhiteSpace(element.GetProperty("error").GetProperty("code").GetString()))
                                    throw new HubFirmwareException("invalid_response");
                                final = element.Clone();
                                break;
                            case "progress":
                                // The progress value may be absent or null. Otherwise it must be a
                                // finite number from 0 to 1: 0.5 passes, while 1.2, NaN or a
                                // string are rejected.
                                if (element.TryGetProperty("progress", out var progress)
                                    && progress.ValueKind != JsonValueKind.Null
                                    && (!progress.TryGetDouble(out var value) || !double.IsFinite(value) || value < 0 || value > 1))
                                    throw new HubFirmwareException("invalid_response");
                                // Invoked inside the try, so an exception thrown by a subscriber
                                // also becomes a framing error and fails the request.
                                Progress?.Invoke(element.Clone());
                                break;
                            default:
                                throw new HubFirmwareException("invalid_response");
                        }
                    }
                    catch (Exception error) { framingError = error; }
                });
                // A nonzero runner status, no result line, or any framing error all collapse into
                // the one invalid_response code.
                if (status != 0 || final is null || framingError is not null)
                    throw new HubFirmwareException("invalid_response");
                if (!final.Value.GetProperty("ok").GetBoolean())
                {
                    var error = final.Value.GetProperty("error");
                    var code = Text(error, "code");
                    // Marks failures the worker explicitly reports as happening before execution
                    // started (execution_started false), unless the code is recovery_required. The
                    // catch block uses this so that such an execute rejection passes its own code
                    // through without setting RecoveryRequired.
                    knownPreflightRejection = code != "recovery_required" && error.TryGetProperty("execution_started", out var started) && started.ValueKind == JsonValueKind.False;
                    throw new HubFirmwareException(code);
                }
                var result = final.Value.GetProperty("result").Clone();
                // An execute that reports ok but is not verified is still treated as failed. The
                // catch below then turns it into recovery_required.
                if (IsExecuting && !IsVerified(result)) throw new HubFirmwareException("recovery_required");
                if (command == "status")
                {
                    // These mode flags change only on status. AutomaticMatching is forced true
                    // whenever mapping lab mode is on.
                    TrialMode = result.TryGetProperty("trial_mode", out var trialProperty) && trialProperty.ValueKind == JsonValueKind.True;
                    MappingLabMode = result.TryGetProperty("mapping_lab_mode", out var mappingProperty) && mappingProperty.ValueKind == JsonValueKind.True;
                    AutomaticMatching = MappingLabMode || (result.TryGetProperty("automatic_matching", out var automaticProperty) && automaticProperty.ValueKind == JsonValueKind.True);
                    OemMode = result.TryGetProperty("oem_mode", out var oemProperty) && oemProperty.ValueKind == JsonValueKind.True;
                }
                if (command == "verify_device")
                {
                    // Only a result that passes IsReadOnlyResolution clears the pending recovery.
                    // Anything else keeps it and reports recovery_required.
                    if (!IsReadOnlyResolution(result)) throw new HubFirmwareException("recovery_required");
                    RecoveryRequired = false;
                }
                // Overwrites rather than only sets, so a journal with no unfinished operation
                // clears a pending recovery.
                if (command is "status" or "history") RecoveryRequired = HasRecoveryJournal(result);
                return result;
            }
            catch (Exception error)
            {
                // For execute, every failure except a known preflight rejection or
                // "helper_missing" is treated as possibly leaving the device mid-write. It sets
                // RecoveryRequired and reports recovery_required.
                if (IsExecuting && !knownPreflightRejection && (error as HubFirmwareException)?.Code != "helper_missing")
                {
                    RecoveryRequired = true;
                    throw new HubFirmwareException("recovery_required");
                }
                if (error is HubFirmwareException) throw;
                // Unexpected exceptions, for example from the runner itself, are normalized so
                // callers only ever see HubFirmwareException.
                throw new HubFirmwareException("worker_unavailable");
            }
            finally
            {
                // Runs on success and failure alike, and before the outer finally releases the
                // maintenance gate.
                IsExecuting = false;
                Interlocked.Exchange(ref _busy, 0);
            }
        }
        finally
        {
            maintenance?.Dispose();
        }
    }

    /// <summary>
    /// Returns "" for a non-object, a missing key or a non-string value, so callers cannot tell
    /// absent from empty. Every comparison in this class relies on that.
    /// </summary>
    public static string Text(JsonElement root, string key)
    {
        return root.ValueKind == JsonValueKind.Object && root.TryGetProperty(key, out var value) && value.ValueKind == JsonValueKind.String ? value.GetString() ?? "" : "";
    }
    /// <summary>
    /// True when any journal entry sits in an unfinished or failed phase, or has outcome
    /// recovery_required. A missing or non-array operations list yields false.
    /// </summary>
    public static bool HasRecoveryJournal(JsonElement result)
    {
        if (result.ValueKind != JsonValueKind.Object || !result.TryGetProperty("operations", out var operations) || operations.ValueKind != JsonValueKind.Array)
            return false;
        foreach (var entry in operations.EnumerateArray())
        {
            var phase = Text(entry, "phase");
            if (phase is "writing" or "reconnecting" or "verifying" or "recovery_required" or "quarantined" || Text(entry, "outcome") == "recovery_required") return true;
        }
        return false;
    }

    /// <summary>
    /// Picks the operation a recovery recheck should target. One recovery_required entry gives its
    /// own id. Exactly two entries give the id of the single "recover" entry whose
    /// recovery_for_operation_id names an entry in that pair. Example: A{operation_id:"a"} and
    /// B{action:"recover", recovery_for_operation_id:"a", operation_id:"b"} give "b". Zero entries,
    /// three or more, or an ambiguous pair give "".
    /// </summary>
    public static string RecoveryRecheckOperationId(JsonElement result)
    {
        if (result.ValueKind != JsonValueKind.Object || !result.TryGetProperty("operations", out var operations) || operations.ValueKind != JsonValueKind.Array)
            return "";
        var recovery = new List<JsonElement>();
        foreach (var entry in operations.EnumerateArray())
            if (Text(entry, "phase") == "recovery_required") recovery.Add(entry);
        if (recovery.Count == 1) return Text(recovery[0], "operation_id");
        if (recovery.Count != 2) return "";
        JsonElement? recheck = null;
        foreach (var entry in recovery)
        {
            if (Text(entry, "action") != "recover") continue;
            var failedId = Text(entry, "recovery_for_operation_id");
            if (string.IsNullOrWhiteSpace(failedId) || !recovery.Exists(candidate => Text(candidate, "operation_id") == failedId)) continue;
            // A second qualifying entry makes the choice ambiguous, so nothing is returned.
            if (recheck.HasValue) return "";
            recheck = entry;
        }
        // When no entry qualified, recheck is null, its ValueKind comparison is false, and the
        // result is "".
        return recheck?.ValueKind == JsonValueKind.Object ? Text(recheck.Value, "operation_id") : "";
    }

    /// <summary>
    /// An execute counts as successful only when the result's operation reached phase "verified"
    /// with outcome "success".
    /// </summary>
    public static bool IsVerified(JsonElement result)
    {
        return result.ValueKind == JsonValueKind.Object
            && result.TryGetProperty("operation", out var operation)
            && Text(operation, "phase") == "verified"
            && Text(operation, "outcome") == "success";
    }
    /// <summary>
    /// Accepts only an explicit read-only version confirmation of an operation that had been in
    /// recovery_required. The operation and resolution ids must be the same non-blank value, and
    /// full_transaction_verified must be literally false.
    /// </summary>
    public static bool IsReadOnlyResolution(JsonElement result)
    {
        return result.ValueKind == JsonValueKind.Object
            && result.TryGetProperty("operation", out var operation)
            && Text(operation, "phase") == "version_confirmed"
            && Text(operation, "outcome") == "version_only"
            && result.TryGetProperty("resolution", out var resolution)
            && Text(resolution, "method") == "explicit_readonly_version_confirmation"
            && Text(resolution, "prior_phase") == "recovery_required"
            && !string.IsNullOrWhiteSpace(Text(operation, "operation_id"))
            && Text(operation, "operation_id") == Text(resolution, "operation_id")
            && resolution.TryGetProperty("full_transaction_verified", out var full)
            && full.ValueKind == JsonValueKind.False;
    }
    /// <summary>
    /// Case-insensitive substring search for "VID_xxxx&amp;PID_yyyy" anywhere in the device id. For
    /// example, "USB\VID_1f29&amp;PID_b361\..." matches.
    /// </summary>
    public static bool IsSupportedHubUsbDeviceId(string deviceId)
    {
        if (string.IsNullOrWhiteSpace(deviceId)) return false;
        foreach (var vid in SupportedHubVids)
            foreach (var pid in SupportedHubPids)
                if (deviceId.Contains("VID_" + vid + "&PID_" + pid, StringComparison.OrdinalIgnoreCase))
                    return true;
        return false;
    }

    /// <summary>
    /// Reads exactly six hex digits as a 24-bit value and splits it into fields of bits 23–18,
    /// 17–15, 14–8 and 7–0. For example, "123456" = 0x123456 gives [4, 4, 52, 86]. Any other
    /// length, or a non-hex character, gives null.
    /// </summary>
    public static int[]? DecodeVersionTuple(string versionRaw)
    {
        if (string.IsNullOrWhiteSpace(versionRaw)) return null;
        var cleaned = versionRaw.Trim().ToUpperInvariant();
        if (cleaned.Length != 6 || !int.TryParse(cleaned, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var raw))
            return null;
        return new[] { raw >> 18, (raw & 0x0003FFFF) >> 15, (raw & 0x00007FFF) >> 8, raw & 0x000000FF };
    }

    /// <summary>
    /// Uses the release's own sort_key when it contains at least one integer. Otherwise it builds
    /// [lifecycle rank, field1, field2, field3, branch rank, field0] from the decoded version. For
    /// example, a published, standard release with version_raw "123456" gives [2, 4, 52, 86, 2, 4].
    /// An undecodable version zeroes the four version slots.
    /// </summary>
    public static int[] ReleaseSortKey(JsonElement release)
    {
        if (release.ValueKind == JsonValueKind.Object && release.TryGetProperty("sort_key", out var precomputed)
            && precomputed.ValueKind == JsonValueKind.Array && precomputed.GetArrayLength() > 0)
        {
            var keys = new List<int>(precomputed.GetArrayLength());
            foreach (var value in precomputed.EnumerateArray())
                if (value.ValueKind == JsonValueKind.Number && value.TryGetInt32(out var number))
                    keys.Add(number);
            if (keys.Count > 0) return keys.ToArray();
        }
        var lifecycle = Text(release, "lifecycle");
        // published and qa_candidate rank 2, superseded ranks 1, and anything else ranks 0.
        var lifecycleRank = lifecycle is "published" or "qa_candidate" ? 2 : lifecycle == "superseded" ? 1 : 0;
        var branch = Text(release, "branch");
        // An empty or "standard" branch outranks any named branch, 2 against 1.
        var branchRank = string.IsNullOrEmpty(branch) || string.Equals(branch, "standard", StringComparison.OrdinalIgnoreCase) ? 2 : 1;
        var values = DecodeVersionTuple(Text(release, "version_raw"));
        return values is null ? new[] { lifecycleRank, 0, 0, 0, branchRank, 0 } : new[] { lifecycleRank, values[1], values[2], values[3], branchRank, values[0] };
    }

    /// <summary>
    /// Sorts higher keys first. A missing position counts as 0, and the first differing slot
    /// decides: [2,…] before [1,…]. Full ties fall back to the "version" text, compared descending
    /// and case-insensitively.
    /// </summary>
    public static int CompareReleaseSortKeyDescending(JsonElement left, JsonElement right)
    {
        var leftKey = ReleaseSortKey(left);
        var rightKey = ReleaseSortKey(right);
        var count = Math.Max(leftKey.Length, rightKey.Length);
        for (var index = 0; index < count; index++)
        {
            var leftValue = index < leftKey.Length ? leftKey[index] : 0;
            var rightValue = index < rightKey.Length ? rightKey[index] : 0;
            if (leftValue != rightValue) return rightValue.CompareTo(leftValue);
        }
        return string.Compare(Text(right, "version"), Text(left, "version"), StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Returns a specification code only for exactly one healthy device that has supported
    /// transport, valid protocol evidence, a decodable version and an 8-character protocol tail.
    /// Otherwise it returns "". With automatic matching on, a status-supplied spec code for any
    /// product other than the two built-in ids is trusted as is. Those two ids, or no automatic
    /// matching, go through the chip-tail checks below.
    /// </summary>
    public static string DetectedSpecification(JsonElement status)
    {
        if (status.ValueKind != JsonValueKind.Object
            || !status.TryGetProperty("devices", out var devices)
            || devices.ValueKind != JsonValueKind.Array
            || devices.GetArrayLength() != 1)
            return "";
        var device = devices[0];
        if (!string.IsNullOrEmpty(Text(device, "error_code"))
            || !device.TryGetProperty("transport_supported", out var transport)
            || transport.ValueKind != JsonValueKind.True
            || !device.TryGetProperty("protocol_evidence_valid", out var protocol)
            || protocol.ValueKind != JsonValueKind.True)
            return "";
        var version = Text(device, "version_raw").ToUpperInvariant();
        if (DecodeVersionTuple(version) is null) return "";
        var tail = Text(device, "protocol_tail_hex").ToUpperInvariant();
        if (tail.Length != 8) return "";
        var vid = Text(device, "vid").ToUpperInvariant();
        var pid = Text(device, "pid").ToUpperInvariant();
        // Safe because DecodeVersionTuple has already confirmed exactly six characters.
        var major = version[..2];
        var rawSpec = Text(status, "detected_spec_code");
        var automatic = status.TryGetProperty("automatic_matching", out var automaticProperty) && automaticProperty.ValueKind == JsonValueKind.True;
        var productId = Text(status, "detected_product_id");
        if (automatic && !string.IsNullOrEmpty(productId) && !string.IsNullOrEmpty(rawSpec)
            && !string.Equals(productId, "cs5466-4k144", StringComparison.Ordinal)
            && !string.Equals(productId, "cs5366-4k60", StringComparison.Ordinal))
            return rawSpec;
        // For a tail starting "3D82" and ending "00", a declared product id must be
        // "cs5466-4k144". The exact tail "3D820000" needs version "FF000F", and other such tails
        // need major "40". The vid and pid must be in the Cs5466 lists. The status spec code wins
        // over "4K144" when present.
        if (MatchesChipTail(tail, "3D82"))
        {
            if (!string.IsNullOrEmpty(productId) && productId != "cs5466-4k144") return "";
            var version80 = tail == "3D820000" ? version == "FF000F" : major == "40";
            return Cs5466Vids.Contains(vid) && Cs5466Pids.Contains(pid) && version80 ? string.IsNullOrEmpty(rawSpec) ? "4K144" : rawSpec : "";
        }
        // Mirrors the branch above for a "3D80" tail against the "cs5366-4k60" id and the Cs5366
        // lists. The exact tail "3D800000" needs version "FF000F", other tails need major "00" or
        // "04", and the default is "4K60".
        if (MatchesChipTail(tail, "3D80"))
        {
            if (!string.IsNullOrEmpty(productId) && productId != "cs5366-4k60") return "";
            var version80 = tail == "3D800000" ? version == "FF000F" : major is "00" or "04";
            return Cs5366Vids.Contains(vid) && Cs5366Pids.Contains(pid) && version80 ? string.IsNullOrEmpty(rawSpec) ? "4K60" : rawSpec : "";
        }
        return "";
    }

    /// <summary>
    /// The tail must be 8 characters, start with the given prefix and end in "00". For example,
    /// "3D821200" matches "3D82".
    /// </summary>
    private static bool MatchesChipTail(string tail, string prefix)
    {
        return tail.Length == 8 && tail.StartsWith(prefix, StringComparison.Ordinal) && tail.EndsWith("00", StringComparison.Ordinal);
    }

    /// <summary>
    /// The product id is reported only when a specification was detected, so it cannot name
    /// hardware that failed those checks.
    /// </summary>
    public static string DetectedProductId(JsonElement status)
    {
        return string.IsNullOrEmpty(DetectedSpecification(status)) ? "" : Text(status, "detected_product_id");
    }

    public static bool BootloaderRecoveryMode(JsonElement status)
    {
        return status.ValueKind == JsonValueKind.Object && status.TryGetProperty("bootloader_recovery_mode", out var value) && value.ValueKind == JsonValueKind.True;
    }

    /// <summary>
    /// Prefers the status-supplied display name, then fixed labels for the two built-in codes, and
    /// finally the raw code.
    /// </summary>
    public static string DetectedSpecificationDisplay(JsonElement status)
    {
        var code = DetectedSpecification(status);
        if (string.IsNullOrEmpty(code)) return "";
        var productName = Text(status, "detected_spec_display");
        if (!string.IsNullOrEmpty(productName)) return productName;
        return code switch { "4K144" => "4K · 144Hz", "4K60" => "4K · 60Hz", _ => code };
    }

    /// <summary>
    /// Prefers the status-supplied key. Otherwise it joins device fields with ":". Indexing
    /// devices[0] is safe because a non-empty specification implies exactly one device.
    /// </summary>
    public static string HardwareIdentityKey(JsonElement status)
    {
        if (string.IsNullOrEmpty(DetectedSpecification(status))) return "";
        var key = Text(status, "hardware_identity_key");
        if (!string.IsNullOrEmpty(key)) return key;
        var device = status.GetProperty("devices")[0];
        return string.Join(":", Text(device, "device_id"), Text(device, "version_raw"), Text(device, "protocol_tail_hex"), Text(device, "vid"), Text(device, "pid"), DetectedProductId(status));
    }

    /// <summary>
    /// An explicit is_current true wins. Next, raw versions are compared case-insensitively when
    /// both exist. As a last resort, the release label must exactly equal the device's
    /// firmware_version, and an empty label never matches.
    /// </summary>
    public static bool ReleaseIsCurrent(JsonElement release, JsonElement device)
    {
        if (release.ValueKind == JsonValueKind.Object
            && release.TryGetProperty("is_current", out var value)
            && value.ValueKind == JsonValueKind.True)
            return true;
        var releaseVersion = Text(release, "version_raw");
        var deviceVersion = Text(device, "version_raw");
        if (!string.IsNullOrEmpty(releaseVersion) && !string.IsNullOrEmpty(deviceVersion))
            return string.Equals(releaseVersion, deviceVersion, StringComparison.OrdinalIgnoreCase);
        var releaseLabel = Text(release, "version");
        return !string.IsNullOrEmpty(releaseLabel) && releaseLabel == Text(device, "firmware_version");
    }

    /// <summary>
    /// Requires a ready catalog, matching non-blank device and release ids, an allowed action,
    /// available true and an empty blockers array. Published releases always qualify, superseded
    /// ones only for a downgrade, and qa_candidate ones only in mapping lab mode.
    /// </summary>
    public static bool IsInstallableAutomaticOffer(JsonElement offer, JsonElement release, string? deviceId, string catalogState, bool mappingLabMode = false)
    {
        var ready = catalogState == "ready"
            && !string.IsNullOrWhiteSpace(deviceId)
            && Text(offer, "device_id") == deviceId
            && Text(offer, "action") is "upgrade" or "downgrade" or "brand" or "restore" or "recover";
        if (!ready || string.IsNullOrWhiteSpace(Text(release, "release_id")) || Text(offer, "release_id") != Text(release, "release_id"))
            return false;
        var publishedReady = Text(release, "lifecycle") == "published";
        var supersededRollback = Text(offer, "action") == "downgrade" && Text(release, "lifecycle") == "superseded";
        var mappingCandidate = mappingLabMode && Text(release, "lifecycle") == "qa_candidate";
        return (publishedReady || supersededRollback || mappingCandidate)
            && offer.TryGetProperty("available", out var available)
            && available.ValueKind == JsonValueKind.True
            && offer.TryGetProperty("blockers", out var blockers)
            && blockers.ValueKind == JsonValueKind.Array
            && blockers.GetArrayLength() == 0;
    }

    /// <summary>
    /// A missing catalog counts as state "unavailable", so no offer qualifies. Returns null when
    /// zero offers match and also when two or more match, so callers only act on an unambiguous
    /// offer.
    /// </summary>
    public static JsonElement? FindUniqueAutomaticOffer(JsonElement status, string? deviceId, JsonElement release, bool mappingLabMode = false)
    {
        var catalogState = status.TryGetProperty("catalog", out var catalog) ? Text(catalog, "state") : "unavailable";
        if (!status.TryGetProperty("offers", out var offers) || offers.ValueKind != JsonValueKind.Array) return null;
        JsonElement? match = null;
        foreach (var offer in offers.EnumerateArray())
        {
            if (Text(offer, "device_id") != deviceId || Text(offer, "release_id") != Text(release, "release_id")
                || !IsInstallableAutomaticOffer(offer, release, deviceId, catalogState, mappingLabMode))
                continue;
            if (match.HasValue) return null;
            match = offer.Clone();
        }
        return match;
    }

    /// <summary>
    /// Collects releases for the detected product that are either already on the device or have
    /// exactly one installable offer, then sorts them best first. Without a detected product the
    /// list is empty.
    /// </summary>
    public static List<JsonElement> AutomaticReleases(JsonElement status, bool mappingLabMode = false)
    {
        var releases = new List<JsonElement>();
        var productId = DetectedProductId(status);
        if (string.IsNullOrEmpty(productId)) return releases;
        // Safe because a non-empty product id implies exactly one validated device.
        var device = status.GetProperty("devices")[0];
        var deviceId = Text(device, "device_id");
        if (!status.TryGetProperty("releases", out var catalogReleases) || catalogReleases.ValueKind != JsonValueKind.Array)
            return releases;
        foreach (var release in catalogReleases.EnumerateArray())
        {
            if (Text(release, "product_id") != productId) continue;
            if (!ReleaseIsCurrent(release, device) && FindUniqueAutomaticOffer(status, deviceId, release, mappingLabMode) is null)
                continue;
            releases.Add(release.Clone());
        }
        releases.Sort(CompareReleaseSortKeyDescending);
        return releases;
    }

    /// <summary>
    /// The risk-acceptance key differs by mode, "trial_risk_accepted" or "risk_accepted".
    /// expected_identity_key is added only for a non-blank identity key.
    /// </summary>
    public static Dictionary<string, object?> BuildAutomaticPrepareRequest(string deviceId, string releaseId, string productId, string action, bool trialMode, string? hardwareIdentityKey)
    {
        var request = new Dictionary<string, object?>
        {
            ["device_id"] = deviceId,
            ["release_id"] = releaseId,
            ["product_id"] = productId,
            ["action"] = action
        };
        request[trialMode ? "trial_risk_accepted" : "risk_accepted"] = true;
        if (!string.IsNullOrWhiteSpace(hardwareIdentityKey))
            request["expected_identity_key"] = hardwareIdentityKey;
        return request;
    }

    /// <summary>
    /// All fields are compared exactly, case-sensitively, and a plan without a non-blank
    /// operation_id never matches.
    /// </summary>
    public static bool PlanMatchesConfirmation(JsonElement plan, string expectedProductId, string expectedSourceVersion, string expectedTargetVersion, string expectedAction)
    {
        return plan.ValueKind == JsonValueKind.Object
            && !string.IsNullOrWhiteSpace(Text(plan, "operation_id"))
            && Text(plan, "product_id") == expectedProductId
            && Text(plan, "source_version") == expectedSourceVersion
            && Text(plan, "target_version") == expectedTargetVersion
            && Text(plan, "action") == expectedAction;
    }

    /// <summary>
    /// Trial mode restricts installs to one hard-coded product id. In every mode it requires
    /// exactly one device, physical confirmation and accepted risk.
    /// </summary>
    public static bool SelectionAllowsInstall(bool trialMode, string productId, bool physicalConfirmed, bool riskAccepted, int deviceCount, bool productSupported)
    {
        return !string.IsNullOrWhiteSpace(productId) && productSupported
            && (!trialMode || productId == "pririlia-4k144-hub")
            && physicalConfirmed && riskAccepted && deviceCount == 1;
    }

    /// <summary>
    /// Same checks as IsInstallableAutomaticOffer, except that a qa_candidate release qualifies
    /// only in trial mode and only for the single product id allowed by SelectionAllowsInstall.
    /// </summary>
    public static bool IsInstallableOffer(JsonElement offer, JsonElement release, string? deviceId, string catalogState, bool trialMode = false)
    {
        var ready = catalogState == "ready"
            && !string.IsNullOrWhiteSpace(deviceId)
            && Text(offer, "device_id") == deviceId
            && Text(offer, "action") is "upgrade" or "downgrade" or "brand" or "restore" or "recover";
        if (!ready || string.IsNullOrWhiteSpace(Text(release, "release_id")) || Text(offer, "release_id") != Text(release, "release_id"))
            return false;
        var publishedReady = Text(release, "lifecycle") == "published";
        var supersededRollback = Text(offer, "action") == "downgrade" && Text(release, "lifecycle") == "superseded";
        var trialCandidate = trialMode && Text(release, "lifecycle") == "qa_candidate" && Text(release, "product_id") == "pririlia-4k144-hub";
        return (publishedReady || supersededRollback || trialCandidate)
            && offer.TryGetProperty("available", out var available)
            && available.ValueKind == JsonValueKind.True
            && offer.TryGetProperty("blockers", out var blockers)
            && blockers.ValueKind == JsonValueKind.Array
            && blockers.GetArrayLength() == 0;
    }
}
