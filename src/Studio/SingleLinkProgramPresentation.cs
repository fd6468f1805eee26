/*
 * Immutable value holding a program's display name, phone source status, source and control
 * services, and transform snapshot.
 */
using SelvoNor.CoreLogic;
using SelvoNor.Services;

namespace SelvoNor.Studio;

internal readonly record struct SingleLinkProgramPresentation(
    string DisplayName,
    AndroidPhoneSourceStatus Status,
    AndroidPhoneSourceService PhoneSource,
    PhoneAIControlService PhoneControl,
    SingleLinkProgramTransformSnapshot Transform);
