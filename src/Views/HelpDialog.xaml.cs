using SelvoNor.Lut;
using SelvoNor.Studio;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Windows.Services.Store;

namespace SelvoNor.Views;
