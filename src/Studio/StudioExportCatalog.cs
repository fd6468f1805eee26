/*
 * Declares a disposable mux contract that takes encoded chunks with kind, 100ns timing and
 * keyframe flag, then finalizes the file.
 */
using System.Runtime.Versioning;
using SelvoNor.CoreLogic;
using SelvoNor.Interop;

namespace SelvoNor.Studio;

internal interface IStudioRecordMux : IDisposable
{
    void Write(byte[] bytes, int kind, long time100ns, long duration100ns, bool keyframe);
    void FinalizeFile();
}
