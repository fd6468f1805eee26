namespace SelvoNor.ViewModels;

/// <summary>
/// Whether the capture-referral campaign is open, as last read from the campaign config or
/// from the user's own referral summary. The config is read again after <see cref="RefreshInterval"/>.
/// </summary>
internal sealed class CaptureReferralAvailability
{
    private static readonly TimeSpan RefreshInterval = TimeSpan.FromMinutes(10);
    private DateTimeOffset? _observedAt;

    public bool IsOpen { get; private set; }

    public bool NeedsRefresh(DateTimeOffset now) =>
        _observedAt is not { } observed || now - observed >= RefreshInterval;

    /// <summary>A config that could not be read (null) leaves the campaign closed.</summary>
    public void Apply(bool? campaignEnabled, DateTimeOffset now) => ObserveCampaign(campaignEnabled == true, now);

    public void ObserveCampaign(bool campaignEnabled, DateTimeOffset now)
    {
        IsOpen = campaignEnabled;
        _observedAt = now;
    }
}
