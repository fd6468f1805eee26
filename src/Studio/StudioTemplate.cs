/*
 * Enumerates the eight scene layout templates, from one filled source through side-by-side,
 * top-and-bottom and grid splits to primary-centred arrangements; FillSelected is the default.
 */
using System.IO.Pipes;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Security.Principal;
using System.Runtime.Versioning;
using System.Text.Json;
using Windows.Graphics;
using Windows.Graphics.Capture;
using SelvoNor.CoreLogic;
using SelvoNor.Interop;
using SelvoNor.Services;

namespace SelvoNor.Studio;

internal enum StudioTemplate
{
    FillSelected,
    PrimaryCorners,
    SideBySide,
    PrimarySidebar,
    TopAndBottom,
    Grid,
    FourCorners,
    PrimaryBottom
}
