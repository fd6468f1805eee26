/*
 * Private helper classes behind StudioWindow's workspace closures. They persist the scene library
 * to settings, filter scenes and camera devices, roll back a link source, and handle the workspace
 * controls' layout, recording and dock-splitter events. Each class holds captured state, mostly a
 * reference to the owning window, and exposes methods used as delegates or event handlers that
 * read and write the window's private fields. PersistAsync changes in-memory state only after the
 * settings write succeeds, and RollBack completes its TaskCompletionSource on every path. A
 * splitter drag runs pressed, then moved, then released, canceled or capture-lost, and EndResize
 * saves the dock height.
 */
namespace SelvoNor.Studio;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using Vortice.Direct3D;
using Vortice.Direct3D11;
using Vortice.DXGI;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Services;
using SelvoNor.Views;

using Microsoft.UI;
using Microsoft.UI.Input;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.Windows.ApplicationModel.Resources;
using Windows.Devices.Enumeration;
using Windows.Graphics;
using Windows.Networking;
using Windows.Networking.Sockets;
using Windows.Security.Cryptography;
using Windows.Security.Cryptography.Certificates;
using Windows.Storage.Streams;

internal sealed partial class StudioWindow : UserControl
{
    private sealed partial class SceneSaveContext
    {
        /// <summary>
        /// Builds a new library by mapping every scene through lwv and canonicalizing cameras
        /// against the applied scene and the current source runtimes. It then writes the library
        /// and the selected scene in one flush, and only after that records history and replaces
        /// the window's library. A failed write throws IOException and leaves _sceneLibrary, the
        /// history and the save flags unchanged.
        /// </summary>
        internal async Task PersistAsync()
        {
            // Nothing is saved once the window has closed or while no library has been loaded.
            if (lwu._closed || lwu._sceneLibrary == null)
            {
                return;
            }
            // The `with` expression yields a new record, so the current library stays available as
            // the "before" value for the history record below. The mapping delegate is created
            // once and cached in lwv.
            StudioSceneLibrary library = (lwu._sceneLibrary with
            {
                Scenes = lwu._sceneLibrary.Scenes.Select(lwv ?? (lwv = lwx)).ToArray()
            }).CanonicalizeCameras(lwu._scene.Applied, lwu._runtimes.Select((KeyValuePair<int, StudioSourceRuntime> pair) => new ValueTuple<int, StudioSourceRuntime>(pair.Key, pair.Value)));
            // Both keys go into one snapshot so they are flushed together. First throws if no
            // scene's Id equals SelectedId, and that exception leaves PersistAsync before anything
            // is written.
            Dictionary<string, string> snapshot = new Dictionary<string, string>
            {
                [SceneLibraryKey] = library.Encode(),
                [SceneKey] = library.Scenes.First(entry => entry.Id == library.SelectedId).Scene.Encode()
            };
            // The settings write and flush run on the thread pool so the UI thread is not blocked.
            // A false result stops here, so no in-memory state changes.
            if (!await Task.Run(() => AppSettings.Instance.TrySetStringsAndFlush(snapshot)))
            {
                throw new IOException("Scene configuration did not persist.");
            }
            // History gets the previous and the new library after the write succeeded, so it only
            // ever holds states that reached storage.
            lwu._collectionHistory.Record(lwu._sceneLibrary, library);
            lwu._sceneLibrary = library;
            // A successful save clears any earlier save issue, marks the save as confirmed and
            // re-enables automatic persistence.
            lwu._sceneSaveIssue = null;
            lwu._sceneSaveConfirmed = true;
            lwu._automaticScenePersistenceAllowed = true;
        }
    }

    /// <summary>
    /// Holds the id of the scene being removed. Both predicates keep every scene whose Id differs
    /// from old, so filtering with either drops all entries carrying that id, duplicates included.
    /// </summary>
    private sealed class SceneRemovalFilter
    {
        public Guid old;

        public SceneRemovalFilter()
        {
        }

        internal bool KeepsScene(StudioNamedScene item)
        {
            return item.Id != old;
        }

        internal bool KeepsSceneEntry(StudioNamedScene item)
        {
            return item.Id != old;
        }
    }

    /// <summary>
    /// Captures the window, the user's chosen device and a cached predicate for device filtering.
    /// The two secondary-camera predicates both return the negation of the window's
    /// IsPrimaryCamera.
    /// </summary>
    private sealed class CameraChoiceContext
    {
        public StudioWindow window;

