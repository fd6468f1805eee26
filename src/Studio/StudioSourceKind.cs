/*
 * Enumerates the kinds of source a studio scene can use, with Primary as the default.
 */
using Windows.Graphics;
using Windows.Graphics.Capture;
using SelvoNor.Interop;

namespace SelvoNor.Studio;

internal enum StudioSourceKind
{
    Primary,
    Camera,
    Image,
    Desktop,
    Window,
    Link,
    VideoFile
}
