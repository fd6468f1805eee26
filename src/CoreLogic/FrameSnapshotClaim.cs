/*
 * Pairs a request id with a capture-session snapshot, and decides whether a decoded frame still
 * belongs to its owner's generation and activation and arrived after the owner's baseline frame.
 */
namespace SelvoNor.CoreLogic;

internal readonly record struct FrameSnapshotClaim(
    long RequestId,
    CaptureSessionSnapshot CaptureSession);

internal static class GenerationBoundDecodedFramePolicy
{
    internal static bool IsSatisfied(
        long ownerGeneration,
        long ownerActivationSequence,
        long ownerBaselineFrameSequence,
        long activeGeneration,
        long activeActivationSequence,
        long currentFrameSequence,
        bool hasCurrentFrame)
    {
        // A generation of zero or less counts as no owner, and a frame sequence equal to the
        // baseline is not yet a new frame, so both give false.
        return ownerGeneration > 0
            && hasCurrentFrame
            && activeGeneration == ownerGeneration
            && activeActivationSequence == ownerActivationSequence
            && currentFrameSequence > ownerBaselineFrameSequence;
    }
}
