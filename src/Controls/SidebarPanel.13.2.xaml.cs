namespace SelvoNor.Controls;

// The constructor of SidebarPanel.13.xaml.cs (left out: see ElreRio.csproj), without the
// wiring to names that no file holds; it registers the DataContextChanged handler of .19.
public sealed partial class SidebarPanel
{
    public SidebarPanel()
    {
        this.InitializeComponent();
        // What loading the XAML would do for the root's x:Bind: create the bindings object and
        // connect the elements that fill its slots.
        var bindings = GetBindingConnector(1, this);
        foreach (var (connectionId, target) in _boundElements)
            bindings.Connect(connectionId, target);
        // The page hands its view model down as the DataContext; the panel takes it from there
        // before .19's handler reacts to the change, and follows its changes with .11.2's handler.
        DataContextChanged += (_, args) =>
        {
            if (args.NewValue is ViewModels.MainViewModel vm && !ReferenceEquals(vm, ViewModel))
            {
                if (ViewModel is { } previous)
                    previous.PropertyChanged -= OnViewModelPropertyChangedHandler;
                InitializeViewModel(vm);
                vm.PropertyChanged += OnViewModelPropertyChangedHandler;
            }
        };
        DataContextChanged += OnDataContextChanged;
    }
}
