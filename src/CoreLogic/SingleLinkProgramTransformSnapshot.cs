/*
 * Immutable value holding program and source sizes, one layer's rectangle, fill, stretch and
 * mirror flags, quarter-turn rotation, and a crop rectangle.
 */
namespace SelvoNor.CoreLogic;

internal readonly record struct SingleLinkProgramTransformSnapshot(
    double ProgramWidth,
    double ProgramHeight,
    double SourceWidth,
    double SourceHeight,
    double LayerX,
    double LayerY,
    double LayerWidth,
    double LayerHeight,
    bool Fill,
    bool Stretched,
    bool Mirrored,
    bool VerticallyMirrored,
    int QuarterTurns,
    double CropX,
    double CropY,
    double CropWidth,
    double CropHeight);
