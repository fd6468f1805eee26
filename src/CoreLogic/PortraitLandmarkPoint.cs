/*
 * Immutable landmark point holding its kind, position and detection confidence.
 */
namespace SelvoNor.CoreLogic;

internal readonly record struct PortraitLandmarkPoint(PortraitLandmarkPointKind Kind, float X, float Y, float Confidence);
