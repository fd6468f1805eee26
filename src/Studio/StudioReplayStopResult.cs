/*
 * Outcome of a replay stop; it counts as confirmed only with a detached buffer, no exception and
 * an encoder retirement that is not unconfirmed.
 */
namespace SelvoNor.Studio;

readonly record struct StudioReplayStopResult(bool BufferDetached, bool BufferWasActive,
    StudioReplayEncoderDisposition Encoder, Exception? Failure)
{
    internal bool IsConfirmed => BufferDetached && Failure == null &&
                                 Encoder != StudioReplayEncoderDisposition.RetirementUnconfirmed;
}
