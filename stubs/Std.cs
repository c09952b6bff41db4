// Stand-in for the C++ standard library that the plug-in was built with: narrow and wide strings,
// and vectors of strings and of variables, in their native layouts. Strings: +4 inline text or
// the address of a heap block, +20 length, +24 capacity. Vectors: +12 first, +16 last, +20 end of
// storage; a vector of variables keeps its count at +24.
using System;
using System.Runtime.InteropServices;
using Boomer;

namespace std
{
    [StructLayout(LayoutKind.Sequential, Size = 28)] internal struct @string { }
    [StructLayout(LayoutKind.Sequential, Size = 28)] internal struct wstring { }
    [StructLayout(LayoutKind.Sequential, Size = 24)] internal struct vector_string { }
    [StructLayout(LayoutKind.Sequential, Size = 24)] internal struct vector_clsFMPScriptItem { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct auto_ptr { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct auto_ptr_RowVect { }
    internal struct allocator_clsSingleVar { }
    internal struct forward_iterator_tag { }

    [StructLayout(LayoutKind.Sequential, Size = 24)]
    internal struct vector_wstring
    {
        [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct const_iterator { }
        [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct iterator { }
    }

    [StructLayout(LayoutKind.Sequential, Size = 28)]
    internal struct vector_clsSingleVar
    {
        [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct const_iterator { }

        [StructLayout(LayoutKind.Sequential, Size = 8)]
        internal struct iterator
        {
            public static unsafe implicit operator const_iterator(iterator i_iterThat)
            {
                return *(const_iterator*)&i_iterThat;
            }
        }
    }
}

internal partial class Module1
{
    private unsafe delegate void ElementCopier(byte* i_ptrDest, byte* i_ptrSource);

    private const uint STRING_SIZE = 28;
    private const uint VARIABLE_SIZE = 160;

    private static unsafe void ZeroBytes(byte* i_ptrStart, uint i_lngCount)
    {
        for (uint i = 0; i < i_lngCount; i++)
        {
            i_ptrStart[i] = 0;
        }
    }

    private static unsafe void MoveBytes(byte* i_ptrSource, byte* i_ptrDest, uint i_lngCount)
    {
        byte[] arrBytes = new byte[i_lngCount];
        Marshal.Copy((IntPtr)i_ptrSource, arrBytes, 0, (int)i_lngCount);
        Marshal.Copy(arrBytes, 0, (IntPtr)i_ptrDest, (int)i_lngCount);
    }

    // Strings of i_intWidth-byte chars: 16 inline bytes hold 16 / i_intWidth - 1 chars and a NUL.
    private static unsafe byte* StrText(byte* i_ptrStr, int i_intWidth)
    {
        return *(uint*)(i_ptrStr + 24) > 16 / i_intWidth - 1 ? (byte*)*(int*)(i_ptrStr + 4) : i_ptrStr + 4;
    }

    /// <summary>
    /// The text becomes its first i_lngAt chars followed by i_lngCount chars from i_ptrSource.
    /// </summary>
    private static unsafe void StrPut(byte* i_ptrStr, int i_intWidth, uint i_lngAt, byte* i_ptrSource, uint i_lngCount)
    {
        uint lngLength = i_lngAt + i_lngCount;
        uint lngCapacity = *(uint*)(i_ptrStr + 24);
        uint lngWidth = (uint)i_intWidth;
        byte* ptrText = StrText(i_ptrStr, i_intWidth);
        // The library's string throws length_error when the new length passes max_size. This stub
        // has no such check and simply grows to the larger of the new length and twice the old
        // capacity.
        if (lngLength > Math.Max(lngCapacity, 16 / lngWidth - 1))
        {
            uint lngNewCapacity = Math.Max(lngLength, lngCapacity * 2);
            byte* ptrBlock = (byte*)@new((lngNewCapacity + 1) * lngWidth);
            Buffer.MemoryCopy(ptrText, ptrBlock, i_lngAt * lngWidth, i_lngAt * lngWidth);
            Buffer.MemoryCopy(i_ptrSource, ptrBlock + i_lngAt * lngWidth, i_lngCount * lngWidth, i_lngCount * lngWidth);
            if (ptrText != i_ptrStr + 4)
            {
                delete(ptrText);
            }
            *(int*)(i_ptrStr + 4) = (int)ptrBlock;
            *(uint*)(i_ptrStr + 24) = lngNewCapacity;
            ptrText = ptrBlock;
        }
        else
        {
            MoveBytes(i_ptrSource, ptrText + i_lngAt * lngWidth, i_lngCount * lngWidth);
        }
        *(uint*)(i_ptrStr + 20) = lngLength;
        ZeroBytes(ptrText + lngLength * lngWidth, lngWidth);
    }

    private static unsafe void StrFree(byte* i_ptrStr, int i_intWidth)
    {
        byte* ptrText = StrText(i_ptrStr, i_intWidth);
        if (ptrText != i_ptrStr + 4)
        {
            delete(ptrText);
        }
        ZeroBytes(i_ptrStr, STRING_SIZE);
    }

    private static unsafe void StrConstruct(byte* i_ptrDest, byte* i_ptrSource, int i_intWidth)
    {
        ZeroBytes(i_ptrDest, STRING_SIZE);
        StrPut(i_ptrDest, i_intWidth, 0, StrText(i_ptrSource, i_intWidth), *(uint*)(i_ptrSource + 20));
    }

    internal static unsafe void ReleaseWString(std.wstring* i_ptrThis)
    {
        StrFree((byte*)i_ptrThis, 2);
    }

    internal static unsafe void AssignWString(std.wstring* i_ptrThis, std.wstring* i_ustrRight)
    {
        if (i_ptrThis != i_ustrRight)
        {
            StrPut((byte*)i_ptrThis, 2, 0, StrText((byte*)i_ustrRight, 2), GetWStringLength(i_ustrRight));
        }
    }

    internal static unsafe char* GetWStringText(std.wstring* i_ptrThis)
    {
        return (char*)StrText((byte*)i_ptrThis, 2);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsWStringEmpty(std.wstring* i_ptrThis)
    {
        return GetWStringLength(i_ptrThis) == 0u;
    }

    internal static unsafe uint GetWStringLength(std.wstring* i_ptrThis)
    {
        return *(uint*)((byte*)i_ptrThis + 20);
    }

    internal static unsafe char* GetWStringCharAt(std.wstring* i_ptrThis, uint _Off)
    {
        return GetWStringText(i_ptrThis) + _Off;
    }

    internal static unsafe void AppendWStringChar(std.wstring* i_ptrThis, char _Ch)
    {
        StrPut((byte*)i_ptrThis, 2, GetWStringLength(i_ptrThis), (byte*)&_Ch, 1);
    }

    internal static unsafe uint GetStringLength(std.@string* i_ptrThis)
    {
        return *(uint*)((byte*)i_ptrThis + 20);
    }

    internal static unsafe sbyte* GetStringText(std.@string* i_ptrThis)
    {
        return (sbyte*)StrText((byte*)i_ptrThis, 1);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsStringEmpty(std.@string* i_ptrThis)
    {
        return GetStringLength(i_ptrThis) == 0u;
    }

    internal static unsafe void AppendString(std.@string* i_ptrThis, std.@string* i_strRight)
    {
        StrPut((byte*)i_ptrThis, 1, GetStringLength(i_ptrThis), (byte*)GetStringText(i_strRight), GetStringLength(i_strRight));
    }

    internal static unsafe void ReleaseString(std.@string* i_ptrThis)
    {
        StrFree((byte*)i_ptrThis, 1);
    }

    /// <summary>
    /// Inserts copies of [i_ptrFirst, i_ptrLast) before i_ptrWhere and returns how many. The copies
    /// are made before the vector moves, so the source may lie in the same vector.
    /// </summary>
    private static unsafe uint VecInsert(byte* i_ptrVect, int i_ptrWhere, int i_ptrFirst, int i_ptrLast, uint i_lngElemSize, ElementCopier i_fnCopy)
    {
        uint lngCount = (uint)(i_ptrLast - i_ptrFirst) / i_lngElemSize;
        if (lngCount == 0)
        {
            return 0;
        }
        uint lngBytes = lngCount * i_lngElemSize;
        byte* ptrCopies = (byte*)@new(lngBytes);
        for (uint i = 0; i < lngBytes; i += i_lngElemSize)
        {
            i_fnCopy(ptrCopies + i, (byte*)i_ptrFirst + i);
        }
        byte* ptrFirst = (byte*)*(int*)(i_ptrVect + 12);
        byte* ptrLast = (byte*)*(int*)(i_ptrVect + 16);
        byte* ptrEnd = (byte*)*(int*)(i_ptrVect + 20);
        uint lngBefore = ptrFirst == null ? 0 : (uint)((byte*)i_ptrWhere - ptrFirst);
        uint lngAfter = (uint)(ptrLast - ptrFirst) - lngBefore;
        if ((uint)(ptrEnd - ptrLast) < lngBytes)
        {
            uint lngCapacity = Math.Max((uint)(ptrLast - ptrFirst) + lngBytes, (uint)(ptrEnd - ptrFirst) * 2);
            byte* ptrBlock = (byte*)@new(lngCapacity);
            if (ptrFirst != null)
            {
                MoveBytes(ptrFirst, ptrBlock, lngBefore);
                MoveBytes(ptrFirst + lngBefore, ptrBlock + lngBefore + lngBytes, lngAfter);
                delete(ptrFirst);
            }
            ptrFirst = ptrBlock;
            *(int*)(i_ptrVect + 12) = (int)ptrBlock;
            *(int*)(i_ptrVect + 20) = (int)(ptrBlock + lngCapacity);
        }
        else
        {
            MoveBytes(ptrFirst + lngBefore, ptrFirst + lngBefore + lngBytes, lngAfter);
        }
        MoveBytes(ptrCopies, ptrFirst + lngBefore, lngBytes);
        delete(ptrCopies);
        *(int*)(i_ptrVect + 16) = (int)(ptrFirst + lngBefore + lngBytes + lngAfter);
        return lngCount;
    }

    private static unsafe void CopyWideString(byte* i_ptrDest, byte* i_ptrSource)
    {
        StrConstruct(i_ptrDest, i_ptrSource, 2);
    }

    private static unsafe void CopyVariable(byte* i_ptrDest, byte* i_ptrSource)
    {
        CopyConstructSingleVar((clsSingleVar*)i_ptrDest, (clsSingleVar*)i_ptrSource);
    }

    private static unsafe int IteratorElement(void* i_ptrIter)
    {
        return *(int*)((byte*)i_ptrIter + 4);
    }

    internal static unsafe void ReleaseWStringVector(std.vector_wstring* i_ptrThis)
    {
        byte* ptrVect = (byte*)i_ptrThis;
        for (int ptrItem = *(int*)(ptrVect + 12); ptrItem != *(int*)(ptrVect + 16); ptrItem += (int)STRING_SIZE)
        {
            ReleaseWString((std.wstring*)ptrItem);
        }
        delete((void*)*(int*)(ptrVect + 12));
        ZeroBytes(ptrVect + 12, 12);
    }

    internal static unsafe void PushBackWString(std.vector_wstring* i_ptrThis, std.wstring* _Val)
    {
        VecInsert((byte*)i_ptrThis, *(int*)((byte*)i_ptrThis + 16), (int)_Val, (int)_Val + (int)STRING_SIZE, STRING_SIZE, CopyWideString);
    }

    internal static unsafe void InsertForwardRange(std.vector_wstring* i_ptrThis, std.vector_wstring.const_iterator _Where, std.vector_wstring.iterator _First, std.vector_wstring.iterator _Last, std.forward_iterator_tag _Tag)
    {
        VecInsert((byte*)i_ptrThis, IteratorElement(&_Where), IteratorElement(&_First), IteratorElement(&_Last), STRING_SIZE, CopyWideString);
    }

    internal static unsafe void ClearStringVector(std.vector_string* i_ptrThis)
    {
        byte* ptrVect = (byte*)i_ptrThis;
        for (int ptrItem = *(int*)(ptrVect + 12); ptrItem != *(int*)(ptrVect + 16); ptrItem += (int)STRING_SIZE)
        {
            ReleaseString((std.@string*)ptrItem);
        }
        *(int*)(ptrVect + 16) = *(int*)(ptrVect + 12);
    }

    /// <summary>
    /// The library's allocation also throws length_error when _Count exceeds max_size. This stub
    /// checks only for zero.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool AllocateStringVector(std.vector_string* i_ptrThis, uint _Count)
    {
        if (_Count == 0u)
        {
            return false;
        }
        int ptrBlock = (int)@new(_Count * STRING_SIZE);
        *(int*)((byte*)i_ptrThis + 12) = ptrBlock;
        *(int*)((byte*)i_ptrThis + 16) = ptrBlock;
        *(int*)((byte*)i_ptrThis + 20) = ptrBlock + (int)(_Count * STRING_SIZE);
        return true;
    }

    internal static unsafe int UninitializedCopyStrings(std.vector_string* i_ptrThis, int _First, int _Last, int _Dest)
    {
        for (; _First != _Last; _First += (int)STRING_SIZE, _Dest += (int)STRING_SIZE)
        {
            StrConstruct((byte*)_Dest, (byte*)_First, 1);
        }
        return _Dest;
    }

    internal static unsafe int CopyStrings(int _First, int _Last, int _Dest)
    {
        for (; _First != _Last; _First += (int)STRING_SIZE, _Dest += (int)STRING_SIZE)
        {
            if (_First != _Dest)
            {
                StrPut((byte*)_Dest, 1, 0, (byte*)GetStringText((std.@string*)_First), GetStringLength((std.@string*)_First));
            }
        }
        return _Dest;
    }

    internal static unsafe void ReleaseSingleVarVector(std.vector_clsSingleVar* i_ptrThis)
    {
        byte* ptrVect = (byte*)i_ptrThis;
        for (int ptrItem = *(int*)(ptrVect + 12); ptrItem != *(int*)(ptrVect + 16); ptrItem += (int)VARIABLE_SIZE)
        {
            InitializeSingleVar((clsSingleVar*)ptrItem, true);
        }
        delete((void*)*(int*)(ptrVect + 12));
        ZeroBytes(ptrVect, 28);
    }

    internal static unsafe void InsertForwardRange(std.vector_clsSingleVar* i_ptrThis, std.vector_clsSingleVar.const_iterator _Where, std.vector_clsSingleVar.const_iterator _First, std.vector_clsSingleVar.const_iterator _Last, std.forward_iterator_tag _Tag)
    {
        uint lngCount = VecInsert((byte*)i_ptrThis, IteratorElement(&_Where), IteratorElement(&_First), IteratorElement(&_Last), VARIABLE_SIZE, CopyVariable);
        *(int*)((byte*)i_ptrThis + 24) += (int)lngCount;
    }

    /// <summary>
    /// The library's erase assigns each later element down one place and destroys only the last.
    /// This stub releases the erased variable first, then shifts the later ones down as raw bytes
    /// and zeroes the freed last slot.
    /// </summary>
    internal static unsafe void EraseSingleVar(std.vector_clsSingleVar* i_ptrThis, std.vector_clsSingleVar.iterator* __result, std.vector_clsSingleVar.const_iterator _Where)
    {
        byte* ptrVect = (byte*)i_ptrThis;
        byte* ptrItem = (byte*)IteratorElement(&_Where);
        byte* ptrLast = (byte*)*(int*)(ptrVect + 16) - VARIABLE_SIZE;
        InitializeSingleVar((clsSingleVar*)ptrItem, true);
        MoveBytes(ptrItem + VARIABLE_SIZE, ptrItem, (uint)(ptrLast - ptrItem));
        ZeroBytes(ptrLast, VARIABLE_SIZE);
        *(int*)(ptrVect + 16) = (int)ptrLast;
        *(int*)(ptrVect + 24) -= 1;
        *(int*)__result = (int)i_ptrThis;
        *((int*)__result + 1) = (int)ptrItem;
    }
}
