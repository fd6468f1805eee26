using SelvoNor.Helpers;
using CommunityToolkit.WinUI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Shapes;
using Windows.UI;

namespace SelvoNor.Views;
