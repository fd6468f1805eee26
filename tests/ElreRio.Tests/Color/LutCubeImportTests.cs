using System.Reflection;
using System.Text;
using SelvoNor.Lut;
using SelvoNor.ViewModels;

namespace ElreRio.Tests.Color;

// The .cube import of the LUT workshop (MainViewModel.ImportCustomLutAsync): the picked file is
// read into a bounded buffer, and only the bytes read are parsed into the canonical payload that
// goes to the renderer.
public sealed class LutCubeImportTests
{
    private const BindingFlags Private = BindingFlags.Static | BindingFlags.NonPublic;

    private static async Task<CanonicalLutPayload> Import(Stream file)
    {
        var read = (Task<(byte[] Buffer, int Length)>)typeof(MainViewModel)
            .GetMethod("ReadBoundedLutSourceAsync", Private)!.Invoke(null, new object[] { file })!;
        var source = await read;
        return await (Task<CanonicalLutPayload>)typeof(MainViewModel)
            .GetMethod("ParseLutCubeAsync", Private)!.Invoke(null, new object[] { source })!;
    }

    [Fact]
    public async Task Import_ParsesOnlyTheFileBytesIntoTheCanonicalPayload()
    {
        var text = new StringBuilder("TITLE \"Warm\"\nLUT_3D_SIZE 16\n");
        for (var i = 0; i < 16 * 16 * 16; i++) text.Append("0.25 0.5 0.75\n");
        var bytes = Encoding.UTF8.GetBytes(text.ToString());

        var payload = await Import(new MemoryStream(bytes));

        Assert.Equal("Warm", payload.Title);
        Assert.Equal(16, payload.Dimension);
        Assert.Equal(bytes.Length, payload.SourceByteSize);
        Assert.Equal(36 + 16 * 16 * 16 * 12, payload.Bytes.Length);
    }

    [Fact]
    public async Task Import_OfAFileOver16MiB_IsRefusedAsTooLarge()
    {
        var error = await Assert.ThrowsAsync<LutCubeValidationException>(
            () => Import(new MemoryStream(new byte[16 * 1024 * 1024 + 1])));
        Assert.Equal("file_too_large", error.Category);
    }
}
