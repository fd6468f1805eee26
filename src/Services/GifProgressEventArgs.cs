using System;

namespace SelvoNor.Services;

/// <summary>
/// Progress of a GIF export: a percentage from 0 to 100 and the localized status line that goes with it.
/// </summary>
public sealed class GifProgressEventArgs : EventArgs
{
    public GifProgressEventArgs(int percentage, string message)
    {
        Percentage = percentage;
        Message = message;
    }

    public int Percentage { get; }
    public string Message { get; }
}
