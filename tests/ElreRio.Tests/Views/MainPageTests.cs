/*
 * Loads MainPage.xaml and cross-checks it by reflection against MainPage's fields and its nested
 * binding class. The checks cover connection ids, x:Name fields and the binding targets. Further
 * tests check that every non-numeric Tag parses as an AppCommandId, and that a feature search
 * entry takes its shortcut from the command catalog. The tier badge rule is called on a page that
 * was never constructed.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using Microsoft.UI.Xaml;
using SelvoNor.CoreLogic;
using SelvoNor.Views;

namespace ElreRio.Tests.Views;

public class MainPageTests
{
    /// <summary>
    /// This is the XAML language namespace, and x:Class, x:ConnectionId and x:Name are read through
    /// it.
    /// </summary>
    private static readonly XNamespace Xaml = "http://schemas.microsoft.com/winfx/2006/xaml";

    // MainPage.xaml as the app ships it (Views/ beside the assembly); the source copy when the run has no content.
    private static XDocument LoadMainPageXaml()
    {
        var shipped = Path.Combine(AppContext.BaseDirectory, "Views", "MainPage.xaml");
        if (File.Exists(shipped)) return XDocument.Load(shipped);
        // Walks up from the test output directory to the filesystem root. It takes the first
        // directory that has src/Views/MainPage.xaml, and throws only when no directory has one.
        for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
        {
            var source = Path.Combine(dir.FullName, "src", "Views", "MainPage.xaml");
            if (File.Exists(source)) return XDocument.Load(source);
        }
        throw new FileNotFoundException("MainPage.xaml");
    }

    private static Type ElementType(XElement element)
    {
        var name = element.Name.LocalName;
        var ns = element.Name.NamespaceName;
        // Passing true makes GetType throw for a missing app type, so a bad element fails the test
        // right here.
        if (ns == "using:SelvoNor.Controls") return typeof(MainPage).Assembly.GetType("SelvoNor.Controls." + name, true)!;
        if (ns == "using:SelvoNor.Views") return typeof(MainPage).Assembly.GetType("SelvoNor.Views." + name, true)!;
        var winui = typeof(UIElement).Assembly;
        // The first of these WinUI namespaces that has a type of that name wins.
        foreach (var space in new[] { "Microsoft.UI.Xaml.Controls", "Microsoft.UI.Xaml.Controls.Primitives", "Microsoft.UI.Xaml.Shapes", "Microsoft.UI.Xaml.Media" })
        {
            if (winui.GetType(space + "." + name) is { } type) return type;
        }
        throw new InvalidOperationException("unknown element " + name);
    }

    [Fact]
    public void XamlHoldsEveryNamedAndBoundElementOfTheGeneratedPart()
    {
        var doc = LoadMainPageXaml();
        Assert.Equal("SelvoNor.Views.MainPage", (string?)doc.Root!.Attribute(Xaml + "Class"));

        var byId = new Dictionary<int, XElement>();
        foreach (var element in doc.Descendants().Where(e => e.Attribute(Xaml + "ConnectionId") != null))
        {
            // TryAdd returns false for an id already seen, which fails this assert.
            Assert.True(byId.TryAdd((int)element.Attribute(Xaml + "ConnectionId")!, element), "connection id used twice");
        }

        // Each x:Name is a page field of the element's type.
        foreach (var element in byId.Values.Where(e => e.Attribute(Xaml + "Name") != null))
        {
            var name = (string)element.Attribute(Xaml + "Name")!;
            var field = typeof(MainPage).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);
            Assert.True(field != null, $"no field for x:Name {name}");
            // IsAssignableFrom lets the field be a base of the element's type. For example, a
            // field typed Control passes for a Button element. The check below uses Equal and
            // needs an exact match.
            Assert.True(field!.FieldType.IsAssignableFrom(ElementType(element)), $"{name}: {field.FieldType.Name}");
        }

        // Each objN that the x:Bind code writes is the element with connection id N, of that field's type.
        var bindings = typeof(MainPage).GetNestedType("MainPage_obj1_Bindings", BindingFlags.NonPublic)!;
        var targets = bindings.GetFields(BindingFlags.Instance | BindingFlags.NonPublic)
            .Where(f => f.Name.StartsWith("obj") && int.TryParse(f.Name[3..], out _)).ToList();
        // Without this, a filter that matched nothing would let the loop pass vacuously.
        Assert.NotEmpty(targets);
        foreach (var field in targets)
        {
            var id = int.Parse(field.Name[3..]);
            Assert.True(byId.TryGetValue(id, out var element), $"no element for {field.Name}");
            Assert.Equal(field.FieldType, ElementType(element!));
        }
    }

    [Fact]
    public void EveryCommandTagNamesAnAppCommand()
    {
        // OnToolbarAppCommandClick runs the AppCommandId its sender's Tag names; the numeric Tags are the phone
        // keys and the record/screenshot menu choices.
        var tags = LoadMainPageXaml().Descendants()
            .Select(e => (string?)e.Attribute("Tag"))
            .Where(tag => tag != null && !tag.All(char.IsDigit))
            .ToList();

        // All on an empty string is true, so an empty Tag is dropped along with the numeric ones.
        // Enum.TryParse would accept any all-digit string, so the filter keeps this check about
        // command names.
        Assert.Contains("OpenAndroidPhoneSource", tags);
        Assert.All(tags, tag => Assert.True(Enum.TryParse<AppCommandId>(tag, out _), tag));
    }

    [Fact]
    public void FeatureSearchEntryShowsTheCatalogShortcutOfItsCommand()
    {
        var entry = MainPage.CaptureStudioEntry("Record", AppCommandId.ToggleRecording, "record rec");

        Assert.Equal("Ctrl+R", entry.Shortcut);
        Assert.Equal(AppCommandId.ToggleRecording, entry.Command);
        Assert.True(entry.Matches("rec"));
        // A command the catalog has no gesture for shows no shortcut.
        Assert.Equal(string.Empty, MainPage.CaptureStudioEntry("Beauty", AppCommandId.OpenBeauty).Shortcut);
    }

    [Theory]
    [InlineData(null, Visibility.Collapsed)]
    [InlineData("", Visibility.Collapsed)]
    [InlineData("PRO", Visibility.Visible)]
    public void TierBadgeShowsOnlyWhenTheFeatureNamesATier(string? badge, Visibility expected)
    {
        // No WinUI object is created: the badge rule reads nothing but its argument.
        var page = (MainPage)RuntimeHelpers.GetUninitializedObject(typeof(MainPage));
        // The object never ran a constructor; suppressing its finalizer stops cleanup from running
        // on it.
        GC.SuppressFinalize(page);

        // The null-forgiving operator lets the null case reach the rule unchanged.
        Assert.Equal(expected, page.TierBadgeVisibility(badge!));
    }
}
