/*
 * Which enhancement notice the program picture shows, with None as the zero default.
 */
using SelvoNor.Entitlement;
using Windows.Storage;

namespace SelvoNor.CoreLogic;
public enum ProgramEnhancementNotice
{
    None,
    OriginalWhileEnhancementOn,
    Enhanced,
    EnhancedWithPreviewOnlyModules,
    FellBackToOriginal,
    NoPrimaryInProgram
}
