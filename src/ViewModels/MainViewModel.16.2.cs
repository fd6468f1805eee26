using CommunityToolkit.Mvvm.ComponentModel;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Lut;
using SelvoNor.Models;
using SelvoNor.Services;
using SelvoNor.Studio;
using System;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;
using SelvoNor.Entitlement;

namespace SelvoNor.ViewModels
{
    public partial class MainViewModel : ObservableObject, IDisposable, IAsyncDisposable
    {

        internal void DismissHardwareGiftPrompt()
        {
            IsHardwareGiftPromptVisible = false;
        }

        public bool IsNativeSpatialPreviewAvailable =>
            _captureService.IsNativeCoreActive &&
            Helpers.PreviewFXAA.Supported;

        public string LutStatus
        {
            get
            {
                if (!string.IsNullOrEmpty(_lutStatus))
                    return _lutStatus;
                return L10n.L("lut/status_neutral");
            }
        }

        public string LightStudioEntryLabel =>
            HasLutDraft && IsLutEnabled
                ? LutDisplayName
                : L10n.L("lut/entry_title");

        public bool IsLutDraftDirty => _lutDraftDirty;

        public bool CanEditLut => !IsDirectorMode &&
            Volatile.Read(ref _lutOperationInFlight) == 0 &&
            !IsLutMutationLocked;

        public bool CanCancelLutDraft => _lutDraftDirty && CanEditLut;
        public bool IsLutEnabled => _isLutEnabled;

        internal StudioSingleViewAppearance
            CaptureSingleViewAppearance()
        {
            StudioPictureLook committedLook = null;
            byte[] capturedLut = null;
            bool omittedLookCapture = false;
            if (_isLutEnabled)
            {
                var committed = _lutCommitted;
                if (committed != null
                    && LutRecipeAllowed(committed, _lutCommittedBuiltinId))
                {
                    string lookId = _lutCommittedBuiltinId;
                    if (lookId == null ||
                        !LutContractGenerated.BuiltinLooks.Any(look => look.Id == lookId))
                    {
                        // A look that is not a builtin is carried as its raw LUT bytes, copied
                        // into a new array, and addressed by content, so the output does not
                        // depend on the live draft buffer.
                        capturedLut = committed.Bytes.ToArray();
                        lookId = StudioLookStore.Address(capturedLut,
                            lookId != null, MonitorColorChecks.Looks
                                .Any(item => item.Id == lookId));
                    }
                    committedLook = new StudioPictureLook(lookId,
                            _lutCommittedStrength)
                    {
                        DisplayName = new string((committed.Title ?? "")
                            .Where(c => !char.IsControl(c))
                            .Take(128).ToArray())
                    };
                    // A look that passes the membership check can still be refused for director
                    // output; it is then dropped together with its bytes, and the flag records
                    // that a look was deliberately omitted rather than absent.
                    if (!CanUseDirectorLook(lookId))
                    {
                        committedLook = null;
                        capturedLut = null;
                        omittedLookCapture = true;
                    }
                }
            }
            return new StudioSingleViewAppearance(
                new StudioPrimaryAdjustments(
                    (float)ActiveFilter.Brightness,
                    (float)ActiveFilter.Contrast,
                    (float)ActiveFilter.Saturation),
                committedLook, ActiveBeautyRecipe.Smoothing,
                IsMirrored, capturedLut,
                omittedLookCapture,
                ActiveBeautyRecipe.Enabled ? ActiveBeautyRecipe : null);
        }
        public double LightStudioNewOpacity => IsLightStudioNew ? 1 : 0;

        public void MarkLightStudioSeen()
        {
            // Already-seen state returns early so the setting is not rewritten and no change
            // notifications fire.
            if (!IsLightStudioNew)
                return;
            AppSettings.Instance.Set("LightStudioFeatureSeenV2", true);
            OnPropertyChanged(nameof(IsLightStudioNew));
            OnPropertyChanged(nameof(LightStudioNewOpacity));
        }
        private bool RequiresNeutralLutPreview => false;

        private void PauseLutPreviewUnderGate()
        {
            var r = ClearColorRecipe();
            // A missing renderer is treated like a successful clear, since there is nothing to
            // render a look; other failures keep the enabled state and report the result.
            if (r.IsSuccess ||
                r.Status == LutNativeApplyStatus.RendererUnavailable)
            {
                _isLutEnabled = false;
                _lutStatus = L10n.L("lut/status_neutral");
            }
            else
            {
                PublishLutResult(r, false);
            }
            NotifyLutStateChanged();
        }

        private bool PrepareLutPreviewForRawOutputUnderGate()
        {
            // A disabled LUT or an allowed draft needs no change before raw output.
            if (!_isLutEnabled || LutRecipeAllowed(
                    _lutDraft, _lutSelectedBuiltinId))
                return true;
            return ReportLutAccessDenied(_lutSelectedBuiltinId, null);
        }

        public bool RequireBuiltinLook(string id,
            Action<MembershipGateNotice> present = null)
        {
            // Exposure monitor looks are gated by their own unlock rather than by builtin look
            // access.
            if ((MonitorColorChecks.Looks.Any(
                    look => look.Id == id)
                    ? IsExposureMonitorUnlocked
                    : CanUseBuiltinLook(id)))
                return true;
            return ReportLutAccessDenied(id, present);
        }
    }
}
