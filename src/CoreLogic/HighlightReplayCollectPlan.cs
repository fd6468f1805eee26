using System;
using System.Globalization;
using System.IO;

namespace SelvoNor.CoreLogic
{
    /// <summary>
    /// Pure decisions behind collecting per-class replay sources and cutting a moment out of one.
    /// </summary>
    public static class HighlightReplayCollectPlan
    {
        /// <summary>How many seconds of the replay buffer a collect at <paramref name="at"/> should cover.</summary>
        public static double LastSeconds(HighlightReplayDump dump, double at, double bufferSec)
        {
            // With an unusable time or buffer length, the dump's own LastSec is used unchanged.
            if (!double.IsFinite(at) || !double.IsFinite(bufferSec) || bufferSec <= 0)
            {
                return dump.LastSec;
            }
            // Whole seconds since the bound source offset: offset 100 and at 130.2 give 31.
            double sinceOffset = Math.Ceiling(at - dump.Binding.OffsetSec);
            // At least the dump's LastSec, capped by the buffer and never under 1 second: buffer
            // 60, LastSec 20, 31 since the offset gives 31.
            return Math.Max(1, Math.Min(bufferSec, Math.Max(dump.LastSec, sinceOffset)));
        }

        /// <summary>Binds a moment to a collected source ending at <paramref name="at"/>.</summary>
        public static HighlightSourceBinding Binding(HighlightMoment moment, double at, double lastSec, double? probedSec)
        {
            // A valid probed length wins, but is capped at lastSec + 1 so probe overshoot cannot
            // stretch the window; otherwise lastSec is used.
            double length = probedSec is double probed && double.IsFinite(probed) && probed > 0
                ? Math.Min(probed, lastSec + 1)
                : lastSec;
            return new HighlightSourceBinding(
                HighlightMomentSegments.SegmentIndex(moment),
                HighlightSessionAnalyzer.Round6(Math.Max(0, at - length)),
                HighlightSessionAnalyzer.Round6(length));
        }

        /// <summary>A path in <paramref name="directory"/> that does not exist yet, suffixing "-2", "-3", … as needed.</summary>
        public static string UniquePath(string directory, string fileName, Func<string, bool> exists)
        {
            string path = Path.Combine(directory, fileName);
            string stem = Path.GetFileNameWithoutExtension(fileName);
            string extension = Path.GetExtension(fileName);
            // Gives up after "-999" and returns that path even if it exists.
            for (int suffix = 2; exists(path) && suffix < 1000; suffix++)
            {
                path = Path.Combine(directory, stem + "-" + suffix.ToString(CultureInfo.InvariantCulture) + extension);
            }
            return path;
        }
    }
}
