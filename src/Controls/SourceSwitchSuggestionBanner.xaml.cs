/*
 * Shows or hides a banner that suggests switching to another source, based on the MainViewModel
 * given through the ViewModel dependency property. Setting that property moves the PropertyChanged
 * subscription from the old view model to the new one and refreshes. Later refreshes happen only
 * when SourceSwitchSuggestion changes and always run on the UI thread. The banner's buttons send
 * accept and dismiss back to the view model.
 */
using System.ComponentModel;
using SelvoNor.Helpers;
using SelvoNor.Models;
using SelvoNor.ViewModels;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Windows.Foundation;

namespace SelvoNor.Controls;

public sealed partial class SourceSwitchSuggestionBanner : UserControl
{
    public static readonly DependencyProperty ViewModelProperty =
        DependencyProperty.Register(nameof(ViewModel), typeof(MainViewModel),
            typeof(SourceSwitchSuggestionBanner),
            new PropertyMetadata(null, (d, e) => ((SourceSwitchSuggestionBanner)d).Attach(e.OldValue as MainViewModel, e.NewValue as MainViewModel)));

    public MainViewModel ViewModel
    {
        get => (MainViewModel)GetValue(ViewModelProperty);
        set => SetValue(ViewModelProperty, value);
    }

    public SourceSwitchSuggestionBanner()
    {
        InitializeComponent();
        var dismissLabel = L10n.L("common/close");
        ToolTipService.SetToolTip(DismissButton, dismissLabel);
        AutomationProperties.SetName(DismissButton, dismissLabel);
    }

    private void Attach(MainViewModel? previous, MainViewModel? next)
    {
        if (previous != null)
            previous.PropertyChanged -= OnViewModelChanged;
        if (next != null)
            next.PropertyChanged += OnViewModelChanged;
        // Runs even when next is null, which collapses the banner.
        Refresh();
    }

    private void OnViewModelChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName is nameof(MainViewModel.SourceSwitchSuggestion))
        {
            // PropertyChanged may be raised off the UI thread, so in that case Refresh is queued
            // on the control's dispatcher and not called directly.
            if (DispatcherQueue.HasThreadAccess)
                Refresh();
            else
                DispatcherQueue.TryEnqueue(Refresh);
        }
    }

    private void Refresh()
    {
        var candidate = ViewModel?.SourceSwitchSuggestion;
        Root.Visibility = candidate == null ? Visibility.Collapsed : Visibility.Visible;
        // While the banner is hidden, the message and label keep their previous text.
        if (candidate == null) return;
        // The candidate's Name is passed as the first format argument to each localized string.
        Message.Text = string.Format(L10n.L("source/switch_suggestion_message"), candidate.Name);
        SwitchLabel.Text = string.Format(L10n.L("source/switch_suggestion_action"), candidate.Name);
    }

    private void OnSwitchClick(object sender, RoutedEventArgs e) =>
        ViewModel?.AcceptSourceSwitchSuggestion();

    private void OnDismissClick(object sender, RoutedEventArgs e) =>
        ViewModel?.DismissSourceSwitchSuggestion();
}
