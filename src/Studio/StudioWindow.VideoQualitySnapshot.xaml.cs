using System.IO;
using System.Threading.Channels;
using CommunityToolkit.Mvvm.ComponentModel;
using SelvoNor.CoreLogic;
using Microsoft.UI;
using Microsoft.UI.Input;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.Web.WebView2.Core;
using Vortice.Direct3D11;
using Vortice.DXGI;
using Windows.Graphics;
using Windows.Storage.Pickers;

namespace SelvoNor.Studio;

internal sealed partial class StudioWindow : UserControl
{
    // A quality request may be forced to wait for its video source to
    // become known. Capture everything needed to undo the temporary
    // force before waiting; otherwise an operator could cancel the wait
    // and be left in software mode with no UI control to undo it.
    private sealed record VideoQualitySnapshot(
        int Source,
        string Path,
        StudioSourceRuntime Owner,
        StudioVideoStatus Status,
        bool Loop,
        StudioVideoFileSource Video)
    {
        /// <summary>
        /// Stopped and Restored are settable, unlike the positional members. A record's generated
        /// equality and hash code include them, so setting either changes how the snapshot compares
        /// and hashes after capture.
        /// </summary>
        internal bool Stopped { get; set; }
        /// <summary>
        /// Kept separate from Stopped so the snapshot can record being stopped and being put back
        /// as two distinct states.
        /// </summary>
        internal bool Restored { get; set; }
    }
}
