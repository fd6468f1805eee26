/*
 * Builds the cards shown in the LUT gallery, along with their preview images and gradient
 * swatches. Each card item raises change notifications for its selection text and border so a
 * bound view can redraw the highlighted card. Static helpers pick the packaged preview JPEG for a
 * file name, scene and decode width, and share one bounded, process-wide image cache. Another
 * helper turns a list of hex colours into a diagonal gradient brush.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Navigation;
using Windows.Foundation;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Models;
using SelvoNor.Services;
using SelvoNor.ViewModels;

namespace SelvoNor.Controls;

public sealed record LutCardItem(
    string Id,
    string Name,
    string Goal,
    string AccessText,
    Brush AccessBrush,
    string PreviewFileName,
    Brush PreviewBrush,
    Brush PreviewBorderBrush,
    Thickness PreviewBorderThickness) : INotifyPropertyChanged
{
    /// <summary>
    /// Shared by every card and static caller, and keyed by file name plus decode width, so the
    /// same file decoded at 130 and at 320 takes two entries.
    /// </summary>
    private static readonly Dictionary<(string FileName, int LogicalWidth), ImageSource> _images = new();

    public ImageSource? OriginalImage => PreviewImageFor("lut_neutral_reference_v1.jpg", 130);

    public ImageSource? PreviewImage => PreviewImageFor(PreviewFileName, 130);

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// These hide the matching constructor values so that SetSelected can replace them later, while
    /// still starting from the values passed in.
    /// </summary>
    public Brush PreviewBorderBrush { get; private set; } = PreviewBorderBrush;

    public Thickness PreviewBorderThickness { get; private set; } = PreviewBorderThickness;

    public string SelectedText { get; private set; } = "";

    public void SetSelected(bool selected, Brush accent, Brush transparent)
    {
        var text = selected ? L10n.L("lut/selected") : "";
        // Change is detected through the text alone, so a repeat call with the same selection
        // state leaves the border as it is and raises no events.
        if (SelectedText == text) return;
        SelectedText = text;
        PreviewBorderBrush = selected ? accent : transparent;
        PreviewBorderThickness = new Thickness(selected ? 3 : 0);
        foreach (var name in new[] { nameof(SelectedText), nameof(PreviewBorderBrush), nameof(PreviewBorderThickness) })
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }

    public static ImageSource? ReferenceImageFor(string sceneId) =>
        PreviewImageFor($"lut_scene_{sceneId}.jpg", 320);

    /// <summary>
    /// Only a name ending in "__streamer.jpg" is redirected, for example "x__streamer.jpg" with
    /// scene "night" gives "x__night.jpg"; any other name is loaded unchanged.
    /// </summary>
    public static ImageSource? PreviewImageForScene(string fileName, string sceneId) =>
        PreviewImageFor(fileName.Replace("__streamer.jpg", $"__{sceneId}.jpg", StringComparison.Ordinal), 320);

    public static ImageSource? PreviewImageFor(string fileName, int logicalWidth = 320)
    {
        try
        {
            var key = (fileName, logicalWidth);
            if (_images.TryGetValue(key, out var cached)) return cached;

            var image = new BitmapImage
            {
                DecodePixelType = DecodePixelType.Logical,
                DecodePixelWidth = logicalWidth,
                UriSource = new Uri($"ms-appx:///LUTPreviews/{Uri.EscapeDataString(fileName)}"),
            };
            // Keep the cache bounded; an evicted image is decoded again from its
            // packaged file when it is requested next.
            if (_images.Count >= 160)
                _images.Remove(_images.Keys.First());
            _images[key] = image;
            return image;
        }
        catch
        {
            // Any failure while building the cache key, URI or bitmap yields null instead of an
            // exception, so callers must handle a missing image.
            return null;
        }
    }

    public static Brush PreviewBrushFor(IReadOnlyList<string> previewHexes)
    {
        var brush = new LinearGradientBrush { StartPoint = new(0, 0), EndPoint = new(1, 1) };
        // An empty list falls back to three built-in colours, so the brush always has stops to
        // draw from.
        var hexes = previewHexes.Count > 0
            ? previewHexes
            : new[] { "#2563EB", "#7C3AED", "#DB2777" };
        for (var i = 0; i < hexes.Count; i++)
        {
            var text = hexes[i].TrimStart('#');
            // Entries that are not six hex digits after the '#' are skipped, but offsets still use
            // the full list's index and count, so the remaining stops keep their original
            // positions.
            if (text.Length != 6) continue;
            brush.GradientStops.Add(new GradientStop
            {
                Color = Windows.UI.Color.FromArgb(255,
                    Convert.ToByte(text[..2], 16),
                    Convert.ToByte(text[2..4], 16),
                    Convert.ToByte(text[4..6], 16)),
                Offset = hexes.Count == 1 ? 0 : i / (double)(hexes.Count - 1),
            });
        }
        return brush;
    }
}
