/*
 * Holds a flat block of integer and float settings laid out in declaration order, so its bytes
 * form a fixed run of 4-byte values with no padding. As a record struct it gets value equality
 * over every field, so two copies compare equal only when each setting matches.
 */
using System;
using System.Runtime.InteropServices;

namespace SelvoNor.CoreLogic
{
    /// <summary>
    /// Pro-mode UI tunables. Mirrors pririlia_engine_config_t in engine/pririlia_engine.h.
    /// Memory layout /if this struct changes, fix BOTH ends in the same commit./
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public record struct EnhancementEnginePro : IEquatable<EnhancementEnginePro>
    {
        /// <summary>
        /// Under sequential layout, field order is the memory order, so inserting, removing or
        /// reordering any field shifts the offset of every field after it.
        /// </summary>
        public int SrEngineMode;
        public int RtxVsrQuality;
        public int RtxTrueHdrEnabled;
        public int OutputResolutionOverride;
        public int DownscaleBackMode;
        public int FrameGenMultiplier;
        public int FrameGenAlgorithm;
        public int DuplicateFrameRemoval;
        public int OutputFpsCap;
        public int GpuPriorityLevel;
        public int DisplaySyncMode;
        public float HdrPeakNits;
        public float HdrExposure;
        public int ExtraExclusionCount;
        public int Zone0Shape;       // 0=rect, 1=circle, 2=soft-circle, 3=ellipse
        public float Zone0Feather;   // 0..50 px
        public int PauseFgDuringCompare;  // 0/1
        public int AiDetailLevel;         // 0..3 /none/subtle/standard/vivid/
        public int VendorFrameGen;       // 0/1
        /// <summary>
        /// Each extra zone is four consecutive floats in X, Y, W, H order, so zone 2's fields start
        /// 16 bytes after zone 1's.
        /// </summary>
        public float ExtraZone1X;
        public float ExtraZone1Y;
        public float ExtraZone1W;
        public float ExtraZone1H;
        public float ExtraZone2X;
        public float ExtraZone2Y;
        public float ExtraZone2W;
        public float ExtraZone2H;
        public float ExtraZone3X;
        public float ExtraZone3Y;
        public float ExtraZone3W;
        public float ExtraZone3H;
        /// <summary>
        /// Shapes, then feathers, are grouped by kind after all three rectangles rather than stored
        /// beside each zone.
        /// </summary>
        public int ExtraZone1Shape;
        public int ExtraZone2Shape;
        public int ExtraZone3Shape;
        public float ExtraZone1Feather;
        public float ExtraZone2Feather;
        public float ExtraZone3Feather;
    }
}
