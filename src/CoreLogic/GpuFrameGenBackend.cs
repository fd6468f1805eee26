/*
 * Three frame generation backends numbered from zero; Off is the default value.
 */
namespace SelvoNor.CoreLogic;

public enum GpuFrameGenBackend
{
    Off,
    SmoothBlend,
    OpticalFlowCompute
}
