namespace SelvoNor.Studio;

/// <summary>
/// Epoch for face-beauty worker-published state. Entitlement loss advances
/// the epoch.
/// </summary>
internal sealed class StudioBeautyWorkEpoch
{
    private bool _allowed;

    internal long Version { get; private set; }

    internal void Advance() => Version++;

    internal void ObservePermission(bool allowed)
    {
        // Only a change from allowed to denied advances the version.
        if (_allowed && !allowed)
        {
            Advance();
        }

        _allowed = allowed;
    }

    /// <summary>
    /// While permission is denied, no version counts as current.
    /// </summary>
    internal bool IsCurrent(long version) => _allowed && version == Version;
}
