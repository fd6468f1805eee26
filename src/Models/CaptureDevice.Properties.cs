/*
 * Describes one capture device and classifies it from its name and flags. IsCaptureCard requires
 * an external device that the system does not mark as built-in. Its lowercased name must also
 * match none of the built-in or laptop-camera markers, and it must not be a virtual camera.
 */
namespace SelvoNor.Models;

public sealed partial class CaptureDevice
{
    private static readonly string[] BuiltInNameMarkers =
    [
        "facetime", "integrated", "built-in", "internal", "webcam", "ir camera", "windows hello", "内置"
    ];

    private static readonly string[] LaptopCameraMarkers =
    [
        "hp hd", "hp wide vision", "hp truevision", "hp ir", "lenovo easycamera", "lenovo camera",
        "dell webcam", "asus usb2.0", "chicony", "bison", "azurewave", "sunplus", "sonix",
        "realtek camera", "acer hd", "toshiba web camera"
    ];

    private static readonly string[] VirtualCameraMarkers =
    [
        "virtual", "obs ", "nvidia broadcast", "snap camera", "droidcam", "iriun", "ndi ",
        "manycam", "xsplit", "epoccam", "camo ", "mmhmm", "aizc camera"
    ];

    public required string Id { get; init; }
    public required string Name { get; init; }
    public CaptureDeviceType DeviceType { get; init; }
    public bool IsExternal { get; init; }
    public string? DevicePath { get; set; }
    public string? WinRTDeviceId { get; set; }
    public bool? IsBuiltInBySystem { get; set; }
    public DeviceEnumerationSource EnumerationSource { get; init; }

    public bool IsCaptureCard
    {
        get
        {
            // A null IsBuiltInBySystem does not exclude the device; only an explicit true does.
            if (!IsExternal || IsBuiltInBySystem is true)
            {
                return false;
            }

            var name = Name.ToLowerInvariant();
            // Substring match on the lowercased name: "HP TrueVision HD" contains "hp truevision"
            // and so is never a capture card.
            if (BuiltInNameMarkers.Any(name.Contains) || LaptopCameraMarkers.Any(name.Contains))
            {
                return false;
            }

            return !IsVirtualCamera;
        }
    }

    /// <summary>
    /// Anything that is not a capture card counts as built-in, including virtual cameras and
    /// internal devices.
    /// </summary>
    public bool IsBuiltInCamera => !IsCaptureCard;

    public bool IsVirtualCamera
    {
        get
        {
            var name = Name.ToLowerInvariant();
            return VirtualCameraMarkers.Any(name.Contains);
        }
    }
    public List<MediaFormat> SupportedFormats { get; set; } = [];
    public int MFActivateIndex { get; init; } = -1; // MediaFoundation Activate object index
}
