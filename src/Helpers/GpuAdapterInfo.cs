/*
 * Bundles four independent helpers: a GPU adapter record, capture-resolution recommendation and
 * downscaling, a start/stop controller for the single-view virtual camera, and the studio
 * accent/skin appearance system. `RecommendRecordingResolution` picks a limit index that
 * `ResolutionLimiter.Apply` turns into even, aspect-preserving target dimensions. The camera
 * controller serializes `StartAsync` and `StopAsync` through one semaphore, shares `_camera`,
 * `_isBusy` and `_lastErrorMessage` across them, and raises `StateChanged` around each transition.
 * `StudioAppearance` persists accent and skin indices in `AppSettings`, installs theme-dictionary
 * brushes once, then recolors those brushes and per-root overrides whenever `Apply` runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Vortice.DXGI;

namespace SelvoNor.Helpers;

// One GPU adapter entry: vendor/device ids, LUID, integrated flag,
// dedicated VRAM and display name.
internal readonly record struct GpuAdapterItem(
    uint VendorId,
    uint DeviceId,
    uint LuidLow,
    int LuidHigh,
    bool IsIntegrated,
    bool IsCurrent,
    ulong DedicatedVramBytes,
    string Name);

// Auto native-resolution default for captures larger than 1080p.
public static class RecommendRecordingResolution
{
    /// <summary>
    /// Width and height limits are checked independently, so exceeding either one counts as larger
    /// than 1080p.
    /// </summary>
    public const int NativeWidthThreshold = 1920;
    public const int NativeHeightThreshold = 1080;
    /// <summary>
    /// The feature is on unless the setting is explicitly stored as false, because `Recommend`
    /// reads it with a default of true.
    /// </summary>
    public const string FeatureFlag = "recording_resolution_default_native_for_4k";
    public const string ToastDismissedFlag = "recording_native_toast_dismissed";

    /// <summary>
    /// Returns null when a dimension is zero or negative, or when the feature flag is off.
    /// Otherwise it returns a `ResolutionLimiter` index: 2560x1440 or 1920x1200 gives
    /// `IndexNative`, while exactly 1920x1080 gives `IndexFullHD` because the comparison is strict.
    /// </summary>
    public static int? Recommend(int captureWidth, int captureHeight)
    {
        if (captureWidth <= 0 || captureHeight <= 0) return null;
        if (!AppSettings.Instance.Get(FeatureFlag, true)) return null;
        return captureWidth > NativeWidthThreshold || captureHeight > NativeHeightThreshold
            ? ResolutionLimiter.IndexNative
            : ResolutionLimiter.IndexFullHD;
    }

    /// <summary>
    /// Only the presence of the key matters, so any stored limit, even `Native`, counts as a user
    /// choice.
    /// </summary>
    public static bool UserHasChosen() =>
        AppSettings.Instance.ContainsKey("ResolutionLimit");

    public static bool ShouldShowAutoNativeToast() =>
        !AppSettings.Instance.Get(ToastDismissedFlag, false);
}

// Pure target resolution calculation.
public static class ResolutionLimiter
{
    /// <summary>
    /// These indices are the `limitIndex` values understood by `Apply` and `LabelForIndex`; any
    /// other value is treated like `IndexNative`.
    /// </summary>
    public const int IndexNative = 0;
    public const int IndexFullHD = 1;
    public const int IndexHD = 2;

    /// <summary>
    /// Downscales to fit inside the chosen box while keeping aspect ratio, and never upscales. For
    /// example, 1921x1081 with `IndexFullHD` gives scale min(0.99948, 0.99907) = 0.99907, so the
    /// width becomes 1919.22, rounds to 1919 and is evened to 1918, while the height becomes 1080.
    /// </summary>
    public static (int width, int height) Apply(int captureWidth, int captureHeight, int limitIndex)
    {
        // Non-positive sizes are returned unchanged instead of producing a division by zero or
        // negative scale below.
        if (captureWidth <= 0 || captureHeight <= 0)
            return (captureWidth, captureHeight);

        // `IndexNative` and unrecognised indices map to an unbounded box, so the fit check below
        // always passes for them.
        var (limitW, limitH) = limitIndex switch
        {
            IndexFullHD => (1920, 1080),
            IndexHD => (1280, 720),
            _ => (int.MaxValue, int.MaxValue),
        };

        if (captureWidth <= limitW && captureHeight <= limitH)
            return (captureWidth, captureHeight);

        // Taking the smaller ratio guarantees both dimensions land within the limits. 3840x2160
        // with `IndexHD` gives min(0.333, 0.333), which yields 1280x720.
        double scale = Math.Min(
            (double)limitW / captureWidth,
            (double)limitH / captureHeight);

        int targetW = (int)Math.Round(captureWidth * scale);
        int targetH = (int)Math.Round(captureHeight * scale);

        // Round down to even: encoders want even dimensions.
        if ((targetW & 1) == 1) targetW -= 1;
        if ((targetH & 1) == 1) targetH -= 1;

        return (targetW, targetH);
    }

    public static string LabelForIndex(int limitIndex) => limitIndex switch
    {
        IndexFullHD => "1080P",
        IndexHD => "720P",
        _ => "Native",
    };
}

internal static class SinglePreviewVirtualCameraController
{
    private const string LogTag = "SingleViewVirtualCamera";

    /// <summary>
    /// A single-slot semaphore ensures that only one `StartAsync` or `StopAsync` runs at a time, so
    /// `_camera` is never swapped mid-transition.
    /// </summary>
    private static readonly SemaphoreSlim Gate = new(1, 1);
    /// <summary>
    /// Null whenever no single-view camera is running. `StopAsync` always clears it, and a failed
    /// start clears it too.
    /// </summary>
    private static SelvoNor.Studio.StudioVirtualCamera? _camera;
    /// <summary>
    /// Volatile because UI code reads `IsBusy` outside the semaphore while a start or stop is in
    /// progress on another thread.
    /// </summary>
    private static volatile bool _isBusy;
    private static string? _lastErrorMessage;

    internal static event Action? StateChanged;

    internal static bool IsSupported => SelvoNor.Studio.StudioVirtualCamera.IsSupported;
    internal static bool IsRegisteredForCurrentInstallation =>
        SelvoNor.Studio.StudioVirtualCamera.IsRegisteredForCurrentInstallation;

    internal static bool IsSingleFeedActive => _camera is { IsPublishing: true };

    /// <summary>
    /// The on/off state is delegated to the route policy, which weighs director mode, the single
    /// feed and the director camera together.
    /// </summary>
    internal static bool IsActive =>
        global::SelvoNor.CoreLogic.VirtualCameraRoutePolicy.Resolve(
            SelvoNor.Studio.StudioWindow.IsDirectorCurrent,
            IsSingleFeedActive,
            SelvoNor.Studio.StudioWindow.IsDirectorCameraOn).IsOn;

    // Busy while either the single-view camera or the director camera is starting or stopping.
    internal static bool IsBusy => _isBusy || SelvoNor.Studio.StudioWindow.IsDirectorCameraBusy;

    internal static void NotifyStateChanged() => StateChanged?.Invoke();

    internal static Task StopSingleFeedAsync() => StopAsync();

    internal static Task StartSingleFeedAsync() => StartAsync();

    internal static string? LastErrorMessage => _lastErrorMessage;

    /// <summary>
    /// A null view model yields false, since both null-conditional checks compare against true.
    /// </summary>
    internal static bool IsEntitledOrLab(SelvoNor.ViewModels.MainViewModel? viewModel)
    {
        if (viewModel?.IsV21EnhancementUnlocked == true)
        {
            return true;
        }

        return viewModel?.CanUseMembershipFeature(CoreLogic.WindowsMembershipFeature.VirtualCamera) == true;
    }

    /// <summary>
    /// In director mode, a running single feed is stopped first; otherwise the director camera is
    /// toggled, so one call never turns both on. Outside director mode this simply flips the single
    /// feed.
    /// </summary>
    internal static async Task ToggleAsync()
    {
        if (SelvoNor.Studio.StudioWindow.IsDirectorCurrent)
        {
            if (IsSingleFeedActive)
            {
                await StopAsync().ConfigureAwait(true);
                return;
            }

            await SelvoNor.Studio.StudioWindow.ToggleDirectorCameraAsync().ConfigureAwait(true);
            return;
        }

        if (IsSingleFeedActive)
        {
            await StopAsync().ConfigureAwait(false);
            return;
        }

        await StartAsync().ConfigureAwait(false);
    }

    internal static async Task StartAsync()
    {
        // The wait happens before the try, so the `Release` in `finally` only runs after the
        // semaphore was actually acquired.
        await Gate.WaitAsync().ConfigureAwait(false);
        try
        {
            // An already-publishing camera makes this a no-op, though the `finally` still clears
            // busy and raises `StateChanged`.
            if (_camera is { IsPublishing: true })
            {
                return;
            }

            _isBusy = true;
            _lastErrorMessage = null;
            StateChanged?.Invoke();

            // Unsupported or unregistered setups set `_lastErrorMessage` and return before any
            // camera is created, leaving `_camera` as it was.
            if (!IsSupported)
            {
                _lastErrorMessage = "Windows 11 direct build required for Virtual Camera.";
                Logger.Log(LogTag, _lastErrorMessage);
                return;
            }

            // The COM source must be registered for this installation.
            if (!IsRegisteredForCurrentInstallation)
            {
                _lastErrorMessage = "Virtual Camera COM source not registered for this installation " +
                                    "(run installer or regsvr32 capture_core.dll).";
                Logger.Log(LogTag, _lastErrorMessage);
                return;
            }

            // The enhancement flag is read when the native start callback runs, and it is passed
            // as 1 unless the setting is false. The frame-reader callback pulls preview frames
            // from the native side.
            _camera = new SelvoNor.Studio.StudioVirtualCamera(
                () => true,
                pipe => SelvoNor.Interop.CaptureCore.cc_preview_virtual_camera_start(
                    pipe, PreviewVideoEnhancement.VirtualCameraEnhancementEnabled != false ? 1 : 0),
                SelvoNor.Interop.CaptureCore.cc_preview_virtual_camera_stop,
                ReadPreviewVirtualCameraFrame);
            await _camera.StartAsync().ConfigureAwait(false);
            Logger.Log(LogTag, $"Started single-view Virtual Camera (enhanced={PreviewVideoEnhancement.VirtualCameraEnhancementEnabled})");
        }
        catch (Exception ex)
        {
            // A partially started camera is stopped and dropped. Errors from that stop are
            // swallowed so that `_lastErrorMessage` keeps the original start failure.
            _lastErrorMessage = ex.Message;
            Logger.Error(LogTag, ex, "StartAsync failed");
            if (_camera != null)
            {
                try { await _camera.StopAsync().ConfigureAwait(false); } catch { }
                _camera = null;
            }
        }
        finally
        {
            // Busy is cleared and listeners are notified before the semaphore is released, so a
            // queued call sees the final state.
            _isBusy = false;
            StateChanged?.Invoke();
            Gate.Release();
        }
    }

    internal static async Task StopAsync()
    {
        await Gate.WaitAsync().ConfigureAwait(false);
        try
        {
            // Stopping when nothing was started returns without raising `StateChanged` or touching
            // `_lastErrorMessage`.
            if (_camera == null)
            {
                return;
            }

            _isBusy = true;
            StateChanged?.Invoke();

            try
            {
                await _camera.StopAsync().ConfigureAwait(false);
                Logger.Log(LogTag, "Stopped single-view Virtual Camera");
            }
            catch (Exception ex)
            {
                _lastErrorMessage = ex.Message;
                Logger.Error(LogTag, ex, "StopAsync failed");
            }
            finally
            {
                // `_camera` is cleared even when stopping throws, so the next start builds a fresh
                // camera instead of reusing a broken one.
                _camera = null;
            }
        }
        finally
        {
            _isBusy = false;
            StateChanged?.Invoke();
            Gate.Release();
        }
    }

    /// <summary>
    /// Pins the managed buffer so the native reader can write up to `buffer.Length` bytes into it.
    /// The native return value and timestamp are passed straight back to the camera.
    /// </summary>
    private static unsafe int ReadPreviewVirtualCameraFrame(byte[] buffer, out long time)
    {
        fixed (byte* bufferPointer = buffer)
        {
            return SelvoNor.Interop.CaptureCore.cc_preview_virtual_camera_read(
                bufferPointer, buffer.Length, out time);
        }
    }
}

// Appearance system: accent presets plus Classic / Leather / Frosted
// panel finishes.
internal static class StudioAppearance
{
    internal const string AccentKey = "studio.appearance.accent.v1";
    internal const string SkinKey = "studio.appearance.skin.v1";

    // Order is the persisted value: orange is the default (index 0).
    internal static readonly string[] AccentNames = ["orange", "blue", "purple", "green", "pink", "teal"];

    // Order is the persisted value.
    internal static readonly string[] SkinNames = ["classic", "leather", "frosted"];

    /// <summary>
    /// Stored values outside the name arrays fall back to index 0, so a corrupt setting yields
    /// orange and classic.
    /// </summary>
    internal static int Accent => Valid(AppSettings.Instance.Get(AccentKey, 0), AccentNames.Length);
    internal static int Skin => Valid(AppSettings.Instance.Get(SkinKey, 0), SkinNames.Length);

    internal static event Action? Changed;

    private static int Valid(int value, int count) => value >= 0 && value < count ? value : 0;

    /// <summary>
    /// Keys other than the two appearance keys are ignored. Out-of-range values are stored as 0, so
    /// `Select(SkinKey, 5)` stores classic.
    /// </summary>
    internal static void Select(string key, int value)
    {
        if (key != AccentKey && key != SkinKey) return;
        AppSettings.Instance.Set(key, Valid(value, key == AccentKey
            ? AccentNames.Length : SkinNames.Length));
        Changed?.Invoke();
    }

    /// <summary>
    /// Removing the keys makes `Accent` and `Skin` read their default of 0. Subscribers to
    /// `Changed` are notified just as in `Select`.
    /// </summary>
    internal static void Reset()
    {
        AppSettings.Instance.Remove(AccentKey);
        AppSettings.Instance.Remove(SkinKey);
        Changed?.Invoke();
    }

    // Per-theme accent colors, indexed by Accent.
    private static readonly uint[] DarkColors = [0xFF922Eu, 0x70B7FFu, 0xC4A0FFu, 0x63D68Au, 0xFF8BB8u, 0x51CFD1u];
    /// <summary>
    /// Both tables have one entry per `AccentNames` entry, because `AccentColor` indexes them
    /// directly with `Accent`.
    /// </summary>
    private static readonly uint[] LightColors = [0x8F3700u, 0x004F91u, 0x603594u, 0x0D602Eu, 0x90204Bu, 0x005B60u];

    internal static Windows.UI.Color AccentColor(bool dark) =>
        Rgb((dark ? DarkColors : LightColors)[Accent]);

    /// <summary>
    /// Splits a packed 0xRRGGBB value by shifting and truncating to bytes; 0x123456 becomes R 0x12,
    /// G 0x34, B 0x56, always fully opaque.
    /// </summary>
    private static Windows.UI.Color Rgb(uint rgb) =>
        Windows.UI.Color.FromArgb(255, (byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb);

    // Brushes installed into the app's theme dictionaries, per theme.
    private static readonly Dictionary<string, Microsoft.UI.Xaml.Media.SolidColorBrush> LightBrushes = new();
    private static readonly Dictionary<string, Microsoft.UI.Xaml.Media.SolidColorBrush> DarkBrushes = new();
    private static bool _installed;

    // Brushes recolored with the accent.
    private static readonly string[] AccentResourceKeys =
    [
        "AccentFillColorDefaultBrush", "AccentFillColorSecondaryBrush",
        "AccentFillColorTertiaryBrush", "AccentTextFillColorPrimaryBrush",
        "AccentTextFillColorSecondaryBrush", "AccentButtonBackground",
        "AccentButtonBackgroundPointerOver", "AccentButtonBackgroundPressed",
        "ToggleButtonBackgroundChecked", "ToggleButtonBackgroundCheckedPointerOver",
        "ToggleButtonBackgroundCheckedPressed", "ToggleSwitchFillOn",
        "ToggleSwitchFillOnPointerOver", "ToggleSwitchFillOnPressed", "ToggleSwitchStrokeOn",
        "ToggleSwitchStrokeOnPointerOver", "ToggleSwitchStrokeOnPressed",
        "SliderThumbBackground", "SliderThumbBackgroundPointerOver", "SliderThumbBackgroundPressed",
        "SliderTrackValueFill", "SliderTrackValueFillPointerOver", "SliderTrackValueFillPressed",
        "RadioButtonOuterEllipseCheckedStroke", "RadioButtonOuterEllipseCheckedStrokePointerOver",
        "RadioButtonOuterEllipseCheckedStrokePressed", "RadioButtonOuterEllipseCheckedFill",
        "RadioButtonOuterEllipseCheckedFillPointerOver", "RadioButtonOuterEllipseCheckedFillPressed",
    ];

    /// <summary>
    /// Entries come in groups of three, in the order rest, pointer-over and pressed, which
    /// `OnAccentOpacity` relies on.
    /// </summary>
    private static readonly string[] OnAccentResourceKeys =
    [
        "AccentButtonForeground", "AccentButtonForegroundPointerOver", "AccentButtonForegroundPressed",
        "ToggleButtonForegroundChecked", "ToggleButtonForegroundCheckedPointerOver",
        "ToggleButtonForegroundCheckedPressed", "ToggleSwitchKnobFillOn",
        "ToggleSwitchKnobFillOnPointerOver", "ToggleSwitchKnobFillOnPressed",
        "RadioButtonCheckGlyphFill", "RadioButtonCheckGlyphFillPointerOver",
        "RadioButtonCheckGlyphFillPressed",
    ];

    /// <summary>
    /// The position within each group of three sets the opacity: rest gets 1.0, pointer-over 0.9
    /// and pressed 0.8. For example, index 4, `ToggleButtonForegroundCheckedPointerOver`, gets 0.9.
    /// </summary>
    private static double OnAccentOpacity(int index) => (index % 3) switch
    {
        2 => 0.80,
        1 => 0.90,
        _ => 1.0,
    };

    /// <summary>
    /// Runs at most once. A missing application or active high contrast returns before the latch is
    /// set, so a later call can still install.
    /// </summary>
    internal static void InstallAccentBrushes()
    {
        if (_installed || Microsoft.UI.Xaml.Application.Current?.Resources is not { } app)
        {
            return;
        }
        if (new Windows.UI.ViewManagement.AccessibilitySettings().HighContrast)
        {
            return;
        }

        _installed = true;

        // Fills one theme dictionary with fresh accent and on-accent brushes.
        void Install(string theme,
            Dictionary<string, Microsoft.UI.Xaml.Media.SolidColorBrush> brushes, bool dark)
        {
            // Reuses the app's existing theme dictionary when present, otherwise creates and
            // registers one for that theme.
            if (!app.ThemeDictionaries.TryGetValue(theme, out var existing)
                || existing is not Microsoft.UI.Xaml.ResourceDictionary bucket)
            {
                bucket = new Microsoft.UI.Xaml.ResourceDictionary();
                app.ThemeDictionaries[theme] = bucket;
            }
            // Each key gets its own brush instance, so later per-key recoloring never affects
            // another key through a shared brush.
            foreach (var key in AccentResourceKeys)
            {
                var brush = new Microsoft.UI.Xaml.Media.SolidColorBrush(AccentColor(dark));
                brushes[key] = brush;
                bucket[key] = brush;
            }
            for (var index = 0; index < OnAccentResourceKeys.Length; index++)
            {
                // On-accent content is black on dark accents and white on light accents, with
                // opacity set by its position in the group.
                var brush = new Microsoft.UI.Xaml.Media.SolidColorBrush(dark
                    ? Rgb(0x000000u) : Rgb(0xFFFFFFu))
                {
                    Opacity = OnAccentOpacity(index),
                };
                brushes[OnAccentResourceKeys[index]] = brush;
                bucket[OnAccentResourceKeys[index]] = brush;
            }
        }
        Install("Light", LightBrushes, dark: false);
        Install("Dark", DarkBrushes, dark: true);

        // Builds the system accent ramp from both theme colors: the base is their midpoint, the
        // Dark ramp darkens the light-theme color, and the Light ramp starts from the dark-theme
        // color.
        var light = AccentColor(false);
        var dark = AccentColor(true);
        app["SystemAccentColor"] = Mix(light, dark, 0.5);
        app["SystemAccentColorDark1"] = light;
        app["SystemAccentColorDark2"] = Mix(light, Rgb(0x000000u), 0.15);
        app["SystemAccentColorDark3"] = Mix(light, Rgb(0x000000u), 0.30);
        app["SystemAccentColorLight1"] = Mix(dark, Rgb(0x000000u), 0.10);
        app["SystemAccentColorLight2"] = dark;
        app["SystemAccentColorLight3"] = Mix(dark, Rgb(0xFFFFFFu), 0.25);
    }

    /// <summary>
    /// Linear interpolation per channel, with the result truncated to a byte. Mixing a channel of
    /// 200 toward black at t = 0.15 gives 200 - 30 = 170; a t between 0 and 1 keeps results in
    /// range.
    /// </summary>
    private static Windows.UI.Color Mix(Windows.UI.Color a, Windows.UI.Color b, double t) =>
        Windows.UI.Color.FromArgb(255,
            (byte)(a.R + (b.R - a.R) * t),
            (byte)(a.G + (b.G - a.G) * t),
            (byte)(a.B + (b.B - a.B) * t));

    // Recolors the root's accent brushes and the installed theme brushes,
    // and gives the toolbar and sidebar the panel finish.
    internal static void Apply(
        Microsoft.UI.Xaml.FrameworkElement root,
        Microsoft.UI.Xaml.Controls.Border toolbar,
        Microsoft.UI.Xaml.Controls.Grid sidebar)
    {
        // Uses the root's resolved theme rather than the requested one, so a `Default` theme
        // follows the system setting.
        var dark = root.ActualTheme == Microsoft.UI.Xaml.ElementTheme.Dark;

        // Panel finish for the current skin.
        Microsoft.UI.Xaml.Media.Brush Surface()
        {
            var raised = Rgb(dark ? 0x171717u : 0xF5F5F5u);
            // Skin 2 (frosted) uses an acrylic tint over the raised color, and skin 1 (leather)
            // uses a theme-specific SVG image. Every other skin gets a plain solid fill.
            if (Skin == 2)
            {
                return new Microsoft.UI.Xaml.Media.AcrylicBrush
                {
                    TintColor = raised,
                    TintOpacity = 0.72,
                    FallbackColor = raised,
                };
            }
            if (Skin == 1)
            {
                return new Microsoft.UI.Xaml.Media.ImageBrush
                {
                    ImageSource = new Microsoft.UI.Xaml.Media.Imaging.SvgImageSource(
                        new Uri($"ms-appx:///Assets/Skins/leather-{(dark ? "dark" : "light")}.svg")),
                    Stretch = Microsoft.UI.Xaml.Media.Stretch.UniformToFill,
                };
            }
            return new Microsoft.UI.Xaml.Media.SolidColorBrush(raised);
        }

        // Under high contrast, local accent overrides are removed so platform resources show
        // through, and both panels get the standard layer fill.
        if (new Windows.UI.ViewManagement.AccessibilitySettings().HighContrast)
        {
            // Leave accent colors and materials to the platform.
            foreach (var key in AccentResourceKeys.Concat(OnAccentResourceKeys))
            {
                root.Resources.Remove(key);
            }
            toolbar.ClearValue(Microsoft.UI.Xaml.Controls.Border.BackgroundProperty);
            sidebar.ClearValue(Microsoft.UI.Xaml.Controls.Panel.BackgroundProperty);
            toolbar.Background = (Microsoft.UI.Xaml.Media.Brush)
                Microsoft.UI.Xaml.Application.Current.Resources["LayerFillColorDefaultBrush"];
            sidebar.Background = (Microsoft.UI.Xaml.Media.Brush)
                Microsoft.UI.Xaml.Application.Current.Resources["LayerFillColorDefaultBrush"];
            return;
        }

        // `JDThemeBrushes.ApplyTheme` runs before the accent brushes are recolored.
        JDThemeBrushes.ApplyTheme(dark);
        var accent = AccentColor(dark);
        foreach (var key in AccentResourceKeys)
        {
            // Existing local brushes are recolored in place, which keeps elements already using
            // that brush in sync. Missing keys get a new brush.
            if (root.Resources.TryGetValue(key, out var local)
                && local is Microsoft.UI.Xaml.Media.SolidColorBrush brush)
            {
                brush.Color = accent;
            }
            else
            {
                root.Resources[key] = new Microsoft.UI.Xaml.Media.SolidColorBrush(accent);
            }
        }
        var on = dark ? Rgb(0x000000u) : Rgb(0xFFFFFFu);
        for (var index = 0; index < OnAccentResourceKeys.Length; index++)
        {
            var key = OnAccentResourceKeys[index];
            var opacity = OnAccentOpacity(index);
            if (root.Resources.TryGetValue(key, out var local)
                && local is Microsoft.UI.Xaml.Media.SolidColorBrush brush)
            {
                brush.Color = on;
                brush.Opacity = opacity;
            }
            else
            {
                root.Resources[key] = new Microsoft.UI.Xaml.Media.SolidColorBrush(on)
                {
                    Opacity = opacity,
                };
            }
        }
        // Keeps the theme-dictionary brushes in step with the current accent. These dictionaries
        // are empty unless `InstallAccentBrushes` has run.
        foreach (var key in AccentResourceKeys)
        {
            if (LightBrushes.TryGetValue(key, out var b)) b.Color = AccentColor(false);
            if (DarkBrushes.TryGetValue(key, out var b2)) b2.Color = AccentColor(true);
        }

        const string LogArea = "Appearance";
        Logger.Log(LogArea, $"apply theme={(dark ? "dark" : "light")} accent={Accent} installed={_installed}");
        // `Surface` builds a new brush on each call, so the toolbar and sidebar never share one
        // instance.
        toolbar.Background = Surface();
        sidebar.Background = Surface();
    }
}
