/*
 * Three ways a phone source stop resolves: stale owner, retire the owner only, or stop the
 * published source.
 */
namespace SelvoNor.CoreLogic;

public enum PhoneSourceStopDisposition
{
    StaleOwner,
    RetireOwnerOnly,
    StopPublishedPhoneSource
}
