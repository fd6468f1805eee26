/*
 * Runs sample adb devices output through AdbDeviceListParser, checking both the parsing and the
 * choice of a ready device.
 */
using SelvoNor.CoreLogic;

namespace ElreRio.Tests.Logic;

public sealed class AdbDeviceListParserTests
{
    /// <summary>
    /// Combines daemon noise, a header, one serial listed twice with different states, a model with
    /// an underscore and a line without a tab, all with CRLF endings.
    /// </summary>
    private const string Output =
        "* daemon started successfully\r\n" +
        "List of devices attached\r\n" +
        "R5CT1\tunauthorized usb:1-1 transport_id:3\r\n" +
        "emulator-5554\tdevice product:sdk model:Pixel_7 transport_id:1\r\n" +
        "R5CT1\tdevice\r\n" +
        "lonely\r\n";

    [Fact]
    public void Parse_SkipsNoiseKeepsFirstEntryPerSerialAndReadsModel()
    {
        var devices = AdbDeviceListParser.Parse(Output);

        // Two devices remain: the first entry for R5CT1 wins, so it stays Unauthorized, and the
        // lines without a device entry are dropped.
        Assert.Equal(2, devices.Count);
        Assert.Equal(AdbDeviceConnectionState.Unauthorized, devices[0].State);
        // The model is read from the model: field, with its underscore shown as a space; a line
        // without that field leaves Model null.
        Assert.Equal("Pixel 7", devices[1].Model);
        Assert.Null(devices[0].Model);
        Assert.Empty(AdbDeviceListParser.Parse("  "));
    }

    [Fact]
    public void Selection_PrefersReadyAndKeepsPreviousOnlyWhileReady()
    {
        var devices = AdbDeviceListParser.Parse(Output);

        Assert.Equal("emulator-5554", AdbDeviceListParser.Preferred(devices)!.Serial);
        // The previous choice, R5CT1, is not ready, so selection falls back to the ready emulator
        // instead of keeping it.
        Assert.Equal("emulator-5554", AdbDeviceListParser.SelectReady(devices, "R5CT1")!.Serial);
        Assert.Null(AdbDeviceListParser.Preferred([]));
        // A list holding only an offline device gives null rather than a device that is not ready.
        Assert.Null(AdbDeviceListParser.SelectReady(AdbDeviceListParser.Parse("x\toffline\n"), null));
    }
}
