using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using SelvoNor.Helpers;
using SelvoNor.Models;

namespace SelvoNor.CoreLogic
{
    /// <summary>
    /// Guarded 4K / 60fps upgrade state machine for the local capture pipeline.
    ///
    /// Upgrade only when: 4K opt-in is on + device is a capture card + we are
    /// currently below 4K + the device reports a >=3840px format at <=60fps.
    /// After the verify delay the delivered frames must be >=3840px at a healthy
    /// frame rate, else the coordinator rolls back to the prior format.
    /// </summary>
    public sealed class Resolution4KCoordinator : INotifyPropertyChanged
    {
        /// <summary>
        /// Unsupported and RolledBack are terminal until another attempt or Reset.
        /// </summary>
        public enum UpgradeState { Idle, Probing, Upgraded, RolledBack, Unsupported }

        private UpgradeState _state = UpgradeState.Idle;
        public UpgradeState State
        {
            get => _state;
            private set
            {
                if (_state == value) return;
                _state = value;
                OnPropertyChanged(nameof(State));
                // StatusKey derives from State, so both notifications are raised together.
                OnPropertyChanged(nameof(StatusKey));
            }
        }

        private const string FlagKey = "UseFourKExperiment";
        private const int FourKMinWidth = 3840;
        private const int MaxSafeFps = 60;
        private const double MinHealthyFps = 5.0;

        public bool Enabled
        {
            get => AppSettings.Instance.Get(FlagKey, false);
            // Turning the flag off cancels any pending verify and forgets the fallback format.
            set { AppSettings.Instance.Set(FlagKey, value); OnPropertyChanged(nameof(Enabled)); if (!value) Reset(); }
        }

        private readonly int _verifyDelayMs;
        private MediaFormat? _lastKnownGoodFormat;
        private CancellationTokenSource? _verifyCts;

        public Resolution4KCoordinator(int verifyDelayMs = 3000)
        {
            _verifyDelayMs = verifyDelayMs;
        }

        /// <summary>
        /// Decide and attempt an upgrade. Caller supplies:
        ///  - currentWidth: what we get now
        ///  - fallbackFormat: the format to return to on failure
        ///  - availableFormats: device-reported formats
        ///  - applyFormat: delegate that reconfigures to the candidate format
        ///  - frameStats: delegate returning (fps, width) of the delivered frames
        /// Always has a single-failure recovery path back to the prior format.
        /// </summary>
        public async Task AttemptUpgrade(
            int currentWidth,
            MediaFormat? fallbackFormat,
            IReadOnlyList<MediaFormat> availableFormats,
            bool isCaptureCard,
            Func<MediaFormat, Task> applyFormat,
            Func<(double fps, int width)> frameStats)
        {
            if (!Enabled)
            {
                State = UpgradeState.Idle;
                return;
            }
            if (!isCaptureCard) return; // integrated WebCam path strictly untouched
            // Probing blocks a second attempt until the first finishes verifying; stacking would
            // overwrite the saved fallback format with the 4K candidate.
            if (State == UpgradeState.Probing) return; // in-flight probe, don't stack
            // Reports Upgraded when 4K is already delivered, even if this coordinator did not
            // perform the switch.
            if (currentWidth >= FourKMinWidth)
            {
                State = UpgradeState.Upgraded;
                return; // already delivering 4K
            }

            var candidate = BestFourKFormat(availableFormats);
            if (candidate is null)
            {
                State = UpgradeState.Unsupported;
                Logger.Log("4K", $"device reports no safe >=4K format (clamp<={MaxSafeFps}fps) → stay {currentWidth}px");
                return;
            }

            // Captured before applying the candidate so Rollback restores what was running, not
            // the 4K format. A null fallback means rollback only changes State.
            _lastKnownGoodFormat = fallbackFormat;

            State = UpgradeState.Probing;
            Logger.Log("4K", $"probing {currentWidth}px → {candidate.Width}x{candidate.Height}@{candidate.MaxFrameRate:F0}fps");

            try
            {
                await applyFormat(candidate);
            }
            catch (Exception ex)
            {
                Logger.Error("4K", ex, "applyFormat(4K) threw → rollback");
                await Rollback("apply_threw", applyFormat);
                return;
            }

            _verifyCts?.Cancel();
            _verifyCts = new CancellationTokenSource();
            var token = _verifyCts.Token;

            // A newer attempt or Reset cancels this token; the superseded attempt then exits
            // without touching State, leaving the newer owner in charge.
            try { await Task.Delay(_verifyDelayMs, token); } catch (TaskCanceledException) { return; }
            // Guards the case where cancellation lands just as the delay completes, so stale stats
            // are never judged.
            if (token.IsCancellationRequested) return;

            var (fps, width) = frameStats();
            bool widthOK = width >= FourKMinWidth;
            // Width proves the 4K format took effect; the fps floor only rejects a stalled or
            // near-frozen stream, not one below 60.
            bool fpsOK = fps >= MinHealthyFps;
            if (widthOK && fpsOK)
            {
                State = UpgradeState.Upgraded;
                Logger.Log("4K", $"verified OK {width}px @ {fps:F0}fps");
            }
            else
            {
                Logger.Log("4K", $"verify FAILED (width={width} fps={fps:F1}) → rollback 1080p");
                await Rollback("no_healthy_4k_frames", applyFormat);
            }
        }

