#pragma warning disable 1591

namespace SelvoNor
{
    /// <summary>
    /// App: the part of App that the XAML compiler generates from App.xaml.
    /// </summary>
    public partial class App : global::Microsoft.UI.Xaml.Application
    {
        private bool _contentLoaded;

        /// <summary>
        /// InitializeComponent()
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2608")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent()
        {
            if (_contentLoaded)
                return;

            _contentLoaded = true;

            global::System.Uri resourceLocator = new global::System.Uri("ms-appx:///App.xaml");
            global::Microsoft.UI.Xaml.Application.LoadComponent(this, resourceLocator);
        }
    }

    /// <summary>
    /// App's XAML metadata provider: WinUI asks it for the project's own types (views:MainPage,
    /// controls:SidebarPanel ...) that the loaded XAML names, through the tables in SelvoNor_XamlTypeInfo.
    /// </summary>
    public partial class App : global::Microsoft.UI.Xaml.Markup.IXamlMetadataProvider
    {
        private global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMetaDataProvider __appProvider;
        private global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMetaDataProvider _AppProvider
        {
            get
            {
                if (__appProvider == null)
                {
                    __appProvider = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlMetaDataProvider();
                }
                return __appProvider;
            }
        }

        /// <summary>
        /// GetXamlType(Type)
        /// </summary>
        public global::Microsoft.UI.Xaml.Markup.IXamlType GetXamlType(global::System.Type type)
        {
            return _AppProvider.GetXamlType(type);
        }

        /// <summary>
        /// GetXamlType(String)
        /// </summary>
        public global::Microsoft.UI.Xaml.Markup.IXamlType GetXamlType(string fullName)
        {
            return _AppProvider.GetXamlType(fullName);
        }

        /// <summary>
        /// GetXmlnsDefinitions()
        /// </summary>
        public global::Microsoft.UI.Xaml.Markup.XmlnsDefinition[] GetXmlnsDefinitions()
        {
            return _AppProvider.GetXmlnsDefinitions();
        }
    }
}
