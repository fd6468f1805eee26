/*
 * Theme colors as uint constants, each role in a Light and a Dark variant; every value fits in the
 * low 24 bits, so the high byte is zero and any alpha must be added by the consumer.
 */
namespace SelvoNor.Helpers;

public static class JDThemePalette
{
    /// <summary>
    /// Example: 0xF5F6F7 has a zero top byte, so a consumer that wants a 32-bit ARGB value with
    /// full alpha would OR in 0xFF000000.
    /// </summary>
    public const uint SurfacePageLight = 0xF5F6F7u;
    public const uint SurfacePageDark = 0x151617u;
    public const uint SurfaceCardLight = 0xFFFFFFu;
    public const uint SurfaceCardDark = 0x202124u;
    public const uint SurfaceSubtleLight = 0xEDEFF1u;
    public const uint SurfaceSubtleDark = 0x2B2D30u;
    public const uint StrokeLight = 0xDADDE1u;
    public const uint StrokeDark = 0x3A3D42u;
    public const uint DividerLight = 0xE3E5E8u;
    public const uint DividerDark = 0x34373Cu;
    /// <summary>
    /// Text comes in primary, secondary and tertiary levels, each with a light and a dark value.
    /// </summary>
    public const uint TextPrimaryLight = 0x1A1C1Eu;
    public const uint TextPrimaryDark = 0xF2F4F7u;
    public const uint TextSecondaryLight = 0x52565Au;
    public const uint TextSecondaryDark = 0xC4C7CCu;
    public const uint TextTertiaryLight = 0x6B7075u;
    public const uint TextTertiaryDark = 0x9AA1ADu;
    public const uint AccentSubtleLight = 0xFFEEE2u;
    public const uint AccentSubtleDark = 0x3A2A20u;
    /// <summary>
    /// Danger, success, warning and info each have a base constant and a subtle constant for every
    /// theme.
    /// </summary>
    public const uint DangerLight = 0xB42318u;
    public const uint DangerDark = 0xFF8A80u;
    public const uint DangerSubtleLight = 0xFFE9E7u;
    public const uint DangerSubtleDark = 0x3D2424u;
    public const uint SuccessLight = 0x157A3Du;
    public const uint SuccessDark = 0x69D69Au;
    public const uint SuccessSubtleLight = 0xE7F5ECu;
    public const uint SuccessSubtleDark = 0x20372Bu;
    public const uint WarningLight = 0x9A4A00u;
    public const uint WarningDark = 0xFFBE73u;
    public const uint WarningSubtleLight = 0xFFF1DCu;
    public const uint WarningSubtleDark = 0x3D2E1Du;
    public const uint InfoLight = 0x005FB8u;
    public const uint InfoDark = 0x60CDFFu;
    public const uint InfoSubtleLight = 0xE5F1FBu;
    public const uint InfoSubtleDark = 0x1E2A36u;
}
