using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Models;
using SelvoNor.Views;
using SelvoNor.ViewModels;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml.Shapes;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.ApplicationModel.DataTransfer;
using Windows.Devices.Enumeration;
using Windows.Graphics;
using Windows.Graphics.Imaging;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.UI;
using Windows.System;
using MediaElement = Microsoft.UI.Xaml.Controls.MediaPlayerElement;

namespace SelvoNor.Studio;
internal sealed partial class StudioWindow : Microsoft.UI.Xaml.Controls.UserControl
{

    private int NextLayer()
    {
        if (!CanAddSceneLayer) return 0;
        return Enumerable.Range(1, 7).FirstOrDefault(i => !_occupied.Contains(i) && !_scene.Draft.Layers.Any(layer => layer.Source == i) && !_scene.Applied.Layers.Any(layer => layer.Source == i));
    }
}
