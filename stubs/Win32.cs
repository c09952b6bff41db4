// Stand-in for the Win32 calls that the plug-in makes. Handles are GCHandle values, as in the
// plug-in's own handle slots.
using System;
using System.Runtime.InteropServices;
using System.Threading;

internal partial class Module1
{
    /// <summary>
    /// Disposes what the handle holds and frees the handle. 0 gives false.
    /// </summary>
    internal static bool CloseHandle(nint i_hObject)
    {
        if (i_hObject == 0)
        {
            return false;
        }
        GCHandle handle = GCHandle.FromIntPtr(i_hObject);
        (handle.Target as IDisposable)?.Dispose();
        handle.Free();
        return true;
    }

    /// <summary>
    /// Disposes the System.Threading.Timer behind i_hTimer and frees the handle. A completion event
    /// of 0 means no waiting for a callback that is running.
    /// </summary>
    internal static bool DeleteTimerQueueTimer(nint i_hTimerQueue, nint i_hTimer, nint i_hCompletionEvent)
    {
        if (i_hTimer == 0)
        {
            return false;
        }
        GCHandle handle = GCHandle.FromIntPtr(i_hTimer);
        ((Timer)handle.Target).Dispose();
        handle.Free();
        return true;
    }
}
