/*
 * Decides whether an installer file passes Windows Authenticode verification and is signed by a
 * certificate whose SHA-256 hash matches a pin stored in assembly metadata. The Windows trust
 * check runs first, through WinVerifyTrust with revocation checking. Only after it succeeds is the
 * signer certificate read and its hash compared with the current and next pins by
 * SigningCertificatePinPolicy. Any failed precondition or thrown exception yields false.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace SelvoNor.CoreLogic;

public static class AuthenticodeVerifier
{
    /// <summary>
    /// These keys are looked up among the AssemblyMetadataAttribute entries of the pin source. The
    /// next pin lets a second certificate hash be accepted alongside the current one.
    /// </summary>
    public const string CurrentPinMetadataKey = "PririliaSigningCertSha256";
    public const string NextPinMetadataKey = "PririliaSigningCertSha256Next";
    private const uint WtdUiNone = 2;
    private const uint WtdRevokeWholeChain = 1;
    private const uint WtdChoiceFile = 1;
    private const uint WtdStateActionIgnore = 0;
    private const uint WtdRevocationCheckChainExcludeRoot = 0x00000080;
    private static readonly Guid WinTrustActionGenericVerifyV2 =
        new("00AAC56B-CD44-11D0-8CC2-00C04FC295EE");

    public static bool IsTrustedAndPinned(string installerPath, Assembly pinSource)
    {
        if (!OperatingSystem.IsWindows()
            || string.IsNullOrWhiteSpace(installerPath)
            || !File.Exists(installerPath)
            || pinSource is null)
        {
            return false;
        }

        try
        {
            if (!VerifyWindowsTrust(installerPath))
            {
                return false;
            }

            // The signer certificate hash is hex-encoded in uppercase without separators, and the
            // pin policy then normalizes it together with the pins.
            using var signer = X509Certificate.CreateFromSignedFile(installerPath);
            var signerHash = Convert.ToHexString(signer.GetCertHash(HashAlgorithmName.SHA256));
            var currentPin = GetAssemblyMetadata(pinSource, CurrentPinMetadataKey);
            var nextPin = GetAssemblyMetadata(pinSource, NextPinMetadataKey);
            return SigningCertificatePinPolicy.Matches(signerHash, currentPin, nextPin);
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Returns the value of the first attribute whose key matches exactly, or null when none does.
    /// A null current pin makes the pin match fail.
    /// </summary>
    private static string? GetAssemblyMetadata(Assembly assembly, string key)
    {
        return assembly
            .GetCustomAttributes<AssemblyMetadataAttribute>()
            .FirstOrDefault(attribute => string.Equals(attribute.Key, key, StringComparison.Ordinal))
            ?.Value;
    }

    private static bool VerifyWindowsTrust(string filePath)
    {
        var fileInfo = new WinTrustFileInfo
        {
            cbStruct = (uint)Marshal.SizeOf<WinTrustFileInfo>(),
            pcwszFilePath = filePath,
            hFile = IntPtr.Zero,
            pgKnownSubject = IntPtr.Zero
        };
        // The file info must sit in unmanaged memory because WinTrustData refers to it by pointer.
        var fileInfoPtr = Marshal.AllocHGlobal(Marshal.SizeOf<WinTrustFileInfo>());
        try
        {
            // StructureToPtr also allocates a native copy of the path string. fDeleteOld is false
            // because the block is freshly allocated and holds nothing to free.
            Marshal.StructureToPtr(fileInfo, fileInfoPtr, false);
            var trustData = new WinTrustData
            {
                cbStruct = (uint)Marshal.SizeOf<WinTrustData>(),
                dwUIChoice = WtdUiNone,
                fdwRevocationChecks = WtdRevokeWholeChain,
                dwUnionChoice = WtdChoiceFile,
                pFile = fileInfoPtr,
                dwStateAction = WtdStateActionIgnore,
                dwProvFlags = WtdRevocationCheckChainExcludeRoot,
                dwUIContext = 0
            };
            // A return of zero means the signature verified, and any other code is treated as a
            // failure. With the ignore state action no verification state handle is kept, so no
            // closing call follows.
            return WinVerifyTrust(IntPtr.Zero, WinTrustActionGenericVerifyV2, ref trustData) == 0;
        }
        finally
        {
            // DestroyStructure frees the native path string before the block itself is released.
            Marshal.DestroyStructure<WinTrustFileInfo>(fileInfoPtr);
            Marshal.FreeHGlobal(fileInfoPtr);
        }
    }

    [DllImport("wintrust.dll", ExactSpelling = true, CharSet = CharSet.Unicode)]
    private static extern uint WinVerifyTrust(
        IntPtr hwnd,
        [MarshalAs(UnmanagedType.LPStruct)] Guid pgActionId,
        ref WinTrustData trustData);

    /// <summary>
    /// Fields are laid out sequentially in native order, and cbStruct tells the API the size of the
    /// structure passed.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct WinTrustFileInfo
    {
        public uint cbStruct;
        [MarshalAs(UnmanagedType.LPWStr)] public string? pcwszFilePath;
        public IntPtr hFile;
        public IntPtr pgKnownSubject;
    }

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
        [MarshalAs(UnmanagedType.LPWStr)] public string? pwszURLReference;
        public uint dwProvFlags;
        public uint dwUIContext;
    }
}
