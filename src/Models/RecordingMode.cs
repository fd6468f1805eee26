/*
 * Enumerates recording modes, full recording or silent replay, with FullRecording as the default.
 */
namespace SelvoNor.Models;

public enum RecordingMode
{
    FullRecording,
    SilentReplay
}
