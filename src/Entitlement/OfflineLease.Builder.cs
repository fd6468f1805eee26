/*
 * Stores one offline lease proof and a trusted time floor as a JSON file, and decides whether that
 * cached lease may replace an online entitlement check. Any I/O or parse failure in the cache
 * becomes a null load or a silent no-op. OfflineLeasePolicy then screens a loaded record, and
 * NextFloor advances the stored floor.
 */
namespace SelvoNor.Entitlement;

public sealed record OfflineLeaseProof(
    string AccountId,
    string Region,
    string EndpointAuthority,
    string LeaseJson,
    string Signature,
    string Kid);

public sealed record CachedOfflineLease(OfflineLeaseProof Proof, DateTimeOffset TrustedFloor);

public sealed class FileOfflineLeaseCache : IOfflineLeaseCache
{
    private string _path;

    public FileOfflineLeaseCache(string path)
    {
        _path = path;
    }

    public CachedOfflineLease? Load()
    {
        try
        {
            // A missing file yields null, and a read or parse failure is caught below and also
            // yields null, so a corrupt cache looks the same as no cache.
            return File.Exists(_path) ? System.Text.Json.JsonSerializer.Deserialize<CachedOfflineLease>(File.ReadAllText(_path)) : null;
        }
        catch (Exception)
        {
            return null;
        }
    }

    public void Save(CachedOfflineLease lease)
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
            // Writing to a sibling .tmp file and then moving it over the target leaves the
            // previous cache file in place if the write fails.
            var temporary = _path + ".tmp";
            File.WriteAllText(temporary, System.Text.Json.JsonSerializer.Serialize(lease));
            File.Move(temporary, _path, true);
        }
        catch (Exception)
        {
        }
    }

    public void Clear()
    {
        try
        {
            File.Delete(_path);
        }
        catch (Exception)
        {
        }
    }
}

public static class OfflineLeasePolicy
{
    public static readonly TimeSpan AllowedClockSkew = TimeSpan.FromMinutes(5);

    public static bool IsOfflineFailure(string? status)
    {
        return status is "transport_failed" or "timeout" or "no_authenticated_session";
    }

    public static string? RejectReason(CachedOfflineLease? cached, StoredAccountCredential? credential, bool logoutPending, bool hasLiveSession, bool storeVerified, string expectedRegion, string endpointAuthority, DateTimeOffset now)
    {
        // Checks run in a fixed order and the first failure wins, so a missing cache is reported
        // before a credential problem; null means the lease is usable.
        if (cached is null)
        {
            return "no_cache";
        }

        if (credential is null || logoutPending || !CanonicalAccountId.IsValid(credential.AccountId))
        {
            return "no_credential";
        }

        // A live session or verified store means the client is online, so the offline lease is
        // refused even if it would otherwise match.
        if (hasLiveSession || storeVerified)
        {
            return "online_session";
        }

        if (!string.Equals(cached.Proof.AccountId, credential.AccountId, StringComparison.Ordinal))
        {
            return "account_mismatch";
        }

        if (!string.Equals(cached.Proof.Region, expectedRegion, StringComparison.Ordinal)
            || Normalize(cached.Proof.EndpointAuthority) != Normalize(endpointAuthority))
        {
            return "authority_mismatch";
        }

        // With a floor of 12:00 and five minutes of skew, a time of 11:56 passes and 11:54 is
        // rejected as a clock moved backwards.
        if (now < cached.TrustedFloor - AllowedClockSkew)
        {
            return "clock_rollback";
        }

        return null;
    }

    /// When the endpoint requires artifact-bound evidence and evidence is
    /// available, the lease must use the artifact-bound schema and carry a
    /// client binding that matches the evidence. Without such evidence the
    /// artifact-bound schema is rejected and every other lease is accepted.
    public static bool ArtifactShapeAccepted(string leaseJson, string endpointAuthority, Func<ArtifactBoundLeaseEvidence?> evidence)
    {
        SignedLease? lease;
        try
        {
            lease = System.Text.Json.JsonSerializer.Deserialize<SignedLease>(leaseJson);
        }
        catch (System.Text.Json.JsonException)
        {
            return false;
        }

        if (lease is null)
        {
            return false;
        }

        // The evidence callback runs only for endpoints that require it.
        var boundTo = ArtifactBoundLeaseEvidence.RequiresForEndpoint(endpointAuthority) ? evidence() : null;
        if (boundTo is null)
        {
            return lease.SchemaVersion != 3;
        }

        return lease.SchemaVersion == 3
            && boundTo.Matches(lease.ClientBinding);
    }

    public static DateTimeOffset NextFloor(DateTimeOffset? previous, DateTimeOffset now)
    {
        // Keeps the floor from moving backwards: a previous floor of 12:00 with a time of 11:58
        // gives 12:00, and no previous floor gives the current time.
        return previous is { } floor && floor > now ? floor : now;
    }

    private static string Normalize(string authority)
    {
        return authority.TrimEnd('/').ToLowerInvariant();
    }
}
