/*
 * Tracks capture format evidence at three stages (requested, backend-negotiated and actually
 * delivered) and formats it as compact table text or detailed log text. Session state is an
 * immutable record. Each transition takes the current state plus an owner kind and generation, and
 * returns a new state only when both match; otherwise it returns the input unchanged, so callers
 * should always replace their held state with the result. Every raw value goes through Normalize,
 * which nulls out non-positive or non-finite numbers and blank, "auto" or "unavailable" subtypes,
 * and marks a value Unavailable when nothing survives. The frame content records at the end only
 * carry data.
 */
namespace SelvoNor.CoreLogic;

using System;
using System.Globalization;

/// <summary>
/// Holds one value per stage, and both string forms print them in the fixed order REQ, NEG, ACT.
/// </summary>
public sealed record CaptureFormatEvidenceSnapshot(
    CaptureFormatEvidenceValue Requested,
    CaptureFormatEvidenceValue Negotiated,
    CaptureFormatEvidenceValue Actual)
{
    /// <summary>
    /// Dense one-line form for table cells.
    /// </summary>
    public string ToCompactString()
        => $"REQ {CaptureFormatEvidencePolicy.FormatCompact(Requested)}  →  " +
           $"NEG {CaptureFormatEvidencePolicy.FormatCompact(Negotiated)}  →  " +
           $"ACT {CaptureFormatEvidencePolicy.FormatCompact(Actual)}";

    /// <summary>
    /// Exact role-prefixed log form. Redundant details remain available
    /// in diagnostics even though the visible line stays compact.
    /// </summary>
    public string ToLogString()
        => $"REQ {CaptureFormatEvidencePolicy.FormatDetailed(Requested)} | " +
           $"NEG {CaptureFormatEvidencePolicy.FormatDetailed(Negotiated)} | " +
           $"ACT {CaptureFormatEvidencePolicy.FormatDetailed(Actual)}";
}

/// <summary>
/// Evidence for one capture session. The owner generation prevents
/// stale asynchronous callbacks from updating a newer session.
/// </summary>
public sealed record CaptureFormatEvidenceState(
    CaptureFormatEvidenceOwnerKind OwnerKind,
    long OwnerGeneration,
    CaptureFormatEvidenceValue Requested,
    CaptureFormatEvidenceValue Negotiated);

/// <summary>
/// Pure state transitions and display formatting for capture format
/// evidence. No XAML, timer, device, logging, or filesystem dependencies.
/// </summary>
public static class CaptureFormatEvidencePolicy
{
    /// <summary>
    /// Shared value with every field null and Unavailable authority, used as the negotiated slot of
    /// a fresh session and of EmptyState.
    /// </summary>
    public static CaptureFormatEvidenceValue Unavailable { get; } = new(
        null,
        null,
        null,
        null,
        null,
        CaptureFormatEvidenceAuthority.Unavailable);

    /// <summary>
    /// Owner None with generation 0, which ClearOwner returns whenever the owner matches.
    /// </summary>
    public static CaptureFormatEvidenceState EmptyState { get; } =
        new(
            CaptureFormatEvidenceOwnerKind.None,
            0,
            Unavailable,
            Unavailable);

    /// <summary>
    /// Builds a fresh state without looking at any previous one, so it needs no generation check;
    /// negotiated evidence starts as Unavailable until WithNegotiated supplies it.
    /// </summary>
    public static CaptureFormatEvidenceState BeginSession(
        CaptureFormatEvidenceOwnerKind ownerKind,
        long ownerGeneration,
        int width,
        int height,
        double fps,
        string? inputSubtype,
        string? outputSubtype)
        => new(
            ownerKind,
            ownerGeneration,
            CreateValue(
                width,
                height,
                fps,
                inputSubtype,
                outputSubtype,
                CaptureFormatEvidenceAuthority.Request),
            Unavailable);

    /// <summary>
    /// Replaces only Requested, with Request authority. For example, if the state holds generation
    /// 5 and a late callback passes generation 4, the state comes back unchanged.
    /// </summary>
    public static CaptureFormatEvidenceState WithRequested(
        CaptureFormatEvidenceState state,
        CaptureFormatEvidenceOwnerKind ownerKind,
        long ownerGeneration,
        int width,
        int height,
        double fps,
        string? inputSubtype,
        string? outputSubtype)
        => state.OwnerKind == ownerKind && state.OwnerGeneration == ownerGeneration
            ? state with
            {
                Requested = CreateValue(
                    width,
                    height,
                    fps,
                    inputSubtype,
                    outputSubtype,
                    CaptureFormatEvidenceAuthority.Request)
            }
            : state;

