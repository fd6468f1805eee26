/*
 * Checks FeatureSearchDialog.Entry on its own. Display puts a non-empty shortcut four spaces after
 * the label and shows the bare label when the shortcut is empty. Matches compares a query against
 * the label and the keywords without regard to case.
 */
using SelvoNor.Views;

namespace ElreRio.Tests.Views;

public class FeatureSearchDialogTests
{
    [Fact]
    public void EntryShowsItsShortcutRightOfTheLabel()
    {
        Assert.Equal("Screenshot    Ctrl+S", new FeatureSearchDialog.Entry("Screenshot", "Ctrl+S", null).Display);
        Assert.Equal("Screenshot", new FeatureSearchDialog.Entry("Screenshot", "", null).Display);
    }

    [Theory]
    [InlineData("SHOT", true)]
    [InlineData("capture", true)]
    [InlineData("record", false)]
    public void QueryMatchesLabelOrKeywordsIgnoringCase(string query, bool expected)
    {
        // "SHOT" matches inside the label "Screenshot", "capture" matches the keyword "Capture",
        // and "record" matches neither.
        var entry = new FeatureSearchDialog.Entry("Screenshot", "Ctrl+S", null, "Capture still image");

        Assert.Equal(expected, entry.Matches(query));
    }
}
