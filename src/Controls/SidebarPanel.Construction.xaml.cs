namespace SelvoNor.Controls;

// The constructor of SidebarPanel.BoundSectionsAndAudio.xaml.cs (left out: see ElreRio.csproj), without the
// wiring to names that no file holds; it registers the DataContextChanged handler of
// SidebarPanel.DataContextAndState.xaml.cs.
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
        // before DataContextAndState's handler reacts to the change, and follows its changes with
        // LegalButtonsAndVmChanges's handler.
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
