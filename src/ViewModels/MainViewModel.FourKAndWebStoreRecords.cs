/*
 * Adds private nested types to MainViewModel: records for an outer device validation outcome, a 4K
 * stage health check and a web store account snapshot, plus an exception for when the capture
 * device changes mid-transaction.
 */
using System;
using System.Buffers;
using System.Drawing;
using System.IO.Pipes;
using System.Runtime.CompilerServices;
using SelvoNor.Services.Membership;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml.Media.Imaging;
using SelvoNor.Entitlement;
using SelvoNor.Helpers;
using SelvoNor.Models;
using System.Collections.Concurrent;
using CommunityToolkit.Mvvm.ComponentModel;
using SelvoNor.Services;
using System.Text.Json;
using Windows.Storage;

namespace SelvoNor.ViewModels;
public partial class MainViewModel : ObservableObject, IDisposable, IAsyncDisposable
{
    private sealed partial record PlannedOuterValidationResult(
        string DevicePath, long PreviousGeneration, bool Succeeded);
    /// <summary>
    /// Derives from OperationCanceledException, so any handler catching cancellation also catches a
    /// device change, always with this fixed message.
    /// </summary>
    private sealed class FourKDeviceChangedException : OperationCanceledException
    {
        public FourKDeviceChangedException()
            : base("The selected capture device changed during the 4K transaction.")
        {
        }
    }
    /// <summary>
    /// PersistSafeMode defaults to true when a caller omits it.
    /// </summary>
    private sealed record FourKStageResult(
        bool Healthy, double MeasuredFps, double MaxPtsGapMs, long FrameCount,
        string Reason, bool PersistSafeMode = true);
    private sealed record WebStoreOwner(
        AccountLoginEpoch Epoch, AccountRegion Region,
        bool HadPro, DateTimeOffset? ValidUntil);

}
