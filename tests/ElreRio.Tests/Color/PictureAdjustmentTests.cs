using System.Reflection;
using System.Runtime.CompilerServices;
using SelvoNor.Models;
using SelvoNor.Services;
using SelvoNor.ViewModels;

namespace ElreRio.Tests.Color;

// Picture adjustments: a filter preset or the sidebar's brightness/contrast/saturation edit goes
// through MainViewModel.ApplyFilterToCaptureService to the capture service, whose software path
// bakes brightness and contrast into a byte table. The view model is made without its WinUI-bound
// constructor; the capture service it is given has no device.
public sealed class PictureAdjustmentTests
{
    private const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;

    private static (MainViewModel Vm, CaptureService Capture) NewViewModel()
    {
        var vm = (MainViewModel)RuntimeHelpers.GetUninitializedObject(typeof(MainViewModel));
        var capture = (CaptureService)RuntimeHelpers.GetUninitializedObject(typeof(CaptureService));
        typeof(MainViewModel).GetField("_captureService", Private)!.SetValue(vm, capture);
        return (vm, capture);
    }

    [Fact]
    public void StandardPreset_ReachesTheCaptureService()
    {
        var (vm, capture) = NewViewModel();

        vm.SelectFilterCommand.Execute(0);

        Assert.Equal(0, vm.ActiveFilterIndex);
        Assert.Equal((0.0, 1.0, 1.0), (capture.FilterBrightness, capture.FilterContrast, capture.FilterSaturation));
    }

    [Fact]
    public void CustomEdit_IsBakedIntoTheSoftwareTable()
    {
        var (vm, capture) = NewViewModel();
        vm.ActiveFilter = new FilterPreset { Name = "custom", Brightness = 0.1, Contrast = 1.5, Saturation = 1.2 };

        vm.ApplyFilterToCaptureService();
        typeof(CaptureService).GetMethod("RebuildLUT", Private)!.Invoke(capture, null);

        Assert.Equal(1.2, capture.FilterSaturation);
        var table = (byte[])typeof(CaptureService).GetField("_brightnessLUT", Private)!.GetValue(capture)!;
        Assert.Equal(153, table[128]);
        Assert.Equal(0, table[0]);
        Assert.Equal(255, table[255]);
    }
}
