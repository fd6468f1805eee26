/*
 * Names why a media capture owner lease is held and how a frame reader start failed.
 */
namespace SelvoNor.CoreLogic;

public enum ManagedMediaCaptureOwnerLeaseKind
{
    PrimaryInitialize,
    TemporaryEnumeration
}

internal enum ManagedFrameReaderStartFailure
{
    None,
    OutputFormatNotSupported,
    Other
}
