/*
 * Adds three init-only element references to the nested CardParts record, settable only when an
 * instance is created.
 */
using Microsoft.UI.Xaml.Controls;

namespace SelvoNor.Controls;

public sealed partial class VideoEnhancementControls : UserControl
{
    private sealed partial record CardParts
    {
        public FontIcon MoreChevron { get; init; }
        public TextBlock MoreText { get; init; }
        public StackPanel MoreHost { get; init; }
    }
}
