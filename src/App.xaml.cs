using Microsoft.UI.Xaml;
using MediaCapture = Windows.Media.Capture.MediaCapture;
using Microsoft.Windows.Globalization;
using WindowsAppNotification = Microsoft.Windows.AppNotifications.AppNotification;
using WindowsAppNotificationActivatedEventArgs = Microsoft.Windows.AppNotifications.AppNotificationActivatedEventArgs;

namespace SelvoNor;

public partial class App
{
}
