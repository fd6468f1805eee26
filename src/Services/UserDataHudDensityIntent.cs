/*
 * A requested HUD density change, either kept on the device or tied to an account replica context.
 */
namespace SelvoNor.Services;

public abstract record UserDataHudDensityIntent
{
    public sealed record Device(string Value) : UserDataHudDensityIntent;
    public sealed record Account(UserDataReplicaContext Context, string Value)
        : UserDataHudDensityIntent;
}
