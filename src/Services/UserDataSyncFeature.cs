/*
 * Switch for user data sync, set to false when the type initializes.
 */
namespace SelvoNor.Services;

public static class UserDataSyncFeature
{
    public static readonly bool ProductionEnabled = false;
}
