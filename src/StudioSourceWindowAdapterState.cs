/*
 * Abstract base holding a desktop window handle, its process ID and a capture item key, all
 * init-only, with the key defaulting to an empty string rather than null.
 */
using System.Runtime.Versioning;
using Windows.Graphics;
using Windows.UI.WindowManagement;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SelvoNor.Interop;
using SelvoNor.Services;
using SelvoNor.Views;
using SelvoNor.Studio;

namespace SelvoNor;

[SupportedOSPlatform("windows10.0.17763.0")]
internal abstract class StudioSourceWindowAdapterState
{
    public nint DesktopWindowHandle { get; init; }
    public uint DesktopProcessId { get; init; }
    public string CaptureItemKey { get; init; } = "";
}
