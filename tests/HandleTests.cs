using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Boomer;
using Xunit;
using static Native;

public unsafe class HandleTests
{
    [Fact]
    public void HandleSlotsHoldTargetsUntilFreed()
    {
        // The temporary file only supplies a real FileStream to put in the slot, and it is deleted
        // after the using block has closed the stream.
        string strPath = Path.GetTempFileName();
        using (FileStream objFile = new FileStream(strPath, FileMode.Open))
        {
            // The slot is seeded with the handle that Handle gives for null before
            // AssignHandleTarget stores objFile in it.
            gcroot_FileStream* ptrSlot = New<gcroot_FileStream>();
            *(int*)ptrSlot = Handle(null);
            Module1.AssignHandleTarget(ptrSlot, objFile);
            Assert.Same(objFile, Module1.GetFileStream(ptrSlot));
            // FreeHandle must zero the slot word, and a read of the zeroed slot is expected to
            // throw InvalidOperationException instead of giving back the old stream.
            Module1.FreeHandle(ptrSlot);
            Assert.Equal(0, *(int*)ptrSlot);
            Assert.Throws<InvalidOperationException>(() => Module1.GetFileStream(ptrSlot));
        }
        File.Delete(strPath);
    }

    [Fact]
    public void OtherSlotsKeepTheirTypesAndRejectOthers()
    {
        TcpClient objClient = new TcpClient();
        gcroot_TcpClient* ptrClientSlot = New<gcroot_TcpClient>();
        *(int*)ptrClientSlot = Handle(null);
        Assert.Same(objClient, Module1.GetTcpClient(Module1.AssignHandleTarget(ptrClientSlot, objClient)));
        // Reading the TcpClient slot as a FileStream slot must throw InvalidCastException, so the
        // getter checks the target's type and not only that the handle is live.
        Assert.Throws<InvalidCastException>(() => Module1.GetFileStream((gcroot_FileStream*)ptrClientSlot));

        // Slots also hold boxed values and arrays, and the checks read the GCHandle straight from
        // each slot's first word to see the boxed 42 and the very same array.
        gcroot_ValueType* ptrValueSlot = New<gcroot_ValueType>();
        *(int*)ptrValueSlot = Handle(null);
        Module1.AssignHandleTarget(ptrValueSlot, 42);
        gcroot_FileSystemInfoArray* ptrInfoSlot = New<gcroot_FileSystemInfoArray>();
        *(int*)ptrInfoSlot = Handle(null);
        FileSystemInfo[] arrInfos = { new DirectoryInfo(".") };
        Module1.AssignHandleTarget(ptrInfoSlot, arrInfos);
        Assert.Equal(42, System.Runtime.InteropServices.GCHandle.FromIntPtr((IntPtr)(*(int*)ptrValueSlot)).Target);
        Assert.Same(arrInfos, System.Runtime.InteropServices.GCHandle.FromIntPtr((IntPtr)(*(int*)ptrInfoSlot)).Target);

        // The same TcpClient handle is copied into offsets 336 and 340 of the protocol block, so
        // the TCP getter returns the client, the UDP getter fails its type check, and the SSL
        // getter is expected to throw InvalidOperationException.
        clsGenericProtocol* ptrProtocol = New<clsGenericProtocol>();
        *(int*)((byte*)ptrProtocol + 336) = *(int*)ptrClientSlot;
        *(int*)((byte*)ptrProtocol + 340) = *(int*)ptrClientSlot;
        Assert.Same(objClient, Module1.GetProtocolTcpClient(ptrProtocol));
        Assert.Throws<InvalidCastException>(() => Module1.GetProtocolUdpClient(ptrProtocol));
        Assert.Throws<InvalidOperationException>(() => Module1.GetProtocolSslStream(ptrProtocol));
        Module1.FreeHandle(ptrClientSlot);
        Assert.Equal(0, *(int*)ptrClientSlot);
    }

    [Fact]
    public void TurnOffDebugClosesTheLockOnce()
    {
        // TurnOffDebug must drop the level to 0, dispose the mutex behind m_udtDebugLock and zero
        // that field, after which WaitOne on the mutex throws.
        Mutex objLock = new Mutex();
        Module1.g_intDebugLevel = 3;
        Module1.m_udtDebugLock = Handle(objLock);
        Module1.TurnOffDebug();
        Assert.Equal(0, Module1.g_intDebugLevel);
        Assert.Equal(0, (int)Module1.m_udtDebugLock);
        Assert.Throws<ObjectDisposedException>(() => objLock.WaitOne(0));
        // A second call, with the field already 0, must leave it at 0 without throwing.
        Module1.TurnOffDebug();
        Assert.Equal(0, (int)Module1.m_udtDebugLock);
    }

    [Fact]
    public void DemolishXTimerStopsARunningTimer()
    {
        int intFired = 0;
        // A plain Timer firing every 10 ms goes into an XTimer block as its first word, with the
        // byte at offset 12 set to 1, which DemolishXTimer is expected to clear.
        Timer objTimer = new Timer(_ => Interlocked.Increment(ref intFired), null, 0, 10);
        SpinWait.SpinUntil(() => Volatile.Read(ref intFired) > 0, 5000);
        XTimer* ptrTimer = New<XTimer>();
        *(int*)ptrTimer = Handle(objTimer);
        *((byte*)ptrTimer + 12) = 1;
        Module1.DemolishXTimer(ptrTimer, 0);
        Assert.Equal(0, *((byte*)ptrTimer + 12));
        // After a 50 ms pause for any callback already queued, the count must not change for
        // another 100 ms, so the timer really stopped.
        Thread.Sleep(50);
        int intFiredAtStop = Volatile.Read(ref intFired);
        Thread.Sleep(100);
        Assert.True(intFiredAtStop > 0);
        Assert.Equal(intFiredAtStop, Volatile.Read(ref intFired));
        // Demolishing a fresh XTimer block with argument 1 must not throw.
        Module1.DemolishXTimer(New<XTimer>(), 1);
        int intCallbackState = 0;
        // This one-shot timer's callback sleeps 200 ms, and once the callback has begun,
        // DemolishXTimer with argument 1 is expected to wait for it, so the state already reads 2
        // when the call returns.
        Module1.CreateTimerQueueTimer(out nint hSlowTimer, 0, _ => { intCallbackState = 1; Thread.Sleep(200); intCallbackState = 2; }, null, 0, 0);
        SpinWait.SpinUntil(() => Volatile.Read(ref intCallbackState) > 0, 5000);
        ptrTimer = New<XTimer>();
        *(int*)ptrTimer = (int)hSlowTimer;
        Module1.DemolishXTimer(ptrTimer, 1);
        Assert.Equal(2, Volatile.Read(ref intCallbackState));
    }
}
