/*
 * Immutable value records that carry a capture device's USB identity, which controls to show for
 * 4K frame rates, and the result of 4K discovery, which embeds a USB identity together with
 * descriptor and probe-skip flags.
 */
namespace SelvoNor.CoreLogic;

public readonly record struct CaptureUsbIdentity(
    int VendorId,
    int ProductId,
    string Source,
    string IdentityPath)
{
    public int VendorId { get; init; } = VendorId;
    public int ProductId { get; init; } = ProductId;
    public string Source { get; init; } = Source;
    public string IdentityPath { get; init; } = IdentityPath;
    public string? InterfaceNumber { get; init; }
    public string? InstanceId { get; init; }
    public string? ContainerId { get; init; }
    public string? ParentInstanceId { get; init; }
    public string? TopologyPath { get; init; }
    public string? UsbInstanceStem { get; init; }

    /// <summary>
    /// Both IDs must be positive; a zero or negative value in either leaves the identity
    /// unresolved.
    /// </summary>
    public bool IsResolved => VendorId > 0 && ProductId > 0;

    /// <summary>
    /// Both IDs must match exactly.
    /// </summary>
    public bool IsExactWindowsMs2130 => VendorId == 0x345F && ProductId == 0x2130;

    public bool IsExactWindowsMs2130S => VendorId == 0x345F && ProductId == 0x2132;

    /// <summary>
    /// Every resolved identity needs this proof, whichever IDs it has.
    /// </summary>
    public bool RequiresExactWindowsUacProof => IsResolved;

    /// <summary>
    /// Formats each ID as uppercase, zero-padded four-digit hex, so IDs 0x345F and 0x2130 give
    /// "345F:2130".
    /// </summary>
    public string VidPid => IsResolved
        ? $"{VendorId:X4}:{ProductId:X4}"
        : "unknown";
}

public readonly record struct FourKControlAvailability(
    bool ShowControls,
    bool HasThirtyFpsCapability,
    bool HasSixtyFpsCapability);

public readonly record struct FourKDiscoveryDecision(
    CaptureUsbIdentity Identity,
    bool HasFourKUvcDescriptor,
    bool SkipProbe,
    string Reason,
    string UsbMaximumText);

public readonly record struct CaptureDeviceIdentity(
    string Name,
    bool IsCaptureCard,
    string? DevicePath,
    string? WinRTDeviceId,
    string? Id);
