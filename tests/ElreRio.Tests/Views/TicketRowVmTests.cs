/*
 * Exercises TicketRowVm's label properties and its conversion to and from MyTicketSummary. Iso
 * builds round-trip "O" timestamps relative to DateTime.UtcNow. The assertions compare one label
 * with another rather than with fixed text, so they depend on neither the exact clock nor the
 * localized wording.
 */
using SelvoNor.Helpers;
using SelvoNor.Services;
using SelvoNor.Views;

namespace ElreRio.Tests.Views;

public class TicketRowVmTests
{
    private static string Iso(TimeSpan ago) => (DateTime.UtcNow - ago).ToString("O");

    [Fact]
    public void UnknownStatusReadsAsPending()
    {
        // "reopened" is not a known status, so it shows the same label as "pending", while
        // "answered" shows its own.
        var pending = new TicketRowVm { Status = "pending" }.StatusLabel;

        Assert.Equal(pending, new TicketRowVm { Status = "reopened" }.StatusLabel);
        Assert.NotEqual(pending, new TicketRowVm { Status = "answered" }.StatusLabel);
    }

    [Fact]
    public void LastUpdateUsesTheLastMessageBeforeTheSubmissionTime()
    {
        // LastMessageAt from 2 hours ago takes the place of a SubmittedAt from 20 days ago. The
        // label therefore equals that of a row submitted 2 hours ago.
        var withReply = new TicketRowVm { SubmittedAt = Iso(TimeSpan.FromDays(20)), LastMessageAt = Iso(TimeSpan.FromHours(2)) };
        var submittedOnly = new TicketRowVm { SubmittedAt = Iso(TimeSpan.FromHours(2)) };

        Assert.Equal(submittedOnly.LastUpdateLabel, withReply.LastUpdateLabel);
        Assert.NotEqual(new TicketRowVm { SubmittedAt = Iso(TimeSpan.FromDays(20)) }.LastUpdateLabel, withReply.LastUpdateLabel);
    }

    [Fact]
    public void LastUpdateTruncatesToTheWholeUnit()
    {
        // 90 and 61 minutes both read as one hour, so the value is truncated, not rounded
        // (rounding would give 2 for 90).
        var ninetyMinutes = new TicketRowVm { SubmittedAt = Iso(TimeSpan.FromMinutes(90)) }.LastUpdateLabel;

        Assert.Equal(new TicketRowVm { SubmittedAt = Iso(TimeSpan.FromMinutes(61)) }.LastUpdateLabel, ninetyMinutes);
        Assert.Contains("1", ninetyMinutes);
    }

    [Theory]
    [InlineData("")]
    [InlineData("not a date")]
    public void MissingOrUnreadableTimeGivesNoLabel(string submittedAt)
    {
        // An empty or unparsable time gives an empty label instead of an error.
        Assert.Equal("", new TicketRowVm { SubmittedAt = submittedAt }.LastUpdateLabel);
    }

    [Fact]
    public void RowFromSummaryFillsAnEmptyDescriptionAndRoundTrips()
    {
        // The empty description becomes the localized no_description text. ToSummary then gives
        // back a record equal to the input except for that field.
        var summary = new MyTicketSummary("T-123456-AB12", "2026-01-02T03:04:05Z", "2026-01-03T00:00:00Z", "", "answered", true, 2);

        var row = TicketRowVm.From(summary);

        Assert.Equal(L.Get("my_tickets.no_description"), row.UserDescription);
        Assert.Equal(summary with { UserDescription = row.UserDescription }, row.ToSummary());
    }
}
