/*
 * Holds a generation number as an immutable value-type record.
 */
namespace SelvoNor.CoreLogic;

internal readonly record struct RecoveryLease(int Generation);
