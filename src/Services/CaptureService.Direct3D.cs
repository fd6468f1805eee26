using SelvoNor.Helpers;
using SelvoNor.Models;
using Vortice.Direct3D;
using Vortice.Direct3D11;

namespace SelvoNor.Services;

// The Direct3D 11 device that the Media Foundation source reader decodes on, and the start check
// that the device being opened is still wanted.
public sealed partial class CaptureService
{
    // IMFDXGIDeviceManager::ResetDevice: the 8th entry of its vtable.
    private const int DxgiDeviceManagerResetDeviceSlot = 7;

    /// <summary>
    /// Creates a video-capable D3D11 device and a DXGI device manager bound to it, for the GPU
    /// pipeline of the MF source reader. False leaves the CPU path in place.
    /// </summary>
    private unsafe bool InitD3D11ForMF()
    {
        try
        {
            var result = D3D11.D3D11CreateDevice(
                null,
                DriverType.Hardware,
                DeviceCreationFlags.VideoSupport | DeviceCreationFlags.BgraSupport,
                [FeatureLevel.Level_11_1, FeatureLevel.Level_11_0],
                out ID3D11Device? device,
                out ID3D11DeviceContext? context);
            if (result.Failure || device is null)
            {
                context?.Dispose();
                device?.Dispose();
                return false;
            }
            _d3dDevice = device;
            _d3dContext = context;

            // The source reader uses the device from its own threads.
            using (var multithread = device.QueryInterfaceOrNull<ID3D11Multithread>())
            {
                multithread?.SetMultithreadProtected(true);
            }

            int hr = MFCreateDXGIDeviceManager(out _dxgiResetToken, out _dxgiManagerPtr);
            if (hr < 0 || _dxgiManagerPtr == 0)
            {
                Logger.Log("Capture", $"MFCreateDXGIDeviceManager failed hr=0x{hr:X8}");
                CleanupD3D11();
                return false;
            }
            var resetDevice = (delegate* unmanaged[Stdcall]<nint, nint, uint, int>)
                (*(nint**)_dxgiManagerPtr)[DxgiDeviceManagerResetDeviceSlot];
            hr = resetDevice(_dxgiManagerPtr, device.NativePointer, _dxgiResetToken);
            if (hr < 0)
            {
                Logger.Log("Capture", $"IMFDXGIDeviceManager.ResetDevice failed hr=0x{hr:X8}");
                CleanupD3D11();
                return false;
            }

            RegisterManagedGpuBudgetDevice();
            _d3dGpuPipelineActive = true;
            return true;
        }
        catch (Exception ex)
        {
            Logger.Log("Capture", $"D3D11 device for MF unavailable: {ex.Message}");
            CleanupD3D11();
            return false;
        }
    }

    /// <summary>
    /// A start step goes on only while the service can still open a device. Whether the device is
    /// still plugged in is judged by the view model's presence snapshot before the start is asked
    /// for.
    /// </summary>
    private void EnsureDeviceStillPresentForStart(CaptureDevice device, string stage)
    {
        ArgumentNullException.ThrowIfNull(device);
        if (IsDisposed)
        {
            throw new OperationCanceledException(
                $"capture_start_{stage}_service_disposed device='{device.Name}'");
        }
    }
}
