/*
 * Builds this overlay control by loading its XAML markup when an instance is created.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Windows.UI;

namespace SelvoNor.Controls;

/// <summary>
/// HUD 浮动控制层
/// </summary>
public sealed partial class HudOverlay : UserControl, System.ComponentModel.INotifyPropertyChanged
{
    public HudOverlay()
    {
        // Named XAML elements are unset until this generated call loads the markup.
        this.InitializeComponent();
    }
}
