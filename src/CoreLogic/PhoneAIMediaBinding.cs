namespace SelvoNor.CoreLogic;

/// <summary>Typed Phone AI media identity. Receivers cannot consume facts
/// from null, empty, host-only, serial-only, wrong-port, or wrong-transport
/// bindings. Host is optional only for USB, whose endpoint identity is the
/// exact device serial; WiFi retains its existing socket-host requirement.
/// WorkspaceRevision is treated as one opaque authority: a fresh token for a
/// fresh bound workspace. A disconnect may clear it to zero so a later attach
/// cannot be rejected only because it restarted from a lower number. Receivers
/// use its equality/token semantics, not a proprietary liveness clock.</summary>
public sealed record PhoneAIMediaBinding(
    long Revision, string? Transport, string? Host,
    int Port, string? Serial, string? Name,
    long WorkspaceRevision = 0);
