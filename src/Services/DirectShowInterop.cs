using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using SelvoNor.Studio;

namespace CvsInterop;

/// <summary>A DirectShow capture filter: its friendly name and, for a hardware device, its device path.</summary>
public sealed record DirectShowDevice(string FriendlyName, string? DevicePath);

/// <summary>
/// Lists the DirectShow video and audio capture devices through the system device enumerator. The
/// app's own virtual camera is left out unless includeStudio is set. No devices are listed where
/// DirectShow is not available.
/// </summary>
public static class DirectShowInterop
{
    private static readonly Guid SystemDeviceEnum = new("62BE5D10-60EB-11d0-BD3B-00A0C911CE86");
    private static readonly Guid VideoInputDeviceCategory = new("860BB310-5D01-11d0-BD3B-00A0C911CE86");
    private static readonly Guid AudioInputDeviceCategory = new("33D9A762-90C8-11d0-BD43-00A0C911CE86");
    private static readonly Guid PropertyBagId = new("55272A00-42CB-11CE-8135-00AA004BB851");

    [ComImport]
    [Guid("29840822-5B84-11D0-BD3B-00A0C911CE86")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface ICreateDevEnum
    {
        [PreserveSig]
        int CreateClassEnumerator([In] ref Guid category, out IEnumMoniker? enumerator, int flags);
    }

    [ComImport]
    [Guid("55272A00-42CB-11CE-8135-00AA004BB851")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IPropertyBag
    {
        [PreserveSig]
        int Read([MarshalAs(UnmanagedType.LPWStr)] string propertyName, out object? value, nint errorLog);

        [PreserveSig]
        int Write([MarshalAs(UnmanagedType.LPWStr)] string propertyName, ref object value);
    }

    public static IReadOnlyList<DirectShowDevice> EnumVideoDevices(bool includeStudio = false) =>
        Enumerate(VideoInputDeviceCategory, includeStudio);

    public static IReadOnlyList<DirectShowDevice> EnumAudioDevices(bool includeStudio = false) =>
        Enumerate(AudioInputDeviceCategory, includeStudio);

    private static List<DirectShowDevice> Enumerate(Guid category, bool includeStudio)
    {
        var devices = new List<DirectShowDevice>();
        if (!OperatingSystem.IsWindows()) return devices;
        var enumeratorType = Type.GetTypeFromCLSID(SystemDeviceEnum);
        if (enumeratorType is null || Activator.CreateInstance(enumeratorType) is not ICreateDevEnum deviceEnum) return devices;
        IEnumMoniker? monikers = null;
        try
        {
            // S_FALSE (1) with no enumerator means the category is empty.
            if (deviceEnum.CreateClassEnumerator(ref category, out monikers, 0) != 0 || monikers is null) return devices;
            var one = new IMoniker[1];
            while (monikers.Next(1, one, 0) == 0)
            {
                var moniker = one[0];
                try
                {
                    var bagId = PropertyBagId;
                    moniker.BindToStorage(null!, null, ref bagId, out var bagObject);
                    if (bagObject is not IPropertyBag bag) continue;
                    try
                    {
                        var name = Read(bag, "FriendlyName");
                        if (string.IsNullOrEmpty(name)) continue;
                        if (!includeStudio && StudioVirtualCamera.IsOwnDevice(name)) continue;
                        devices.Add(new DirectShowDevice(name, Read(bag, "DevicePath")));
                    }
                    finally
                    {
                        Marshal.ReleaseComObject(bag);
                    }
                }
                finally
                {
                    Marshal.ReleaseComObject(moniker);
                }
            }
        }
        finally
        {
            if (monikers is not null) Marshal.ReleaseComObject(monikers);
            Marshal.ReleaseComObject(deviceEnum);
        }
        return devices;
    }

    private static string? Read(IPropertyBag bag, string property) =>
        bag.Read(property, out var value, 0) == 0 ? value as string : null;
}
