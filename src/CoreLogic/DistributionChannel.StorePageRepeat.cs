using System.ComponentModel;
using System.Runtime.InteropServices;
using Windows.ApplicationModel;
using Windows.Storage;

namespace SelvoNor.CoreLogic;

/// <summary>
/// Which distribution flavor this process runs as. Running inside any package is Store, running inside
/// no package at all is the unpackaged direct build, and any other answer from the packaged check is
/// raised as a <see cref="Win32Exception"/>.
/// </summary>
public static class DistributionChannel
{
    public const string Direct = "direct";
    public const string Store = "store";

    /// <summary>
    /// Name of the machine-wide single-instance lock.
    /// </summary>
    public const string SingleInstanceMutexName =
        "Global\\SelvoNor.SingleInstance";

    /// <summary>
    /// Cached because the package identity of a process cannot change while it runs; the lazy
    /// default is thread-safe, so the check runs once.
    /// </summary>
    private static readonly Lazy<bool> StoreIdentity = new(DetectStoreIdentity);

    /// <summary>
    /// Resolved once; the store branch reads ApplicationData, which needs package identity, so it
    /// must stay behind IsStore.
    /// </summary>
    private static readonly Lazy<string> DataRoot = new(ResolveDataRoot);

    /// <summary>
    /// GetCurrentPackageFullName semantics with the buffer question answered in advance: ask for size 0,
    /// expect ERROR_INSUFFICIENT_BUFFER when packaged, read back APPMODEL_ERROR_NO_PACKAGE when not.
    /// The returned code is the whole answer; the size is never needed.
    /// </summary>
    [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
    private static extern int GetCurrentPackageFullName(ref uint length, nint name);

    /// <summary>
    /// True when the process runs with package identity. Computed once.
    /// </summary>
    public static bool IsStore => StoreIdentity.Value;

    /// <summary>
    /// Throws Win32Exception for an unexpected status, so IsStore, Current and LocalDataRoot can
    /// all throw.
    /// </summary>
    private static bool DetectStoreIdentity()
    {
        var length = 0u;
        // A zero-length buffer with a null pointer makes the call report only its status, so
        // nothing needs allocating or freeing here.
        var result = GetCurrentPackageFullName(ref length, 0);
        // Any code other than these three surfaces as an exception on the first read of IsStore,
        // and Lazy caches that exception for later reads.
        return result switch
        {
            15700 => false,     // APPMODEL_ERROR_NO_PACKAGE
            122 => true,        // ERROR_INSUFFICIENT_BUFFER — we ARE packaged
            0 => true,
            _ => throw new Win32Exception(result),
        };
    }

    public static string Current => IsStore ? Store : Direct;

    public static string LocalDataRoot => DataRoot.Value;

    /// <summary>
    /// The package's local application data folder for store, <c>%LocalAppData%</c> for direct, each
    /// with the app's own subfolder.
    /// </summary>
    private static string ResolveDataRoot() =>
        IsStore
            ? Path.Combine(
                ApplicationData.Current.LocalFolder.Path,
                "SelvoNor")
            : Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "SelvoNor");

    /// <summary>
    /// The package family name, or an empty string when it cannot be read.
    /// </summary>
    public static string PackageFamilyName
    {
        get
        {
            // Package.Current throws when the process has no package identity, which is why the
            // getter swallows every exception.
            try { return Package.Current.Id.FamilyName; }
            catch { return string.Empty; }
        }
    }

    /// <summary>
    /// Opens this app's Store listing through the <c>ms-windows-store:</c> scheme. Returns false when this
    /// is not a store build, the family name is unavailable, or the launch fails.
    /// </summary>
    public static async Task<bool> OpenStorePageAsync()
    {
        // Checked before the family name so unpackaged builds never touch Package.Current.
        if (!IsStore) return false;
        var family = PackageFamilyName;
        if (string.IsNullOrWhiteSpace(family)) return false;

        try
        {
            // The family name is appended as it stands; launch failures and exceptions both come
            // back as false.
            return await Windows.System.Launcher.LaunchUriAsync(
                new Uri("ms-windows-store://pdp/?PFN=" + family));
        }
        catch
        {
            return false;
        }
    }
}
