/*
 * Recording options: container, bitrate level, mode, codec and rate control, each defaulting to
 * its first member.
 */
namespace SelvoNor.Models;

public enum ContainerFormat
{
    MP4,
    MOV
}

public enum BitrateLevel
{
    Low,
    Medium,
    High
}

public enum RecordingMode
{
    FullRecording,
    SilentReplay
}

public enum VideoCodec
{
    H264,
    HEVC,
    AV1
}

public enum VideoRateControl
{
    VBR,
    CBR,
    Quality
}
