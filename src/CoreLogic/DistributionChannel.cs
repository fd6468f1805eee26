/*
 * Decides once per process whether it has package identity by calling GetCurrentPackageFullName
 * with an empty buffer and reading only the error code, and caches the answer in a Lazy. The
 * channel string, the local data root and the store-page launch all branch on that cached flag.
 * The data root is itself cached on first use, so it never switches channels mid-run.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Windows.ApplicationModel;
using Windows.Storage;
using Windows.System;

namespace SelvoNor.CoreLogic;

/// <summary>
/// Tells a packaged store install from a direct install and resolves channel-specific paths.
/// </summary>
public static class DistributionChannel
{
    public const string Direct = "direct";
    public const string Store = "store";
    public const string SingleInstanceMutexName = "Global\\SelvoNor.SingleInstance";

    private const int ErrorSuccess = 0;
    private const int ErrorInsufficientBuffer = 122;
    private const int AppModelErrorNoPackage = 15700;

    private static readonly Lazy<bool> StoreIdentity = new(DetectStoreIdentity);
    private static readonly Lazy<string> DataRoot = new(ResolveDataRoot);

    [DllImport("kernel32.dll", EntryPoint = "GetCurrentPackageFullName", CharSet = CharSet.Unicode)]
    private static extern int GetCurrentPackageFullName(ref uint length, nint name);

    public static bool IsStore => StoreIdentity.Value;

    private static bool DetectStoreIdentity()
    {
        uint length = 0;
        // A zero length and null buffer make a packaged process report ERROR_INSUFFICIENT_BUFFER
        // instead of writing the name. Any unlisted code throws, and this Lazy caches that
        // exception, so every later IsStore read rethrows it.
        int result = GetCurrentPackageFullName(ref length, IntPtr.Zero);
        return result switch
        {
            ErrorInsufficientBuffer => true,
            ErrorSuccess => true,
            AppModelErrorNoPackage => false,
            _ => throw new Win32Exception(result)
        };
    }

    public static string Current => IsStore ? Store : Direct;

    public static string LocalDataRoot => DataRoot.Value;

    private static string ResolveDataRoot()
    {
        if (IsStore)
        {
            // Both branches append the same subfolder, so only the parent folder differs between
            // channels.
            return Path.Combine(ApplicationData.Current.LocalFolder.Path, "SelvoNor");
        }

        return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SelvoNor");
    }

    public static string PackageFamilyName
    {
        get
        {
            try
            {
                return Package.Current.Id.FamilyName;
            }
            catch
            {
                // Any failure reading the identity becomes an empty string, which
                // OpenStorePageAsync treats as no listing.
                return string.Empty;
            }
        }
    }

    public static async Task<bool> OpenStorePageAsync()
    {
        if (!IsStore)
        {
            return false;
        }

        string familyName = PackageFamilyName;
        if (string.IsNullOrWhiteSpace(familyName))
        {
            return false;
        }

        try
        {
            // A false launch result and a thrown exception both reach the caller as false.
            return await Launcher.LaunchUriAsync(new Uri("ms-windows-store://pdp/?PFN=" + familyName));
        }
        catch
        {
            return false;
        }
    }
}
