/*
 * Resource pressure stages from normal to critical, and the resource that caused them, with None
 * as zero.
 */
namespace SelvoNor.CoreLogic;

internal enum ResourcePressureStage
{
    Normal,
    Constrained,
    Critical
}

internal enum ResourcePressureReason
{
    None,
    Cpu,
    SystemMemory,
    ProcessPrivateMemory,
    ProcessHandles,
    Gen2Collections,
    FinalizerBacklog,
    GpuBudget
}
