/*
 * Five latency buckets in milliseconds, in ascending order starting at Lt1000.
 */
namespace SelvoNor.CoreLogic;

public enum HighlightLatencyMsBucket
{
    Lt1000,
    Ms1000To5000,
    Ms5000To15000,
    Ms15000To60000,
    Gt60000
}