        public DeviceInformation choice;

        public Func<DeviceInformation, bool> chosenFilter;

        public CameraChoiceContext()
        {
        }

        internal bool IsSecondaryCamera(DeviceInformation device)
        {
            return !window.IsPrimaryCamera(device);
        }

        internal bool IsSecondaryCameraDevice(DeviceInformation device)
        {
            return !window.IsPrimaryCamera(device);
        }

        internal bool IsChosen(DeviceInformation device)
        {
            // Devices are matched by Id. When choice is null, choice?.Id is null, so only a device
            // whose Id is also null would match.
            return device.Id == choice?.Id;
        }
    }

    /// <summary>
    /// Captures one link slot's state at the time a link attach began: the slot number, owner,
    /// epoch, the exact link object and an optional transport descriptor to restore.
    /// </summary>
    private sealed class LinkRollback
    {
        public StudioWindow window;

        public int source;

        public Guid owner;

        public ulong epoch;

        public StudioLinkSource exactSource;

        public StudioSceneLayer expectedRestore;

        public bool addToCurrentScene;

        public TaskCompletionSource completion;

        public Func<StudioSceneLayer, bool> layerFilter;

        public LinkRollback()
        {
        }

        /// <summary>
        /// This is async void, so exceptions from the body are caught and logged inside, and
        /// callers wait on completion rather than on this method.
        /// </summary>
        internal async void RollBack()
        {
            bool claimed = false;
            // Endpoint, identity and scan flag are read before any await, because the cleanup
            // below removes these entries and may need to put them back.
            var endpoint = window._linkEndpoints.GetValueOrDefault(source);
            var identity = window._linkDirectoryIdentities.GetValueOrDefault(source);
            bool requiresScan = window._linkReconnectRequiresScan.GetValueOrDefault(source);
            try
            {
                try
                {
                    // The rollback proceeds only if the slot still has this owner, the same epoch
                    // and the very same link object. A newer attach to the slot changes one of
                    // these and turns this into a no-op, while finally still signals completion.
                    if (window._linkOwners.GetValueOrDefault(source) != owner || window._epochs.GetValueOrDefault(source) != epoch || !window._links.TryGetValue(source, out var value) || !ReferenceEquals(value, exactSource))
                    {
                        return;
                    }
                    claimed = true;
                    // The source's layer is removed from the scene only when no descriptor will be
                    // restored. The layer predicate is cached in layerFilter.
                    if (expectedRestore == null && window._scene.Draft.Layers.Any(layerFilter ?? (layerFilter = IsSourceLayer)))
                    {
                        window._scene.Remove(source);
                    }
                    // Disposal is awaited before the slot is released from _occupied, so the slot
                    // is not reused while its source is still being torn down.
                    await window.DisposeSourceAsync(source, announce: true);
                    window._occupied.Remove(source);
                    if (!window._closed)
                    {
                        if (addToCurrentScene)
                        {
                            window.ShowDraft();
                            window.RefreshDraft(true);
                        }
                        window.UpdateSourceButtons();
                    }
                }
                catch (Exception ex2)
                {
                    // Only the exception type name is logged, and the cleanup in finally still
                    // runs.
                    Logger.Log("PririliaLinkQuickPair", "Production rollback isolated (" + ex2.GetType().Name + ")");
                }
            }
            finally
            {
                // The claimed flag guards the cleanup so a stale rollback never clears state that
                // a newer link now owns.
                if (claimed)
                {
                    if (window._links.TryGetValue(source, out var value2) && ReferenceEquals(value2, exactSource))
                    {
                        window._links.Remove(source);
                    }
                    ((ICollection<KeyValuePair<int, Guid>>)window._linkOwners).Remove(new KeyValuePair<int, Guid>(source, owner));
                    window._reservedLinkSlots.Remove(source);
                    // Without a restore descriptor, every per-slot link entry is dropped.
                    if (expectedRestore == null)
                    {
                        window._linkEndpoints.Remove(source);
                        window._linkDirectoryIdentities.Remove(source);
                        window._linkTransportDescriptors.Remove(source);
                        window._linkReconnectRequiresScan.Remove(source);
                        window._linkStatus.Remove(source);
                    }
                    else
                    {
                        // With a descriptor, the slot is re-registered with the saved endpoint,
                        // identity and scan flag, and gets an error status whose message key marks
                        // the reconnect as cancelled. NewEpoch moves the slot to a new epoch, and
                        // the slot stays occupied.
                        window._linkEndpoints[source] = endpoint;
                        window._linkDirectoryIdentities[source] = identity;
                        window._linkTransportDescriptors[source] = expectedRestore;
                        window._linkReconnectRequiresScan[source] = requiresScan;
                        window._linkStatus[source] = new AndroidPhoneSourceStatus(AndroidPhoneSourceState.Error, null, "pririlia_link.reconnect_cancelled", AndroidPhoneSourceTransport.PririliaLink, AndroidPhoneAudioState.Unknown, false, null);
                        window.NewEpoch(source);
                        window._occupied.Add(source);
                    }
                    if (expectedRestore == null)
                    {
                        window._occupied.Remove(source);
                    }
                }
                // TrySetResult does not throw if the task is already complete, and this line runs
                // on every path, including the early return.
                completion.TrySetResult();
            }
        }

