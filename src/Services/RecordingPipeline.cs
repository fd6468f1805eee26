/*
 * Recording state and the replay buffer lengths on offer.
 */
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using Microsoft.UI.Dispatching;
using Vortice.Direct3D11;
using SelvoNor.CoreLogic;
using SelvoNor.Entitlement;
using SelvoNor.Interop;
using SelvoNor.Models;
using SelvoNor.Studio;
using Windows.Graphics.DirectX.Direct3D11;
using Windows.Media;
using Windows.Media.Capture;
using Windows.Media.Core;
using Windows.Media.MediaProperties;
using Windows.Storage;

namespace SelvoNor.Services;

public enum RecordingState
{
    Stopped,
    Recording,
    Paused
}

/// <summary>
/// Lengths live in the names: Seconds15 has the value 0 but means 15 seconds, so convert by mapping
/// rather than by casting.
/// </summary>
public enum ReplayDuration
{
    Seconds15,
    Seconds30,
    Seconds60
}
