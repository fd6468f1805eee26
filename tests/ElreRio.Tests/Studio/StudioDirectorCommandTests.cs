/*
 * Reads the real main window XAML by walking up from the test binaries, so a renamed or unroutable
 * menu tag fails here. The other tests drive the scene editor, the workspace delete rule,
 * recording path allocation and the saved-recording receipt directly. Temporary files are removed
 * in finally blocks.
 */
using System.Text.RegularExpressions;
using SelvoNor.CoreLogic;
using SelvoNor.Studio;

namespace ElreRio.Tests.Studio;

/// <summary>
/// The director items of the main window's title bar (MainWindow.xaml Tag -> TitleBarMenuCommands ->
/// MainPage.ExecuteAppCommandAsync): DirectorCommandPolicy hands the Director* commands to the studio
/// window only in director mode, opens director mode with ShowDirector, and keeps the light studio to
/// single view. Promote and the Delete key edit the draft; the studio recording names its file under
/// the output folder and is reported saved only once written.
/// </summary>
public class StudioDirectorCommandTests
{
    /// <summary>
    /// Climbs from the build output folder towards the file system root and returns the first
    /// match, so the test works at any output depth. It throws FileNotFoundException once no
    /// ancestor holds the file.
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

    [Fact]
    public void Director_menu_items_reach_the_studio_only_in_director_mode()
    {
        // Captures every Tag value that starts with Director. DirectorMode is removed because it
        // resolves to ShowDirector, which must also run outside director mode.
        var tags = Regex.Matches(RepoFile("src/MainWindow.xaml"), "Tag=\"(Director[A-Za-z]*)\"")
            .Select(match => match.Groups[1].Value)
            .Where(tag => tag != "DirectorMode")
            .ToList();
        // Adding or removing a director item in the XAML means updating this count.
        Assert.Equal(8, tags.Count);
        Assert.All(tags, tag =>
        {
            Assert.True(TitleBarMenuCommands.TryResolve(tag, out var command), tag);
            Assert.True(DirectorCommandPolicy.IsDirectorCommand(command), tag);
            Assert.False(DirectorCommandPolicy.CanExecute(command, directorMode: false), tag);
            Assert.True(DirectorCommandPolicy.CanExecute(command, directorMode: true), tag);
        });

        Assert.True(TitleBarMenuCommands.TryResolve("DirectorMode", out var show));
        Assert.Equal(AppCommandId.ShowDirector, show);
        Assert.False(DirectorCommandPolicy.IsDirectorCommand(show));
        // ShowDirector is what switches director mode on, so it has to be executable while
        // director mode is still off.
        Assert.True(DirectorCommandPolicy.CanExecute(show, directorMode: false));

        Assert.True(TitleBarMenuCommands.TryResolve("LightStudio", out var light));
        Assert.False(DirectorCommandPolicy.IsDirectorCommand(light));
        Assert.True(DirectorCommandPolicy.CanExecute(light, directorMode: false));
        // The light studio is the reverse of the director items: it is allowed only outside
        // director mode.
        Assert.False(DirectorCommandPolicy.CanExecute(light, directorMode: true));
    }

    [Fact]
    public void Promote_swaps_the_picture_into_the_main_place_and_a_checkpoint_puts_it_back()
    {
        var editor = new StudioSceneEditor();
        editor.Add(new StudioSceneLayer
        {
            Source = 1, Kind = StudioSourceKind.Camera, Identity = "cam-1", Name = "Cam 1", Layout = StudioLayout.Default(1)
        });
        // Taken before the promote so the restore at the end can bring back the draft as it was.
        var checkpoint = editor.CaptureCheckpoint();

        Assert.True(editor.PromoteToMainPicture(1));

        // Promoting source 1 moves it to the front, giving [0, 1] -> [1, 0].
        Assert.Equal([1, 0], editor.Draft.Layers.Select(layer => layer.Source));
        var promoted = editor.Draft.Layers[0];
        Assert.True(promoted.IsLayoutPrimary);
        Assert.Equal(StudioLayout.Default(0), promoted.Layout);
        // The two layers trade layouts: the promoted one takes slot 0's default and the demoted
        // one takes slot 1's.
        Assert.Equal(StudioLayout.Default(1), editor.Draft.Layers[1].Layout);
        Assert.Null(editor.Draft.Layers[1].IsLayoutPrimary);
        // Promoting the layer that already leads returns false, and so does a source that has no
        // layer.
        Assert.False(editor.PromoteToMainPicture(1));
        Assert.False(editor.PromoteToMainPicture(5));

        // A failed apply (PromoteToMainPictureAndSwitchAsync) restores the editor as it was.
        editor.RestoreCheckpoint(checkpoint);
        Assert.Equal([0, 1], editor.Draft.Layers.Select(layer => layer.Source));
        Assert.Equal(StudioLayout.Default(1), editor.Draft.Layers[1].Layout);
    }