        internal bool IsSourceLayer(StudioSceneLayer layer)
        {
            return layer.Source == source;
        }
    }

    private sealed partial class WorkspaceControls
    {
        public Grid root;

        public Viewbox view;

        public Border viewport;

        public StudioWindow window;

        /// <summary>
        /// This stays null until the first size change, so the first layout pass always builds the
        /// grid.
        /// </summary>
        public bool? compactQuality;

        public Grid quality;

        public bool resizing;

        public Border splitter;

        /// <summary>
        /// The pointer Y at press time and the dock height at that moment; each drag position is
        /// measured against these.
        /// </summary>
        public double startY;

        public double startHeight;

        public Func<Task<bool>> openFolderAction;

        public WorkspaceControls()
        {
        }

        internal void AttachHelp(object a, RoutedEventArgs b)
        {
            V2FeatureGuideDialog.AttachWorkspaceHelp(root, V2GuideFeature.director);
        }

        internal void OnViewportSizeChanged(object a, SizeChangedEventArgs args)
        {
            // Width and height are clamped to at least 1 so the Viewbox never gets a zero size.
            // The clip uses the raw size, so content outside the viewport is hidden.
            view.Width = Math.Max(1.0, args.NewSize.Width);
            view.Height = Math.Max(1.0, args.NewSize.Height);
            viewport.Clip = new RectangleGeometry
            {
                Rect = new Windows.Foundation.Rect(0.0, 0.0, args.NewSize.Width, args.NewSize.Height)
            };
        }

        internal void OnSourceSelectionChanged(object a, SelectionChangedEventArgs b)
        {
            if (window._controlsInitialized)
            {
                window.UpdateSourceButtons();
            }
        }

        internal void OnQualitySizeChanged(object a, SizeChangedEventArgs args)
        {
            // Below 228 pixels the quality grid becomes compact: two star columns, two rows, and
            // the bitrate control in row 1, column 0, spanning both columns. Otherwise it has
            // three columns and one row, with bitrate in column 2. For example, a width of 200
            // gives the compact layout.
            bool value = args.NewSize.Width < 228.0;
            bool? obj = compactQuality;
            bool value2 = value;
            // Returns when the mode is unchanged, so the grid is rebuilt only when the threshold
            // is crossed.
            if (obj.GetValueOrDefault() == value2 && obj.HasValue)
            {
                return;
            }
            compactQuality = value;
            quality.ColumnDefinitions.Clear();
            quality.RowDefinitions.Clear();
            for (int num = 0; num < (value ? 2 : 3); num++)
            {
                quality.ColumnDefinitions.Add(new ColumnDefinition
                {
                    Width = new GridLength(1.0, GridUnitType.Star)
                });
            }
            quality.RowDefinitions.Add(new RowDefinition
            {
                Height = GridLength.Auto
            });
            if (value)
            {
                quality.RowDefinitions.Add(new RowDefinition
                {
                    Height = GridLength.Auto
                });
            }
            Grid.SetColumn(window._bitrate, value ? 0 : 2);
            Grid.SetRow(window._bitrate, value ? 1 : 0);
            Grid.SetColumnSpan(window._bitrate, value ? 2 : 1);
        }

        internal async void OnRecordClick(object a, RoutedEventArgs b)
        {
            await window.RecordProgramAsync();
        }

        internal async void OnStopClick(object a, RoutedEventArgs b)
        {
            await window.StopRecordingAsync(false);
        }

        internal void OnPickOutputDirectoryClick(object a, RoutedEventArgs b)
        {
            (window._vm.PickOutputDirectoryCommand as IRelayCommand).Execute(null);
        }

