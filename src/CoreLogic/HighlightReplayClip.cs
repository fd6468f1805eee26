/*
 * Immutable replay clip pairing a moment with a path and in/out seconds.
 */
namespace SelvoNor.CoreLogic;

public sealed record HighlightReplayClip(HighlightMoment Moment, string Path, double InSec, double OutSec);
