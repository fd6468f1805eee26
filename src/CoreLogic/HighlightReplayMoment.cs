/*
 * Immutable bundle of a session directory, moment, dump, per-second records, Now and BufferSec;
 * record equality compares Records by reference.
 */
using System.Collections.Generic;

namespace SelvoNor.CoreLogic;

public sealed record HighlightReplayMoment(
    string SessionDirectory,
    HighlightMoment Moment,
    HighlightReplayDump Dump,
    IReadOnlyList<HighlightSecondRecord> Records,
    double Now,
    double BufferSec);
