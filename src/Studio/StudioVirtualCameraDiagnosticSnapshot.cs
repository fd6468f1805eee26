/*
 * Point-in-time flags for virtual camera activity, stopping, publishing and failure.
 */
namespace SelvoNor.Studio;

readonly record struct StudioVirtualCameraDiagnosticSnapshot(
    bool Active, bool Stopping, bool Publishing, bool Failed);
