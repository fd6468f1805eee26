/*
 * Decides whether an installer file can be accepted as an in-app update by requiring two
 * independent checks to pass. IsTrustedAndPinned first asks Windows, through WinVerifyTrust, to
 * validate the Authenticode signature chain including revocation. It then reads the signer's leaf
 * certificate, hashes it with SHA256, and passes that hash with the pins read from the given
 * assembly's metadata attributes to SigningCertificatePinPolicy. A failed precondition or any
 * exception along the way yields false, so callers get true only when both stages agree.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace SelvoNor.CoreLogic;

/// <summary>
/// Two-stage in-app update trust gate:
///   1. Windows itself trusts the signature chain (WinVerifyTrust, full chain + revocation).
///   2. The signing certificate leaf is pinned to a SHA256 embedded as assembly metadata.
/// </summary>
public static class AuthenticodeVerifier
{
    /// <summary>
    /// Metadata keys looked up on the pin-source assembly; the current pin is required, while the
    /// next pin is optional and only widens what Matches accepts.
    /// </summary>
    public const string CurrentPinMetadataKey = "PririliaSigningCertSha256";
    public const string NextPinMetadataKey = "PririliaSigningCertSha256Next";

    private static readonly Guid WinTrustActionGenericVerifyV2 =
        new("00AAC56B-CD44-11D0-8CC2-00C04FC295EE");

    private const uint WtdUiNone = 2;
    private const uint WtdRevokeWholeChain = 1;
    private const uint WtdChoiceFile = 1;
    private const uint WtdStateActionIgnore = 0;
    private const uint WtdRevocationCheckChainExcludeRoot = 128;

    /// <summary>
    /// True only when the assembly carries a current pin that normalizes to 64 hex digits; the next
    /// pin is not consulted here.
    /// </summary>
    public static bool HasConfiguredPin(Assembly? pinSource) =>
        pinSource is not null &&
        SigningCertificatePinPolicy.TryNormalize(GetAssemblyMetadata(pinSource, CurrentPinMetadataKey), out _);

    public static bool IsTrustedAndPinned(string installerPath, Assembly? pinSource)
    {
        // A non-Windows platform, a blank or missing path, or no pin source returns false before
        // any native call is made.
        if (!OperatingSystem.IsWindows() ||
            string.IsNullOrWhiteSpace(installerPath) ||
            !File.Exists(installerPath) ||
            pinSource is null)
        {
            return false;
        }

        try
        {
            // The Windows chain check runs first, so an unsigned or untrusted file never reaches
            // certificate extraction or pin comparison.
            if (!VerifyWindowsTrust(installerPath))
            {
                return false;
            }

            using var signingCertificate = X509Certificate.CreateFromSignedFile(installerPath);
            // Convert.ToHexString yields uppercase hex without separators, which TryNormalize
            // accepts as is.
            var signerSha256 = Convert.ToHexString(signingCertificate.GetCertHash(HashAlgorithmName.SHA256));
            var pin = GetAssemblyMetadata(pinSource, CurrentPinMetadataKey);
            var nextPin = GetAssemblyMetadata(pinSource, NextPinMetadataKey);
            return SigningCertificatePinPolicy.Matches(signerSha256, pin, nextPin);
        }
        catch
        {
            // Any exception is treated as untrusted rather than propagated; for example,
            // CreateFromSignedFile throwing on a file with no embedded signature.
            return false;
        }
    }

    /// <summary>
    /// Returns the value of the first AssemblyMetadataAttribute whose key matches exactly and
    /// case-sensitively, or null when none does.
    /// </summary>
    private static string? GetAssemblyMetadata(Assembly assembly, string key) =>
        assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
            .FirstOrDefault(attribute => string.Equals(attribute.Key, key, StringComparison.Ordinal))
            ?.Value;

    [DllImport("wintrust.dll", ExactSpelling = true, SetLastError = false, CharSet = CharSet.Unicode)]
    private static extern uint WinVerifyTrust(
        IntPtr hwnd,
        [MarshalAs(UnmanagedType.LPStruct)] Guid pgActionId,
        ref WinTrustData trustData);

    /// <summary>
    /// Returns true only when WinVerifyTrust reports zero; any nonzero status, including chain or
    /// revocation failures, counts as not trusted.
    /// </summary>
    private static bool VerifyWindowsTrust(string filePath)
    {
        var fileInfo = new WinTrustFileInfo
        {
            cbStruct = (uint)Marshal.SizeOf<WinTrustFileInfo>(),
            pcwszFilePath = filePath,
            hFile = IntPtr.Zero,
            pgKnownSubject = IntPtr.Zero,
        };
        // WINTRUST_DATA refers to the file info by pointer, so the struct is copied into unmanaged
        // memory that must stay alive for the whole WinVerifyTrust call.
        var fileInfoPtr = Marshal.AllocHGlobal(Marshal.SizeOf<WinTrustFileInfo>());
        try
        {
            Marshal.StructureToPtr(fileInfo, fileInfoPtr, false);
            var data = new WinTrustData
            {
                cbStruct = (uint)Marshal.SizeOf<WinTrustData>(),
                dwUIChoice = WtdUiNone,
                // Revocation is checked for the whole chain; WTD_REVOKE_NONE would skip it.
                fdwRevocationChecks = WtdRevokeWholeChain,
                dwUnionChoice = WtdChoiceFile,
                pFile = fileInfoPtr,
                dwStateAction = WtdStateActionIgnore,
                // WTD_REVOCATION_CHECK_CHAIN_EXCLUDE_ROOT (+ online default): a self-signed cert is
                // its own root, so including the root would always fail revocation checking.
                dwProvFlags = WtdRevocationCheckChainExcludeRoot,
                dwUIContext = 0,
            };
            // No window handle is passed and the UI choice is none, so verification never prompts
            // the user.
            return WinVerifyTrust(IntPtr.Zero, WinTrustActionGenericVerifyV2, ref data) == 0;
        }
        finally
        {
            // DestroyStructure releases the unmanaged path string that StructureToPtr allocated;
            // freeing only the block would leave that string allocated.
            Marshal.DestroyStructure<WinTrustFileInfo>(fileInfoPtr);
            Marshal.FreeHGlobal(fileInfoPtr);
        }
    }

    /// <summary>
    /// Field order and types follow the native WINTRUST_DATA layout under sequential marshaling,
    /// and cbStruct is filled from Marshal.SizeOf so the reported size matches what is marshaled.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct WinTrustData
    {
        public uint cbStruct;
        public IntPtr pPolicyCallbackData;
        public IntPtr pSIPClientData;
        public uint dwUIChoice;
        public uint fdwRevocationChecks;
        public uint dwUnionChoice;
        public IntPtr pFile;
        public uint dwStateAction;
        public IntPtr hWVTStateData;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string? pwszURLReference;
        public uint dwProvFlags;
        public uint dwUIContext;
    }

    /// <summary>
    /// Native WINTRUST_FILE_INFO; only the path is supplied, with no open file handle and no known
    /// subject.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct WinTrustFileInfo
    {
        public uint cbStruct;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string pcwszFilePath;
        public IntPtr hFile;
        public IntPtr pgKnownSubject;
    }
}
