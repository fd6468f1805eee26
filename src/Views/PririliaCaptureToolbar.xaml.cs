using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Input;
using SelvoNor.CoreLogic;
using SelvoNor.Models;
using SelvoNor.Services;
using Windows.UI;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace SelvoNor.Views;
