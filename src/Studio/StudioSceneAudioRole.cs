/*
 * Enumerates scene audio roles, serialized to JSON by name, so renaming a member changes stored
 * text.
 */
using System.Runtime.Versioning;
using SelvoNor.Interop;

namespace SelvoNor.Studio;

[System.Text.Json.Serialization.JsonConverter(typeof(System.Text.Json.Serialization.JsonStringEnumConverter))]
internal enum StudioSceneAudioRole
{
    Capture,
    Microphone,
    System,
    Source
}
