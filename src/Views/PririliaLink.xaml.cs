/*
 * Enumerates the actions the link hub can request: opening setup pages, director placement and
 * lookup, control configuration, ADB settings, entitlement refresh, disconnecting, reconnecting
 * with or without a scan, and removal; None is the default value.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using CommunityToolkit.WinUI;
using SelvoNor.CoreLogic;
using SelvoNor.Entitlement;
using SelvoNor.Helpers;
using SelvoNor.Models;
using SelvoNor.Services;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.System;
using MediaCapture = Windows.Media.Capture.MediaCapture;

namespace SelvoNor.Views;

internal enum PririliaLinkHubAction
{
    None,
    OpenConnectionSetup,
    OpenUsbSetup,
    OpenDesktopShareSetup,
    OpenCaptureCardSetup,
    OpenStatusConfiguration,
    OpenDirector,
    ShowSingleSource,
    AddToDirector,
    LocateDirectorSource,
    ConfigureControl,
    ConfigureManualControl,
    OpenAdbSettings,
    RefreshEntitlements,
    Disconnect,
    ReconnectWithoutScan,
    ReconnectWithScan,
    Remove
}
