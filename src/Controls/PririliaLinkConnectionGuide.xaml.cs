/*
 * A user control that shows a three-step connection guide from a source to a target, filled in by
 * SetState for a route and phase. The Compact setter switches the layout between stacked rows and
 * a side-by-side bordered card, separately from SetState. SetState builds localized text keys from
 * the lowercased enum names, marks finished steps, highlights the active one, and opens or closes
 * the help expander only when the phase changes. The stored route and phase make a repeated
 * identical call return early.
 */
#pragma warning disable CS0169
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using WinRT;
namespace SelvoNor.Controls;

public sealed partial class PririliaLinkConnectionGuide : Microsoft.UI.Xaml.Controls.UserControl
{
    /// <summary>
    /// Null until the first SetState call, so that first call never takes the early return.
    /// </summary>
    private LinkGuideRoute? _route;
    private LinkGuidePhase? _phase;
    private bool _compact;
    private Brush? _cardBackground;

    public PririliaLinkConnectionGuide()
    {
        InitializeComponent();
    }

    public bool Compact
    {
        get => _compact;
        set
        {
            _compact = value;
            Grid.SetRow(RouteText, value ? 1 : 0);
            Grid.SetColumn(RouteText, value ? 0 : 3);
            Grid.SetColumnSpan(RouteText, value ? 4 : 1);
            RouteText.TextAlignment = value ? TextAlignment.Left : TextAlignment.Right;
            // Route rows are added only once because Compact may be set many times and RouteGrid
            // keeps its definitions.
            if (RouteGrid.RowDefinitions.Count == 0)
            {
                RouteGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                RouteGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }

            // The step definitions are rebuilt on every set: compact gives one auto row per step,
            // otherwise three equal star columns.
            StepsGrid.ColumnDefinitions.Clear();
            StepsGrid.RowDefinitions.Clear();

            foreach (var (row, index) in new[] { StepOneRow, StepTwoRow, StepThreeRow }.Select((item, index) => (item, index)))
            {
                if (value) StepsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                else StepsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                Grid.SetRow(row, value ? index : 0);
                Grid.SetColumn(row, value ? 0 : index);
            }

            GuideBorder.Padding = value ? new Thickness(0) : new Thickness(12);
            GuideBorder.BorderThickness = new Thickness(value ? 0 : 1);
            // The markup background is captured on the first set, before it may be replaced with
            // transparent, so leaving compact mode restores it.
            _cardBackground ??= GuideBorder.Background;
            GuideBorder.Background = value ? new SolidColorBrush(Microsoft.UI.Colors.Transparent) : _cardBackground;
        }
    }

    public void SetState(LinkGuideRoute route, LinkGuidePhase phase)
    {
        if (_route == route && _phase == phase) return;
        var previousPhase = _phase;
        _route = route;
        _phase = phase;
        // For example, route Share becomes "share", giving the title key
        // "pririlia_link/flow/share/title".
        var routeKey = route.ToString().ToLowerInvariant();
        var phaseKey = phase.ToString().ToLowerInvariant();
        SourceText.Text = Helpers.L10n.L("pririlia_link/flow/" + (route == LinkGuideRoute.Share ? "this_computer" : "source/" + routeKey));
        TargetText.Text = Helpers.L10n.L("pririlia_link/flow/" + (route == LinkGuideRoute.Share ? "other_device" : "this_computer"));
        SourceGlyph.Glyph = route == LinkGuideRoute.Share ? "\uE7F4" : "\uE8EA";
        TargetGlyph.Glyph = route == LinkGuideRoute.Share ? "\uE8EA" : "\uE7F4";
        RouteText.Text = Helpers.L10n.L("pririlia_link/flow/" + routeKey + "/title");
        NetworkText.Text = Helpers.L10n.L("pririlia_link/flow/lan");

        // The index of the highlighted step: prepare is 0, action and interrupted are 1, and every
        // other phase is 2.
        var active = phaseKey switch
        {
            "prepare" => 0,
            "action" or "interrupted" => 1,
            _ => 2
        };
        var connected = phaseKey == "connected";
        var markers = new[] { StepOneMarker, StepTwoMarker, StepThreeMarker };
        var texts = new[] { StepOneText, StepTwoText, StepThreeText };
        for (var index = 0; index < texts.Length; index++)
        {
            // With phase action (active 1), step one shows ✓, step two shows "2" at full opacity
            // and step three shows "3"; with connected, all three show ✓ and step three stays
            // highlighted.
            markers[index].Text = index < active || connected ? "✓" : (index + 1).ToString(System.Globalization.CultureInfo.InvariantCulture);
            texts[index].Text = Helpers.L10n.L("pririlia_link/flow/" + routeKey + "/step" + (index + 1).ToString(System.Globalization.CultureInfo.InvariantCulture));
            texts[index].Opacity = index == active ? 1.0 : 0.70;
        }

        // "prepare" and "action" show no status note. Every other phase needs a
        // "pririlia_link/flow/phase/{phase}" string.
        PhaseText.Visibility = phaseKey is "prepare" or "action" ? Visibility.Collapsed : Visibility.Visible;
        PhaseText.Text = PhaseText.Visibility == Visibility.Visible ? Helpers.L10n.L("pririlia_link/flow/phase/" + phaseKey) : "";
        GuideHelp.Header = Helpers.L10n.L("pririlia_link/flow/help");
        GuideHelpText.Text = Helpers.L10n.L("pririlia_link/flow/" + routeKey + "/help");
        Microsoft.UI.Xaml.Automation.AutomationProperties.SetAutomationId(this, "PririliaLinkGuide" + route + phase);
        Microsoft.UI.Xaml.Automation.AutomationProperties.SetAutomationId(GuideHelp, "PririliaLinkGuide" + route + "Help");
        // A route change that keeps the same phase leaves the expander as the user left it, and
        // phases other than connected and interrupted never change it.
        if (!previousPhase.HasValue || previousPhase != phase)
        {
            if (connected) GuideHelp.IsExpanded = false;
            else if (phaseKey == "interrupted") GuideHelp.IsExpanded = true;
        }
    }
}
