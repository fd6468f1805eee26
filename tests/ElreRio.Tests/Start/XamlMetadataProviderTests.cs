using SelvoNor.SelvoNor_XamlTypeInfo;

namespace ElreRio.Tests.Start;

/// <summary>
/// App hands WinUI its XamlMetaDataProvider; the XAML that InitializeComponent loads names the project's own
/// types through it. Only the table lookups run here: no WinUI object is created.
/// </summary>
public class XamlMetadataProviderTests
{
    [Fact]
    public void Resolves_MainPage_by_full_name_with_its_base_and_members()
    {
        var provider = new XamlMetaDataProvider();

        var page = provider.GetXamlType("SelvoNor.Views.MainPage");

        Assert.Same(typeof(SelvoNor.Views.MainPage), page.UnderlyingType);
        Assert.Equal("Microsoft.UI.Xaml.Controls.Page", page.BaseType.FullName);
        Assert.True(page.IsConstructible);
        var label = page.GetMember("MenuFullscreenLabel");
        Assert.Same(typeof(string), label.Type.UnderlyingType);
        Assert.True(label.IsReadOnly);
        // MainPage binds recordButton.IsEnabled to this path; only the newer generation's accessors listed it.
        Assert.Same(typeof(bool), page.GetMember("IsRecordButtonEnabled").Type.UnderlyingType);
        Assert.Same(page, provider.GetXamlType(typeof(SelvoNor.Views.MainPage)));
    }

    [Fact]
    public void Resolves_the_bound_dependency_property_of_a_control_and_the_controls_MainPage_xaml_names()
    {
        var provider = new XamlMetaDataProvider();

        // SidebarPanel.xaml: <RadioButtons SelectedIndex="{x:Bind RecordingModeIndex, Mode=OneWay}">
        var sidebar = provider.GetXamlType(typeof(SelvoNor.Controls.SidebarPanel));
        var mode = sidebar.GetMember("RecordingModeIndex");
        Assert.Equal("SelvoNor.Controls.SidebarPanel", sidebar.FullName);
        Assert.True(mode.IsDependencyProperty);
        Assert.False(mode.IsReadOnly);
        Assert.Same(typeof(int), mode.Type.UnderlyingType);

        // MainPage.xaml: <controls:V21SidebarTabBar ...>, a type the first commit's table predates.
        var tabBar = provider.GetXamlType("SelvoNor.Controls.V21SidebarTabBar");
        Assert.Same(typeof(SelvoNor.Controls.V21SidebarTabBar), tabBar.UnderlyingType);
        Assert.True(tabBar.IsConstructible);
        Assert.Null(provider.GetXamlType(typeof(SelvoNor.Controls.V21SidebarTabBar)).GetMember("NoSuchMember"));
    }

    [Fact]
    public void Creates_a_project_enum_from_its_XAML_text_and_refuses_an_unknown_name()
    {
        var feature = new XamlMetaDataProvider().GetXamlType("SelvoNor.CoreLogic.V2GuideFeature");

        Assert.Equal(SelvoNor.CoreLogic.V2GuideFeature.lightStudio, feature.CreateFromString(" lightStudio "));
        Assert.Throws<ArgumentException>(() => feature.CreateFromString("noSuchFeature"));
    }
}
