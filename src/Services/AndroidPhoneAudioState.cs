/*
 * Enumerates Android phone audio states, with Unknown as the default value.
 */
namespace SelvoNor.Services;

public enum AndroidPhoneAudioState
{
    Unknown, Waiting, Receiving, Unavailable
}
