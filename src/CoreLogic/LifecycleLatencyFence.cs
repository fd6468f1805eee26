/*
 * Pairs session and operation generation counters with an owner kind.
 */
namespace SelvoNor.CoreLogic;

public readonly record struct LifecycleLatencyFence(
    long SessionGeneration,
    long OperationGeneration,
    LifecycleLatencyOwnerKind OwnerKind);
