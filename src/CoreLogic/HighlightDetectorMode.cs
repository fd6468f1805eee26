/*
 * Four detector modes; HeuristicV2, not LegacyV1, is zero and the default.
 */
namespace SelvoNor.CoreLogic;

public enum HighlightDetectorMode
{
    HeuristicV2,
    AiStage1,
    AiStage1Stage2,
    LegacyV1
}