        private async Task Rollback(string reason, Func<MediaFormat, Task> applyFormat)
        {
            if (_lastKnownGoodFormat != null)
            {
                // A failing restore is logged and swallowed so State still reaches RolledBack and
                // the coordinator never stays stuck in Probing.
                try { await applyFormat(_lastKnownGoodFormat); }
                catch (Exception ex) { Logger.Error("4K", ex, "rollback applyFormat threw"); }
                Logger.Log("4K", $"rolled back to {_lastKnownGoodFormat.Width}x{_lastKnownGoodFormat.Height} (reason={reason})");
            }
            State = UpgradeState.RolledBack;
        }

        public void Reset()
        {
            _verifyCts?.Cancel();
            _verifyCts = null;
            _lastKnownGoodFormat = null;
            State = UpgradeState.Idle;
        }

        /// <summary>
        /// Picks the highest pixel-count format that the device advertises at
        /// <=60fps (the safety clamp). We never request >60fps at 4K.
        /// </summary>
        internal static MediaFormat? BestFourKFormat(IReadOnlyList<MediaFormat> formats)
        {
            MediaFormat? best = null;
            long bestPixels = 0;
            foreach (var f in formats)
            {
                if (f.Width < FourKMinWidth) continue;
                // The half-frame tolerance keeps rates like 59.94 or 60.2 eligible while dropping
                // 120 fps modes; for example 60.4 passes and 61 is skipped.
                if (f.MaxFrameRate > MaxSafeFps + 0.5) continue;
                // Widened to long before multiplying so large resolutions cannot overflow int;
                // 3840x2160 gives 8,294,400 pixels.
                long px = (long)f.Width * f.Height;
                // Strictly greater keeps the first of equal-sized formats in list order. An empty
                // list returns null.
                if (px > bestPixels)
                {
                    bestPixels = px;
                    best = f;
                }
            }
            return best;
        }

        public string StatusKey => State switch
        {
            UpgradeState.Idle => "res4k/status/idle",
            UpgradeState.Probing => "res4k/status/probing",
            UpgradeState.Upgraded => "res4k/status/upgraded",
            UpgradeState.RolledBack => "res4k/status/rolledback",
            UpgradeState.Unsupported => "res4k/status/unsupported",
            _ => "res4k/status/idle"
        };

        public event PropertyChangedEventHandler? PropertyChanged;
        private void OnPropertyChanged([CallerMemberName] string? name = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }

}
