/*
 * Enumerates what became of a replay encoder, and whether replay targets the program or the main
 * picture.
 */
using Windows.Graphics;
using System.Runtime.Versioning;
using SelvoNor.Interop;

namespace SelvoNor.Studio;

internal enum StudioReplayEncoderDisposition
{
    NotRunning,
    RetainedForRecordingOrLive,
    Retired,
    RetirementUnconfirmed
}

internal enum StudioReplayTarget { Program, MainPicture }
