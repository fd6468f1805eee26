using System.ComponentModel;
using SelvoNor.CoreLogic;
using SelvoNor.Studio;
using SelvoNor.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Shapes;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media.Imaging;
using WinRT.Interop;

namespace SelvoNor.Controls
{
    public sealed partial class SidebarPanel : UserControl, INotifyPropertyChanged
    {
        private sealed partial record LinkHubSessionProjection(
            PririliaLinkDeviceDirectorySession Session,
            string Destination,
            bool IsBackgroundDirectorSession,
            bool IsSingleSession,
            bool CanLocateDirectorSource,
            bool CanAddToDirectorSource,
            bool CanConfigureControl,
            PririliaLinkControlHealthSnapshot Control,
            long SingleSessionGeneration,
            PririliaLinkDirectorTarget? DirectorTarget,
            AndroidPhoneSourceStatus Status,
            PririliaLinkConnectionSnapshot Metrics);
    }
}
