using System.ComponentModel;
using System.Runtime.CompilerServices;
using SelvoNor.Models;
using SelvoNor.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace SelvoNor.Controls;

public sealed partial class HudOverlay : UserControl, INotifyPropertyChanged
{
}
