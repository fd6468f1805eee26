/*
 * Checks landmark requests, provider descriptors and provider results against a versioned
 * contract. A request must be a single 8-bit gray plane with no row padding and at most 320 pixels
 * a side. A descriptor must name a well-formed provider id and model, and must claim face bounds,
 * optionally five sparse points. TryAccept re-checks the request and descriptor, then checks that
 * the result echoes the request identity, provider id and capabilities. It then checks every
 * face's confidence, bounds and points in normalized 0–1 coordinates, and only then hands back the
 * face rectangles, largest area first.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelvoNor.CoreLogic;

internal static class PortraitLandmarkContract
{
    internal const int Version = 1;
    internal const int MaxInputDimension = 320;
    internal const int SparsePointCount = 5;

    private const PortraitLandmarkCapabilities KnownCapabilities =
        PortraitLandmarkCapabilities.FaceBounds |
        PortraitLandmarkCapabilities.SparseFivePoint;

    internal static bool IsValid(PortraitLandmarkRequest? request)
    {
        // Source may be -1 or 0 to 7, and both generations may be zero; the workspace must be
        // SingleView or Director.
        if (request is null ||
            request.Version != Version ||
            request.Identity.Workspace is not (PortraitBeautyAnalysisOwner.SingleView
                or PortraitBeautyAnalysisOwner.Director) ||
            request.Identity.Source is < -1 or >= 8 ||
            request.Identity.Owner == Guid.Empty ||
            request.Identity.OwnerGeneration < 0 ||
            request.Identity.SessionGeneration < 0 ||
            request.Width is < 1 or > MaxInputDimension ||
            request.Height is < 1 or > MaxInputDimension ||
            request.Stride != request.Width)
        {
            return false;
        }
        // The product is taken in long so it cannot overflow. With Stride equal to Width, a
        // 320×240 request needs exactly 76800 bytes in Gray8, no more and no less.
        long required = (long)request.Stride * request.Height;
        return required > 0 && required == request.Gray8.Length;
    }

    /// <summary>
    /// FaceBounds is mandatory and SparseFivePoint is optional, but any capability bit outside
    /// those two makes the descriptor invalid.
    /// </summary>
    internal static bool IsValid(PortraitLandmarkProviderDescriptor descriptor) =>
        descriptor.ContractVersion == Version &&
        ValidIdentifier(descriptor.ProviderId) &&
        !string.IsNullOrWhiteSpace(descriptor.ModelIdentity) &&
        descriptor.ModelIdentity.Length <= 128 &&
        descriptor.MaxInputDimension is >= 1 and <= MaxInputDimension &&
        descriptor.Capabilities.HasFlag(PortraitLandmarkCapabilities.FaceBounds) &&
        (descriptor.Capabilities & ~KnownCapabilities) == 0;

    internal static bool TryAccept(
        PortraitLandmarkRequest request,
        PortraitLandmarkProviderDescriptor descriptor,
        PortraitLandmarkResult? result,
        out PortraitFaceRect[] faces)
    {
        // Every false return leaves faces as this empty array, so callers never see a partial
        // list.
        faces = [];
        if (!IsValid(request) ||
            !IsValid(descriptor) ||
            result is null ||
            result.Version != Version ||
            result.Identity != request.Identity ||
            !string.Equals(result.ProviderId, descriptor.ProviderId, StringComparison.Ordinal) ||
            result.Capabilities != descriptor.Capabilities ||
            result.Faces is null ||
            result.Faces.Count > 4)
        {
            return false;
        }
        // When the provider does not claim sparse points, each face must carry an empty, non-null
        // Points list.
        bool sparse = descriptor.Capabilities.HasFlag(PortraitLandmarkCapabilities.SparseFivePoint);
        var accepted = new PortraitFaceRect[result.Faces.Count];
        for (int index = 0; index < result.Faces.Count; index++)
        {
            PortraitLandmarkFace face = result.Faces[index];
            if (!ValidUnit(face.Confidence) ||
                !ValidBounds(face.Bounds) ||
                face.Points is null ||
                (!sparse && face.Points.Count != 0))
            {
                return false;
            }
            if (sparse && !ValidSparsePoints(face.Points, face.Bounds))
            {
                return false;
            }
            accepted[index] = face.Bounds;
        }
        // Faces are ordered by area, largest first: a 0.2×0.3 rect (0.06) comes before a 0.1×0.1
        // rect (0.01). OrderByDescending is stable, so equal areas keep the provider's order.
        faces = accepted
            .OrderByDescending(face => face.Width * face.Height)
            .ToArray();
        return true;
    }

    private static bool ValidSparsePoints(
        IReadOnlyList<PortraitLandmarkPoint> points,
        PortraitFaceRect bounds)
    {
        // Bit mask for the five point kinds together, equal to 31.
        const int all = 1 + 2 + 4 + 8 + 16;
        if (points.Count != SparsePointCount)
        {
            return false;
        }
        int seen = 0;
        foreach (PortraitLandmarkPoint point in points)
        {
            int bit = point.Kind switch
            {
                PortraitLandmarkPointKind.LeftEye => 1,
                PortraitLandmarkPointKind.RightEye => 2,
                PortraitLandmarkPointKind.NoseTip => 4,
                PortraitLandmarkPointKind.MouthLeft => 8,
                PortraitLandmarkPointKind.MouthRight => 16,
                _ => 0
            };
            // Unknown kinds map to 0 and fail, a repeated kind fails because its bit is already
            // set, and each point must lie inside its face bounds, edges included.
            if (bit == 0 || (seen & bit) != 0 ||
                !ValidUnit(point.X) || !ValidUnit(point.Y) || !ValidUnit(point.Confidence) ||
                point.X < bounds.X || point.X > bounds.X + bounds.Width ||
                point.Y < bounds.Y || point.Y > bounds.Y + bounds.Height)
            {
                return false;
            }
            seen |= bit;
        }
        // With exactly five points and no repeats, this confirms each of the five kinds appeared
        // once.
        return seen == all;
    }

    /// <summary>
    /// The 1.00001 limit lets a box touch the right or bottom edge despite float rounding, such as
    /// X 0.7 plus Width 0.3 summing a hair above 1.
    /// </summary>
    private static bool ValidBounds(PortraitFaceRect value) =>
        ValidUnit(value.X) && ValidUnit(value.Y) &&
        float.IsFinite(value.Width) && float.IsFinite(value.Height) &&
        value.Width > 0 && value.Height > 0 &&
        value.X + value.Width <= 1.00001f && value.Y + value.Height <= 1.00001f;

    /// <summary>
    /// NaN and infinities fail float.IsFinite, so only real values in [0, 1] pass.
    /// </summary>
    private static bool ValidUnit(float value) =>
        float.IsFinite(value) && value is >= 0 and <= 1;

    /// <summary>
    /// Only ASCII letters, digits, '-', '.' and '_' are allowed, with 1 to 64 characters and not
    /// all whitespace.
    /// </summary>
    private static bool ValidIdentifier(string value) =>
        !string.IsNullOrWhiteSpace(value) && value.Length <= 64 &&
        value.All(character =>
            char.IsAsciiLetterOrDigit(character) || character is '-' or '.' or '_');
}