        internal async void OnOpenFolderClick(object a, RoutedEventArgs b)
        {
            // Closing is checked again after the await, because the window or the application may
            // close while the launch runs.
            if (!window._closed && !IsApplicationClosing)
            {
                ExternalLaunchOutcome externalLaunchOutcome = await ExternalLaunchOutcome.RunAsync(openFolderAction ?? (openFolderAction = mac));
                if (!externalLaunchOutcome.Succeeded && !window._closed && !IsApplicationClosing)
                {
                    Logger.Log("Studio", "Recording folder could not open: " + externalLaunchOutcome.FailureKind);
                    window._draftStatus.Text = T("");
                }
            }
        }

        internal void OnSeparateAudioClick(object a, RoutedEventArgs b)
        {
            // Turning the option on requires the membership feature. If the check fails, the box
            // is unchecked again.
            if (window._separateAudioCheck.IsChecked == true && !window._vm.RequireMembershipFeature(WindowsMembershipFeature.SeparateAudioTracks, "pro/access_required", null))
            {
                window._separateAudioCheck.IsChecked = false;
            }
        }

        internal void OnSplitterPointerEntered(object a, PointerRoutedEventArgs b)
        {
            window.ShowEditCursor(InputSystemCursorShape.SizeNorthSouth);
        }

        internal void OnSplitterPointerExited(object a, PointerRoutedEventArgs b)
        {
            // The resize cursor stays while a drag is in progress, even after the pointer leaves
            // the splitter.
            if (!resizing)
            {
                window.ProtectedCursor = null;
            }
        }

        internal void OnSplitterPointerPressed(object a, PointerRoutedEventArgs args)
        {
            // Only the left button starts a drag. resizing becomes true only if pointer capture
            // succeeds, and the event is marked handled only then.
            if (args.GetCurrentPoint(splitter).Properties.IsLeftButtonPressed)
            {
                splitter.Focus(FocusState.Pointer);
                startY = args.GetCurrentPoint(root).Position.Y;
                startHeight = window._dockPanels[0].Height;
                resizing = splitter.CapturePointer(args.Pointer);
                args.Handled = resizing;
            }
        }

        internal void OnSplitterPointerMoved(object a, PointerRoutedEventArgs args)
        {
            if (resizing)
            {
                // Moving the pointer up grows the dock. For example, startHeight 284, startY 500
                // and pointer Y 450 request 334.
                window.ApplyDockHeight(root, startHeight + startY - args.GetCurrentPoint(root).Position.Y, preview: false);
                args.Handled = true;
            }
        }

        /// <summary>
        /// Release, cancel and capture loss all end here. The guard makes repeated calls harmless,
        /// so window._dockHeight is saved once per drag.
        /// </summary>
        internal void EndResize()
        {
            if (resizing)
            {
                resizing = false;
                splitter.ReleasePointerCaptures();
                window.ProtectedCursor = null;
                AppSettings.Instance.Set("Studio.Dock.Height.v3", window._dockHeight);
            }
        }

        internal void OnSplitterPointerReleased(object a, PointerRoutedEventArgs b)
        {
            EndResize();
        }

        internal void OnSplitterPointerCanceled(object a, PointerRoutedEventArgs b)
        {
            EndResize();
        }

        internal void OnSplitterPointerCaptureLost(object a, PointerRoutedEventArgs b)
        {
            EndResize();
        }

        internal void OnSplitterDoubleTapped(object a, DoubleTappedRoutedEventArgs args)
        {
            // A double tap requests a fixed dock height of 284.
            window.ApplyDockHeight(root, 284.0, preview: true);
            args.Handled = true;
        }

        internal void OnSplitterKeyDown(object a, KeyRoutedEventArgs args)
        {
            // Up asks StepDesiredDockHeight for one step larger and Down for one step smaller.
            // Other keys are left unhandled so they keep their normal behavior.
            int num = args.Key switch
            {
                Windows.System.VirtualKey.Up => 1,
                Windows.System.VirtualKey.Down => -1,
                _ => 0,
            };
            if (num != 0)
            {
                window.ApplyDockHeight(root, StudioWorkspaceSizing.StepDesiredDockHeight(window._dockHeight, num), preview: true);
                args.Handled = true;
            }
        }

        internal void OnDockSizeChanged(object a, SizeChangedEventArgs args)
        {
            window.UpdateDockLayout(args.NewSize.Width, args.NewSize.Height);
        }
    }
}
