using System.Runtime.Versioning;
using SelvoNor.Interop;

namespace SelvoNor.Studio;

/// <summary>
/// Audio role a scene source plays.
/// </summary>
internal enum StudioSceneAudioRole
{
    Capture,
    Microphone,
    System,
    Source
}
