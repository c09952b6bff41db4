using System;
using System.IO;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using Boomer;
using Xunit;
using static Native;

public unsafe class HandleTests
{
    [Fact]
    public void HandleSlotsHoldTargetsUntilFreed()
    {
        string strPath = Path.GetTempFileName();
        using (FileStream objFile = new FileStream(strPath, FileMode.Open))
        {
            jx* ptrSlot = New<jx>();
            *(int*)ptrSlot = Handle(null);
            Module1.AssignHandleTarget(ptrSlot, objFile);
            Assert.Same(objFile, Module1.GetFileStream(ptrSlot));
            Module1.FreeHandle(ptrSlot);
            Assert.Equal(0, *(int*)ptrSlot);
            Assert.Throws<InvalidOperationException>(() => Module1.GetFileStream(ptrSlot));
        }
        File.Delete(strPath);
    }
}
