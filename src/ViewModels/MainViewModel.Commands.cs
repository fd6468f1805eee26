using CommunityToolkit.Mvvm.Input;
using SelvoNor.CoreLogic;
using SelvoNor.Entitlement;
using SelvoNor.Helpers;
using SelvoNor.Models;
using SelvoNor.Services;
using SelvoNor.Studio;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace SelvoNor.ViewModels
{
    public partial class MainViewModel
    {

        [RelayCommand]
        private async Task SwitchRecordingMode()
        {
            if (IsDirectorMode)
            {
                ShowToast(L10n.L("windows/director/single_view_only"));
                return;
            }
            // This toggles the mode through UpdateRecordingModeAsync, so the ownership, Pro and
            // confirmation checks still apply.
            var newIndex = RecordingMode == RecordingMode.FullRecording ? 1 : 0;
            await UpdateRecordingModeAsync(newIndex);
        }

        private bool TrySkipPhysicalReconnectForPhoneSourceOwner(
            string caller,
            bool clearSleepIndicator = true)
        {
            // Any one of the three PhoneSource signals is enough to treat PhoneSource as the owner
            // and skip the physical reconnect.
            if (!_captureService.PhoneSourceService.IsRunning &&
                !_captureService.IsPhoneSourceActive &&
                !_audioService.IsPhoneSourceOwner)
            {
                return false;
            }

            if (clearSleepIndicator)
            {
                // PhoneSource has its own retry/native lifecycle,
                // so only the sleep indicator is cleared here.
                _signalSleep.ForceReconnect();
            }

            var phoneSource = PhoneSourceStatus;
            Logger.Log("VM",
                $"{caller}: physical reconnect skipped — PhoneSource owns the session " +
                $"state={phoneSource.State} transport={phoneSource.Transport}");
            PnpTrace.Event("VM", "ForceReconnect.phone-source-owner",
                $"caller={caller} state={phoneSource.State} transport={phoneSource.Transport}");
            return true;
        }

        [RelayCommand]
        private void UpdateReplayDuration(int index)
        {
            _instantReplay.Duration = index switch
            {
                0 => ReplayDuration.Seconds15,
                1 => ReplayDuration.Seconds30,
                2 => ReplayDuration.Seconds60,
                _ => ReplayDuration.Seconds30
            };
            OnPropertyChanged(nameof(ReplayDurationIndex));
            OnPropertyChanged(nameof(ReplayDurationDisplay));
            SaveSettings();
        }
    }
}
