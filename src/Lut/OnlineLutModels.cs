/*
 * Declares three positional records that carry online lookup-table data: an asset with its bytes,
 * a stored string form with blobs, and a snapshot.
 */
using System.Collections.Generic;

namespace SelvoNor.Lut;

internal sealed record OnlineLutRecipe(OnlineLutAsset Asset, byte[] CanonicalBytes);

/// <summary>
/// Record equality compares Blobs by reference, so two instances with identical dictionary contents
/// but different dictionary objects are unequal.
/// </summary>
internal sealed record OnlineLutStored(
    string Envelope,
    string Manifest,
    long AcceptedAtMs,
    Dictionary<string, string> Blobs);

internal sealed record OnlineLutSnapshot(
    OnlineLutPayload Payload,
    IReadOnlyList<OnlineLutAsset> Assets,
    IReadOnlySet<string> Revoked);
