/*
 * Checks two helpers of the desktop sender: pulling H.264 parameter sets out of an Annex B frame,
 * and converting captured audio to 16-bit PCM.
 */
using NAudio.Wave;
using SelvoNor.Services;

namespace ElreRio.Tests.Services;

public sealed class WindowsDesktopSenderServiceTests
{
    [Fact]
    public void Configuration_KeepsOnlySpsAndPpsWithFourByteStartCodes()
    {
        byte[] frame =
        [
            0, 0, 0, 1, 0x67, 0xAA, 0xBB,   // SPS, 4-byte start code
            0, 0, 1, 0x68, 0xCC,            // PPS, 3-byte start code
            0, 0, 0, 1, 0x65, 0x01, 0x02,   // IDR slice
        ];
        // The NAL type is the low five bits of the byte after a start code: 0x67 is 7 (SPS), 0x68
        // is 8 (PPS) and 0x65 is 5 (IDR). The PPS comes back with a four-byte start code and the
        // slice is dropped.
        Assert.Equal(new byte[] { 0, 0, 0, 1, 0x67, 0xAA, 0xBB, 0, 0, 0, 1, 0x68, 0xCC },
            WindowsDesktopSenderService.ExtractAnnexBConfiguration(frame));
        Assert.Empty(WindowsDesktopSenderService.ExtractAnnexBConfiguration(new byte[] { 0, 0, 1, 0x41, 0x9A }));
        Assert.Empty(WindowsDesktopSenderService.ExtractAnnexBConfiguration(new byte[] { 0x67, 0xAA }));
    }

    [Fact]
    public void AudioConversion_ScalesAndClampsFloatsAndPassesPcmThrough()
    {
        var floats = new byte[12];
        BitConverter.GetBytes(1.0f).CopyTo(floats, 0);
        BitConverter.GetBytes(-1.5f).CopyTo(floats, 4);
        BitConverter.GetBytes(0.5f).CopyTo(floats, 8);
        // 1.0 maps to 32767, -1.5 is clamped to -32768 and 0.5 gives 16384; 24-bit input below
        // yields an empty array.
        var pcm = WindowsDesktopSenderService.ConvertToPcm16(floats, WaveFormat.CreateIeeeFloatWaveFormat(48000, 2));
        Assert.Equal(new short[] { 32767, -32768, 16384 },
            Enumerable.Range(0, 3).Select(i => BitConverter.ToInt16(pcm, i * 2)).ToArray());

        byte[] pcm16 = [1, 2, 3, 4];
        Assert.Equal(pcm16, WindowsDesktopSenderService.ConvertToPcm16(pcm16, new WaveFormat(48000, 16, 2)));
        Assert.Empty(WindowsDesktopSenderService.ConvertToPcm16(pcm16, new WaveFormat(48000, 24, 2)));
    }
}
