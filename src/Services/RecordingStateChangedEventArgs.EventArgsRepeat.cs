/*
 * Carries a recording state and an optional file path, both set once at construction, for a
 * state-change event.
 */
using System;
using SelvoNor.Models;
using SelvoNor.Interop;
using SelvoNor.Helpers;

namespace SelvoNor.Services;

public sealed class RecordingStateChangedEventArgs : EventArgs {
    public RecordingStateChangedEventArgs(RecordingState state, string? filePath = null) {
        State = state;
        FilePath = filePath;
    }
    public RecordingState State { get; }
    public string? FilePath { get; }
}
