/*
 * Adds to MainViewModel a private immutable record that bundles a login epoch, an account region,
 * a pro flag and an optional expiry time.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using SelvoNor.CoreLogic;
using SelvoNor.Entitlement;
using SelvoNor.Helpers;
using SelvoNor.Models;
using SelvoNor.Services;
using Windows.UI.ViewManagement;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using System.Text.Json;
using Windows.Devices.Enumeration;
using Windows.Foundation;
using Buffer = System.Buffer;
using Rect = Windows.Foundation.Rect;
using Size = Windows.Foundation.Size;

namespace SelvoNor.ViewModels;

public partial class MainViewModel : ObservableObject, IDisposable, IAsyncDisposable
{
    /// <summary>
    /// Being a positional record, two instances with equal epoch, region, flag and ValidUntil
    /// compare equal, and ValidUntil may be null.
    /// </summary>
    private sealed record WebStoreOwner(
        AccountLoginEpoch Epoch,
        AccountRegion Region,
        bool HadPro,
        DateTimeOffset? ValidUntil);
}