    /// <summary>
    /// Same owner guard as WithRequested, but the value is stamped with BackendReadback authority
    /// and Requested is left as it was.
    /// </summary>
    public static CaptureFormatEvidenceState WithNegotiated(
        CaptureFormatEvidenceState state,
        CaptureFormatEvidenceOwnerKind ownerKind,
        long ownerGeneration,
        int width,
        int height,
        double fps,
        string? inputSubtype,
        string? outputSubtype)
        => state.OwnerKind == ownerKind && state.OwnerGeneration == ownerGeneration
            ? state with
            {
                Negotiated = CreateValue(
                    width,
                    height,
                    fps,
                    inputSubtype,
                    outputSubtype,
                    CaptureFormatEvidenceAuthority.BackendReadback)
            }
            : state;

    /// <summary>
    /// Resets only Negotiated for the matching owner, leaving Requested intact for a renegotiation.
    /// </summary>
    public static CaptureFormatEvidenceState ClearNegotiated(
        CaptureFormatEvidenceState state,
        CaptureFormatEvidenceOwnerKind ownerKind,
        long ownerGeneration)
        => state.OwnerKind == ownerKind && state.OwnerGeneration == ownerGeneration
            ? state with { Negotiated = Unavailable }
            : state;

    /// <summary>
    /// Drops all evidence for the matching owner; a stale owner cannot wipe a newer session.
    /// </summary>
    public static CaptureFormatEvidenceState ClearOwner(
        CaptureFormatEvidenceState state,
        CaptureFormatEvidenceOwnerKind ownerKind,
        long ownerGeneration)
        => state.OwnerKind == ownerKind && state.OwnerGeneration == ownerGeneration
            ? EmptyState
            : state;

    /// <summary>
    /// Device refreshes may retire capture-session evidence only after stop
    /// has cut both the manager and backend reference. Phone sources are
    /// never retired here.
    /// </summary>
    public static bool CanRetireDeviceSessionEvidence(
        CaptureFormatEvidenceState observedOwner,
        CaptureFormatEvidenceState currentOwner,
        bool isCapturing,
        bool hasActiveBackend)
        => !isCapturing &&
           !hasActiveBackend &&
           currentOwner.OwnerKind != CaptureFormatEvidenceOwnerKind.PhoneSource &&
           observedOwner.OwnerKind == currentOwner.OwnerKind &&
           observedOwner.OwnerGeneration == currentOwner.OwnerGeneration;

    /// <summary>
    /// Stateless builder for a snapshot; the actual stage takes measured fps and DeliveredFrame
    /// authority, and each stage is normalized independently.
    /// </summary>
    public static CaptureFormatEvidenceSnapshot Create(
        int requestedWidth,
        int requestedHeight,
        double requestedFps,
        string? requestedInputSubtype,
        string? requestedOutputSubtype,
        int negotiatedWidth,
        int negotiatedHeight,
        double negotiatedFps,
        string? negotiatedInputSubtype,
        string? negotiatedOutputSubtype,
        int actualWidth,
        int actualHeight,
        double measuredFps,
        string? actualInputSubtype,
        string? actualOutputSubtype)
        => new(
            Normalize(
                requestedWidth,
                requestedHeight,
                requestedFps,
                requestedInputSubtype,
                requestedOutputSubtype,
                CaptureFormatEvidenceAuthority.Request),
            Normalize(
                negotiatedWidth,
                negotiatedHeight,
                negotiatedFps,
                negotiatedInputSubtype,
                negotiatedOutputSubtype,
                CaptureFormatEvidenceAuthority.BackendReadback),
            Normalize(
                actualWidth,
                actualHeight,
                measuredFps,
                actualInputSubtype,
                actualOutputSubtype,
                CaptureFormatEvidenceAuthority.DeliveredFrame));

    /// <summary>
    /// Public entry to Normalize, so the raw input rules are applied in one place.
    /// </summary>
    public static CaptureFormatEvidenceValue CreateValue(
        int width,
        int height,
        double fps,
        string? inputSubtype,
        string? outputSubtype,
        CaptureFormatEvidenceAuthority authority)
        => Normalize(width, height, fps, inputSubtype, outputSubtype, authority);

