/*
 * Which picture a recording takes: original, styled, or one matching the preview.
 */
using Microsoft.Win32;

namespace SelvoNor.CoreLogic;

public enum RecordingSourceChoice
{
    Original,
    Styled,
    MatchPreview
}
