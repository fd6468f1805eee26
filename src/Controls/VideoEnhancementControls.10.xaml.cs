using Microsoft.UI.Xaml.Controls;

namespace SelvoNor.Controls;

public sealed partial class VideoEnhancementControls : UserControl
{
}
