/*
 * Builds the panel's no-signal empty state and decides which preview surface and overlay are
 * visible. The empty state is a source→card→device diagram plus a row of quick-action buttons;
 * each button raises QuickAction with its tag. Software frames are double-buffered across two
 * Image/bitmap-source pairs, and the pairs swap by opacity after each upload. The native path
 * hands out the SwapChainPanel's IUnknown and keeps the panel transparent until the first native
 * frame arrives, then resizes and reveals it. Shared flags (_hasShownFirstFrame, _isDisconnected,
 * _suppressNoSignalForInterruptedLink, _waitingForFirstNativeFrame) jointly decide whether
 * NoSignalOverlay is shown, while resize requests are coalesced through _pendingResize and a
 * debounce timer.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using SelvoNor.Helpers;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Graphics.Imaging;

namespace SelvoNor.Controls;

public sealed partial class PreviewPanel : Microsoft.UI.Xaml.Controls.UserControl
{


    /// <summary>
    /// One entry per quick-action button: Tag is what QuickAction reports, the two keys are
    /// localized into title and hint, and Primary selects accent styling. Two entries share the
    /// "OpenAndroidPhoneSource" tag, so two buttons raise the same action with different text.
    /// </summary>
    private static readonly (string Tag, string TitleKey, string HintKey, bool Primary)[] EmptyActions =
    {
        ("SelectDevice", "empty/quick/source", "empty/quick/source_hint", true),
        ("OpenAndroidPhoneSource", "pririlia_link/title", "empty/quick/link_hint", false),
        ("OpenAndroidPhoneSource", "empty/quick/usb", "empty/quick/usb_hint", false),
        ("ShowTroubleshooting", "empty/quick/faq", "empty/quick/faq_hint", false),
    };

    /// <summary>
    /// Clears both containers before adding, so calling this again rebuilds the state instead of
    /// duplicating nodes, buttons or grid columns.
    /// </summary>
    private void BuildEmptyState()
    {
        var accent = new SolidColorBrush(ColorHelper.FromArgb(255, 234, 91, 12));
        // Children are appended in order node, link, node, link, node, giving three boxes joined
        // by two labelled dashed links, with only the middle box highlighted.
        NoSignalDiagram.Children.Clear();
        AddNode(L10n.L("firstrun/connect/node_source"), highlight: false);
        AddLink("HDMI");
        AddNode(L10n.L("firstrun/connect/node_card"), highlight: true);
        AddLink("USB");
        AddNode(L10n.L("firstrun/connect/node_device"), highlight: false);

        NoSignalQuickGrid.Children.Clear();
        NoSignalQuickGrid.ColumnDefinitions.Clear();
        for (var i = 0; i < EmptyActions.Length; i++)
        {
            // Every column is a fixed 206 wide, so the four entries need 824 logical pixels in a
            // row.
            NoSignalQuickGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(206) });
            var (tag, titleKey, hintKey, primary) = EmptyActions[i];
            // Glyphs are picked by the same index as EmptyActions, so an entry added there without
            // a matching glyph here throws IndexOutOfRangeException.
            var glyphs = new[] { "\uE714", "\uE71B", "\uE8EA", "\uE897" };
            // A primary entry gets a solid accent circle with a white icon; the others get a faint
            // translucent white circle with an accent-coloured icon.
            var iconHost = new Border
            {
                Width = 34,
                Height = 34,
                CornerRadius = new CornerRadius(17),
                VerticalAlignment = VerticalAlignment.Top,
                Background = primary ? accent
                    : new SolidColorBrush(ColorHelper.FromArgb(22, 255, 255, 255)),
                Child = new FontIcon
                {
                    Glyph = glyphs[i],
                    FontSize = 15,
                    Foreground = primary ? new SolidColorBrush(Colors.White) : accent,
                },
            };
            // MaxWidth keeps the text column narrow enough for the hint to wrap inside the
            // 206-wide card.
            var textStack = new StackPanel
            {
                Spacing = 4,
                MaxWidth = 128,
                Children =
                {
                    new TextBlock { Text = L10n.L(titleKey), FontSize = 15, FontWeight = Microsoft.UI.Text.FontWeights.SemiBold },
                    new TextBlock { Text = L10n.L(hintKey), FontSize = 13, Opacity = 0.72, TextWrapping = TextWrapping.Wrap },
                },
            };
            var row = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 12 };
            row.Children.Add(iconHost);
            row.Children.Add(textStack);
            // Only the primary button gets an accent border and an accent-tinted background; the
            // others have no border brush and a near-transparent white fill.
            var button = new Button
            {
                Content = row,
                Tag = tag,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Left,
                VerticalContentAlignment = VerticalAlignment.Top,
                Padding = new Thickness(16),
                MinHeight = 84,
                CornerRadius = new CornerRadius(14),
                BorderBrush = primary ? accent : null,
                Background = new SolidColorBrush(primary
                    ? ColorHelper.FromArgb(41, 234, 91, 12)
                    : ColorHelper.FromArgb(14, 255, 255, 255)),
            };
            Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(button, L10n.L(titleKey));
            // Ids are derived from the position (EmptyQuick0 to EmptyQuick3), so reordering
            // EmptyActions changes which action each id reaches.
            Microsoft.UI.Xaml.Automation.AutomationProperties.SetAutomationId(button, $"EmptyQuick{i}");
            // The lambda captures this iteration's tag local, so each button reports its own tag;
            // with no subscriber the click does nothing.
            button.Click += (_, _) => QuickAction?.Invoke(this, tag);
            Grid.SetColumn(button, i);
            NoSignalQuickGrid.Children.Add(button);
        }

        // Local helpers share the accent brush created at the top of BuildEmptyState.
        void AddNode(string label, bool highlight)
        {
            NoSignalDiagram.Children.Add(new Border
            {
                Width = 128,
                Height = 60,
                CornerRadius = new CornerRadius(12),
                BorderThickness = new Thickness(1.5),
                BorderBrush = highlight ? accent : (Brush)Application.Current.Resources["ControlStrokeColorDefaultBrush"],
                Background = new SolidColorBrush(highlight
                    ? ColorHelper.FromArgb(48, 234, 91, 12)
                    : ColorHelper.FromArgb(12, 255, 255, 255)),
                Child = new TextBlock
                {
                    Text = label,
                    FontSize = 15,
                    FontWeight = Microsoft.UI.Text.FontWeights.SemiBold,
                    TextAlignment = TextAlignment.Center,
                    TextWrapping = TextWrapping.Wrap,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center,
                },
            });
        }

        // A protocol label stacked over a 56-wide dashed line forms the connector between two
        // nodes.
        void AddLink(string label)
        {
            var link = new StackPanel { VerticalAlignment = VerticalAlignment.Center, Spacing = 2 };
            link.Children.Add(new TextBlock { Text = label, FontSize = 12, Opacity = 0.7, HorizontalAlignment = HorizontalAlignment.Center });
            link.Children.Add(new Microsoft.UI.Xaml.Shapes.Line
            {
                X1 = 0,
                X2 = 56,
                StrokeThickness = 2,
                StrokeDashArray = new DoubleCollection { 3, 2 },
                Stroke = (Brush)Application.Current.Resources["TextFillColorTertiaryBrush"],
            });
            NoSignalDiagram.Children.Add(link);
        }
    }

    /// <summary>
    /// Converts the panel's logical size into physical pixels; for example, 800x450 at scale 1.25
    /// gives 1000x562, because Math.Round sends 562.5 to the even value.
    /// </summary>
    private void RequestNativeResize()
    {
        var logicalW = NativeSwapChainPanel.ActualWidth;
        var logicalH = NativeSwapChainPanel.ActualHeight;
        var scaleX = NativeSwapChainPanel.CompositionScaleX;
        var scaleY = NativeSwapChainPanel.CompositionScaleY;
        // Before the first layout pass ActualWidth/Height or the scale are zero, so the request is
        // dropped rather than queueing a zero-sized resize.
        if (logicalW <= 0 || logicalH <= 0 || scaleX <= 0 || scaleY <= 0)
        {
            Helpers.Logger.Log("Preview", $"RequestNativeResize SKIP: logical={logicalW:F1}x{logicalH:F1} scale={scaleX:F2}x{scaleY:F2} (panel not yet measured)");
            return;
        }

        var physicalW = (int)Math.Round(logicalW * scaleX);
        var physicalH = (int)Math.Round(logicalH * scaleY);
        // Birden çok seri event geldiğinde pending değeri ez; FlushNativeResize sadece son okumayı public outa kaydırır.
        _pendingResize = (physicalW, physicalH, (float)scaleX, (float)scaleY);

        // A running timer is left alone, so a burst of requests only updates _pendingResize and is
        // applied once on the existing tick.
        if (!_resizeDebounceTimer.IsRunning)
        {
            _resizeDebounceTimer.Start();
        }
    }

    /// <summary>
    /// Updates the still-frame preview. Uploads the bitmap onto the hidden surface and swaps
    /// the two surfaces; when tryPublish is given, it gates the upload and runs the swap.
    /// </summary>

    public async Task UpdateFrameAsync(SoftwareBitmap bitmap, Func<Action, bool>? tryPublish = null)
    {
        try
        {
            // tryPublish is first called with a no-op as a gate; a false result drops the frame
            // before any upload happens. The swap is handed to a second call later, whose result
            // is ignored.
            if (tryPublish != null && !tryPublish(() => { }))
            {
                return;
            }

            // The upload always targets whichever surface is hidden, so the image on screen never
            // changes while SetBitmapAsync is running.
            var uploadSource = _displayingFirstSurface ? _backBitmapSource : _bitmapSource;
            var uploadImage = _displayingFirstSurface ? BackPreviewImage : PreviewImage;
            var displayedImage = _displayingFirstSurface ? PreviewImage : BackPreviewImage;

            await uploadSource.SetBitmapAsync(bitmap);

            // Swaps by opacity: the freshly uploaded image becomes visible and the old one
            // transparent, and the flag flips so the next frame goes to the surface now hidden.
            void cleanupAfterConfirmation()
            {
                uploadImage.Opacity = 1;
                displayedImage.Opacity = 0;
                _displayingFirstSurface = !_displayingFirstSurface;
                // Only the first frame after a reset hides the overlay, and only while not
                // disconnected.
                if (!_hasShownFirstFrame)
                {
                    _hasShownFirstFrame = true;
                    if (!_isDisconnected)
                    {
                        NoSignalOverlay.Visibility = Visibility.Collapsed;
                    }
                }
            }

            if (tryPublish == null)
            {
                cleanupAfterConfirmation();
            }
            else
            {
                tryPublish(cleanupAfterConfirmation);
            }
        }
        catch (ObjectDisposedException)
        {
            // stale frame after teardown is not an error
        }
        catch (Exception)
        {
            // one dropped frame is not an error condition
        }
    }

    public void ShowSignal()
    {
        // Resetting the flag makes the next frame re-run the first-frame step, while the overlay
        // is hidden right away.
        _hasShownFirstFrame = false;
        NoSignalOverlay.Visibility = Visibility.Collapsed;
    }

    public void SetDisconnectedState(bool disconnected)
    {
        // Disconnecting hides the overlay and resets the first-frame flag; reconnecting shows it
        // again only when no frame has arrived since the last reset.
        _isDisconnected = disconnected;
        if (disconnected)
        {
            _hasShownFirstFrame = false;
            NoSignalOverlay.Visibility = Visibility.Collapsed;
        }
        else if (!_hasShownFirstFrame)
        {
            NoSignalOverlay.Visibility = Visibility.Visible;
        }
    }

    public void SetPhoneSourceConnectionState(Services.AndroidPhoneSourceStatus status)
    {
        // For the PririliaLink transport, Idle or Error keeps the no-signal overlay hidden so an
        // interrupted link does not flash the connection diagram. Other transports clear the
        // suppression only when they leave Idle.
        if (status.Transport == Services.AndroidPhoneSourceTransport.PririliaLink)
        {
            _suppressNoSignalForInterruptedLink =
                status.State is Services.AndroidPhoneSourceState.Idle or Services.AndroidPhoneSourceState.Error;
        }
        else if (status.State != Services.AndroidPhoneSourceState.Idle)
        {
            _suppressNoSignalForInterruptedLink = false;
        }

        // This method only ever hides the overlay; showing it is left to ShowNoSignal and
        // SetDisconnectedState.
        if (_suppressNoSignalForInterruptedLink)
        {
            NoSignalOverlay.Visibility = Visibility.Collapsed;
        }
    }

    // MARK: - Native render path

    public nint GetNativeSwapChainPanelPtr()
    {
        // Marshal.GetIUnknownForObject adds a COM reference, so the caller owns that reference and
        // must release it.
        return Marshal.GetIUnknownForObject(NativeSwapChainPanel);
    }

    /// <summary>
    /// Visible but transparent keeps the panel in layout, so it gets a size and composition scale
    /// while nothing is shown yet.
    /// </summary>
    public void HideNativeSurface()
    {
        NativeSwapChainPanel.Opacity = 0;
        NativeSwapChainPanel.Visibility = Visibility.Visible;
        _waitingForFirstNativeFrame = true;
        _hasShownFirstFrame = false;
    }

    public void OnFirstNativeFrame()
    {
        // The resize and reveal happen only on the first call after HideNativeSurface; later calls
        // just reassert the first-frame flag and the overlay.
        if (_waitingForFirstNativeFrame)
        {
            // SwapChainPanel.Loaded may not have fired when the first frame arrives.
            // CompositionScaleX/Y is still available at this point, which is all
            // RequestNativeResize needs to compute the physical size.
            RequestNativeResize();
            // Flushing right away, instead of waiting for the debounce tick, sizes the swap chain
            // before the panel turns opaque.
            FlushNativeResize();
            _waitingForFirstNativeFrame = false;
            NativeSwapChainPanel.Opacity = 1;
        }

        _hasShownFirstFrame = true;
        if (!_isDisconnected)
        {
            // XAML empty layer hides as soon as the first native frame is presented.
            NoSignalOverlay.Visibility = Visibility.Collapsed;
        }

        Helpers.Logger.Log("Preview", $"OnFirstNativeFrame: first native frame presented; SwapChainPanel Visible; " +
            $"waitingOverlayCleared={!_isDisconnected}");
    }

    public void DeactivateNativeRender()
    {
        NativeSwapChainPanel.Visibility = Visibility.Collapsed;
        SoftwarePreviewRoot.Visibility = Visibility.Visible;
        // Clearing the waiting flag makes a late OnFirstNativeFrame skip the resize and reveal for
        // a panel that is already collapsed.
        _waitingForFirstNativeFrame = false;
    }

    public void ShowNoSignal()
    {
        _hasShownFirstFrame = false;
        // The overlay stays hidden while disconnected or while an interrupted link is being
        // suppressed, even though the first-frame flag is reset.
        if (!_isDisconnected && !_suppressNoSignalForInterruptedLink)
        {
            NoSignalOverlay.Visibility = Visibility.Visible;
        }
    }
}
