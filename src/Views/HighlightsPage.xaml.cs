/*
 * Holds the display text for one highlight event row along with an optional thumbnail image.
 * Setting the thumbnail notifies bound views so the image and its placeholder swap together.
 */
using System.ComponentModel;

namespace SelvoNor.Views;

/// <summary>
/// Wrapper for ListView binding so we can show an event thumbnail.
/// </summary>
public sealed class HighlightEventDisplay : INotifyPropertyChanged
{
    /// <summary>
    /// These setters raise no change notification, so a bound view only shows their values if they
    /// are set before binding reads them.
    /// </summary>
    public string FilePath { get; set; } = null!;
    public string Type { get; set; } = "";
    public string TimeDisplay { get; set; } = "";
    public string ConfidenceDisplay { get; set; } = "";
    public string ShowInExplorerTooltip { get; set; } = "";
    private Microsoft.UI.Xaml.Media.ImageSource? _thumbnail;
    public Microsoft.UI.Xaml.Media.ImageSource? Thumbnail
    {
        get => _thumbnail;
        set
        {
            _thumbnail = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Thumbnail)));
            // The placeholder visibility is computed and has no setter, so it must be announced
            // here whenever the thumbnail changes.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ThumbnailPlaceholderVisible)));
        }
    }
    public Microsoft.UI.Xaml.Visibility ThumbnailPlaceholderVisible => _thumbnail == null ? Microsoft.UI.Xaml.Visibility.Visible : Microsoft.UI.Xaml.Visibility.Collapsed;
    public event PropertyChangedEventHandler? PropertyChanged;
}
