/*
 * Drives HighlightShadowRecorder through an enable check, a root directory provider and injected
 * clocks. While enabled, fed frames, hints and clips go into a session directory. A forced
 * finalize writes result.json and preset.txt, raises SessionFinished and resets the live counters.
 * A session that has lost its result can be rebuilt from its records once, and a disabled recorder
 * records nothing even when its root provider throws.
 */
using SelvoNor.CoreLogic;

namespace ElreRio.Tests.Logic;

public sealed class HighlightShadowRecorderTests
{
    [Fact]
    public void Session_RecordsFramesAndWritesAResultTheInboxReads()
    {
        var root = Path.Combine(Path.GetTempPath(), "elrerio-shadow-" + Guid.NewGuid().ToString("N"));
        try
        {
            // The MonotonicSeconds lambda captures now, so changing the variable moves the
            // recorder's clock; the wall clock stays fixed.
            var now = 0.0;
            var recorder = new HighlightShadowRecorder(() => true, () => root,
                new HighlightShadowRecorderOptions { MonotonicSeconds = () => now, WallClock = () => new DateTimeOffset(2026, 1, 2, 3, 4, 5, TimeSpan.Zero) });
            HighlightShadowSessionSummary? finished = null;
            recorder.SessionFinished += s => finished = s;
            // A 64 by 36 Gray8 frame with a stride of 64, one byte per pixel.
            var frame = new byte[64 * 36];
            for (var i = 0; i < 20; i++)
            {
                now = i * 0.5;
                // The frames alternate between dark (10) and bright (200) every half second, so
                // over 20 frames the content changes from 0 to 9.5 s.
                Array.Fill(frame, (byte)(i % 2 == 0 ? 10 : 200));
                recorder.FeedFrame(frame, 64, 36, 64, HighlightPixelFormat.Gray8);
            }
            var directory = recorder.ActiveSessionDirectory;
            Assert.NotNull(directory);
            // The session time follows the injected clock: the last frame came at 19 × 0.5 = 9.5
            // s.
            Assert.Equal(9.5, recorder.CurrentSessionTime());

            // Finalizing completes before it returns: the directory is cleared and SessionFinished
            // has fired by the next assertion.
            recorder.ForceFinalizeCurrentSession();

            Assert.Null(recorder.ActiveSessionDirectory);
            Assert.NotNull(finished);
            Assert.Equal(directory, finished!.Directory);
            // 20 frames must give at least 9 records; the exact count is not fixed.
            Assert.True(finished.Records >= 9);
            // result.json must parse with HighlightV21InboxCodec, which the inbox uses to read it.
            Assert.NotNull(HighlightV21InboxCodec.ParseResult(File.ReadAllText(Path.Combine(directory!, "result.json"))));
            Assert.Equal("balanced", File.ReadAllText(Path.Combine(directory!, "preset.txt")));

            // A session whose result is lost is completed again from its stored records.
            File.Delete(Path.Combine(directory!, "result.json"));
            // With result.json gone, recovery returns a result and writes the given preset to
            // preset.txt.
            Assert.NotNull(HighlightShadowRecorder.RecoverStaleSession(directory!, HighlightPreset.Many, null));
            Assert.Equal("many", File.ReadAllText(Path.Combine(directory!, "preset.txt")));
            // After the first recovery a second call returns null, whatever preset it is given.
            Assert.Null(HighlightShadowRecorder.RecoverStaleSession(directory!, HighlightPreset.Few, null));
        }
        finally
        {
            if (Directory.Exists(root)) Directory.Delete(root, recursive: true);
        }
    }

    [Fact]
    public void Disabled_RecordsNothing()
    {
        // The enable check returns false, so the throwing root provider is never allowed to fail
        // the feed calls.
        var recorder = new HighlightShadowRecorder(() => false, () => throw new InvalidOperationException());
        recorder.FeedFrame(new byte[64 * 36], 64, 36, 64, HighlightPixelFormat.Gray8);
        recorder.FeedAudioLevel(0.5);
        Assert.Null(recorder.ActiveSessionDirectory);
        // Kill maps to combat, and a null category maps to other.
        Assert.Equal("combat", HighlightShadowRecorder.NormalizeSemanticCategory("Kill"));
        Assert.Equal("other", HighlightShadowRecorder.NormalizeSemanticCategory(null));
    }

    [Fact]
    public void LivePulse_CountsHintsAndOnlyManualMarks_OfTheActiveSession()
    {
        var root = Path.Combine(Path.GetTempPath(), "elrerio-shadow-" + Guid.NewGuid().ToString("N"));
        try
        {
            var now = 0.0;
            var recorder = new HighlightShadowRecorder(() => true, () => root,
                new HighlightShadowRecorderOptions { MonotonicSeconds = () => now });
            // A hint and clips registered before any frame still count toward the active session.
            recorder.FeedSemanticHint("kill", 0.9);
            recorder.RegisterLiveClip("a.mp4", 10, HighlightLiveTrigger.Manual, null, 1);
            // The Audio-triggered clip is not counted as a mark; only the Manual one is.
            recorder.RegisterLiveClip("b.mp4", 10, HighlightLiveTrigger.Audio, null, 2);
            now = 0.5;
            // The level fed at 0.5 s becomes LatestAudioRms.
            recorder.FeedAudioLevel(0.42);

            Assert.Equal(1, recorder.ActiveHintCount);
            Assert.Equal(1, recorder.ActiveMarkCount);
            Assert.Equal(0.42, recorder.LatestAudioRms);

            recorder.ForceFinalizeCurrentSession();
            // Finalizing resets both counters to zero.
            Assert.Equal(0, recorder.ActiveHintCount);
            Assert.Equal(0, recorder.ActiveMarkCount);
        }
        finally
        {
            if (Directory.Exists(root)) Directory.Delete(root, recursive: true);
        }
    }
}
