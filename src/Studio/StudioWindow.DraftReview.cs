/*
 * Switches the studio editor between the draft editing canvas and the live current-output view,
 * and promotes a source to the main picture with rollback. PromoteToMainPictureAndSwitchAsync
 * saves the scene checkpoint, the selected source and the view mode, then applies; if
 * ApplyDirectorAsync returns false it restores all three. ShowDraft and ResumeCurrentView push the
 * view choice to the native studio layer and to the view model. RefreshReviewTabs keeps the two
 * toggle buttons matching _showingCurrent.
 */
#pragma warning disable 0109
#nullable disable

namespace SelvoNor.Studio {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.WindowsRuntime;
    using System.Text.Json;
    using System.Text.Json.Serialization;
    using System.Threading.Tasks;
    using Windows.Foundation;
    using Windows.Foundation.Collections;
    using Windows.Foundation.Metadata;
    using Windows.Graphics.Capture;
    using Windows.Graphics.DirectX;
    using Windows.Graphics.DirectX.Direct3D11;
    using Windows.Graphics.Imaging;
    using Windows.Media;
    using Windows.Storage;
    using Windows.Storage.Pickers;
    using Windows.Storage.Streams;
    using Windows.UI;
    using Microsoft.UI.Composition;
    using Microsoft.UI.Dispatching;
    using Microsoft.UI.Input;
    using Microsoft.UI.Text;
    using Microsoft.UI.Windowing;
    using Microsoft.UI.Xaml;
    using Microsoft.UI.Xaml.Automation;
    using Microsoft.UI.Xaml.Controls;
    using Microsoft.UI.Xaml.Controls.Primitives;
    using Microsoft.UI.Xaml.Data;
    using Microsoft.UI.Xaml.Documents;
    using Microsoft.UI.Xaml.Input;
    using Microsoft.UI.Xaml.Interop;
    using Microsoft.UI.Xaml.Markup;
    using Microsoft.UI.Xaml.Media;
    using Microsoft.UI.Xaml.Media.Animation;
    using Microsoft.UI.Xaml.Shapes;
    using WinRT;
    using SelvoNor.Helpers;
    using Application = Microsoft.UI.Xaml.Application;
    using Grid = Microsoft.UI.Xaml.Controls.Grid;
    using GridLength = Microsoft.UI.Xaml.GridLength;
    using TimeSpan = System.TimeSpan;
    using Visibility = Microsoft.UI.Xaml.Visibility;
    internal sealed partial class StudioWindow : UserControl {
        /// <summary>
        /// Records the failure code and message, falling back to StudioText.Failed when the message
        /// is blank, shows it in the draft status, and returns false so a caller can return this
        /// call directly.
        /// </summary>
        bool RejectDirectorApply(string code, string message) {
            _lastDirectorApplyFailureCode = code;
            _lastDirectorApplyFailureMessage = string.IsNullOrWhiteSpace(message) ? StudioText.Failed : message;
            _draftStatus.Text = _lastDirectorApplyFailureMessage;
            return false;
        }
        async Task PromoteToMainPictureAndSwitchAsync(int source) {
            // Does nothing unless the studio is started and no close, busy work, drag or picker is
            // in progress.
            if (!_started || _closed || _busy || _dragging || _pickerOpen) return;
            // The checkpoint is taken before the promotion so a failed apply can return the scene
            // to exactly this state.
            var checkpoint = _scene.CaptureCheckpoint();
            var selectedBefore = _selectedSource;
            var showingCurrentBefore = _showingCurrent;
            // A refused promotion returns before any selection or view state changes, so nothing
            // needs restoring.
            if (!_scene.PromoteToMainPicture(source)) return;
            _selectedSource = source;
            ShowDraft();
            RefreshDraft(false);
            // On success the draft view stays shown with the new source selected.
            if (await ApplyDirectorAsync()) return;
            /* Apply failed: put the editor back where it was. */
            _scene.RestoreCheckpoint(checkpoint);
            _selectedSource = selectedBefore;
            _showingCurrent = showingCurrentBefore;
            // Restores whichever view was active before: the current view hides the canvas and
            // resumes native output, otherwise the draft is shown again.
            if (showingCurrentBefore) {
                _editCanvas.Visibility = Visibility.Collapsed;
                ResumeCurrentView();
                RefreshReviewTabs();
            } else ShowDraft();
            RefreshDraft(false);
            // Only when the rollback itself failed is the status text replaced.
            if (_lastDirectorApplyRollbackFailed) _draftStatus.Text = T("");
        }
        void RefreshReviewTabs() {
            if (_editPictureButton is not null) _editPictureButton.IsChecked = !_showingCurrent;
            if (_previewPictureButton is not null) _previewPictureButton.IsChecked = _showingCurrent;
        }
        void ShowDraft() {
            _programReviewRevision++;
            _showingCurrent = false;
            _editCanvas.Visibility = Visibility.Visible;
            _vm.IsWatchingStudioProgram = false;
            if (_editPictureButton is not null) _editPictureButton.IsChecked = true;
            if (_previewPictureButton is not null) _previewPictureButton.IsChecked = false;
            // Before start there is no native preview to switch, so the call is skipped.
            if (_started) StudioNative.cc_studio_preview_current(0);
            RefreshPictureBeautySchedule(true);
            UpdatePhoneControlScope();
        }
        internal void ResumeCurrentView() {
            if (!_started) return;
            StudioNative.cc_studio_preview_visible(_previewPresented ? 1 : 0);
            // While a program review is pending, only visibility is sent to native code and the
            // current-or-draft choice is held back.
            if (!_programReviewPending) StudioNative.cc_studio_preview_current(_showingCurrent ? 1 : 0);
            _vm.IsWatchingStudioProgram = _showingCurrent;
            UpdatePhoneControlScope();
        }
        internal void SetPreviewPresented(bool presented) {
            // Repeated calls with the same value return early, avoiding redundant native calls and
            // schedule refreshes.
            if (_previewPresented == presented) return;
            _previewPresented = presented;
            RefreshPictureBeautySchedule(true);
            UpdatePhoneControlScope();
            // Hidden preview with no output activity ticks every 1 s; a visible preview or any
            // output activity ticks every 200 ms.
            _timer.Interval = !presented && !HasOutputActivity ? TimeSpan.FromSeconds(1) : TimeSpan.FromMilliseconds(200);
            if (_started && !_closed) StudioNative.cc_studio_preview_visible(presented ? 1 : 0);
        }
    }
}
