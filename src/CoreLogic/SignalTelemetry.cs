/*
 * Immutable snapshot of one video signal and the device state: frame size, transport and content
 * frame rates, HDR and MJPEG flags, thermal level, and GPU timing.
 */
namespace SelvoNor.CoreLogic
{
    public sealed record SignalTelemetry
    {
        public int Width { init; get; }
        public int Height { init; get; }
        public double TransportFps { init; get; } = 60.0;
        public double EffectiveContentFps { init; get; } = 60.0;
        public bool IsHdr { init; get; }
        public bool IsMjpeg { init; get; }
        public ThermalLevel Thermal { init; get; }
        public double GpuP95Ms { init; get; }
        /// <summary>
        /// Defaults to 8 ms, while GpuP95Ms defaults to 0.
        /// </summary>
        public double GpuBudgetMs { init; get; } = 8.0;
    }
}
