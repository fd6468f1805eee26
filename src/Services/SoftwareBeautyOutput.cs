/*
 * Carries a recipe together with float data and three counter values.
 */
using SelvoNor.CoreLogic;

namespace SelvoNor.Services;

/// <summary>
/// Record equality compares Rects by array reference, not element contents.
/// </summary>
internal sealed record SoftwareBeautyOutput(PortraitBeautyRecipeV2 Recipe, float[] Rects, ulong Time, ulong Session, long Generation);
