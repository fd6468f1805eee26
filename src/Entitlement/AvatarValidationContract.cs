/*
 * Checks uploaded avatar bytes before use: it rejects null, empty or oversized input, then accepts
 * only data whose leading bytes match JPEG, PNG or WebP. Each failure throws an exception carrying
 * a localized message.
 */
using System;
using System.Linq;
using SelvoNor.Helpers;

namespace SelvoNor.Entitlement;

/// <summary>
/// Derives from ArgumentException, so a handler for ArgumentException also catches these failures.
/// </summary>
public sealed class AvatarValidationException : ArgumentException
{
    public AvatarValidationException(string message) : base(message)
    {
    }
}

public static class AvatarImageContract
{
    /// <summary>
    /// 2,097,152 bytes is 2 MiB, and a file of exactly that size passes.
    /// </summary>
    private const int AvatarMaximumBytes = 2_097_152;

    private static readonly byte[] Png = [137, 80, 78, 71, 13, 10, 26, 10];

    public static void Validate(byte[] imageBytes)
    {
        // A null array throws ArgumentNullException, not AvatarValidationException.
        ArgumentNullException.ThrowIfNull(imageBytes);
        
        if (imageBytes.Length == 0)
        {
            throw new AvatarValidationException(L10n.L("windows/account/avatar_empty"));
        }
        
        if (imageBytes.Length > AvatarMaximumBytes)
        {
            throw new AvatarValidationException(L10n.L("windows/account/avatar_too_large"));
        }

        // Only the header bytes are checked, so the content after them is never parsed.
        if (!IsJpeg(imageBytes) && !IsPng(imageBytes) && !IsWebP(imageBytes))
        {
            throw new AvatarValidationException(L10n.L("windows/account/avatar_format"));
        }
    }

    private static bool IsJpeg(byte[] bytes)
    {
        return bytes.Length >= 3 && bytes[0] == 0xFF && bytes[1] == 0xD8 && bytes[2] == 0xFF;
    }

    private static bool IsPng(byte[] bytes)
    {
        // The first eight bytes must equal the Png array exactly.
        return bytes.Length >= 8 && bytes.AsSpan(0, 8).SequenceEqual(Png);
    }

    private static bool IsWebP(byte[] bytes)
    {
        // Bytes 4 to 7, between the two tags, are not checked.
        return bytes.Length >= 12 && bytes.AsSpan(0, 4).SequenceEqual("RIFF"u8) && bytes.AsSpan(8, 4).SequenceEqual("WEBP"u8);
    }
}
