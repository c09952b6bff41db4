// Stand-in for the Win32 calls that the plug-in makes. Handles are GCHandle values, as in the
// plug-in's own handle slots.
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;

internal partial class Module1
{
    // For each timer made by CreateTimerQueueTimer: locked while its callback runs, true once deleted.
    private static readonly ConditionalWeakTable<Timer, StrongBox<bool>> s_timerGates = new ConditionalWeakTable<Timer, StrongBox<bool>>();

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
    /// of 0 means no waiting for a callback that is running; -1 waits for it to finish, and no
    /// callback of a timer made by CreateTimerQueueTimer starts afterwards.
    /// </summary>
    internal static bool DeleteTimerQueueTimer(nint i_hTimerQueue, nint i_hTimer, nint i_hCompletionEvent)
    {
        if (i_hTimer == 0)
        {
            return false;
        }
        GCHandle handle = GCHandle.FromIntPtr(i_hTimer);
        Timer objTimer = (Timer)handle.Target;
        objTimer.Dispose();
        if (i_hCompletionEvent == -1 && s_timerGates.TryGetValue(objTimer, out StrongBox<bool> objGate))
        {
            lock (objGate)
            {
                objGate.Value = true;
            }
        }
        handle.Free();
        return true;
    }

    /// <summary>
    /// Starts a System.Threading.Timer that calls i_fnCallback with i_objParameter after
    /// i_dwDueTime ms, then every i_dwPeriod ms (0: once), and gives its handle.
    /// </summary>
    internal static bool CreateTimerQueueTimer(out nint o_hNewTimer, nint i_hTimerQueue, TimerCallback i_fnCallback, object i_objParameter, uint i_dwDueTime, uint i_dwPeriod)
    {
        StrongBox<bool> objGate = new StrongBox<bool>();
        Timer objTimer = new Timer(objState =>
        {
            lock (objGate)
            {
                if (!objGate.Value)
                {
                    i_fnCallback(objState);
                }
            }
        }, i_objParameter, i_dwDueTime, i_dwPeriod == 0 ? Timeout.Infinite : i_dwPeriod);
        s_timerGates.Add(objTimer, objGate);
        o_hNewTimer = GCHandle.ToIntPtr(GCHandle.Alloc(objTimer));
        return true;
    }
}
