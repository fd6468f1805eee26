/*
 * Persists two per-user records under an "auth" folder: a final purchase flight and an earlier
 * purchase creation attempt. Each record is serialized to JSON and DPAPI-encrypted with a fixed
 * entropy. It is then written to a ".tmp" sibling and moved over the target. Saving a flight
 * removes any creation attempt. ReadForCheckout prefers the flight and consults the attempt only
 * when the flight comes back Absent. Reads yield Absent, Present, CreationPending or Unreadable,
 * and delete records past their recovery window. Exceptions matched by IsStorageException (plus
 * JsonException on reads) become false or Unreadable instead of propagating.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using SelvoNor.CoreLogic;

namespace SelvoNor.Entitlement;

/// <summary>DPAPI(CurrentUser) 持久化，绑定 %LOCALAPPDATA% 路径。</summary>
public sealed class DpapiPurchaseFlightStore : IPurchaseFlightStore
{
    /// <summary>
    /// Protect and Unprotect must get identical entropy, so changing these bytes makes every
    /// existing file fail to decrypt and read back as Unreadable.
    /// </summary>
    private static readonly byte[] Entropy =
        Encoding.UTF8.GetBytes("pririlia-capture-v2-purchase-flight-current-user");

    /// <summary>
    /// A null policy keeps property names as declared, so a change here would rename the keys on
    /// disk and earlier files would stop mapping back.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        PropertyNamingPolicy = null,
    };

    private readonly string _filePath;
    private readonly string _attemptFilePath;

    /// <summary>
    /// The directory argument wins when non-blank; otherwise the per-user
    /// LocalApplicationData\SelvoNor folder is used.
    /// </summary>
    public DpapiPurchaseFlightStore(string? directory = null)
    {
        var dir = directory;
        if (string.IsNullOrWhiteSpace(dir))
        {
            dir = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "SelvoNor");
        }
        if (string.IsNullOrWhiteSpace(dir))
        {
            dir = AppContext.BaseDirectory;
        }
        // Both records share the auth subfolder, and each has a matching ".tmp" path used during
        // atomic writes and cleared alongside it on delete.
        _filePath = Path.Combine(dir, "auth", "purchase_flight.bin");
        _attemptFilePath = Path.Combine(dir, "auth", "purchase_creation_attempt.bin");
    }

    public bool Save(PurchaseFlight flight)
    {
        ArgumentNullException.ThrowIfNull(flight);
        // Uses the same structural checks as ReadFlight plus the recovery window, so nothing is
        // stored that a later read would reject or immediately delete.
        if (!IsSafeToPersist(flight))
        {
            return false;
        }
        try
        {
            var json = JsonSerializer.SerializeToUtf8Bytes(flight, JsonOptions);
            // These 4096 and 8192 byte caps equal the ones ReadFlight enforces, so any flight
            // accepted here can be read back.
            if (json.Length > 4096)
            {
                return false;
            }
            var protectedBytes = ProtectedData.Protect(json, Entropy, DataProtectionScope.CurrentUser);
            if (protectedBytes.Length > 8192)
            {
                return false;
            }
            // 飞行存在后 creation attempt 已完成使命：先写 flight 再删 attempt。
            Directory.CreateDirectory(Path.GetDirectoryName(_filePath)!);
            // Writing the temp file and then moving it with overwrite means a reader sees either
            // the previous complete file or the new one, never a partial write.
            var tempPath = _filePath + ".tmp";
            File.WriteAllBytes(tempPath, protectedBytes);
            File.Move(tempPath, _filePath, overwrite: true);
            // Attempt-deletion failures are swallowed; the leftover attempt is harmless because
            // ReadForCheckout only reaches it when the flight comes back Absent.
            TryDelete(_attemptFilePath);
            TryDelete(_attemptFilePath + ".tmp");
            return true;
        }
        catch (Exception ex) when (IsStorageException(ex))
        {
            // DPAPI/磁盘/权限问题不能向发起应用泄漏（设计 §4.6.2）。
            TryDeleteTemp();
            return false;
        }
    }

    /// <summary>创建阶段持久化：写一份 creation-attempt 记录（DPAPI 加密，原子替换）。</summary>
    public bool SaveCreationAttempt(PurchaseCreationAttempt attempt)
    {
        ArgumentNullException.ThrowIfNull(attempt);
        // 防御：非法字段不入盘。
        if (!attempt.IsStructurallyValid(DateTimeOffset.UtcNow))
        {
            return false;
        }
        try
        {
            var json = JsonSerializer.SerializeToUtf8Bytes(attempt, JsonOptions);
            // Caps of 64 KiB plaintext and 128 KiB ciphertext mirror ReadAttempt's limits; unlike
            // Save, the flight file is not touched.
            if (json.Length == 0 || json.Length > 65536)
            {
                return false;
            }
            var protectedBytes = ProtectedData.Protect(json, Entropy, DataProtectionScope.CurrentUser);
            if (protectedBytes.Length == 0 || protectedBytes.Length > 131072)
            {
                return false;
            }
            Directory.CreateDirectory(Path.GetDirectoryName(_attemptFilePath)!);
            var tempPath = _attemptFilePath + ".tmp";
            File.WriteAllBytes(tempPath, protectedBytes);
            File.Move(tempPath, _attemptFilePath, overwrite: true);
            return true;
        }
        catch (Exception ex) when (IsStorageException(ex))
        {
            TryDelete(_attemptFilePath + ".tmp");
            return false;
        }
    }

    /// <summary>结账启动前的解析顺序：先看最终 flight，没有时再回退
    /// creation-attempt。</summary>
    public PurchaseFlightRead ReadForCheckout()
    {
        var fileFlight = ReadFlight();
        // An Unreadable flight also returns here, so a corrupt flight file hides any creation
        // attempt instead of falling back to it.
        if (fileFlight is not PurchaseFlightRead.Absent) return fileFlight;
        return ReadAttempt();
    }

    /// <summary>
    /// CreationPending, Absent and Unreadable all collapse to null; only a readable, unexpired
    /// final flight is returned.
    /// </summary>
    public PurchaseFlight? Load() => ReadForCheckout() is PurchaseFlightRead.Present p ? p.Flight : null;

    /// <summary>只读取 creation-attempt；不存在、过期或不可读时返回 null。</summary>
    public PurchaseCreationAttempt? LoadCreationAttempt() =>
        ReadAttempt() is PurchaseFlightRead.CreationPending p ? p.Attempt : null;

    public bool Clear(string intentId)
    {
        if (!PurchaseCompletionActivation.IsValidIntentId(intentId))
        {
            return false;
        }
        // Reading first also drops an expired flight, which then counts as Absent below.
        var fileFlight = ReadFlight();
        // 损坏态（解密/JSON 失败但存在内容）无法按 intent_id 绑定删除。
        if (fileFlight is PurchaseFlightRead.Unreadable)
        {
            return false;
        }
        if (fileFlight is not PurchaseFlightRead.Present present)
        {
            // 没有最终 flight：按“没东西可清”幂等归一化。
            return true;
        }
        // A mismatched intent leaves the stored flight intact and reports false.
        if (!PurchaseFlight.ConstantTimeEquals(present.Flight.IntentId, intentId))
        {
            return false;
        }
        // Deletes only the flight and its temp file; the creation attempt survives an intent-bound
        // clear.
        return DeletePair(_filePath);
    }

    /// <summary>
    /// File.Delete does not fail on a missing file, so absent files are fine; the first storage
    /// failure skips the remaining deletes and returns false.
    /// </summary>
    public bool Clear()
    {
        try
        {
            File.Delete(_filePath);
            File.Delete(_filePath + ".tmp");
            File.Delete(_attemptFilePath);
            File.Delete(_attemptFilePath + ".tmp");
            return true;
        }
        catch (Exception ex) when (IsStorageException(ex))
        {
            return false;
        }
    }

    private PurchaseFlightRead ReadFlight()
    {
        // Absence is reported distinctly from Unreadable so ReadForCheckout can fall back to the
        // creation attempt.
        if (!File.Exists(_filePath))
        {
            return new PurchaseFlightRead.Absent();
        }
        try
        {
            var encrypted = File.ReadAllBytes(_filePath);
            // 文件大小上限（防滥用/损坏）；实际 ≤4KB + DPAPI 开销。
            if (encrypted.Length == 0 || encrypted.Length > 8192)
            {
                return new PurchaseFlightRead.Unreadable();
            }
            var json = ProtectedData.Unprotect(encrypted, Entropy, DataProtectionScope.CurrentUser);
            if (json.Length == 0 || json.Length > 4096)
            {
                return new PurchaseFlightRead.Unreadable();
            }
            // A file that decrypts but holds JSON null, or fails a structural rule, is treated as
            // corrupt rather than absent.
            var flight = JsonSerializer.Deserialize<PurchaseFlight>(json, JsonOptions);
            if (flight is null || !IsStructurallySafe(flight))
            {
                return new PurchaseFlightRead.Unreadable();
            }
            // 超出状态恢复窗口即视为过期并清盘。
            if (!flight.IsWithinStatusRecoveryWindow(null))
            {
                // If deleting the expired file fails, the caller sees Unreadable, which keeps
                // ReadForCheckout from falling back to an attempt.
                return DeletePair(_filePath)
                    ? new PurchaseFlightRead.Absent()
                    : new PurchaseFlightRead.Unreadable();
            }
            return new PurchaseFlightRead.Present(flight);
        }
        catch (Exception ex) when (IsStorageException(ex) || ex is JsonException)
        {
            return new PurchaseFlightRead.Unreadable();
        }
    }

    private PurchaseFlightRead ReadAttempt()
    {
        if (!File.Exists(_attemptFilePath))
        {
            return new PurchaseFlightRead.Absent();
        }
        try
        {
            var encrypted = File.ReadAllBytes(_attemptFilePath);
            // Size limits are checked before decrypting so an oversized or empty file never
            // reaches DPAPI.
            if (encrypted.Length == 0 || encrypted.Length > 131072)
            {
                return new PurchaseFlightRead.Unreadable();
            }
            var json = ProtectedData.Unprotect(encrypted, Entropy, DataProtectionScope.CurrentUser);
            if (json.Length == 0 || json.Length > 65536)
            {
                return new PurchaseFlightRead.Unreadable();
            }
            var attempt = JsonSerializer.Deserialize<PurchaseCreationAttempt>(json, JsonOptions);
            if (attempt is null)
            {
                return new PurchaseFlightRead.Unreadable();
            }
            // recovery_deadline 是恢复窗口结束点，过期即清盘。
            if (DateTimeOffset.UtcNow >= attempt.RecoveryDeadline)
            {
                return DeletePair(_attemptFilePath)
                    ? new PurchaseFlightRead.Absent()
                    : new PurchaseFlightRead.Unreadable();
            }
            return attempt.IsStructurallyValid(DateTimeOffset.UtcNow)
                ? new PurchaseFlightRead.CreationPending(attempt)
                : new PurchaseFlightRead.Unreadable();
        }
        catch (Exception ex) when (IsStorageException(ex) || ex is JsonException)
        {
            return new PurchaseFlightRead.Unreadable();
        }
    }

    /// <summary>
    /// Covers only the flight's temp file and swallows every exception, not just storage ones.
    /// </summary>
    private void TryDeleteTemp()
    {
        try
        {
            var tempPath = _filePath + ".tmp";
            if (File.Exists(tempPath))
            {
                File.Delete(tempPath);
            }
        }
        catch
        {
            // 磁盘清理 best-effort——旧 .tmp 残留由下次 Save 覆盖。
        }
    }

    /// <summary>
    /// The main file is deleted before its temp; a failure on the first skips the second and
    /// returns false.
    /// </summary>
    private static bool DeletePair(string path)
    {
        try
        {
            File.Delete(path);
            File.Delete(path + ".tmp");
            return true;
        }
        catch (Exception ex) when (IsStorageException(ex))
        {
            return false;
        }
    }

    /// <summary>
    /// Unlike DeletePair, every exception is swallowed and no result is reported.
    /// </summary>
    private static void TryDelete(string path)
    {
        try
        {
            if (File.Exists(path)) File.Delete(path);
        }
        catch
        {
            // best-effort；磁盘清理失败不阻断业务
        }
    }

    private static bool IsSafeToPersist(PurchaseFlight flight) =>
        IsStructurallySafe(flight) && flight.IsWithinStatusRecoveryWindow(null);

    /// <summary>
    /// Every field is checked: environment must be exactly "production" or "sandbox", the endpoint
    /// must parse as an absolute URI, and TransactionId is optional but validated when present.
    /// </summary>
    private static bool IsStructurallySafe(PurchaseFlight flight)
    {
        // account_id 是账号绑定入口，必须形状合法且归一。
        if (!CanonicalAccountId.IsValid(flight.AccountId)
            || !PurchaseCompletionActivation.IsValidIntentId(flight.IntentId)
            || !PurchaseCompletionActivation.IsValidReturnNonce(flight.ReturnNonce)
            || !PurchaseFlight.IsValidPlanId(flight.PlanId)
            || flight.Environment is not ("production" or "sandbox")
            || !Uri.TryCreate(flight.EndpointAuthority, UriKind.Absolute, out var endpoint)
            || !PurchaseFlight.IsValidEndpoint(endpoint)
            || (flight.TransactionId is not null && !PurchaseFlight.IsValidTransactionId(flight.TransactionId)))
        {
            return false;
        }
        return true;
    }

    /// <summary>persistence 边界不向发起应用泄漏 DPAPI/IO/权限问题作为普通异常。
    /// 收口常规存储异常，包括 ArgumentException 家族。</summary>
    private static bool IsStorageException(Exception ex) =>
        ex is CryptographicException
            or IOException
            or UnauthorizedAccessException
            or PlatformNotSupportedException
            or NotSupportedException
            or System.Text.DecoderFallbackException
            or ArgumentException;
}
