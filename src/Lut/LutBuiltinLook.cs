/*
 * Immutable positional record that groups one built-in look's ids, string keys, default strength,
 * preview hex strings and canonical file fields.
 */
namespace SelvoNor.Lut;

internal sealed record LutBuiltinLook(
    string Id,
    string Category,
    string AccessTier,
    string DisplayNameKey,
    string VariantKey,
    string GoalKey,
    float DefaultStrength,
    IReadOnlyList<string> PreviewHexes,
    string PreviewFileName,
    string CanonicalSHA256,
    string CanonicalFileName);
