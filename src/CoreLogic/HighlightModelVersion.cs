/*
 * Four model versions; None is zero and so the value when unset.
 */
namespace SelvoNor.CoreLogic;

public enum HighlightModelVersion
{
    None,
    AudioEventV1,
    VisualSemanticV1,
    TwoStageV1
}
