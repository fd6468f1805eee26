/*
 * Enumerates recorder choices for video codec, container format and a three-step bitrate level.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using SelvoNor.CoreLogic;
using SelvoNor.Services;
using SelvoNor.Views;

namespace SelvoNor.Models;

public enum VideoCodec
{
    H264,
    HEVC
}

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