    public static string FormatCompact(CaptureFormatEvidenceValue value)
    {
        // An unavailable value collapses to a single dash instead of "—@—".
        if (!value.IsAvailable) return "—";

        // Width and height must both be positive, or the size part shows a dash.
        string size = value.Width is > 0 && value.Height is > 0
            ? $"{value.Width.Value}x{value.Height.Value}"
            : "—";
        // Invariant culture keeps a dot separator whatever the locale, so 29.97 prints "29.97" and
        // 30 prints "30.00".
        string rate = value.Fps is > 0
            ? value.Fps.Value.ToString("F2", CultureInfo.InvariantCulture)
            : "—";
        // With fps known but size missing, the result is, for example, "—@30.00".
        return $"{size}@{rate}";
    }

    public static string FormatDetailed(CaptureFormatEvidenceValue value)
    {
        // Unavailable values print one word with no subtype or authority fields.
        if (!value.IsAvailable) return "unavailable";

        string input = string.IsNullOrWhiteSpace(value.InputSubtype)
            ? "unavailable"
            : value.InputSubtype;
        string output = string.IsNullOrWhiteSpace(value.OutputSubtype)
            ? "unavailable"
            : value.OutputSubtype;
        // Included so a reader can tell whether the numbers came from a request, a backend
        // readback or a delivered frame.
        string authority = AuthorityLabel(value.Authority);

        return $"{FormatCompact(value)} input={input} output={output} " +
               $"authority={authority}";
    }

    /// <summary>
    /// Any enum value without its own arm, including Unavailable, falls to "unavailable".
    /// </summary>
    public static string AuthorityLabel(CaptureFormatEvidenceAuthority authority)
        => authority switch
        {
            CaptureFormatEvidenceAuthority.Request => "request",
            CaptureFormatEvidenceAuthority.BackendReadback => "backend_readback",
            CaptureFormatEvidenceAuthority.DeliveredFrame => "delivered_frame",
            _ => "unavailable"
        };

    private static CaptureFormatEvidenceValue Normalize(
        int width,
        int height,
        double fps,
        string? inputSubtype,
        string? outputSubtype,
        CaptureFormatEvidenceAuthority authority)
    {
        // Zero or negative dimensions become null, so 0 never appears in the output as a real
        // size.
        int? normalizedWidth = width > 0 ? width : null;
        int? normalizedHeight = height > 0 ? height : null;
        // NaN and infinities fail the IsFinite check, and NaN also fails fps > 0.
        double? normalizedFps = fps > 0 && double.IsFinite(fps) ? fps : null;
        string? input = NormalizeSubtype(inputSubtype);
        string? output = NormalizeSubtype(outputSubtype);
        // A single surviving field is enough to keep the caller's authority. For example, width 0,
        // height 0, fps NaN and subtypes "auto" leave everything null, so the authority becomes
        // Unavailable.
        bool hasEvidence = normalizedWidth is not null ||
                           normalizedHeight is not null ||
                           normalizedFps is not null ||
                           input is not null ||
                           output is not null;

        return new(
            normalizedWidth,
            normalizedHeight,
            normalizedFps,
            input,
            output,
            hasEvidence ? authority : CaptureFormatEvidenceAuthority.Unavailable);
    }

    private static string? NormalizeSubtype(string? subtype)
    {
        // Null, empty and whitespace-only subtypes all become null.
        if (string.IsNullOrWhiteSpace(subtype)) return null;

        string trimmed = subtype.Trim();
        // The comparison is case-insensitive on the trimmed text, so " Auto " becomes null while "
        // NV12 " becomes "NV12".
        return trimmed.Equals(
                "unavailable",
                StringComparison.OrdinalIgnoreCase) ||
            trimmed.Equals("auto", StringComparison.OrdinalIgnoreCase)
            ? null
            : trimmed;
    }
}

/// <summary>
/// Luma statistics over SampleCount samples, held as plain data with no checks on ranges.
/// </summary>
public readonly record struct CaptureFrameContentMetrics(
    double MeanLuma,
    double Variance,
    double MinimumLuma,
    double MaximumLuma,
    int SampleCount);

/// <summary>
/// Ties the metrics to a capture generation and sample sequence, plus the sample's age in seconds.
/// </summary>
public readonly record struct CaptureFrameContentEvidence(
    long CaptureGeneration,
    long SampleSequence,
    double SampleAgeSeconds,
    CaptureFrameContentMetrics Metrics);

/// <summary>
/// Pairs a content state with the accepted sample sequence and a running count of consecutive
/// near-black samples.
/// </summary>
public readonly record struct CaptureFrameContentAssessment(
    CaptureFrameContentState State,
    long AcceptedSampleSequence,
    int ConsecutiveNearBlackSamples);
