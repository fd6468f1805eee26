/*
 * Wires the per-layer behaviour of the studio's source rows and edit canvas. Small state-holder
 * classes each capture a layer snapshot, the owning StudioWindow and related controls, and expose
 * the handlers and predicates attached to buttons, menu items, sliders, number boxes,
 * drag-and-drop and pointer events. Many handlers first check the window's _busy, _dragging and
 * _closed flags, then bracket a change between ShowDraft and RefreshDraft(true). The crop and
 * layout editor state in agu shares its pointerDown, gesture and refreshing flags, so a run of
 * slider changes becomes one preview gesture that ends on pointer release or on a queued
 * dispatcher callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Windows.Devices.Enumeration;

namespace SelvoNor.Studio;

sealed partial class StudioWindow : UserControl
{
    private sealed partial class agi
    {
        /// <summary>
        /// Ignores the click while the window is busy, mid-drag or closed. Otherwise it runs the
        /// action after ShowDraft and follows it with RefreshDraft(true), so the change is always
        /// followed by a full refresh.
        /// </summary>
        internal void lmj(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            if (((lmi.llt._busy) || (lmi.llt._dragging))
                || (lmi.llt._closed))
            {
                return;
            }
            lmi.llt.ShowDraft();
            action();
            lmi.llt.RefreshDraft(true);
        }
    }

    /// <summary>
    /// Holds one source row's state: the layer snapshot the row was built from, its Grid, the scene
    /// id its menu belongs to, the action flyout and lock toggle, and delegates (lmq, lmr, lms)
    /// that are created on first use and then reused.
    /// </summary>
    private sealed class agl
    {
        public StudioSceneLayer layer;
        public Microsoft.UI.Xaml.Controls.Grid row;
        public Guid? menuSceneId;
        public Microsoft.UI.Xaml.Controls.MenuFlyout actions;
        public Microsoft.UI.Xaml.Controls.ToggleMenuFlyoutItem lockPosition;
        public StudioWindow lmp;
        public Func<StudioSceneLayer, bool> lmq;
        public Func<StudioSceneLayer, StudioSceneLayer> lmr;
        public Predicate<StudioSceneLayer> lms;
        public agl()
        {
        }

        internal void lmt(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            lmp.SelectSourceForEditing(layer.Source);
        }

        /// <summary>
        /// Creates a 28x28 icon button in grid row 1 at the given column, with help as both tooltip
        /// and accessible name. The automation id joins source and column, e.g. source 3 and column
        /// 2 give "StudioSourceAction3_2". A Click handler is attached only when click is non-null.
        /// </summary>
        internal Microsoft.UI.Xaml.Controls.Button lmu(int column, string glyph, string help, System.Action click = null)
        {
            Microsoft.UI.Xaml.Controls.Button button = new Microsoft.UI.Xaml.Controls.Button
            {
                Content = new Microsoft.UI.Xaml.Controls.FontIcon
                {
                    Glyph = glyph,
                    FontSize = 13
                },
                Padding = new Microsoft.UI.Xaml.Thickness(4),
                MinWidth = 28,
                MinHeight = 28
            };
            Microsoft.UI.Xaml.Controls.ToolTipService.SetToolTip(button, help);
            Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(button, help);
            Microsoft.UI.Xaml.Automation.AutomationProperties.SetAutomationId(
                button, ("StudioSourceAction" + layer.Source.ToString() + "_"
                    + column.ToString()));
            if (click is not null)
            {
                button.Click += (object _, Microsoft.UI.Xaml.RoutedEventArgs _) => click();
            }
            Microsoft.UI.Xaml.Controls.Grid.SetColumn(button, column);
            Microsoft.UI.Xaml.Controls.Grid.SetRow(button, 1);
            row.Children.Add(button);
            return button;
        }

        /// <summary>
        /// Flips Visible on whichever layer EditLayer passes to the lambda, rather than on the
        /// row's snapshot.
        /// </summary>
        internal void lmv()
        {
            lmp.EditLayer(layer.Source, current => current with
            {
                Visible = !current.Visible
            });
        }

        internal async void lmw(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            await lmp.ReplaceSourceAsync(layer.Source);
        }

        internal void lmx()
        {
            lmp.EditLayer(layer.Source, current => current with
            {
                Locked = !current.Locked
            });
        }

        internal void lmy()
        {
            lmp.RemoveAuxiliary(layer.Source);
        }

        /// <summary>
        /// Decides whether a row action may still run. The window must be started, open, not busy
        /// and not dragging, and the row must belong to the selected scene. Without a library, that
        /// holds only if the row was built with no scene id. With a library, the id must equal
        /// SelectedId. Finally the draft must still hold a layer with the same Source and
        /// RuntimeId, so a row left over from another scene or from a replaced source yields false.
        /// </summary>
        internal bool lmz()
        {
            if ((((!lmp._closed) && (!lmp._busy)) && (!lmp._dragging)) && (lmp._started))
            {
                bool sameScene;
                StudioSceneLibrary library = lmp._sceneLibrary;
                if (library is null)
                {
                    sameScene = menuSceneId is null;
                }
                else
                {
                    Guid selectedId = library.SelectedId;
                    Guid? sceneId = menuSceneId;
                    sameScene = (sceneId is not null) && (selectedId == sceneId.GetValueOrDefault());
                }
                if (sameScene)
                {
                    return lmp._scene.Draft.Layers.Any(current => (current.Source == layer.Source)
                        && (current.RuntimeId == layer.RuntimeId));
                }
            }
            return false;
        }

        /// <summary>
        /// Matches the exact source instance: both Source and RuntimeId must be equal.
        /// </summary>
        internal bool lna(StudioSceneLayer current)
        {
            return (current.Source == layer.Source)
                && (current.RuntimeId == layer.RuntimeId);
        }

        /// <summary>
        /// Matches by Source alone, so a layer re-created under the same source number with a new
        /// RuntimeId still matches.
        /// </summary>
        internal bool lnb(StudioSceneLayer current)
        {
            return current.Source == layer.Source;
        }

        /// <summary>
        /// Adds one flyout item whose click goes through an agn handler. The item is disabled when
        /// enabled is false or the snapshot layer is locked. The lock is read only once, at build
        /// time, so agn checks the live lock again on each click. The automation id is automationId
        /// followed by the source number.
        /// </summary>
        internal void lnc(
            string automationId,
            string label,
            System.Action run,
            bool enabled = true)
        {
            agn handler = new agn();
            handler.lno = this;
            handler.run = run;
            Microsoft.UI.Xaml.Controls.MenuFlyoutItem item = new Microsoft.UI.Xaml.Controls.MenuFlyoutItem
            {
                Text = label,
                IsEnabled = (enabled && (!layer.Locked))
            };
            Microsoft.UI.Xaml.Automation.AutomationProperties.SetAutomationId(
                item, (automationId + layer.Source.ToString()));
            item.Click += handler.lnp;
            actions.Items.Add(item);
        }

        internal bool lnd(StudioSceneLayer current)
        {
            return current.Source == layer.Source;
        }

        /// <summary>
        /// Promotion only happens while lmz confirms the row still matches the selected scene and
        /// the live draft.
        /// </summary>
        internal async void lne(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            if (lmz())
            {
                await lmp.PromoteToMainPictureAndSwitchAsync(layer.Source);
            }
        }

        /// <summary>
        /// The boolean argument picks which end of the layer order ToEdge moves the source to; lng
        /// passes the opposite value.
        /// </summary>
        internal void lnf()
        {
            lmp._scene.ToEdge(layer.Source, true);
        }

        internal void lng()
        {
            lmp._scene.ToEdge(layer.Source, false);
        }

        /// <summary>
        /// After the lmz check, sets Locked to the toggle's current IsChecked value instead of
        /// flipping it. lni is cached in lmr on first use.
        /// </summary>
        internal void lnh(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            if (!lmz())
            {
                return;
            }
            lmp.EditLayer(
                layer.Source,
                lmr ?? (lmr = lni));
        }

        internal StudioSceneLayer lni(StudioSceneLayer current)
        {
            return current with
            {
                Locked = lockPosition.IsChecked
            };
        }

        internal void lnj(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            if (lmz())
            {
                lmp.RemoveAuxiliary(layer.Source);
            }
        }

        /// <summary>
        /// Cancels the drag while the window is busy or already dragging. Otherwise it stores the
        /// source number, formatted with the invariant culture, under the window's drag format so
        /// lnl can parse it back.
        /// </summary>
        internal void lnk(
            Microsoft.UI.Xaml.UIElement sender,
            Microsoft.UI.Xaml.DragStartingEventArgs args)
        {
            if ((lmp._busy) || (lmp._dragging))
            {
                args.Cancel = true;
                return;
            }
            args.Data.SetData(
                lmp._sourceDragFormat,
                layer.Source.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Reorders layers when a dragged row is dropped on this one. The busy and dragging flags
        /// are checked again after the await because state can change while the data is fetched.
        /// The dropped source must differ from this row's source and still exist in the draft.
        /// </summary>
        internal async void lnl(object sender, Microsoft.UI.Xaml.DragEventArgs args)
        {
            if (((!lmp._busy) && (!lmp._dragging))
                && args.DataView.Contains(lmp._sourceDragFormat))
            {
                // A payload that is not a string becomes null here, so TryParse fails and the drop
                // is ignored.
                string data = await args.DataView.GetDataAsync(
                    lmp._sourceDragFormat) as string;
                int source;
                if ((((!lmp._busy) && (!lmp._dragging))
                            && int.TryParse(data, out source))
                    && ((source != layer.Source) && lmp._scene.Draft.Layers.Any(item => item.Source == source)))
                {
                    int from = Array.FindIndex(
                        lmp._scene.Draft.Layers,
                        item => item.Source == source);
                    StudioSceneLayer[] layers = lmp._scene.Draft.Layers;
                    Predicate<StudioSceneLayer> match = lms;
                    if (match is null)
                    {
                        match = lms = item => item.Source == layer.Source;
                    }
                    int to = Array.FindIndex(layers, match);
                    // The offset passed to Move is relative. For example, a layer at index 1
                    // dropped on a row at index 4 gives Move(source, 3). If this row's source has
                    // left the draft, to is -1 and nothing moves.
                    if (to >= 0)
                    {
                        lmp.ShowDraft();
                        lmp._scene.Move(source, to - from);
                        lmp.RefreshDraft(true);
                    }
                }
            }
        }

        internal bool lnm(StudioSceneLayer item)
        {
            return item.Source == layer.Source;
        }
    }

    /// <summary>
    /// Per-menu-item click state: the action to run and the row state it belongs to.
    /// </summary>
    private sealed class agn
    {
        public System.Action run;
        public agl lno;
        public agn()
        {
        }

        /// <summary>
        /// Checks lmz again, then the live Locked flag, because the item's enabled state may be
        /// stale. First cannot miss here, since lmz has just found a layer with this Source. The
        /// action then runs between ShowDraft and RefreshDraft(true).
        /// </summary>
        internal void lnp(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            if (!lno.lmz())
            {
                return;
            }
            StudioSceneLayer[] layers = lno.lmp._scene.Draft.Layers;
            Func<StudioSceneLayer, bool> match = lno.lmq;
            if (match is null)
            {
                match = lno.lmq = current => current.Source == lno.layer.Source;
            }
            if (layers.First(match).Locked)
            {
                return;
            }
            lno.lmp.ShowDraft();
            run();
            lno.lmp.RefreshDraft(true);
        }
    }

    /// <summary>
    /// Pairs a source number with a layer. lnu matches by Source alone; lnv also requires that
    /// layer's RuntimeId.
    /// </summary>
    private sealed class agr
    {
        public int source;
        public StudioSceneLayer layer;
        public agr()
        {
        }

        internal bool lnu(StudioSceneLayer item)
        {
            return item.Source == source;
        }

        internal bool lnv(StudioSceneLayer current)
        {
            return (current.Source == source)
                && (current.RuntimeId == layer.RuntimeId);
        }
    }

    /// <summary>
    /// Carries a new name; lnw returns a copy of the layer with only Name replaced.
    /// </summary>
    private sealed class ags
    {
        public string name;
        public ags()
        {
        }

        internal StudioSceneLayer lnw(StudioSceneLayer current)
        {
            return current with
            {
                Name = name
            };
        }
    }

    /// <summary>
    /// Shared state for one layer's property editor. pointerDown is set by agx on a left-button
    /// press over a slider. gesture is true from the first accepted edit until loe runs. refreshing
    /// is true while loo or los write model values back into controls, so the ValueChanged events
    /// those writes raise are dropped by lof. editedSceneId is the scene the editor was built for.
    /// </summary>
    private sealed class agu
    {
        public int source;
        public bool pointerDown;
        public bool gesture;
        public StudioWindow lny;
        public bool refreshing;
        public Guid? editedSceneId;
        public StudioSceneLayer layer;
        public Microsoft.UI.Xaml.Controls.Slider opacity;
        public List<Microsoft.UI.Xaml.Controls.Slider> sliders;
        public List<Microsoft.UI.Xaml.Controls.NumberBox> cropValues;
        public List<Microsoft.UI.Xaml.Controls.NumberBox> geometryValues;
        public Func<StudioSceneLayer, StudioSceneLayer> lnz;
        public Microsoft.UI.Xaml.Input.PointerEventHandler loa;
        public Microsoft.UI.Xaml.Input.PointerEventHandler lob;
        public Microsoft.UI.Xaml.Input.PointerEventHandler loc;
        public agu()
        {
        }

        internal bool lod(StudioSceneLayer item)
        {
            return item.Source == source;
        }

        /// <summary>
        /// Always clears pointerDown. Only when a gesture is open does it also clear gesture and
        /// the window's _dragging flag, then refresh unless the window has closed. Calling it with
        /// no gesture open changes nothing else.
        /// </summary>
        internal void loe()
        {
            pointerDown = false;
            if (!gesture)
            {
                return;
            }
            gesture = false;
            lny._dragging = false;
            if (!lny._closed)
            {
                lny.RefreshDraft(true);
            }
        }

        /// <summary>
        /// Applies one edit as a live preview. It rejects the edit when the window is busy or
        /// closed, during a refresh, or when the selected scene differs from editedSceneId. With a
        /// library loaded, a null editedSceneId counts as a different scene, which is stricter than
        /// lmz. The live layer must exist, be unlocked and keep the same RuntimeId.
        /// </summary>
        internal void lof(Func<StudioSceneLayer, StudioSceneLayer> edit)
        {
            if (lny._busy || lny._closed || refreshing)
            {
                return;
            }
            StudioSceneLibrary library = lny._sceneLibrary;
            bool otherScene;
            if (library is null)
            {
                otherScene = editedSceneId.HasValue;
            }
            else
            {
                Guid selectedId = library.SelectedId;
                Guid? sceneId = editedSceneId;
                otherScene = sceneId.HasValue ? selectedId != sceneId.GetValueOrDefault() : true;
            }
            if (otherScene)
            {
                return;
            }
            StudioSceneLayer current = lny._scene.Draft.Layers
                .FirstOrDefault(item => item.Source == source);
            if ((current == null) || current.Locked)
            {
                return;
            }
            if (current.RuntimeId != layer.RuntimeId)
            {
                return;
            }
            lny.ShowDraft();
            StudioSceneLayer edited = edit(current);
            // An edit that makes the layer invalid or leaves it equal to the current layer is
            // dropped, and no gesture is started for it.
            if (!edited.IsValid || (edited == current))
            {
                return;
            }
            // Edit is called once per gesture, with the draft as it stood before the first
            // previewed change. Later edits in the same gesture only call Preview.
            if (!gesture)
            {
                lny._scene.Edit(lny._scene.Draft);
                gesture = true;
                lny._dragging = true;
            }
            lny._scene.Preview(edited);
            lny.PublishGesture();
            lny._autoSyncRequested = true;
            // Without a held pointer, as with keyboard or number-box input, the gesture ends from
            // a queued dispatcher callback, unless a press has begun by the time it runs.
            if (!pointerDown)
            {
                lny.DispatcherQueue.TryEnqueue(() =>
                {
                    if (!pointerDown)
                    {
                        loe();
                    }
                });
            }
        }

        internal bool loh(StudioSceneLayer item)
        {
            return item.Source == source;
        }

        internal void loi()
        {
            if (!pointerDown)
            {
                loe();
            }
        }

        internal void loj(
            object sender,
            Microsoft.UI.Xaml.Controls.Primitives.RangeBaseValueChangedEventArgs e)
        {
            lof(lnz ?? (lnz = lok));
        }

        /// <summary>
        /// Maps the slider value to a fraction, e.g. 75 becomes 0.75.
        /// </summary>
        internal StudioSceneLayer lok(StudioSceneLayer current)
        {
            return current with
            {
                Layout = current.Layout with
                {
                    Opacity = (float)opacity.Value / 100f
                }
            };
        }

        /// <summary>
        /// lol, lom and lon each end any open gesture when a pointer event arrives.
        /// </summary>
        internal void lol(object sender, Microsoft.UI.Xaml.Input.PointerRoutedEventArgs e)
        {
            loe();
        }

        internal void lom(object sender, Microsoft.UI.Xaml.Input.PointerRoutedEventArgs e)
        {
            loe();
        }

        internal void lon(object sender, Microsoft.UI.Xaml.Input.PointerRoutedEventArgs e)
        {
            loe();
        }

        /// <summary>
        /// Writes the crop to the four sliders and number boxes as the percentage trimmed from each
        /// edge: left, right, top, bottom. For example, CropX 0.1 and CropWidth 0.7 give left 10
        /// and right 20. The refreshing flag makes the ValueChanged handlers these writes raise
        /// return at once, and the finally block clears it even if a write throws.
        /// </summary>
        internal void loo()
        {
            if ((refreshing) || (sliders.Count < 4))
            {
                return;
            }
            StudioSceneLayer current = lny._scene.Draft.Layers
                .FirstOrDefault(item => item.Source == source);
            if (current == null)
            {
                return;
            }
            refreshing = true;
            try
            {
                double[] values = new double[]
                {
                    ((double)(current.CropX * 100)),
                    ((double)((1 - current.CropX - current.CropWidth) * 100)),
                    ((double)(current.CropY * 100)),
                    ((double)((1 - current.CropY - current.CropHeight) * 100))
                };
                for (int index = 0; index < values.Length; index++)
                {
                    sliders[index].Value = values[index];
                    cropValues[index].Value = values[index];
                }
            }
            finally
            {
                refreshing = false;
            }
        }

        /// <summary>
        /// Resets the crop to the full frame. loo then runs whether or not lof accepted the reset,
        /// so the controls always show the live crop.
        /// </summary>
        internal void loq(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            lof(current => current with
            {
                CropX = 0,
                CropY = 0,
                CropWidth = 1,
                CropHeight = 1
            });
            loo();
        }

        internal void lor(object sender, object e)
        {
            loe();
        }

        /// <summary>
        /// Shows layout X, Y, Width and Height as percentages, e.g. Width 0.5 shows as 50. It needs
        /// exactly four boxes and uses the same refreshing guard as loo.
        /// </summary>
        internal void los()
        {
            if ((refreshing) || (geometryValues.Count != 4))
            {
                return;
            }
            StudioSceneLayer current = lny._scene.Draft.Layers
                .FirstOrDefault(item => item.Source == source);
            if (current == null)
            {
                return;
            }
            refreshing = true;
            try
            {
                double[] values = new double[]
                {
                    ((double)(current.Layout.X * 100)),
                    ((double)(current.Layout.Y * 100)),
                    ((double)(current.Layout.Width * 100)),
                    ((double)(current.Layout.Height * 100))
                };
                for (int index = 0; index < values.Length; index++)
                {
                    geometryValues[index].Value = values[index];
                }
            }
            finally
            {
                refreshing = false;
            }
        }

        /// <summary>
        /// On a selection change, closes any open gesture, then reloads both the crop and geometry
        /// controls from the draft.
        /// </summary>
        internal void lou(
            object sender,
            Microsoft.UI.Xaml.Controls.SelectionChangedEventArgs e)
        {
            loe();
            loo();
            los();
        }
    }

    /// <summary>
    /// Binds one crop edge index to its slider and to the shared editor state; low caches the
    /// slider edit.
    /// </summary>
    private sealed class agv
    {
        public int edge;
        public Microsoft.UI.Xaml.Controls.Slider slider;
        public agu lov;
        public Func<StudioSceneLayer, StudioSceneLayer> low;
        public agv()
        {
        }

        /// <summary>
        /// Applies the slider's value to its edge, then reloads all crop controls so they show the
        /// resulting layer.
        /// </summary>
        internal void lox(
            object sender,
            Microsoft.UI.Xaml.Controls.Primitives.RangeBaseValueChangedEventArgs e)
        {
            lov.lof(
                low ?? (low = loy));
            lov.loo();
        }

        internal StudioSceneLayer loy(StudioSceneLayer current)
        {
            return current.CropEdge(edge, (float)slider.Value / 100f);
        }

        /// <summary>
        /// Ignores non-finite values, such as the NaN of a cleared box. Other values are clamped to
        /// 0–99 before scaling, so 150 becomes 0.99 and -5 becomes 0. loo always runs afterwards,
        /// so an ignored or clamped entry is replaced by the live value.
        /// </summary>
        internal void loz(
            Microsoft.UI.Xaml.Controls.NumberBox sender,
            Microsoft.UI.Xaml.Controls.NumberBoxValueChangedEventArgs args)
        {
            if (double.IsFinite(args.NewValue))
            {
                lov.lof(current => current.CropEdge(
                    edge,
                    ((float)(Math.Clamp(args.NewValue, 0, 99) / 100))));
            }
            lov.loo();
        }
    }

    /// <summary>
    /// Marks a left-button press on the slider. lof then keeps the gesture open until a release
    /// handler calls loe.
    /// </summary>
    private sealed class agx
    {
        public Microsoft.UI.Xaml.Controls.Slider slider;
        public agu lpc;
        public agx()
        {
        }

        internal void lpd(object sender, Microsoft.UI.Xaml.Input.PointerRoutedEventArgs args)
        {
            if (args.GetCurrentPoint(slider).Properties.IsLeftButtonPressed)
            {
                lpc.pointerDown = true;
            }
        }
    }

    private sealed class agy
    {
        public int @field;
        public agu lpe;
        public agy()
        {
        }

        /// <summary>
        /// Sets the layout field selected by the index as a percentage, then reloads the geometry
        /// boxes. Any rejected or adjusted value is shown as the live one.
        /// </summary>
        internal void lpf(
            Microsoft.UI.Xaml.Controls.NumberBox sender,
            Microsoft.UI.Xaml.Controls.NumberBoxValueChangedEventArgs args)
        {
            if (double.IsFinite(args.NewValue))
            {
                lpe.lof(
                    current => current with
                    {
                        Layout = current.Layout.SetPercent(@field, args.NewValue)
                    });
            }
            lpe.los();
        }
    }

    /// <summary>
    /// Lets an asynchronous step confirm that its layer is still current. workspaceEpoch and epoch
    /// are the values captured for that step.
    /// </summary>
    private sealed class ahc
    {
        public StudioSceneLayer layer;
        public StudioWindow lpn;
        public long workspaceEpoch;
        public ulong epoch;
        public ahc()
        {
        }

        internal bool lpo(StudioSceneLayer current)
        {
            return current == layer;
        }

        internal bool lpp(StudioSceneLayer current)
        {
            return current == layer;
        }

        /// <summary>
        /// True only if the workspace epoch is current, epoch is non-zero, and _epochs holds the
        /// same epoch for this source. A missing key gives 0, which never equals a non-zero epoch.
        /// The draft must also still contain a layer equal to the snapshot, and since the layer is
        /// a record, any changed property breaks the match.
        /// </summary>
        internal bool lpq()
        {
            return
        (((((lpn.IsDirectorWorkspaceCurrent(workspaceEpoch)) && (epoch != 0UL))
                        && (System.Collections.Generic.CollectionExtensions.GetValueOrDefault(
                            lpn._epochs,
                            layer.Source)
                        == epoch))
                    && lpn._scene.Draft.Layers.Any(current => current == layer)));
        }

        internal bool lpr(StudioSceneLayer current)
        {
            return current == layer;
        }

        internal bool lps(StudioSceneLayer current)
        {
            return current == layer;
        }

        /// <summary>
        /// Matches a device whose Id equals the layer's Identity, ignoring case.
        /// </summary>
        internal bool lpt(DeviceInformation item)
        {
            return string.Equals(item.Id, layer.Identity, StringComparison.OrdinalIgnoreCase);
        }
    }

    private sealed class ahd
    {
        public DeviceInformation device;
        public ahd()
        {
        }

        /// <summary>
        /// Matches the camera source whose DeviceId equals the device's Id, ignoring case.
        /// </summary>
        internal bool lpu(StudioCameraSource camera)
        {
            return string.Equals(camera.DeviceId, device.Id, StringComparison.OrdinalIgnoreCase);
        }
    }

    private sealed partial class ahe
    {
        public StudioWindow lpv;
        /// <summary>
        /// Per-axis handle direction: zero means the handle does not act on that axis. Together
        /// with resize, the two values pick the cursor in lpx.
        /// </summary>
        public int horizontal;
        public int vertical;
        public bool resize;
        public bool active;
        public int source;
        public StudioSceneLayer origin;
        public Windows.Foundation.Point press;
        public Microsoft.UI.Xaml.Shapes.Rectangle control;
        public bool changed;
        public Func<StudioSceneLayer, bool> lpw;
        public ahe()
        {
        }

        /// <summary>
        /// Vertical-only handles get a north-south cursor and horizontal-only handles a west-east
        /// cursor; a move handle gets SizeAll. Corner handles with equal signs get the NW-SE
        /// cursor, and others, e.g. horizontal 1 with vertical -1, get NE-SW.
        /// </summary>
        internal void lpx(object sender, Microsoft.UI.Xaml.Input.PointerRoutedEventArgs e)
        {
            lpv.ShowEditCursor(
                (horizontal == 0) && (vertical != 0) ? InputSystemCursorShape.SizeNorthSouth :
                (vertical == 0) && (horizontal != 0) ? InputSystemCursorShape.SizeWestEast :
                !resize ? InputSystemCursorShape.SizeAll :
                horizontal == vertical ? InputSystemCursorShape.SizeNorthwestSoutheast :
                InputSystemCursorShape.SizeNortheastSouthwest);
        }

        /// <summary>
        /// While a drag from this handle is active, the cursor is kept when the pointer leaves.
        /// </summary>
        internal void lpy(object sender, Microsoft.UI.Xaml.Input.PointerRoutedEventArgs e)
        {
            if (!active)
            {
                lpv.ProtectedCursor = null;
            }
        }

        /// <summary>
        /// Starts a move or resize from this handle. It first focuses the canvas and selects the
        /// source, even when no drag follows.
        /// </summary>
        internal void lpz(object sender, Microsoft.UI.Xaml.Input.PointerRoutedEventArgs args)
        {
            if ((((!lpv._started) || (lpv._busy)) || (lpv._dragging)) || (lpv._showingCurrent))
            {
                return;
            }
            lpv._canvasHasFocus = true;
            lpv.Focus(FocusState.Programmatic);
            lpv._selectedSource = source;
            lpv.UpdatePhoneControlScope();
            lpv.RefreshPictureBeautySchedule(false);
            origin = lpv._scene.Draft.Layers
                .FirstOrDefault(lpw ?? (lpw = lqa));
            if (origin == null)
            {
                return;
            }
            // A locked layer is selected but not dragged; handles and rows are rebuilt to show the
            // selection.
            if (origin.Locked)
            {
                lpv.DrawHandles();
                lpv.BuildLayerRows();
                return;
            }
            // The press point is taken relative to the edit canvas. The active flag, the window's
            // _dragging flag and Handled all follow the capture result, so if capture fails no
            // drag begins.
            press = args.GetCurrentPoint(lpv._editCanvas).Position;
            active = control.CapturePointer(args.Pointer);
            changed = false;
            lpv._dragging = active;
            args.Handled = active;
            lpv.UpdateCanvasGesture(source, origin.Layout);
        }

        internal bool lqa(StudioSceneLayer layer)
        {
            return layer.Source == source;
        }
    }
}
