/*
 * Drives the writer that saves each selected audio source as its own WAV file beside a recording.
 * Blocks are offered with microsecond timestamps, then FinishAsync runs. The tests check sample
 * data, the manifest, the partial file left on failure, and the Failed flag.
 */
using System.Buffers.Binary;
using System.Text.Json;
using SelvoNor.Studio;

namespace ElreRio.Tests.Studio;

public class StudioIndependentAudioTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for every test, so each test gets its own folder, which Dispose
    /// deletes.
    /// </summary>
    private readonly string _root = Path.Combine(Path.GetTempPath(), "studio-tracks-" + Guid.NewGuid().ToString("N"));

    public StudioIndependentAudioTests() => Directory.CreateDirectory(_root);

    public void Dispose() => Directory.Delete(_root, recursive: true);

    /// <summary>
    /// 4096 bytes of one repeated 16-bit sample. At the 4-byte frame that the data size check
    /// implies, this is 1024 frames, or about 21.333 ms at 48 kHz.
    /// </summary>
    private static byte[] Block(short value)
    {
        var bytes = new byte[4096];
        for (int offset = 0; offset < bytes.Length; offset += 2) BinaryPrimitives.WriteInt16LittleEndian(bytes.AsSpan(offset), value);
        return bytes;
    }

    [Fact]
    public async Task Tracks_are_written_as_wav_with_a_manifest_and_gaps_filled_with_silence()
    {
        string recording = Path.Combine(_root, "program.mp4");
        // Mask 0b11 selects sources 0 and 1, which the manifest names capture and microphone.
        var audio = new StudioIndependentAudio(recording, 0b11);
        // Timestamps are measured from this origin, so a block offered at 1_000_000 µs starts the
        // track at zero.
        audio.SelectProgramOrigin(1_000_000);

        Assert.True(audio.TryOffer(0, Block(7), 1_000_000));
        // One block later plus 10 ms of lost audio, which is padded with silence.
        Assert.True(audio.TryOffer(0, Block(7), 1_000_000 + 21_333 + 10_000));
        Assert.True(audio.TryOffer(1, Block(3), 1_000_000));
        // A 10-byte buffer is refused, and source 1's track still completes.
        Assert.False(audio.TryOffer(1, new byte[10], 1_100_000));
        await audio.FinishAsync();

        string directory = recording + ".audio-tracks";
        var capture = File.ReadAllBytes(Path.Combine(directory, "capture-001.wav"));
        Assert.Equal("RIFF", System.Text.Encoding.ASCII.GetString(capture, 0, 4));
        // Offset 40 holds the data chunk size in the 44-byte WAV header.
        int data = BinaryPrimitives.ReadInt32LittleEndian(capture.AsSpan(40));
        Assert.Equal(capture.Length - 44, data);
        // Two blocks give 2048 frames, plus 480 frames of padding, times 4 bytes per frame.
        Assert.Equal((2048 + 480) * 4, data);
        // The first frame after the first block is padding, so it reads 0.
        Assert.Equal(0, BinaryPrimitives.ReadInt16LittleEndian(capture.AsSpan(44 + 1024 * 4)));
        Assert.Equal(7, BinaryPrimitives.ReadInt16LittleEndian(capture.AsSpan(capture.Length - 2)));
        using var manifest = JsonDocument.Parse(File.ReadAllText(Path.Combine(directory, "complete.json")));
        Assert.Equal(new[] { "capture", "microphone" },
            manifest.RootElement.GetProperty("tracks").EnumerateArray().Select(track => track.GetProperty("name").GetString()));
    }

    [Fact]
    public async Task A_silent_masked_track_leaves_the_set_incomplete()
    {
        string recording = Path.Combine(_root, "program.mp4");
        var audio = new StudioIndependentAudio(recording, 0b11);
        audio.SelectProgramOrigin(0);
        audio.TryOffer(0, Block(1), 0);

        // Source 1 is in the mask but never receives audio, so finishing throws IOException.
        await Assert.ThrowsAsync<IOException>(audio.FinishAsync);

        Assert.True(audio.Failed);
        string directory = recording + ".audio-tracks";
        Assert.False(File.Exists(Path.Combine(directory, "complete.json")));
        // The unfinished track keeps its .partial.wav name, and no manifest is written.
        Assert.True(File.Exists(Path.Combine(directory, "capture-001.partial.wav")));
    }

    [Fact]
    public async Task A_clock_gap_over_250_ms_fails_the_recording()
    {
        string recording = Path.Combine(_root, "program.mp4");
        var audio = new StudioIndependentAudio(recording, 0b1);
        audio.SelectProgramOrigin(0);
        audio.TryOffer(0, Block(1), 0);
        // The first block ends near 21 ms, so the next one at 400 ms leaves a gap of about 379 ms.
        audio.TryOffer(0, Block(1), 400_000);
        await Assert.ThrowsAnyAsync<Exception>(audio.FinishAsync);
        Assert.True(audio.Failed);
    }

    [Fact]
    public void An_existing_destination_is_refused()
    {
        string recording = Path.Combine(_root, "program.mp4");
        Directory.CreateDirectory(recording + ".audio-tracks");
        // An existing track folder is refused, and a mask bit past the supported sources (bit 10)
        // is rejected.
        Assert.Throws<IOException>(() => new StudioIndependentAudio(recording, 1));
        Assert.Throws<ArgumentException>(() => new StudioIndependentAudio(Path.Combine(_root, "x.mp4"), 1u << 10));
    }
}
