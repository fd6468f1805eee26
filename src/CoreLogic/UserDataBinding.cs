/*
 * Binds stored user data to an account and its home region.
 */
namespace SelvoNor.CoreLogic;

public sealed record UserDataBinding(Guid AccountId, string HomeRegion)
{
    [System.Text.Json.Serialization.JsonPropertyName("account_id")]
    public Guid AccountId { get; init; } = AccountId;

    [System.Text.Json.Serialization.JsonPropertyName("home_region")]
    public string HomeRegion { get; init; } = HomeRegion;

    [System.Text.Json.Serialization.JsonIgnore]
    public string StorageScope
    {
        get
        {
            Validate();
            // Yields the region, a slash and the hyphenated GUID; reading it throws for an empty
            // account or a region other than cn or global.
            return $"{HomeRegion}/{AccountId:D}";
        }
    }

    public void Validate()
    {
        if (AccountId == Guid.Empty || HomeRegion is not ("cn" or "global"))
            throw new InvalidDataException("INVALID_BINDING");
    }
}
