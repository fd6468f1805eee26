/*
 * Builds a two-column grid with the feature list on the left and the lesson on the right. Every
 * selection goes through SelectFeature: it records the feature as opened in the saved progress,
 * syncs the list, rebuilds the lesson and reports real changes. The _populating flag lets code
 * change the list without the resulting SelectionChanged re-entering SelectFeature. Progress
 * changes announced by the dialog rebuild the list titles on the UI thread until Dispose
 * unsubscribes.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SelvoNor.CoreLogic;

namespace SelvoNor.Views;

/// <summary>
/// Body of the v2 feature guide, hosted by <see cref="V2FeatureGuideDialog"/> and by the onboarding
/// dialog: the features in a list on the left and the selected feature's lesson on the right.
/// Selecting a feature marks it opened in the saved guide progress; in onboarding the lesson also
/// offers to open the feature.
/// </summary>
public sealed class V2FeatureGuidePane : UserControl, IDisposable
{
    private readonly bool _onboarding;
    private readonly ListView _list = new() { SelectionMode = ListViewSelectionMode.Single, MinWidth = 200 };
    private readonly ScrollViewer _lessonHost = new() { Padding = new Thickness(16, 0, 0, 0) };
    /// <summary>
    /// Set while the list is changed from code, so OnListSelectionChanged ignores the
    /// SelectionChanged events that clearing items or setting SelectedIndex raise.
    /// </summary>
    private bool _populating;
    private bool _disposed;

    public V2GuideFeature SelectedFeature { get; private set; }

    public event Action<V2GuideFeature>? SelectedFeatureChanged;

    public event Action<V2GuideFeature>? OpenFeatureRequested;

    public V2FeatureGuidePane(V2GuideFeature initial, bool onboarding)
    {
        _onboarding = onboarding;
        // Assigned before SelectFeature(initial), so that first call sees no change and raises no
        // SelectedFeatureChanged.
        SelectedFeature = initial;
        var grid = new Grid { ColumnSpacing = 8 };
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        Grid.SetColumn(_lessonHost, 1);
        grid.Children.Add(_list);
        grid.Children.Add(_lessonHost);
        Content = grid;
        _list.SelectionChanged += OnListSelectionChanged;
        // This is a static event, so it keeps the pane reachable and called until Dispose removes
        // the handler.
        V2FeatureGuideDialog.ProgressChanged += OnProgressChanged;
        Populate();
        SelectFeature(initial);
    }

    public void SelectFeature(V2GuideFeature feature)
    {
        if (_disposed) return;
        // Taken before the assignment. Reselecting the current feature still refreshes the list
        // and lesson but raises no event.
        var changed = feature != SelectedFeature;
        SelectedFeature = feature;
        var progress = V2FeatureGuideDialog.LoadProgress();
        // Progress is written only the first time a feature is opened, so reselecting writes
        // nothing.
        if (!progress.HasOpened(feature))
        {
            progress.MarkOpened(feature);
            V2FeatureGuideDialog.SaveProgress(progress);
        }
        _populating = true;
        // Populate adds items in Enum.GetValues order, so the enum index is also the item index. A
        // value not in the enum gives -1, which clears the selection.
        _list.SelectedIndex = Array.IndexOf(Enum.GetValues<V2GuideFeature>(), feature);
        _populating = false;
        ShowLesson();
        if (changed) SelectedFeatureChanged?.Invoke(feature);
    }

    /// <summary>
    /// Progress is reloaded before marking so changes saved elsewhere are kept.
    /// </summary>
    public void MarkSelectedLearned()
    {
        var progress = V2FeatureGuideDialog.LoadProgress();
        progress.MarkLearned(SelectedFeature);
        V2FeatureGuideDialog.SaveProgress(progress);
    }

    public void RefreshLanguage()
    {
        // Rebuilds the item titles and the lesson so their text is fetched again.
        if (_disposed) return;
        Populate();
        ShowLesson();
    }

    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;
        _list.SelectionChanged -= OnListSelectionChanged;
        V2FeatureGuideDialog.ProgressChanged -= OnProgressChanged;
    }

    private void Populate()
    {
        var progress = V2FeatureGuideDialog.LoadProgress();
        _populating = true;
        // Clearing drops the selection, and the guard stops that from reaching SelectFeature.
        _list.Items.Clear();
        foreach (var feature in Enum.GetValues<V2GuideFeature>())
            _list.Items.Add(new ListViewItem
            {
                Content = (progress.HasLearned(feature) ? "✓ " : "") + V2FeatureGuideDialog.FeatureText(feature, "title"),
                Tag = feature,
            });
        // Restores the selection that Clear removed, again under the guard.
        _list.SelectedIndex = Array.IndexOf(Enum.GetValues<V2GuideFeature>(), SelectedFeature);
        _populating = false;
    }

    private void ShowLesson()
    {
        var lesson = V2FeatureGuideDialog.BuildLesson(SelectedFeature);
        if (_onboarding)
        {
            var open = new Button { Content = V2FeatureGuideDialog.OpenFeatureText(SelectedFeature) };
            // The button opens the feature whose lesson it was built into, not whatever is
            // selected when it is clicked.
            var feature = SelectedFeature;
            open.Click += (_, _) => OpenFeatureRequested?.Invoke(feature);
            lesson.Children.Add(open);
        }
        _lessonHost.Content = lesson;
    }

    private void OnListSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Also returns when the selection is cleared or the item carries no feature tag.
        if (_populating || _list.SelectedItem is not ListViewItem { Tag: V2GuideFeature feature }) return;
        SelectFeature(feature);
    }

    private void OnProgressChanged()
    {
        if (_disposed) return;
        // The event can arrive on another thread, so the handler re-posts itself to the pane's
        // dispatcher. The _disposed check runs again when the queued call executes.
        if (!DispatcherQueue.HasThreadAccess)
        {
            DispatcherQueue.TryEnqueue(OnProgressChanged);
            return;
        }
        Populate();
    }
}