    [Fact]
    public void Delete_key_removes_only_an_auxiliary_picture_while_the_editor_holds_focus()
    {
        // StudioWindow.OnWorkspaceKeyDown asks this before RemoveAuxiliary.
        Assert.True(StudioWorkspacePolicy.CanDeleteAuxiliary(3, false, false, editorFocused: true, false, false));
        // With every other argument the same, 3 is accepted while 0 and 8 are refused.
        Assert.False(StudioWorkspacePolicy.CanDeleteAuxiliary(0, false, false, true, false, false));
        Assert.False(StudioWorkspacePolicy.CanDeleteAuxiliary(8, false, false, true, false, false));
        // Each of these lines changes one flag from the accepted case, and each change alone is
        // enough to refuse the delete.
        Assert.False(StudioWorkspacePolicy.CanDeleteAuxiliary(3, false, false, editorFocused: false, false, false));
        Assert.False(StudioWorkspacePolicy.CanDeleteAuxiliary(3, false, false, true, textInputFocused: true, false));
        Assert.False(StudioWorkspacePolicy.CanDeleteAuxiliary(3, false, gesture: true, true, false, false));
    }

    [Fact]
    public void Program_recording_is_an_mp4_named_in_the_output_folder()
    {
        var directory = Path.Combine(Path.GetTempPath(), "studio-out");
        var id = Guid.NewGuid();

        var path = StudioRecordingPath.Allocate(directory, new DateTime(2026, 3, 4, 5, 6, 7), id);

        // The directory comes back as a full path even if it was given in another form.
        Assert.Equal(Path.GetFullPath(directory), Path.GetDirectoryName(path));
        // The name is a fixed prefix, the date as year-month-day and the time as
        // hour-minute-second (all zero-padded), then the id in N form: 32 hex digits with no
        // dashes.
        Assert.Equal($"Pririlia-Program-20260304-050607-{id:N}.mp4", Path.GetFileName(path));
        // A blank directory and an empty Guid are each rejected with ArgumentException.
        Assert.Throws<ArgumentException>(() => StudioRecordingPath.Allocate(" ", DateTime.Now, id));
        Assert.Throws<ArgumentException>(() => StudioRecordingPath.Allocate(directory, DateTime.Now, Guid.Empty));
    }

    [Fact]
    public async Task Recording_is_reported_saved_only_when_both_writers_finish_and_the_file_stands()
    {
        var path = Path.Combine(Path.GetTempPath(), "studio-receipt-" + Guid.NewGuid().ToString("N") + ".mp4");
        try
        {
            // Both writers have finished but the file does not exist yet, so no path is returned.
            Assert.Null(await StudioRecordingReceipt.WaitForSavedAsync(path, Task.CompletedTask, Task.CompletedTask, () => true));
            await File.WriteAllBytesAsync(path, [0]);
            Assert.Equal(path, await StudioRecordingReceipt.WaitForSavedAsync(path, Task.CompletedTask, Task.CompletedTask, () => true));
            // The file exists and both writers are done, but the callback returns false, so the
            // result is still null.
            Assert.Null(await StudioRecordingReceipt.WaitForSavedAsync(path, Task.CompletedTask, Task.CompletedTask, () => false));
            // A faulted second writer gives null rather than an exception reaching the caller.
            Assert.Null(await StudioRecordingReceipt.WaitForSavedAsync(path, Task.CompletedTask,
                Task.FromException(new IOException("separate audio failed")), () => true));
        }
        finally
        {
            // File.Delete does not throw when the file is already absent.
            File.Delete(path);
        }
    }
}
