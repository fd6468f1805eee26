/*
 * Shows a modal dialog of studio presets kept in a folder under local app data: the user can save
 * the current state under a name, import a preset file, and restore, export or delete each listed
 * preset. Every button action goes through one local Busy gate, which disables the panel, hides
 * the error text, runs the action, rebuilds the list, and shows the error text if anything throws.
 * A static flag makes a second call return at once while a dialog is already open.
 */
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using SelvoNor.Helpers;
using SelvoNor.Lut;
using SelvoNor.ViewModels;

namespace SelvoNor.Controls;

internal static class StudioPresetDialog
{
    /// <summary>
    /// Stays true for the whole life of one dialog, including while it is on screen.
    /// </summary>
    private static bool _presetLibraryOpen;

    internal static async Task ShowAsync(XamlRoot xamlRoot, MainViewModel vm)
    {
        if (_presetLibraryOpen) return;
        _presetLibraryOpen = true;
        try
        {
            await ShowPresetLibraryCoreAsync(xamlRoot, vm);
        }
        catch (Exception ex)
        {
            // Errors are logged and swallowed, so awaiting ShowAsync does not throw.
            Logger.Error("StudioPreset", ex, "Preset library dialog failed");
        }
        finally
        {
            // Cleared even after a failure, so the library can be opened again later.
            _presetLibraryOpen = false;
        }
    }

    private static async Task ShowPresetLibraryCoreAsync(XamlRoot xamlRoot, MainViewModel vm)
    {
        var store = new StudioPresetStore(Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ElreRioPresets"));
        var host = new ContentControl();
        var cancelLabel = L10n.L("guides/cancel");
        var nameBox = new TextBox { PlaceholderText = L10n.L("preset/name") };
        var error = new TextBlock { Text = L10n.L("preset/failure"), Visibility = Visibility.Collapsed, TextWrapping = TextWrapping.Wrap };
        var rows = new StackPanel { Spacing = 6 };
        var save = new Button { Content = L10n.L("preset/save") };
        var import = new Button { Content = L10n.L("preset/import") };
        var stack = new StackPanel { Spacing = 8 };
        stack.Children.Add(new TextBlock { Text = L10n.L("preset/hint"), TextWrapping = TextWrapping.Wrap });
        stack.Children.Add(nameBox);
        stack.Children.Add(save);
        stack.Children.Add(import);
        stack.Children.Add(error);
        stack.Children.Add(rows);
        host.Content = stack;
        // Blocks a second action from starting while one is still awaiting, on top of disabling
        // the host.
        var busy = false;

        async Task Busy(Func<Task> action)
        {
            if (busy) return;
            busy = true;
            host.IsEnabled = false; error.Visibility = Visibility.Collapsed;
            // Refresh runs only if the action succeeds; a throw from either the action or Refresh
            // reveals the error text.
            try { await action(); await Refresh(); }
            catch (Exception) { error.Visibility = Visibility.Visible; }
            finally { host.IsEnabled = true; busy = false; }
        }

        async Task Refresh()
        {
            // The list is rebuilt from scratch, and each row's handlers capture that row's own
            // preset.
            rows.Children.Clear();
            foreach (var preset in await store.List())
            {
                var row = new StackPanel { Spacing = 4 };
                // CanEditLut is read only when the list is rebuilt, so these buttons reflect the
                // state at the last refresh.
                var restore = new Button { Content = L10n.L("preset/restore"), IsEnabled = vm.CanEditLut };
                restore.Click += async (_, _) => await Busy(async () =>
                {
                    // A false result becomes an exception so Busy shows the error text.
                    if (!await vm.RestoreStudioPreset(preset)) throw new InvalidOperationException("restore failed");
                });
                var actions = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
                var export = new Button { Content = L10n.L("preset/export") };
                var delete = new Button { Content = L10n.L("preset/delete") };
                export.Click += async (_, _) => await Busy(async () =>
                {
                    var picker = new Windows.Storage.Pickers.FileSavePicker { SuggestedFileName = preset.Id };
                    picker.FileTypeChoices.Add("ElreRio", new List<string> { ".jemdopreset" });
                    WinRT.Interop.InitializeWithWindow.Initialize(picker, WinRT.Interop.WindowNative.GetWindowHandle(App.MainWindow));
                    var file = await picker.PickSaveFileAsync();
                    // A null file means the picker was cancelled: nothing is written, but the list
                    // still refreshes. Encoding runs on the thread pool.
                    if (file is not null) await Windows.Storage.FileIO.WriteBytesAsync(file, await Task.Run(preset.Encode));
                });
                delete.Click += async (_, _) => await Busy(() => store.Delete(preset.Id));
                actions.Children.Add(export);
                actions.Children.Add(delete);
                row.Children.Add(new TextBlock { Text = preset.Name, TextWrapping = TextWrapping.Wrap });
                row.Children.Add(restore);
                row.Children.Add(actions);
                rows.Children.Add(row);
            }
            save.IsEnabled = vm.CanEditLut;
        }

        save.Click += async (_, _) => await Busy(async () =>
        {
            var preset = vm.SnapshotStudioPreset(nameBox.Text);
            await store.Save(preset);
        });
        import.Click += async (_, _) => await Busy(async () =>
        {
            var picker = new Windows.Storage.Pickers.FileOpenPicker { FileTypeFilter = { ".jemdopreset", ".json" } };
            WinRT.Interop.InitializeWithWindow.Initialize(picker, WinRT.Interop.WindowNative.GetWindowHandle(App.MainWindow));
            var file = await picker.PickSingleFileAsync();
            if (file is null) return;
            // Each read asks for at most the room left plus one byte, so the buffer never holds
            // more than 4,500,001 bytes. With 4,480,000 bytes already buffered, the next read
            // requests at most 20,001.
            const int maxPresetBytes = 4_500_000;
            var preset = await Task.Run(async () =>
            {
                await using var input = await file.OpenStreamForReadAsync();
                await using var bounded = new MemoryStream();
                var buffer = new byte[64 * 1024];
                while (bounded.Length <= maxPresetBytes)
                {
                    int count = await input.ReadAsync(buffer.AsMemory(0, (int)Math.Min(buffer.Length, maxPresetBytes + 1 - bounded.Length)));
                    if (count == 0) break;
                    bounded.Write(buffer, 0, count);
                }
                // Each import gets a fresh Id instead of keeping the one stored in the file.
                return StudioPreset.Decode(bounded.ToArray()) with { Id = Guid.NewGuid().ToString("D") };
            });
            await store.Save(preset);
        });
        // The first load also goes through Busy, so a failing List shows the error text instead of
        // throwing before the dialog opens.
        await Busy(() => Task.CompletedTask);

        var dialog = new ContentDialog
        {
            XamlRoot = xamlRoot,
            Title = L10n.L("preset/library"),
            Content = new ScrollViewer { Content = host, MaxHeight = 480 },
            CloseButtonText = cancelLabel
        };
        // Waits until the dialog closes. The store and all controls are local to this call.
        await dialog.ShowAsync();
    }
}
