using CommunityToolkit.Mvvm.ComponentModel;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Interop;
using SelvoNor.Models;
using SelvoNor.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Logger = SelvoNor.Helpers.Logger;

namespace SelvoNor.ViewModels;

public partial class MainViewModel : ObservableObject, IDisposable, IAsyncDisposable
{

    private async Task SetupCaptureCardAudioPipelineAsync(
        CaptureDevice device,
        string context,
        bool forceManagedAudio = false)
    {
        // Phone Source owns audio — never let the generic capture card path
        // restart the audio pipeline while the phone is active.
        if (IsPhoneSourceActive || _audioService.IsPhoneSourceOwner)
        {
            Logger.Log("VM", $"{context}: standard audio setup skipped — Phone Source owns audio");
            return;
        }
        if (!IsAudioEnabled)
            return;

        if (_captureService.IsNativeCoreActive && device.IsCaptureCard && !forceManagedAudio)
        {
            Logger.Log("VM", $"★ {context}: NativeCore audio active — skipping C# WASAPI/MF/DShow chain (capture_core.dll owns audio)");
            // Still set SelectedAudioDevice so mute button works
            UpdateSelectedAudioDeviceAsync(device);
            return;
        }

        if (!forceManagedAudio && device.IsCaptureCard &&
            _captureService.TryStartNativeCaptureCardAudio(device, context))
        {
            Logger.Log("VM", $"★ {context}: native UAC audio active with non-native video backend — skipping C# fallback chain");
            UpdateSelectedAudioDeviceAsync(device);
            return;
        }

        if (forceManagedAudio && device.IsCaptureCard)
            Logger.Log("VM", $"★ {context}: forcing managed audio compatibility chain while NativeCore video remains active");

        if (!device.IsCaptureCard) // General camera
        {
            if (SelectedAudioDevice != null)
            {
                await _audioService.StartAsync(
                    SelectedAudioDevice.Name,
                    null,
                    false,
                    false);
                _audioService.SetPassthroughEnabled(IsAudioPassthroughEnabled);
            }
            return;
        }

        Logger.Log("VM", $"{context}: capture card audio (MF backend) — starting audio fallback chain");
        var captureCardStartId = device.WinRTDeviceId ?? device.DevicePath;

        // Exact WASAPI endpoint paired with the capture card
        var endpointSelection = AudioEndpointResolver.Resolve(device);
        if (endpointSelection.IsUsable)
        {
            await _audioService.StartAsync(
                endpointSelection.EndpointId,
                captureCardStartId,
                true,
                true);
            _audioService.SetPassthroughEnabled(IsAudioPassthroughEnabled);
        }
        else
        {
            Logger.Log("VM", $"{context}: exact capture-card audio unresolved " +
                             $"({endpointSelection.Reason}); WASAPI fallback skipped");
        }

        // MF native audio stream when the WASAPI endpoint did not start
        if (!_audioService.IsEnabled && _captureService.HasMFAudioStream)
        {
            var (sampleRate, bitsPerSample, channels) = _captureService.MFAudioFormat;
            Logger.Log("VM", $"★ {context}: WASAPI failed, MF audio fallback ({sampleRate}Hz/{bitsPerSample}bit/{channels}ch)");
            await _audioService.StartFromMFStreamAsync(
                sampleRate,
                bitsPerSample,
                channels,
                false);
            _audioService.SetPassthroughEnabled(IsAudioPassthroughEnabled);

            _captureService.MFAudioDataAvailable += OnMFAudioData;
        }
        else
        {
            RearmManagedAudioFallback(true);
        }

        UpdateSelectedAudioDeviceAsync(device);
    }

    private AudioReadinessBaseline CaptureAudioReadinessBaseline()
    {
        var nativeWrites = 0L;
        var nativeTelemetryAvailable = true;
        try
        {
            nativeWrites = CaptureCore.cc_get_audio_render_write_count();
        }
        catch (EntryPointNotFoundException)
        {
            nativeTelemetryAvailable = false;
        }
        catch (DllNotFoundException)
        {
            nativeTelemetryAvailable = false;
        }
        catch (Exception ex)
        {
            nativeTelemetryAvailable = false;
            Logger.Log("VM", "Audio readiness native counter unavailable: " + ex.Message);
        }

        return new AudioReadinessBaseline(
            nativeWrites,
            _audioService.DataCallbackTotalCount,
            _audioService.ManagedAudioSessionGeneration,
            Interlocked.Read(ref _mfAudioSequence),
            _captureService.AudioSessionGeneration,
            nativeTelemetryAvailable);
    }
}
