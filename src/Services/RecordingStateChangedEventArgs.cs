/*
 * Event payload pairing a recording state with a file path that stays null when the caller omits
 * it.
 */
using System;

namespace SelvoNor.Services;

public sealed class RecordingStateChangedEventArgs : EventArgs
{
    public RecordingStateChangedEventArgs(RecordingState state, string? filePath = null)
    {
        State = state;
        FilePath = filePath;
    }

    public RecordingState State { get; }
    public string? FilePath { get; }
}
