/*
 * Disposable muxer that takes encoded samples timed in 100 ns units, then finalizes the file.
 */
using System;

namespace SelvoNor.Studio;

internal interface IStudioRecordMux : IDisposable
{
    void Write(byte[] bytes, int kind, long time100ns, long duration100ns, bool keyframe);

    void FinalizeFile();
}
