namespace SelvoNor.Controls;

// The constructor of SidebarPanel.13.xaml.cs (left out: see ElreRio.csproj), without the
// wiring to names that no file holds; it registers the DataContextChanged handler of .19.
public sealed partial class SidebarPanel
{
    public SidebarPanel()
    {
        this.InitializeComponent();
        // What loading the XAML would do for the root's x:Bind: create the bindings object.
        GetBindingConnector(1, this);
        DataContextChanged += OnDataContextChanged;
    }
}
