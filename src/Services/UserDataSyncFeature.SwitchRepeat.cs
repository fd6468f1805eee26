/*
 * Switch for user data sync; it is never assigned, so it stays false.
 */
namespace SelvoNor.Services;

public static class UserDataSyncFeature
{
    public static readonly bool ProductionEnabled;
}
