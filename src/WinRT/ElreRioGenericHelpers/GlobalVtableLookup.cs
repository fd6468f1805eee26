/*
 * Registers this class's vtable-entry and runtime-class-name lookup methods with
 * ComWrappersSupport when the module loads.
 */
using System.Runtime.CompilerServices;

namespace WinRT.ElreRioGenericHelpers;

internal static partial class GlobalVtableLookup
{
    /// <summary>
    /// The runtime calls this once, automatically, before any other code in this module runs.
    /// </summary>
    [ModuleInitializer]
    internal static void InitializeGlobalVtableLookup()
    {
        // Register to use the global lookup table.
        ComWrappersSupport.RegisterTypeComInterfaceEntriesLookup(LookupVtableEntries);
        ComWrappersSupport.RegisterTypeRuntimeClassNameLookup(LookupRuntimeClassName);
    }
}
