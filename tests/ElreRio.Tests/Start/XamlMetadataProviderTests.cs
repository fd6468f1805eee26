using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Microsoft.UI.Xaml.Markup;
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

/// <summary>
/// Every XAML file a built class loads (the URI its InitializeComponent hands LoadComponent), as the build ships it
/// beside the assembly: the project's types it places resolve through App's provider with the members it sets; WinUI's
/// types and members are checked on WinUI's own types. No handler is named (loaded XAML can't join one by name).
/// </summary>
public class LoadedXamlTests
{
    private const string Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
    private static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";
    private static readonly string[] WinUiNamespaces =
    {
        "Microsoft.UI.Xaml", "Microsoft.UI.Xaml.Controls", "Microsoft.UI.Xaml.Controls.Primitives", "Microsoft.UI.Xaml.Media",
        "Microsoft.UI.Xaml.Media.Animation", "Microsoft.UI.Xaml.Media.Imaging", "Microsoft.UI.Xaml.Shapes",
        "Microsoft.UI.Xaml.Documents", "Microsoft.UI.Xaml.Input", "Microsoft.UI.Xaml.Automation", "Microsoft.UI.Xaml.Data",
    };

    // ldstr operands of each InitializeComponent: the ms-appx address of the XAML the class loads.
    internal static IEnumerable<(Type Class, string File)> LoadedXaml()
    {
        foreach (var type in typeof(SelvoNor.App).Assembly.GetTypes())
        {
            var il = type.GetMethod("InitializeComponent", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                ?.GetMethodBody()?.GetILAsByteArray();
            for (var i = 0; il != null && i + 4 < il.Length; i++)
            {
                if (il[i] != 0x72 || il[i + 4] != 0x70) continue;
                var text = type.Module.ResolveString(BitConverter.ToInt32(il, i + 1));
                if (text.StartsWith("ms-appx:///") && text.EndsWith(".xaml")) yield return (type, text["ms-appx:///".Length..]);
            }
        }
    }

    private static Type? WinUiType(string name) => WinUiNamespaces
        .Select(space => typeof(Microsoft.UI.Xaml.UIElement).Assembly.GetType(space + "." + name)).FirstOrDefault(t => t != null);

    private static bool IsHandler(Type type, string member) => type.GetEvents().Any(e => e.Name == member);

    // A member XAML can set on the type: through the provider's tables up to the first WinUI base, then on WinUI's type.
    private static bool HasMember(IXamlType? xamlType, Type type, string member)
    {
        for (var t = xamlType; t is XamlUserType user; t = user.BaseType)
        {
            if (user.GetMember(member) is { IsReadOnly: false }) return true;
            if (user.BaseType is not XamlUserType) return user.BaseType is { } system && HasMember(null, system.UnderlyingType, member);
        }
        return type.GetProperties().Any(p => p.Name == member);
    }

    private static bool HasAttached(Type owner, string member) => owner.GetMethod("Get" + member, BindingFlags.Public | BindingFlags.Static) != null;

    [Fact]
    public void Every_loaded_xaml_places_known_types_sets_their_members_and_names_no_handler()
    {
        var provider = new XamlMetaDataProvider();
        // A name no table lists goes on to WinUI's own provider, which can't be created off Windows: not found here.
        IXamlType? Lookup(string name)
        {
            try { return provider.GetXamlType(name); }
            catch (DllNotFoundException) { return null; }
        }
        var faults = new List<string>();
        var loaded = LoadedXaml().ToList();
        Assert.Contains(loaded, l => l.File == "MainWindow.xaml");
        foreach (var (cls, file) in loaded)
        {
            var path = Path.Combine(AppContext.BaseDirectory, file);
            Assert.True(File.Exists(path), file + " is not shipped");
            var doc = XDocument.Load(path);

            // Resolves an element's type: the project's (and stand-ins') through the provider, WinUI's as WinUI defines them.
            (IXamlType? XamlType, Type? Type) Resolve(XName name)
            {
                if (name.NamespaceName.StartsWith("using:"))
                {
                    var xamlType = Lookup(name.NamespaceName["using:".Length..] + "." + name.LocalName);
                    return (xamlType, xamlType?.UnderlyingType);
                }
                return name.NamespaceName == Presentation ? (null, WinUiType(name.LocalName)) : (null, null);
            }

            void CheckMember(XElement at, Type type, IXamlType? xamlType, string member)
            {
                // Owner.Member: an attached property of Owner, or a member of the element's own type named with it.
                var dot = member.IndexOf('.');
                if (dot > 0)
                {
                    var owner = WinUiType(member[..dot]);
                    member = member[(dot + 1)..];
                    if (owner != null && HasAttached(owner, member)) return;
                    if (owner == null || !owner.IsAssignableFrom(type)) { faults.Add($"{file}: {member} is no attached property"); return; }
                }
                if (IsHandler(type, member)) faults.Add($"{file}: {at.Name.LocalName} names a handler for {member}");
                else if (!HasMember(xamlType, type, member)) faults.Add($"{file}: {at.Name.LocalName} has no member {member}");
            }

            foreach (var element in doc.Root!.DescendantsAndSelf())
            {
                if (element.Name.Namespace == X) continue;
                var local = element.Name.LocalName;
                if (local.Contains('.'))
                {
                    // A property element: Owner.Member.
                    var (ownerXaml, ownerType) = Resolve(element.Name.Namespace + local[..local.IndexOf('.')]);
                    if (ownerType == null) faults.Add($"{file}: unknown type of {local}");
                    else if (!HasMember(ownerXaml, ownerType, local[(local.IndexOf('.') + 1)..]) && !HasAttached(ownerType, local[(local.IndexOf('.') + 1)..]))
                        faults.Add($"{file}: {local} is no member");
                    continue;
                }
                var (xaml, type) = Resolve(element.Name);
                if (type == null) { faults.Add($"{file}: unknown type {element.Name}"); continue; }
                if (element.Name.NamespaceName.StartsWith("using:") && element != doc.Root && !xaml!.IsConstructible)
                    faults.Add($"{file}: {local} can't be created");
                if (element == doc.Root && !type.IsAssignableFrom(cls)) faults.Add($"{file}: {cls.Name} is no {local}");
                foreach (var attribute in element.Attributes())
                {
                    if (attribute.IsNamespaceDeclaration || attribute.Name.Namespace != XNamespace.None) continue;
                    CheckMember(element, type, xaml, attribute.Name.LocalName);
                }
                if (local == "Setter" && element.Attribute("Property") is { } setter
                    && element.Ancestors().FirstOrDefault(a => a.Name.LocalName == "Style") is { } style
                    && WinUiType((string)style.Attribute("TargetType")!) is { } target)
                    CheckMember(element, target, null, (string)setter);
            }
        }
        Assert.True(faults.Count == 0, string.Join("\n", faults));
    }

    // The copy the build writes drops only what the generated parts do in code: {x:Bind} values, x:Phase,
    // x:DefaultBindMode, x:DataType and handlers. A property it dropped (ManipulationMode) would be lost.
    [Fact]
    public void The_loadable_copy_keeps_every_property_of_its_source()
    {
        var faults = new List<string>();
        foreach (var (_, file) in LoadedXaml())
        {
            var source = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(source.FullName, "src", file))) source = source.Parent!;
            var written = XDocument.Load(Path.Combine(AppContext.BaseDirectory, file)).Root!.DescendantsAndSelf().ToList();
            var original = XDocument.Load(Path.Combine(source.FullName, "src", file)).Root!.DescendantsAndSelf().ToList();
            Assert.Equal(original.Count, written.Count);
            for (var i = 0; i < original.Count; i++)
            {
                var name = original[i].Name;
                var type = name.NamespaceName.StartsWith("using:")
                    ? typeof(SelvoNor.App).Assembly.GetType(name.NamespaceName["using:".Length..] + "." + name.LocalName)
                    : WinUiType(name.LocalName);
                foreach (var dropped in original[i].Attributes().Where(a => written[i].Attribute(a.Name) == null))
                {
                    if (dropped.Value.StartsWith("{x:Bind") || (dropped.Name.Namespace == X && dropped.Name.LocalName is "Phase" or "DefaultBindMode" or "DataType")) continue;
                    if (type == null || !IsHandler(type, dropped.Name.LocalName)) faults.Add($"{file}: {name.LocalName} lost {dropped.Name.LocalName}");
                }
            }
        }
        Assert.True(faults.Count == 0, string.Join("\n", faults));
    }

    // Literal keys the app's code reads with the resources' indexer (which throws for a missing key), and the
    // converter keys its x:Bind code looks up: ldstr followed by the call.
    private static List<(Type Class, string Key)> KeysReadInCode()
    {
        var reads = new List<(Type, string)>();
        const BindingFlags all = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        foreach (var type in typeof(SelvoNor.App).Assembly.GetTypes())
        foreach (var method in type.GetMethods(all).Cast<MethodBase>().Concat(type.GetConstructors(all)))
        {
            var il = method.GetMethodBody()?.GetILAsByteArray();
            for (var i = 0; il != null && i + 10 <= il.Length; i++)
            {
                if (il[i] != 0x72 || il[i + 4] != 0x70 || il[i + 5] is not (0x6F or 0x28)) continue;
                try
                {
                    var callee = type.Module.ResolveMethod(BitConverter.ToInt32(il, i + 6));
                    if ((callee?.Name == "get_Item" && typeof(IDictionary<object, object>).IsAssignableFrom(callee.DeclaringType)) || callee?.Name == "LookupConverter")
                        reads.Add((type, type.Module.ResolveString(BitConverter.ToInt32(il, i + 1))));
                }
                catch (ArgumentException) { }
            }
        }
        return reads;
    }

    // A {StaticResource}/{ThemeResource} a loaded XAML names, and a key the code reads, stands in the file itself,
    // App.xaml or WinUI's own theme resources (generic.xaml, copied from its package by the test build).
    [Fact]
    public void Every_resource_key_a_loaded_xaml_or_its_code_reads_is_defined()
    {
        static HashSet<string> Keys(string file) => XDocument.Load(Path.Combine(AppContext.BaseDirectory, file)).Descendants()
            .Select(e => (string?)e.Attribute(X + "Key")).OfType<string>().ToHashSet();
        var shared = Keys("App.xaml");
        shared.UnionWith(Keys(Path.Combine("WinUI", "generic.xaml")));
        var loaded = LoadedXaml().ToDictionary(l => l.Class, l => l.File);
        var faults = new List<string>();
        foreach (var (cls, file) in loaded)
        {
            foreach (Match use in Regex.Matches(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, file)), @"\{(?:Static|Theme)Resource\s+([^}\s]+)\s*\}"))
                if (!shared.Contains(use.Groups[1].Value) && !Keys(file).Contains(use.Groups[1].Value)) faults.Add($"{file} names {use.Groups[1].Value}");
        }
        var reads = KeysReadInCode();
        Assert.Contains(reads, r => r.Key == "ScreenshotBrush");
        foreach (var (cls, key) in reads)
        {
            var top = cls;
            while (top.DeclaringType != null) top = top.DeclaringType;
            if (!shared.Contains(key) && !(loaded.TryGetValue(top, out var file) && Keys(file).Contains(key))) faults.Add($"{top.Name} reads {key}");
        }
        Assert.True(faults.Count == 0, string.Join("\n", faults));
    }
}
