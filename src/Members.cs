using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Boomer;

// The plug-in's own members that Module1 calls: variable copies, dates, script items, parameter
// blocks, timers, file streams and the protocol's sending.
internal partial class Module1
{
    /// <summary>
    /// Constructs at raw memory i_ptrThis a deep copy of every slot of i_varCopy.
    /// </summary>
    internal static unsafe void CopyConstructSingleVar(clsSingleVar* i_ptrThis, clsSingleVar* i_varCopy)
    {
        ZeroBytes((byte*)i_ptrThis, VARIABLE_SIZE);
        *(int*)i_ptrThis = *(int*)i_varCopy;
        AssignWString((std.wstring*)((byte*)i_ptrThis + 4), (std.wstring*)((byte*)i_varCopy + 4));
        AssignWString((std.wstring*)((byte*)i_ptrThis + 32), (std.wstring*)((byte*)i_varCopy + 32));
        AssignWString((std.wstring*)((byte*)i_ptrThis + 60), (std.wstring*)((byte*)i_varCopy + 60));
        *(int*)((byte*)i_ptrThis + 88) = *(int*)((byte*)i_varCopy + 88);
        *(double*)((byte*)i_ptrThis + 96) = *(double*)((byte*)i_varCopy + 96);
        AssignMultiVar((clsMultiVar*)((byte*)i_ptrThis + 104), (clsMultiVar*)((byte*)i_varCopy + 104));
        std.vector_wstring* ptrColl = (std.vector_wstring*)((byte*)i_ptrThis + 132);
        int ptrLast = *(int*)((byte*)i_varCopy + 132 + 16);
        for (int ptrItem = *(int*)((byte*)i_varCopy + 132 + 12); ptrItem != ptrLast; ptrItem += (int)STRING_SIZE)
        {
            PushBackWString(ptrColl, (std.wstring*)ptrItem);
        }
        AssignDateTime((clsDateTime*)((byte*)i_ptrThis + 156), (clsDateTime*)((byte*)i_varCopy + 156));
    }

    /// <summary>
    /// i_ptrThis becomes a deep copy of i_mvarCopy's values.
    /// </summary>
    internal static unsafe void AssignMultiVar(clsMultiVar* i_ptrThis, clsMultiVar* i_mvarCopy)
    {
        if (i_ptrThis != i_mvarCopy)
        {
            ReleaseSingleVarVector((std.vector_clsSingleVar*)i_ptrThis);
            std.vector_clsSingleVar.const_iterator iterWhere, iterFirst, iterLast;
            *(int*)&iterWhere = (int)i_ptrThis;
            *((int*)&iterWhere + 1) = 0;
            *(int*)&iterFirst = (int)i_mvarCopy;
            *((int*)&iterFirst + 1) = *(int*)((byte*)i_mvarCopy + 12);
            *(int*)&iterLast = (int)i_mvarCopy;
            *((int*)&iterLast + 1) = *(int*)((byte*)i_mvarCopy + 16);
            InsertForwardRange((std.vector_clsSingleVar*)i_ptrThis, iterWhere, iterFirst, iterLast, default(std.forward_iterator_tag));
        }
    }

    internal static unsafe double GetDateTimeSeconds(clsDateTime* i_ptrThis)
    {
        return *(int*)i_ptrThis;
    }

    internal static unsafe void AssignDateTime(clsDateTime* i_ptrThis, clsDateTime* i_dtCopy)
    {
        *(int*)i_ptrThis = *(int*)i_dtCopy;
    }

    internal static unsafe void DemolishScriptItem(clsFMPScriptItem* i_ptrThis)
    {
        ReleaseWString((std.wstring*)((byte*)i_ptrThis + 8));
        ReleaseWString((std.wstring*)((byte*)i_ptrThis + 36));
        ReleaseWString((std.wstring*)((byte*)i_ptrThis + 64));
        ReleaseWString((std.wstring*)((byte*)i_ptrThis + 92));
    }

    internal static unsafe void DeleteArray(uint i_ptrBuffer)
    {
        delete((void*)i_ptrBuffer);
    }

    /// <summary>
    /// The timer behind the handle at +0 never fires again.
    /// </summary>
    internal static unsafe void StopXTimer(XTimer* i_ptrThis)
    {
        int hTimer = *(int*)i_ptrThis;
        if (hTimer != 0)
        {
            ((Timer)GCHandle.FromIntPtr((IntPtr)hTimer).Target).Change(Timeout.Infinite, Timeout.Infinite);
        }
    }

    /// <summary>
    /// Writes i_intCount bytes of the buffer at +336 to the file behind i_hFile and flushes it.
    /// </summary>
    internal static unsafe void WriteFileStreamBuffer(XFileStream* i_ptrThis, uint i_hFile, int i_intCount)
    {
        byte[] arrBytes = new byte[i_intCount];
        Marshal.Copy((IntPtr)(*(int*)((byte*)i_ptrThis + 336)), arrBytes, 0, i_intCount);
        FileStream objFile = GetFileStream((gcroot_FileStream*)&i_hFile);
        objFile.Write(arrBytes, 0, i_intCount);
        objFile.Flush();
    }

    /// <summary>
    /// Sends the text's bytes on the open connection: the SSL stream at +344 if there is one, else
    /// the TCP client at +336, else the connected UDP client at +340. i_bolClearAfterSend empties
    /// the text once it is sent.
    /// </summary>
    internal static unsafe void SendProtocolData(clsGenericProtocol* i_ptrThis, std.@string* i_strData, bool i_bolOption1, bool i_bolClearAfterSend, bool i_bolOption3)
    {
        byte[] arrBytes = new byte[GetStringLength(i_strData)];
        Marshal.Copy((IntPtr)GetStringText(i_strData), arrBytes, 0, arrBytes.Length);
        if (*(int*)((byte*)i_ptrThis + 344) != 0)
        {
            GetProtocolSslStream(i_ptrThis).Write(arrBytes, 0, arrBytes.Length);
        }
        else if (*(int*)((byte*)i_ptrThis + 336) != 0)
        {
            GetProtocolTcpClient(i_ptrThis).GetStream().Write(arrBytes, 0, arrBytes.Length);
        }
        else if (*(int*)((byte*)i_ptrThis + 340) != 0)
        {
            GetProtocolUdpClient(i_ptrThis).Send(arrBytes, arrBytes.Length);
        }
        if (i_bolClearAfterSend)
        {
            ReleaseString(i_strData);
        }
    }
}
