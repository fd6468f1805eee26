/*
 * Lease trust contracts: a verifier checks signed bytes against pinned key ids, stores keep a
 * watermark and a cached offline lease, and another records first-frame activation per account and
 * install.
 */
using System.Text.Json;

namespace SelvoNor.Entitlement;

public enum LeaseStatus
{
    Verified,
    RefreshNeeded,
    Expired,
    RollbackDetected,
    InvalidSnapshot
}

public interface ILeaseVerifier
{
    string[] PinnedKids { get; }

    bool VerifyBytes(byte[] data, byte[] signature, string kid);
}

public interface IWatermarkStore
{
    Watermark Read();

    void Write(Watermark watermark);
}

public interface IOfflineLeaseCache
{
    CachedOfflineLease Load();

    void Save(CachedOfflineLease lease);

    void Clear();
}

public interface IFirstFrameActivationStore
{
    bool IsReported(string accountId, string installId);

    void MarkReported(string accountId, string installId);
}
