/*
 * Records one capture-format observation together with its authority. IsAvailable ignores the
 * authority and needs only one set value or non-blank subtype.
 */
namespace SelvoNor.CoreLogic;

public sealed record CaptureFormatEvidenceValue(
    int? Width,
    int? Height,
    double? Fps,
    string? InputSubtype,
    string? OutputSubtype,
    CaptureFormatEvidenceAuthority Authority)
{
    public bool IsAvailable =>
        Width.HasValue ||
        Height.HasValue ||
        Fps.HasValue ||
        !string.IsNullOrWhiteSpace(InputSubtype) ||
        !string.IsNullOrWhiteSpace(OutputSubtype);
}
