/*
 * The primary picture the user chooses, and the native state, which can fall back to the original.
 */
namespace SelvoNor.CoreLogic;

public enum ProgramPrimaryPictureChoice
{
    Original,
    Enhanced
}

public enum ProgramPrimaryPictureNativeState
{
    Original,
    Enhanced,
    FellBackToOriginal
}
