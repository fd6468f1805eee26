/*
 * Checks the pieces of highlight feedback telemetry: round-tripping action wire codes, and a
 * ledger that appends one JSON line per accepted event only while telemetry is enabled. It also
 * checks the ledger's contract rules on the install id and version length, and the duration,
 * clip-count and score buckets.
 */
using System.Text.Json;
using SelvoNor.CoreLogic;

namespace ElreRio.Tests.Logic;

public sealed class HighlightFeedbackTests
{
    /// <summary>
    /// A well-formed UUID, as the contract needs for the install id; a value that is not a UUID is
    /// refused further down.
    /// </summary>
    private const string InstallId = "0f8fad5b-d9cb-469f-a165-70867728950e";

    [Fact]
    public void WireCodes_RoundTripForEveryAction()
    {
        foreach (var action in HighlightFeedbackNames.AllActions)
        {
            Assert.True(HighlightFeedbackNames.TryParseAction(action.RawValue(), out var parsed));
            Assert.Equal(action, parsed);
        }
        // Parsing goes by wire code, so the capitalised name Kept does not parse.
        Assert.False(HighlightFeedbackNames.TryParseAction("Kept", out _));
    }

    [Fact]
    public void Ledger_RecordsContractFieldsOnlyWhileEnabled()
    {
        var path = Path.Combine(Path.GetTempPath(), "elrerio-ledger-" + Guid.NewGuid().ToString("N") + ".jsonl");
        try
        {
            // Telemetry starts disabled, so the first Record returns false and creates no file.
            var ledger = new HighlightFeedbackLedger(false, path, null);
            var ev = new HighlightFeedbackEvent(InstallId, HighlightTelemetryPlatform.Windows, "1.2.3",
                HighlightFeedbackAction.Deleted, "hl-policy-2", Preset: HighlightPreset.Many,
                ScoreBucket: HighlightFeedbackLedger.ScoreBucketFor(0.25));
            Assert.False(ledger.Record(ev));
            Assert.False(File.Exists(path));

            // Enabling telemetry on the same instance takes effect from the next Record.
            ledger.IsTelemetryEnabled = true;
            Assert.True(ledger.Record(ev));
            // Single() proves that exactly one line was appended for the one accepted event.
            using var json = JsonDocument.Parse(File.ReadAllLines(path).Single());
            var root = json.RootElement;
            Assert.Equal("deleted", root.GetProperty("action").GetString());
            Assert.Equal("windows", root.GetProperty("platform").GetString());
            Assert.Equal("many", root.GetProperty("preset").GetString());
            // A score of 0.25 lands in 0.25_0.35, the bucket above that bound.
            Assert.Equal("0.25_0.35", root.GetProperty("scoreBucket").GetString());
            // Every written property must be on the allowed list, so a new event field that is not
            // added to the contract fails here.
            Assert.All(root.EnumerateObject(), p => Assert.Contains(p.Name, HighlightFeedbackContract.AllowedFields));
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void Ledger_RefusesEventsOutsideTheContract()
    {
        var ledger = new HighlightFeedbackLedger(true, null, null);
        Assert.False(ledger.Record(new HighlightFeedbackEvent("not-a-uuid", HighlightTelemetryPlatform.Windows,
            "1.0", HighlightFeedbackAction.Kept, "hl-policy-2")));
        // An app version one character longer than MaxAppVersionLength is refused.
        Assert.False(ledger.Record(new HighlightFeedbackEvent(InstallId, HighlightTelemetryPlatform.Windows,
            new string('9', HighlightFeedbackContract.MaxAppVersionLength + 1), HighlightFeedbackAction.Kept, "hl-policy-2")));
    }

    [Fact]
    public void Buckets_PlaceBoundsInTheUpperBucket()
    {
        // 60 s is still in S45To60 and 60.5 s moves to Gt60; 10 s falls in S10To20, 3 clips in
        // TwoToThree, 7 clips in SevenPlus, and a NaN score in the lowest bucket.
        Assert.Equal(HighlightDurationSecBucket.S45To60, HighlightFeedbackLedger.DurationSecBucketFor(60));
        Assert.Equal(HighlightDurationSecBucket.Gt60, HighlightFeedbackLedger.DurationSecBucketFor(60.5));
        Assert.Equal(HighlightDurationSecBucket.S10To20, HighlightFeedbackLedger.DurationSecBucketFor(10));
        Assert.Equal(HighlightClipCountBucket.TwoToThree, HighlightFeedbackLedger.ClipCountBucketFor(3));
        Assert.Equal(HighlightClipCountBucket.SevenPlus, HighlightFeedbackLedger.ClipCountBucketFor(7));
        Assert.Equal(HighlightScoreBucket.B0_0_0_25, HighlightFeedbackLedger.ScoreBucketFor(double.NaN));
    }
}
