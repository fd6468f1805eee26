namespace SelvoNor.CoreLogic;

/// <summary>
/// Stored as an int (audio_sync_mode_v1) and used as the mode buttons' Tag: Auto 0, Manual 1, Off 2.
/// </summary>
public enum AudioSyncMode
{
    Auto,
    Manual,
    Off
}
