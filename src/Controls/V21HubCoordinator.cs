/*
 * Holds app-wide state for the Studio hub in static fields, namely the selected tab (0 to 2) and
 * the last scenario preset, and announces changes through static events that views subscribe to.
 * SelectTab clamps the index, can first ask for the sidebar to open, and raises
 * TabSelectionChanged even when the tab is unchanged. TriggerScenario records the index, applies
 * the preset, notifies listeners and can move to tab 0. Shared helpers look up application
 * resources with fallbacks and count inbox sessions and events off the UI thread.
 */
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Services;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using System.Threading.Tasks;
using Windows.UI;

namespace SelvoNor.Controls;

/// <summary>
/// Lab v2.1 (V20) — hub coordinateur du bloc Studio complet v2.1 dans l'app principale.
/// </summary>
public static class V21HubCoordinator
{
    public static bool IsV21LabHubActive =>
        PreviewVideoEnhancement.IsExperimentalEnabled &&
        HighlightDetectionService.ShadowV21Enabled;
    /// <summary>
    /// Computed once when the type initializes, so later changes to either flag do not move the
    /// starting tab.
    /// </summary>
    private static int _selectedTabIndex = IsV21LabHubActive ? 0 : 2;
    public static int SelectedTabIndex => _selectedTabIndex;

    /// <summary>Bouton scenario actif currently in the Réglages panel (for card highlight).</summary>
    private static int _activeScenarioIndex = -1;
    public static int ActiveScenarioIndex => _activeScenarioIndex;

    public static event Action<int>? TabSelectionChanged;
    public static event Action? ScenarioChanged;

    /// <summary>Demande d'ouverture de la barre latérale avant la sélection d'un onglet.</summary>
    public static event Action? SidebarEnsureOpenRequested;

    /// <summary>Select a tab Studio, optionally opening the sidebar first.</summary>
    public static void SelectTab(int index, bool requestOpenSidebar = false)
    {
        // Out-of-range input is pinned to the edges, for example 5 becomes 2 and -1 becomes 0.
        int clamped = Math.Clamp(index, 0, 2);
        if (requestOpenSidebar)
            SidebarEnsureOpenRequested?.Invoke();

        // An unchanged selection still raises the event so that listeners can resync, and it only
        // skips the assignment.
        if (_selectedTabIndex == clamped && !requestOpenSidebar)
        {
            TabSelectionChanged?.Invoke(_selectedTabIndex);
            return;
        }
        _selectedTabIndex = clamped;
        TabSelectionChanged?.Invoke(_selectedTabIndex);
    }

    /// <summary>Fire a scenario preset; optionally switch to the Image tab so the user sees the effect.</summary>
    public static void TriggerScenario(int scenarioIndex, bool focusPictureTab = false)
    {
        // The index is stored without validation, and ScenarioChanged fires only after the preset
        // call returns.
        _activeScenarioIndex = scenarioIndex;
        VideoEnhancementControls.ApplyQuickScenario(scenarioIndex);
        ScenarioChanged?.Invoke();
        if (focusPictureTab)
            SelectTab(0, true);
    }

    // ------------------------------------------------------------------ Helpers partagés ----

    internal static Brush ResolveBrush(string key, Windows.UI.Color fallback)
    {
        try
        {
            // A resource is returned only if the key exists and holds a Brush. Otherwise, or on
            // any exception, a new solid brush of the fallback colour is built on each call.
            if (Microsoft.UI.Xaml.Application.Current?.Resources is { } res &&
                res.TryGetValue(key, out object? obj) && obj is Brush br)
                return br;
        }
        catch { }
        return new SolidColorBrush(fallback);
    }

    internal static Brush AccentBrush() => JDThemeBrushes.Accent;
    internal static Brush CardBrush() => JDThemeBrushes.SurfaceCard;
    internal static Brush CardStrokeBrush() => JDThemeBrushes.Stroke;
    internal static Brush SubtleBrush() => JDThemeBrushes.SurfaceSubtle;

    internal static Microsoft.UI.Xaml.Style? TryResolveButtonStyle(string key)
    {
        try
        {
            if (Microsoft.UI.Xaml.Application.Current?.Resources is { } res &&
                res.TryGetValue(key, out object? obj) && obj is Microsoft.UI.Xaml.Style st)
                return st;
        }
        catch { }
        // Null means the key is missing or is not a Style, so the caller keeps its default style.
        return null;
    }

    internal static async Task<(int sessions, int events)> CountInboxAsync()
    {
        try
        {
            string root = HighlightV21InboxStore.SessionsRoot(DistributionChannel.LocalDataRoot);
            // Session loading runs on the thread pool so that awaiting from the UI thread does not
            // block it.
            var sessions = await Task.Run(() =>
                HighlightV21InboxStore.LoadSessions(root));
            // For example, sessions with 3 and 4 visible events give (2, 7).
            int total = sessions.Sum(s => s.VisibleEvents.Count);
            return (sessions.Count, total);
        }
        catch (Exception ex)
        {
            // Any failure, including resolving the root path, is logged by message only and
            // reported as zero sessions and zero events.
            Logger.Log("V21Hub", $"CountInboxAsync failed: {ex.Message}");
            return (0, 0);
        }
    }
}
