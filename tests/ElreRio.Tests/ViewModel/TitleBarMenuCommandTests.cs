/*
 * Reads MainWindow.xaml and a MainPage code file as plain text from the source tree and checks
 * them with regular expressions, so no WinUI loading is needed. The Tag values found on each click
 * handler are fed to TitleBarMenuCommands. Title-bar tags must pass TryResolve. Each hub tag is
 * mapped by V21Action, and its result must be one of the page's string case labels.
 */
using System.Text.RegularExpressions;
using SelvoNor.CoreLogic;

namespace ElreRio.Tests.ViewModel;

// Every title-bar menu item of MainWindow.xaml reaches a command: the items on
// OnTitleBarCommandClick resolve to an AppCommandId, the enhancement hub's items on
// OnV21MenuCommandClick to an action MainPage.ExecuteV21MenuAction handles.
public sealed class TitleBarMenuCommandTests
{
    /// <summary>
    /// Walks from the test output folder up through each parent until the relative path exists
    /// there. It throws FileNotFoundException once it passes the root.
    /// </summary>
    private static string RepoFile(string relative)
    {
        for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
        {
            var path = Path.Combine(dir.FullName, relative);
            if (File.Exists(path)) return File.ReadAllText(path);
        }
        throw new FileNotFoundException(relative);
    }

    /// <summary>
    /// Each "&lt;…&gt;" element that has exactly Click="handler" yields its Tag value. For example,
    /// &lt;MenuFlyoutItem Tag="About" Click="OnTitleBarCommandClick"/&gt; gives "About". An element
    /// with no Tag gives "", because a failed Match has an empty Groups[1].Value.
    /// </summary>
    private static IEnumerable<string> TagsOn(string xaml, string handler) =>
        Regex.Matches(xaml, "<[^>]*>")
            .Select(m => m.Value)
            .Where(element => element.Contains($"Click=\"{handler}\""))
            .Select(element => Regex.Match(element, "Tag=\"([^\"]*)\"").Groups[1].Value);

    [Fact]
    public void EveryTitleBarItem_ResolvesToACommand()
    {
        var tags = TagsOn(RepoFile("src/MainWindow.xaml"), "OnTitleBarCommandClick").ToList();
        // NotEmpty guards against a regex that finds nothing, which would let Assert.All pass with
        // no items checked.
        Assert.NotEmpty(tags);
        Assert.All(tags, tag => Assert.True(TitleBarMenuCommands.TryResolve(tag, out _), tag));

        Assert.True(TitleBarMenuCommands.TryResolve("About", out var about));
        Assert.Equal(AppCommandId.ShowAbout, about);
        Assert.True(TitleBarMenuCommands.TryResolve("ToggleRecording", out var record));
        Assert.Equal(AppCommandId.ToggleRecording, record);
        Assert.False(TitleBarMenuCommands.TryResolve("NoSuchCommand", out _));
    }

    [Fact]
    public void EveryHubItem_NamesAnActionThePageHandles()
    {
        // The handled set holds every `case "Name":` label in the file, from any switch it
        // contains.
        var handled = Regex.Matches(RepoFile("src/Views/MainPage.MenuNoticesAndToolbar.xaml.cs"), "case \"([A-Za-z0-9]+)\":")
            .Select(m => m.Groups[1].Value)
            .ToHashSet();
        var tags = TagsOn(RepoFile("src/MainWindow.xaml"), "OnV21MenuCommandClick").ToList();
        Assert.NotEmpty(tags);
        Assert.All(tags, tag => Assert.Contains(TitleBarMenuCommands.V21Action(tag), handled));
    }
}
