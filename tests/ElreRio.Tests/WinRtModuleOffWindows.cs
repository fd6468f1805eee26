using System.Reflection;
using System.Runtime.CompilerServices;

namespace ElreRio.Tests;

/// <summary>
/// Off Windows, the first WinRT activation (L10n asks Windows.Globalization for the language
/// override, inside a try/catch) builds WinRT.WinRTModule, whose constructor throws for want of
/// the COM DLL; its finalizer then calls the same DLL and takes the test host down. Handing the
/// module a cached instance that was never constructed keeps activation failing the same way
/// (the caller's catch sees it) without the finalizer.
/// </summary>
internal static class WinRtModuleOffWindows
{
    [ModuleInitializer]
    internal static void Install()
    {
        if (OperatingSystem.IsWindows()) return;
        var type = typeof(WinRT.ComWrappersSupport).Assembly.GetType("WinRT.WinRTModule");
        var field = type?.GetField("_instance", BindingFlags.Static | BindingFlags.NonPublic);
        if (type is null || field is null) return;
        var module = RuntimeHelpers.GetUninitializedObject(type);
        GC.SuppressFinalize(module);
        field.SetValue(null, module);
    }
}
