/*
 * Runs a paged first-run dialog. Page one holds the welcome text, the language, appearance and
 * reduce-motion pickers, the terms and telemetry checkboxes, and starting-feature cards that are
 * kept in step with an embedded guide pane. Page two shows a lesson chosen from the starting
 * selection. OnOpened subscribes to view-model, language and XamlRoot changes, and OnClosed
 * removes them along with the card and guide-pane handlers, so those subscriptions last only while
 * the dialog is shown. Both dialog buttons cancel the default close; the dialog only hides after
 * MarkCompleted has saved settings, and StartingFeature and CompletedExplicitly then expose the
 * outcome.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Services;
using SelvoNor.Studio;
using SelvoNor.ViewModels;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;
using Microsoft.UI.Text;
using Windows.Foundation;

namespace SelvoNor.Views;

public sealed partial class OnboardingDialog : ContentDialog
{
    /// <summary>
    /// UpdateStartingFeatureLayout places the cards in this array's order, and output is the
    /// default card that BuildStartingFeatureCards draws larger.
    /// </summary>
    private static readonly V2GuideFeature[] StartingFeatures = { V2GuideFeature.output, V2GuideFeature.director, V2GuideFeature.link, V2GuideFeature.lightStudio };
    private readonly FrameworkElement[] _pages;
    private readonly Ellipse[] _dots;
    private readonly Dictionary<V2GuideFeature, ToggleButton> _startingFeatureCards = new();
    private readonly MainViewModel _viewModel;
    private readonly V2FeatureGuidePane _guidePane;
    /// <summary>
    /// These two labels are created once and re-added each time RefreshSecondStep rebuilds
    /// Step2Content, so RefreshSetupChecks can update their text in place when the view model
    /// changes.
    /// </summary>
    private readonly TextBlock _deviceCheck = V2FeatureGuideDialog.Label("", 14);
    private readonly TextBlock _outputCheck = V2FeatureGuideDialog.Label("", 14);
    /// <summary>
    /// One-based page number; UpdatePage maps it to index _page - 1 of _pages and _dots.
    /// </summary>
    private int _page = 1;
    /// <summary>
    /// Null means the output card, and RefreshStartingFeatureCards and SynchronizeGuideSelection
    /// both treat null as output.
    /// </summary>
    private V2GuideFeature? _startingSelection;
    private UserDataUiState _languageState = new();
    /// <summary>
    /// While true, the picker and toggle handlers return early, so values set from code are not
    /// sent back to the view model as user choices; it starts true so selection events raised while
    /// the XAML loads are ignored too.
    /// </summary>
    private bool _isInitializing = true;
    private XamlRoot? _ownerRoot;
    /// <summary>
    /// Set while this dialog pushes a selection into the guide pane, so OnGuideFeatureChanged does
    /// not treat the echo as a user pick.
    /// </summary>
    private bool _syncingGuideSelection;
    /// <summary>
    /// Checked by OpenPermissionAsync so a launch that finishes after closing does not write to the
    /// label.
    /// </summary>
    private bool _closed;
    public V2GuideFeature? StartingFeature => _startingSelection;
    /// <summary>
    /// Only MarkCompleted sets this, just before the dialog hides itself.
    /// </summary>
    public bool CompletedExplicitly { get; private set; }

    public OnboardingDialog(MainViewModel viewModel)
    {
        _viewModel = viewModel;
        InitializeComponent();
        // OnLanguageChanged reads the index into UserDataLanguagePreference.Codes: the launch
        // languages go before the XAML's one item, "follow system" (the last code).
        foreach (var code in UserDataLanguagePreference.Codes.SkipLast(1))
            LangPicker.Items.Insert(LangPicker.Items.IndexOf(FollowSystemLanguage),
                new ComboBoxItem { Content = UserDataLanguagePreference.NativeName(code) });
        TelemetryCheckBox.IsChecked = TelemetryService.IsEnabled;
        // The terms box starts checked when onboarding was completed before.
        TermsCheckBox.IsChecked = AppSettings.Instance.Get("OnboardingCompleted", false);
        _pages = new FrameworkElement[] { Page1, Page2, Page3 };
        _dots = Enumerable.Range(0, 1).Select(_ => new Microsoft.UI.Xaml.Shapes.Ellipse { Width = 8, Height = 8 }).ToArray();
        foreach (var dot in _dots) PageIndicators.Children.Add(dot);
        FirstTaskTitle.Visibility = Visibility.Collapsed;
        StartingFeatureGrid.Visibility = Visibility.Collapsed;
        PageIndicators.Visibility = Visibility.Collapsed;
        BuildStartingFeatureCards(); StartingFeatureGrid.SizeChanged += OnStartingFeatureGridSizeChanged; OnboardingLayout.SizeChanged += OnOnboardingLayoutSizeChanged;
        _guidePane = new V2FeatureGuidePane(V2GuideFeature.output, true); _guidePane.SelectedFeatureChanged += OnGuideFeatureChanged; _guidePane.OpenFeatureRequested += OnGuideOpenRequested; FeatureGuideHost.Content = _guidePane;
        // This must follow the guide pane's creation, because PopulateText calls
        // _guidePane.RefreshLanguage.
        RefreshLanguageSelection(); PopulateText(); UpdatePage();
        Opened += OnOpened; Closed += OnClosed;
    }

    public FirstRunAudience Audience
    {
        get => _audience;
        // The welcome strings and the step count in the title depend on the audience, so both are
        // rebuilt when it changes.
        set { _audience = value; PopulateText(); UpdatePage(); }
    }

    private FirstRunAudience _audience = FirstRunAudience.New;

    private void OnOpened(ContentDialog sender, ContentDialogOpenedEventArgs args)
    {
        _viewModel.PropertyChanged += OnViewModelChanged;
        L10n.LanguageChanged += OnDisplayLanguageChanged;
        // Called once on open to pick up any language or preference change made since
        // construction.
        OnDisplayLanguageChanged();
        // The root is kept so the same instance can be unsubscribed in OnClosed; UpdateBounds does
        // nothing until it is set.
        _ownerRoot = XamlRoot;
        if (_ownerRoot is not null) _ownerRoot.Changed += OnOwnerRootChanged;
        UpdateBounds();
    }

    private void OnClosed(ContentDialog sender, ContentDialogClosedEventArgs args)
    {
        _closed = true;
        _viewModel.PropertyChanged -= OnViewModelChanged;
        L10n.LanguageChanged -= OnDisplayLanguageChanged;
        if (_ownerRoot is not null) _ownerRoot.Changed -= OnOwnerRootChanged;
        _ownerRoot = null;
        // Detaches every handler the constructor attached, then disposes the guide pane.
        StartingFeatureGrid.SizeChanged -= OnStartingFeatureGridSizeChanged; OnboardingLayout.SizeChanged -= OnOnboardingLayoutSizeChanged; foreach (var card in _startingFeatureCards.Values) card.Click -= OnStartingFeatureCardClick; _guidePane.SelectedFeatureChanged -= OnGuideFeatureChanged; _guidePane.OpenFeatureRequested -= OnGuideOpenRequested; _guidePane.Dispose();
    }

    private void PopulateText()
    {
        // The upgrade audience gets the kept_body and title_upgrade strings; any other audience
        // gets the new-user strings.
        var upgrade = Audience == FirstRunAudience.Upgrade;
        WelcomeSubtitle.Text = L10n.L(upgrade ? "firstrun/welcome/kept_body" : "firstrun/welcome/body_new");
        WelcomeTitle.Text = L10n.L(upgrade ? "firstrun/welcome/title_upgrade" : "firstrun/welcome/title_new");
        LangPicker.Header = L10n.L("onboarding/language_title");
        FirstTaskTitle.Text = V2FeatureGuideDialog.Text("ready.mode");
        CheckboxAgreeText.Text = L10n.L("onboarding/checkbox_agree");
        PrivacyLink.Content = L10n.L("onboarding/privacy_link");
        AndText.Text = L10n.L("onboarding/and");
        TermsLink.Content = L10n.L("onboarding/terms_link");
        TelemetryTitleText.Text = L10n.L("onboarding/privacy/telemetry_optional_title");
        TelemetryDescText.Text = L10n.L("onboarding/privacy/telemetry_optional_description");
        TermsConfirmMessage.Text = L10n.L("onboarding/terms_confirm_message");
        TermsAgreeBtn.Content = L10n.L("onboarding/agree");
        TermsDisagreeBtn.Content = L10n.L("onboarding/disagree");
        BetaNoticeText.Text = L10n.L("onboarding/beta_notice");
        RefreshStartingFeatureCards();
        RefreshSecondStep();
        _guidePane.RefreshLanguage();
    }

    private void BuildStartingFeatureCards()
    {
        foreach (var feature in StartingFeatures)
        {
            // The output card is the primary one, with larger fonts, padding and a minimum height
            // of 112 instead of 68.
            var primary = feature == V2GuideFeature.output;
            var content = new StackPanel { Spacing = primary ? 6 : 3 };
            var title = V2FeatureGuideDialog.Label("", primary ? 15 : 13); title.FontWeight = FontWeights.SemiBold; title.Tag = "title";
            var summary = V2FeatureGuideDialog.Label("", primary ? 12 : 11); summary.Opacity = primary ? .72 : .62; summary.Tag = "summary";
            // Title is added first and summary second; RefreshStartingFeatureCards finds them by
            // child index 0 and 1, not by tag.
            content.Children.Add(title); content.Children.Add(summary);
            // The feature is stored in Tag so OnStartingFeatureCardClick can recover it from the
            // sender.
            var card = new ToggleButton { Tag = feature, Content = content, MinHeight = primary ? 112 : 68, Padding = primary ? new Thickness(16, 14, 16, 14) : new Thickness(14, 8, 14, 8), HorizontalAlignment = HorizontalAlignment.Stretch, HorizontalContentAlignment = HorizontalAlignment.Stretch, VerticalContentAlignment = VerticalAlignment.Center };
            AutomationProperties.SetAutomationId(card, "OnboardingFeature_" + feature.ToString());
            card.Click += OnStartingFeatureCardClick; _startingFeatureCards.Add(feature, card); StartingFeatureGrid.Children.Add(card);
        }
        // The cards get their text now and a first layout before the grid has measured; later
        // layouts come from SizeChanged.
        RefreshStartingFeatureCards(); UpdateStartingFeatureLayout(720);
    }

    private void OnStartingFeatureCardClick(object sender, RoutedEventArgs args)
    {
        if (sender is not ToggleButton { Tag: V2GuideFeature feature }) return;
        // Picking output stores null, the same state as no choice.
        _startingSelection = feature == V2GuideFeature.output ? null : feature;
        // Step two is rebuilt only while it is showing, and the guide pane is updated under the
        // sync flag.
        RefreshStartingFeatureCards(); if (_page == 2) RefreshSecondStep(); SynchronizeGuideSelection();
    }

    private void OnStartingFeatureGridSizeChanged(object sender, SizeChangedEventArgs args) => UpdateStartingFeatureLayout(args.NewSize.Width);

    private void UpdateStartingFeatureLayout(double width)
    {
        // The row count uses ceiling division: with four features and one column, (4 + 0) / 1
        // gives four rows, and each card goes to row index / columns and column index % columns.
        const int columns = 1; StartingFeatureGrid.ColumnDefinitions.Clear(); StartingFeatureGrid.RowDefinitions.Clear();
        for (var column = 0; column < columns; column++) StartingFeatureGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        for (var row = 0; row < (StartingFeatures.Length + columns - 1) / columns; row++) StartingFeatureGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        for (var index = 0; index < StartingFeatures.Length; index++) { var card = _startingFeatureCards[StartingFeatures[index]]; Grid.SetColumn(card, index % columns); Grid.SetRow(card, index / columns); }
    }

    private void OnOnboardingLayoutSizeChanged(object sender, SizeChangedEventArgs args) => UpdateResponsiveLayout(args.NewSize.Width);

    private void UpdateResponsiveLayout(double width)
    {
        // A width below 720, or a non-finite one, selects the compact layout. For example, 700
        // puts the language picker in row 1 across three columns and the reduce-motion toggle in
        // row 1 across two, while 900 collapses those rows to zero height and places both controls
        // beside the other columns.
        bool compact = !double.IsFinite(width) || width < 720;
        Page1HeaderGrid.RowDefinitions[1].Height = compact ? GridLength.Auto : new GridLength(0);
        Grid.SetRow(LangPicker, compact ? 1 : 0); Grid.SetColumn(LangPicker, compact ? 0 : 2); Grid.SetColumnSpan(LangPicker, compact ? 3 : 1);
        LangPicker.HorizontalAlignment = compact ? HorizontalAlignment.Stretch : HorizontalAlignment.Right;
        PreferencesGrid.RowDefinitions[1].Height = compact ? GridLength.Auto : new GridLength(0);
        Grid.SetRow(ReduceMotionToggle, compact ? 1 : 0); Grid.SetColumn(ReduceMotionToggle, compact ? 0 : 1); Grid.SetColumnSpan(ReduceMotionToggle, compact ? 2 : 1);
        ReduceMotionToggle.HorizontalAlignment = compact ? HorizontalAlignment.Stretch : HorizontalAlignment.Left;
    }

    private void RefreshStartingFeatureCards()
    {
        // With no selection, the output card is the one checked.
        var selection = _startingSelection ?? V2GuideFeature.output;
        foreach (var pair in _startingFeatureCards)
        {
            var content = (StackPanel)pair.Value.Content; var title = (TextBlock)content.Children[0]; var summary = (TextBlock)content.Children[1];
            // The output card's title uses the "ready.single" text and the other cards use their
            // feature title.
            title.Text = pair.Key == V2GuideFeature.output ? V2FeatureGuideDialog.Text("ready.single") : V2FeatureGuideDialog.FeatureText(pair.Key, "title");
            summary.Text = V2FeatureGuideDialog.FeatureText(pair.Key, "summary");
            // Only the selected card is checked; the link card is dimmed to .76 opacity unless it
            // is the selected one.
            pair.Value.IsChecked = pair.Key == selection; pair.Value.Opacity = pair.Key == V2GuideFeature.link && pair.Key != selection ? .76 : 1;
            AutomationProperties.SetName(pair.Value, title.Text + " · " + summary.Text);
        }
    }
    /// <summary>
    /// Changes from the guide pane are taken only on page one and only when this dialog did not
    /// cause them.
    /// </summary>
    private void OnGuideFeatureChanged(V2GuideFeature feature) { if (_syncingGuideSelection || _page != 1) return; _startingSelection = feature; RefreshStartingFeatureCards(); }
    /// <summary>
    /// Opening a feature from the guide finishes onboarding only when V2OnboardingFlow.CanComplete
    /// allows it for the current page and terms state; it then records that feature, saves
    /// completion and hides.
    /// </summary>
    private void OnGuideOpenRequested(V2GuideFeature feature) { if (!V2OnboardingFlow.CanComplete(_page, TermsCheckBox.IsChecked.GetValueOrDefault())) return; _startingSelection = feature; MarkCompleted(); Hide(); }

    private void RefreshSecondStep()
    {
        // Clearing first detaches the reused status labels, because an element can have only one
        // parent before it is added again below.
        Step2Content.Children.Clear();
        var lesson = V2OnboardingFlow.SecondStepFeature(_startingSelection);
        var title = V2FeatureGuideDialog.Label(V2FeatureGuideDialog.Text(lesson == V2GuideFeature.link ? "lesson.creative" : "lesson.setup"), 22); title.FontWeight = FontWeights.SemiBold;
        Step2Content.Children.Add(title);
        Step2Content.Children.Add(V2FeatureGuideDialog.BuildLesson(lesson, detailed: true));
        // The link lesson gets the creative title and an extra note. Any other lesson gets the
        // setup title, the status labels and buttons that open the Windows camera and microphone
        // privacy settings.
        if (lesson == V2GuideFeature.link)
        {
            Step2Content.Children.Add(V2FeatureGuideDialog.Label(StudioText.Key("s_91cbd635be"), 12));
        }
        else
        {
        RefreshSetupChecks(); Step2Content.Children.Add(_deviceCheck); Step2Content.Children.Add(_outputCheck);
        var permissionRow=new StackPanel{Orientation=Orientation.Horizontal,Spacing=10};
        var camera=new Button{Content=V2FeatureGuideDialog.Text("setup.camera_permission")}; var microphone=new Button{Content=V2FeatureGuideDialog.Text("setup.microphone_permission")};
        AutomationProperties.SetAutomationId(camera,"OnboardingCameraPermission"); AutomationProperties.SetAutomationId(microphone,"OnboardingMicrophonePermission");
        camera.Click+=async(_,_)=>await OpenPermissionAsync("ms-settings:privacy-webcam"); microphone.Click+=async(_,_)=>await OpenPermissionAsync("ms-settings:privacy-microphone");
        permissionRow.Children.Add(camera);permissionRow.Children.Add(microphone);Step2Content.Children.Add(permissionRow);}
        Step2Content.Children.Add(V2FeatureGuideDialog.Label(V2FeatureGuideDialog.Text("lesson.review_hint"), 12));
    }
    private void RefreshSetupChecks()
    {
        // While capturing, this shows connected · device name · resolution; otherwise it shows the
        // waiting text.
        _deviceCheck.Text = _viewModel.IsCapturing?V2FeatureGuideDialog.Text("setup.connected")+" · "+_viewModel.CurrentSourceDeviceName+" · "+_viewModel.ActualResolutionText:V2FeatureGuideDialog.Text("setup.waiting");
        _outputCheck.Text=V2FeatureGuideDialog.Text("setup.saved_files")+"\n"+_viewModel.Settings.OutputDirectory;
    }
    private async Task OpenPermissionAsync(string uri)
    {
        try
        {
            // A launch that returns false and one that throws both show the permission_failed
            // text, and the label is left alone once the dialog has closed.
            if (!await Windows.System.Launcher.LaunchUriAsync(new Uri(uri)) && !_closed) _deviceCheck.Text=V2FeatureGuideDialog.Text("setup.permission_failed");
        }
        catch (Exception ex) { Logger.Log("Guide","Permission settings unavailable: "+ex.GetType().Name); if(!_closed) _deviceCheck.Text = V2FeatureGuideDialog.Text("setup.permission_failed"); }
    }
    private void OnOwnerRootChanged(XamlRoot sender, XamlRootChangedEventArgs args) => UpdateBounds();
    private void UpdateBounds()
    {
        if(_ownerRoot==null)return;
        // The dialog is sized from the owner's viewport through DesktopDialogLayout with 1040 and
        // 650, and the compact-or-wide choice then uses the resulting content width.
        var layout=DesktopDialogLayout.ForViewport(_ownerRoot.Size.Width,_ownerRoot.Size.Height,1040,650);
        OnboardingLayout.Width=layout.ContentWidth;OnboardingLayout.Height=layout.ContentHeight;DialogSizer.Apply(this,layout);UpdateResponsiveLayout(layout.ContentWidth);
    }

    private void OnLanguageChanged(object sender, SelectionChangedEventArgs args)
    {
        // The picker index is used directly as an index into Codes, which matches because the
        // constructor inserts one item per launch language ahead of the follow-system item;
        // out-of-range or negative indexes are ignored.
        if (_isInitializing || LangPicker.SelectedIndex < 0 || LangPicker.SelectedIndex >= UserDataLanguagePreference.Codes.Count) return;
        // The intent is built from the state cached by the last RefreshLanguageSelection.
        var intent=UserDataLanguagePreference.Intent(_languageState,UserDataLanguagePreference.Codes[LangPicker.SelectedIndex]); _viewModel.ChooseUserDataLanguageAsync(intent);
    }

    private void OnViewModelChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs args)
    {
        // Preference-related changes resync the pickers, and capture-related changes update the
        // setup labels.
        if(args.PropertyName is "UserDataState" or "SelectedLanguageIndex" or "EffectiveUserDataAppearance" or "ReduceMotionPreference")RefreshLanguageSelection();
        if(args.PropertyName is "IsCapturing" or "ActualResolutionText" or "CurrentSourceDeviceName")RefreshSetupChecks();
    }

    private void RefreshLanguageSelection()
    {
        _isInitializing=true;
        // Setting SelectedIndex here raises OnLanguageChanged, which returns early because of the
        // flag. The pickers are disabled for account-scoped state until there is a context and the
        // initial pull is complete.
        try{_languageState=_viewModel.UserDataState;LangPicker.SelectedIndex=_viewModel.SelectedLanguageIndex;LangPicker.IsEnabled=!_languageState.AccountScoped||(_languageState.Context!=null&&_languageState.InitialPullComplete);
            FollowSystemLanguage.Content=L10n.L("language/follow_system");
            AppearancePicker.Header=L10n.L("settings/appearance");AppearanceSystem.Content=L10n.L("appearance/system");AppearanceLight.Content=L10n.L("appearance/light");AppearanceDark.Content=L10n.L("appearance/dark");
            // IndexOf returns -1 for an unknown code, which clears the selection. The appearance
            // picker and the reduce-motion toggle follow the language picker's enabled state.
            AppearancePicker.SelectedIndex=UserDataAppearancePreference.Codes.ToList().IndexOf(_viewModel.EffectiveUserDataAppearance);AppearancePicker.IsEnabled=LangPicker.IsEnabled;
            ReduceMotionToggle.Header=L10n.L("settings/reduce_motion");ReduceMotionToggle.IsOn=_viewModel.ReduceMotionPreference;ReduceMotionToggle.IsEnabled=LangPicker.IsEnabled;
        }finally{_isInitializing=false;}
    }

    private async void OnAppearanceChanged(object sender, SelectionChangedEventArgs args)
    {
        // The same guards apply as for language: changes made from code and out-of-range indexes
        // are ignored.
        if(_isInitializing||AppearancePicker.SelectedIndex<0||AppearancePicker.SelectedIndex>=UserDataAppearancePreference.Codes.Count)return;
        var intent=UserDataAppearancePreference.Intent(_languageState,UserDataAppearancePreference.Codes[AppearancePicker.SelectedIndex]);
        await _viewModel.ChooseUserDataAppearanceAsync(intent);
    }

    private async void OnReduceMotionChanged(object sender, RoutedEventArgs args)
    {
        if(_isInitializing)return;
        var intent=UserDataReduceMotionPreference.Intent(_languageState,ReduceMotionToggle.IsOn);
        await _viewModel.ChooseUserDataReduceMotionAsync(intent);
    }

    private void OnDisplayLanguageChanged()
    {
        // Selection state is refreshed first, then all text, then page visibility, title and
        // buttons.
        RefreshLanguageSelection();
        PopulateText();
        UpdatePage();
    }

    private void OnPrimary(ContentDialog sender, ContentDialogButtonClickEventArgs args)
    {
        // Cancelling keeps the dialog open; this button is labelled previous and only moves back a
        // page.
        args.Cancel = true;
        if (_page <= 1) return;
        TermsConfirmPanel.Visibility = Visibility.Collapsed;
        _page--;
        UpdatePage();
    }

    private void OnTermsAgree(object sender, RoutedEventArgs args)
    {
        // Agreeing from the confirmation panel checks the terms box for the user, which satisfies
        // the check in OnSecondary.
        TermsCheckBox.IsChecked = true;
        TermsConfirmPanel.Visibility = Visibility.Collapsed;
        if (_page < 1) _page++;
        UpdatePage();
    }

    private void OnTermsDisagree(object sender, RoutedEventArgs args)
    {
        TermsConfirmPanel.Visibility = Visibility.Collapsed;
    }

    private void OnSecondary(ContentDialog sender, ContentDialogButtonClickEventArgs args)
    {
        args.Cancel = true;
        // On page one with terms unchecked, the confirmation panel is shown instead of moving on.
        if (_page == 1 && !TermsCheckBox.IsChecked.GetValueOrDefault())
        {
            TermsConfirmPanel.Visibility = Visibility.Visible;
            return;
        }

        TermsConfirmPanel.Visibility = Visibility.Collapsed;
        if (_page < 1)
        {
            _page++;
            UpdatePage();
        }
        else if (V2OnboardingFlow.CanComplete(_page, TermsCheckBox.IsChecked.GetValueOrDefault()))
        {
            // Settings are saved before Hide, so CompletedExplicitly is already true when the
            // dialog closes.
            MarkCompleted();
            Hide();
        }
    }

    private void UpdatePage()
    {
        var selected = (Microsoft.UI.Xaml.Media.Brush)Microsoft.UI.Xaml.Application.Current.Resources["ScreenshotBrush"];
        var normal = (Microsoft.UI.Xaml.Media.Brush)Microsoft.UI.Xaml.Application.Current.Resources["ControlStrongFillColorDefaultBrush"];
        for (var index = 0; index < 1; index++)
        {
            // The page for _page is made visible and its dot takes the highlight brush taken from
            // the application resources above.
            _pages[index].Visibility = index == _page - 1 ? Visibility.Visible : Visibility.Collapsed;
            _dots[index].Fill = index == _page - 1 ? selected : normal;
        }
        // Page two rebuilds its lesson from the current selection, and page one pushes the
        // selection into the guide pane.
        if (_page == 2) RefreshSecondStep();
        if (_page == 1) SynchronizeGuideSelection();
        // The title shows the current page over the step count for the audience, for example "1 /
        // 3" when FirstRunGuideFlow.Steps returns three steps.
        Title = $"{_page} / {FirstRunGuideFlow.Steps(Audience).Count}";
        // Bounds are only recomputed once the dialog has opened and stored its XamlRoot.
        if (_ownerRoot != null) UpdateBounds();
        UpdateButtons();
    }

    private void SynchronizeGuideSelection()
    {
        _syncingGuideSelection = true;
        try { _guidePane.SelectFeature(_startingSelection ?? V2GuideFeature.output); }
        finally { _syncingGuideSelection = false; }
    }

    private void UpdateButtons()
    {
        PrimaryButtonText = L10n.L("onboarding/previous");
        SecondaryButtonText = _page == 1
            ? L10n.L("firstrun/next")
            : L10n.L("common/next");
        // Previous is disabled on page one; the secondary button stays enabled and is the default
        // button, so it responds to Enter.
        IsPrimaryButtonEnabled = _page > 1;
        IsSecondaryButtonEnabled = true;
        DefaultButton = ContentDialogButton.Secondary;
    }

    private void MarkCompleted()
    {
        // Stores the completion flag and release marker that ShouldShow reads, marks the guide
        // overview as seen, and applies the telemetry choice.
        AppSettings.Instance.Set("OnboardingCompleted", true);
        AppSettings.Instance.Set("Windows.V2FeatureGuide.FullOnboardingRelease", "windows-2.0");
        var progress=V2FeatureGuideDialog.LoadProgress();progress.MarkOverviewSeen();V2FeatureGuideDialog.SaveProgress(progress);
        TelemetryService.IsEnabled = TelemetryCheckBox.IsChecked.GetValueOrDefault();
        CompletedExplicitly = true;
    }

    /// <summary>
    /// Uses the same two settings keys that MarkCompleted writes, with defaults of false and an
    /// empty string when they were never set.
    /// </summary>
    public static bool ShouldShow() => V2GuideProgress.NeedsFullOnboarding(AppSettings.Instance.Get("OnboardingCompleted", false),AppSettings.Instance.Get("Windows.V2FeatureGuide.FullOnboardingRelease", ""));
}
