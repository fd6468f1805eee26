/*
 * A requested language change, either kept on the device or tied to an account replica context.
 */
namespace SelvoNor.Services;

public abstract record UserDataLanguageIntent
{
    public sealed record Device(string Value)
        : UserDataLanguageIntent;
    public sealed record Account(UserDataReplicaContext Context, string Value)
        : UserDataLanguageIntent;
}
