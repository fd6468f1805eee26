using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace SelvoNor.Controls;

/// <summary>
/// 성능 조언 기본 표시 — 창 상단 배너 (spec §33-8 A안).
/// PerformanceAdvisor 를 1초마다 tick 하고, 판정이 바뀌면 다시 그린다.
/// 권장 설정으로 낮추기 버튼 1개 + Gate 1개 "이번만 유지" (⋮ 항목 "다시는 알리지 않음").
/// 버튼 라벨은 L10n 문자열을 쓴다.
/// </summary>
public sealed partial class PerformanceAdviceBanner : UserControl
{
    /// <summary>
    /// Stays null until ViewModel is set; the timer still fires before then and passes null to
    /// PerformanceAdvisor.Tick.
    /// </summary>
    private MainViewModel? _vm;
    private readonly DispatcherTimer _timer = new() { Interval = TimeSpan.FromSeconds(1) };

    public PerformanceAdviceBanner()
    {
        InitializeComponent();
        // The advisor is checked once a second, and only while the control is loaded.
        _timer.Tick += (_, _) => PerformanceAdvisor.Tick(_vm);
        // Subscribes to a static event, so the advisor keeps this control alive after Unloaded;
        // only the timer is stopped there.
        PerformanceAdvisor.Changed += Render;
        Loaded += (_, _) => _timer.Start();
        Unloaded += (_, _) => _timer.Stop();
    }

    internal MainViewModel? ViewModel
    {
        get => _vm;
        set
        {
            _vm = value;
            if (value is not null) PerformanceAdvisor.Attach(value);
        }
    }

    private void Render()
    {
        var view = PerformanceAdvisor.Current;
        // Any kind other than Banner hides the whole control, so the buttons below are only
        // updated while it is shown.
        if (view.Kind != PerfAdviceKind.Banner)
        {
            Visibility = Visibility.Collapsed;
            return;
        }

        TitleText.Text = PerformanceAdvisor.BannerTitle(in view);
        DetailText.Text = PerformanceAdvisor.BannerDetail(in view);

        // The lower button's label is still set when it is hidden.
        LowerButton.Visibility = view.HasLowerOption ? Visibility.Visible : Visibility.Collapsed;
        LowerButton.Content = PerformanceAdvisor.LowerButtonText(in view);

        // Gate 1개: 클릭 = 이번만 유지(버튼 라벨 그대로), ⋮ 항목 = 다시는 알리지 않음 (spec §33-11).
        KeepButton.Content = L10n.L("perf_advice/action/keep");
        KeepNeverItem.Text = L10n.L("perf_advice/action/keep_never");

        Visibility = Visibility.Visible;
    }

    private void OnLowerClick(object sender, RoutedEventArgs e)
    {
        PerformanceAdvisor.AcceptRecommendation();
    }

    private void OnKeepClick(SplitButton sender, SplitButtonClickEventArgs args)
    {
        PerformanceAdvisor.KeepForThisRun();
    }

    private void OnKeepNeverClick(object sender, RoutedEventArgs e)
    {
        PerformanceAdvisor.KeepAndNeverRemind();
    }
}
