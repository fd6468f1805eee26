/*
 * Decides which picture the director-mode program output uses as its primary, and which notice
 * goes with that choice. Callers turn an optional director override into a requested choice with
 * ResolveRequested, then pass it with the enhancement flags and the native state to Decide. Decide
 * returns the effective choice, the 0/1 value to request natively, whether Enhanced is selectable,
 * and a notice with its string key. Enhanced is reported only when the native state is already
 * Enhanced; every other path reports Original.
 */
using SelvoNor.Models;

namespace SelvoNor.CoreLogic;

public readonly record struct ProgramEnhancementInput(
    bool DirectorMode,
    bool EnhancementActive,
    bool FrameGenOn,
    bool SuperResolutionOn,
    bool PrimaryInAppliedScene,
    ProgramPrimaryPictureChoice Requested,
    bool NativeEnhancedPrimarySupported,
    ProgramPrimaryPictureNativeState NativeState);

public readonly record struct ProgramEnhancementDecision(
    ProgramPrimaryPictureChoice Effective,
    int NativeRequest,
    bool EnhancedSelectable,
    ProgramEnhancementNotice Notice,
    bool NoticeIsWarning,
    string NoticeKey);

public static class DirectorEnhancementFusionPolicy
{
    public const string SettingKey = "studio.primary_picture.v1";
    public const string KeyOriginalWhileEnhancementOn = "windows/studio/program_picture_original_enh_on";
    public const string KeyEnhanced = "windows/studio/program_picture_enhanced";
    public const string KeyEnhancedPreviewOnly = "windows/studio/program_picture_enhanced_preview_only";
    public const string KeyFellBack = "windows/studio/program_picture_fell_back";
    public const string KeyNoPrimary = "windows/studio/program_picture_no_primary";

    public static ProgramPrimaryPictureChoice ResolveRequested(
        ProgramPrimaryPictureChoice? directorOverride,
        bool singleViewRecordsOriginal)
        => directorOverride ?? (singleViewRecordsOriginal
            ? ProgramPrimaryPictureChoice.Original
            : ProgramPrimaryPictureChoice.Enhanced);

    public static ProgramEnhancementDecision Decide(ProgramEnhancementInput input)
    {
        // Enhanced is selectable only with native support and active enhancement, and
        // nativeRequest is 1 only if Enhanced was also requested; for example, Requested Enhanced
        // with enhancement inactive gives 0.
        var selectable = input.NativeEnhancedPrimarySupported && input.EnhancementActive;
        var enhancedRequested = input.Requested == ProgramPrimaryPictureChoice.Enhanced && selectable;
        int nativeRequest = enhancedRequested ? 1 : 0;

        // Both local helpers capture nativeRequest and selectable, so a fallback to Original still
        // carries the native request computed above.
        ProgramEnhancementDecision Original(ProgramEnhancementNotice notice, bool warning, string key)
            => new(ProgramPrimaryPictureChoice.Original, nativeRequest, selectable, notice, warning, key);
        ProgramEnhancementDecision Silent()
            => Original(ProgramEnhancementNotice.None, false, string.Empty);

        // Outside director mode no notice is raised, although nativeRequest can still be 1.
        if (!input.DirectorMode)
            return Silent();

        if (!input.PrimaryInAppliedScene)
            return input.EnhancementActive
                ? Original(ProgramEnhancementNotice.NoPrimaryInProgram, false, KeyNoPrimary)
                : Silent();

        if (enhancedRequested)
        {
            // Any native state other than Enhanced makes the program show Original with a warning,
            // while the native request stays at 1.
            if (input.NativeState != ProgramPrimaryPictureNativeState.Enhanced)
                return Original(ProgramEnhancementNotice.FellBackToOriginal, true, KeyFellBack);
            // Frame generation or super resolution switches to a non-warning notice that marks
            // those modules as preview only.
            var previewOnly = input.FrameGenOn || input.SuperResolutionOn;
            return new ProgramEnhancementDecision(
                ProgramPrimaryPictureChoice.Enhanced,
                nativeRequest,
                selectable,
                previewOnly ? ProgramEnhancementNotice.EnhancedWithPreviewOnlyModules : ProgramEnhancementNotice.Enhanced,
                false,
                previewOnly ? KeyEnhancedPreviewOnly : KeyEnhanced);
        }

        // Reached when Original was requested or Enhanced is not selectable; a warning is shown
        // only while enhancement is active.
        return input.EnhancementActive
            ? Original(ProgramEnhancementNotice.OriginalWhileEnhancementOn, true, KeyOriginalWhileEnhancementOn)
            : Silent();
    }
}
