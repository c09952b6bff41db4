/*
 * Helpers that work on native records through raw pointers and fixed byte offsets. They reset and
 * fill a tagged variant record (clsSingleVar) and read it back as int or double, build
 * string-concatenation nodes, copy and tear down vectors of 28-byte strings and 140-byte script
 * items, seek and flush stream records, and invalidate or refresh dialog items by number. Each
 * InitializeMV* method resets a variant in the same way: it zeroes the tag at offset 0, releases
 * the text, multi-var and collection members, clears the number slots, and only then writes the
 * new tag and value. MVToLng and MVToDbl read whichever slot that tag selects. The gcroot helpers
 * treat the first 32-bit word of a record as a GCHandle value, so retargeting or reading needs a
 * handle that is still allocated, and FreeHandle zeroes the word once the handle is freed.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Diagnostics;
using System.Windows.Forms;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using Boomer;

#pragma warning disable 1634, 1691

// This module implements C++ concepts and constructs in C#.

internal partial class Module1
{
    /// <summary>
    /// DebuggerStepThrough makes the debugger step over this method instead of into it; the
    /// overloads at other gcroot types carry the same attribute.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe gcroot_ValueType* AssignHandleTarget(gcroot_ValueType* i_ptrThis, ValueType i_objTarget)
    {
        // The first word of the gcroot record is the IntPtr form of a GCHandle; converting it back
        // gives the handle whose Target is replaced, and the record itself does not change.
        IntPtr handlePtr = new IntPtr(*(int*)i_ptrThis);
        GCHandle handle = (GCHandle)handlePtr;
        handle.Target = i_objTarget;
        return i_ptrThis;
    }

    internal static unsafe void TurnOffDebug()
    {
        // The level drops to 0 before the lock handle is closed, and the handle word is zeroed
        // after CloseHandle, so a second call skips the close.
        g_intDebugLevel = 0;
        if (m_udtDebugLock != 0)
        {
            CloseHandle(m_udtDebugLock);
            m_udtDebugLock = 0;
        }
    }

    /// <summary>
    /// InitializeXFileSpec releases every member whatever the flag holds. Bit 0 decides whether the
    /// memory is also freed, and the same pointer is returned either way.
    /// </summary>
    internal static unsafe void* DemolishXFileSpec(XFileSpec* i_ptrThis, UInt32 i_lngDeleteFlag)
    {
        InitializeXFileSpec(i_ptrThis);
        if ((i_lngDeleteFlag & 0x1) != 0u)
        {
            // With bit 0 clear, only the members are released and the caller still owns the
            // storage; with bit 0 set, the storage goes to delete and the returned pointer no
            // longer refers to live memory.
            delete(i_ptrThis);
        }
        return i_ptrThis;
    }

    /// <summary>
    /// Offset 0 holds 0 here, and 3 in the overloads that take a StrCatExpr left side and store it at
    /// +4. Offset 12 holds 1 when a single char sits at +16, and 2 when +16 and +20 hold the two values
    /// taken from the right-hand side.
    /// </summary>
    internal static unsafe StrCatExpr* CategorizedBinaryOp(StrCatExpr* __result, StrCatSeed* i_seedLHS, std.@string* i_strRHS)
    {
        *(int*)__result = 0;
        *(int*)((byte*)__result + 12) = 2;
        *(int*)((byte*)__result + 16) = (int)GetStringLength(i_strRHS);
        *(int*)((byte*)__result + 20) = (int)GetStringText(i_strRHS);
        // i_seedLHS is never read. Only the right side's length and the pointer returned by
        // GetStringText are stored, so the characters themselves are not copied into the node.
        return __result;
    }

    /// <summary>
    /// Only the address of the left node is stored at +4, not a copy of it. The char is stored by
    /// value in the first byte at +16, with kind 1 at +12.
    /// </summary>
    internal static unsafe StrCatExpr* CategorizedBinaryOp(StrCatExpr* __result, StrCatExpr* i_scatLHS, sbyte i_chrRHS)
    {
        *(int*)__result = 3;
        *(int*)((byte*)__result + 4) = (int)i_scatLHS;
        *(int*)((byte*)__result + 12) = 1;
        *((sbyte*)__result + 16) = i_chrRHS;
        return __result;
    }

    /// <summary>
    /// The left node is linked by address, as in the char overload, and the right string is
    /// recorded as its length plus the text pointer that GetStringText returns.
    /// </summary>
    internal static unsafe StrCatExpr* CategorizedBinaryOp(StrCatExpr* __result, StrCatExpr* i_scatLHS, std.@string* i_strRHS)
    {
        *(int*)__result = 3;
        *(int*)((byte*)__result + 4) = (int)i_scatLHS;
        *(int*)((byte*)__result + 12) = 2;
        *(int*)((byte*)__result + 16) = (int)GetStringLength(i_strRHS);
        *(int*)((byte*)__result + 20) = (int)GetStringText(i_strRHS);
        return __result;
    }

    /// <summary>
    /// strlen measures the right side now, so i_cptrRHS must point at a NUL-terminated string. The
    /// pointer itself is stored at +20, so a three-character string stores 3 and its own address.
    /// </summary>
    internal static unsafe StrCatExpr* CategorizedBinaryOp(StrCatExpr* __result, StrCatExpr* i_scatLHS, sbyte* i_cptrRHS)
    {
        *(int*)__result = 3;
        *(int*)((byte*)__result + 4) = (int)i_scatLHS;
        *(int*)((byte*)__result + 12) = 2;
        *(int*)((byte*)__result + 16) = (int)strlen(i_cptrRHS);
        *(int*)((byte*)__result + 20) = (int)i_cptrRHS;
        return __result;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsMultiVarEmpty(clsMultiVar* i_mvarThis)
    {
        // The count word sits at offset 24 of the multi-var. Inside a clsSingleVar the multi-var
        // starts at +104, which is why MVToLng reads +128 (104 + 24) for tag 5.
        return *(int*)((byte*)i_mvarThis + 24) == 0;
    }

    internal static unsafe void DemolishclsMultiVar(clsMultiVar* i_ptrThis)
    {
        // The multi-var begins with its vector of single vars, so the pointer is cast straight to
        // that vector for release.
        ReleaseSingleVarVector((std.vector_clsSingleVar*)i_ptrThis);
    }

    internal static unsafe std.wstring* GetRefToUString(clsSingleVar* i_theVar)
    {
        // The string at +4 is one of the two that InitializeSingleVar releases only when
        // i_bolClearName is true; the InitializeMV* resets leave it alone.
        return (std.wstring*)((byte*)i_theVar + 4);
    }

    internal static unsafe clsMultiVar* GetRefToMV(clsSingleVar* i_theVar)
    {
        // The multi-var slot at +104 is the one InitializeMVMV fills and whose count MVToLng reads
        // for tag 5.
        return (clsMultiVar*)((byte*)i_theVar + 104);
    }

    /// <summary>
    /// The offsets used by the variant helpers are: tag 0, text +60, int +88, double +96, multi-var
    /// +104, string collection +132, date-time +156. This method writes tag 2 and the int slot.
    /// </summary>
    internal static unsafe void InitializeMVLng(clsSingleVar* i_theVar, Int32 i_lngValue)
    {
        *(int*)i_theVar = 0;
        // The tag is zeroed first and gets its new value only after every other slot has been
        // released or cleared.
        ReleaseWString((std.wstring*)((byte*)i_theVar + 60));
        *(int*)((byte*)i_theVar + 88) = 0;
        *(double*)((byte*)i_theVar + 96) = 0.0;
        ReleaseSingleVarVector((std.vector_clsSingleVar*)((byte*)i_theVar + 104));
        ReleaseWStringVector((std.vector_wstring*)((byte*)i_theVar + 132));
        *(int*)i_theVar = 2;
        *(int*)((byte*)i_theVar + 88) = i_lngValue;
    }

    /// <summary>
    /// This is the same reset followed by tag 3 and the double slot. MVToLng truncates the double
    /// toward zero, so 2.9 reads back as 2 and -2.9 as -2.
    /// </summary>
    internal static unsafe void InitializeMVDbl(clsSingleVar* i_theVar, double i_dblValue)
    {
        *(int*)i_theVar = 0;
        ReleaseWString((std.wstring*)((byte*)i_theVar + 60));
        *(int*)((byte*)i_theVar + 88) = 0;
        *(double*)((byte*)i_theVar + 96) = 0.0;
        ReleaseSingleVarVector((std.vector_clsSingleVar*)((byte*)i_theVar + 104));
        ReleaseWStringVector((std.vector_wstring*)((byte*)i_theVar + 132));
        *(int*)i_theVar = 3;
        *(double*)((byte*)i_theVar + 96) = i_dblValue;
    }

    internal static unsafe void InitializeMVMV(clsSingleVar* i_theVar, clsMultiVar* i_mvarValue)
    {
        *(int*)i_theVar = 0;
        ReleaseWString((std.wstring*)((byte*)i_theVar + 60));
        *(int*)((byte*)i_theVar + 88) = 0;
        *(double*)((byte*)i_theVar + 96) = 0.0;
        clsMultiVar* ptrMvVarValue = (clsMultiVar*)((byte*)i_theVar + 104);
        ReleaseSingleVarVector((std.vector_clsSingleVar*)ptrMvVarValue);
        ReleaseWStringVector((std.vector_wstring*)((byte*)i_theVar + 132));
        *(int*)i_theVar = 5;
        // AssignMultiVar fills the slot at +104 from i_mvarValue after it has been released and
        // tag 5 has been set.
        AssignMultiVar(ptrMvVarValue, i_mvarValue);
    }

    internal static unsafe void InitializeMVUStr(clsSingleVar* i_theVar, std.wstring* i_ustrValue)
    {
        *(int*)i_theVar = 0;
        ReleaseWString((std.wstring*)((byte*)i_theVar + 60));
        *(int*)((byte*)i_theVar + 88) = 0;
        *(double*)((byte*)i_theVar + 96) = 0.0;
        ReleaseSingleVarVector((std.vector_clsSingleVar*)((byte*)i_theVar + 104));
        std.vector_wstring* ptrCollValue = (std.vector_wstring*)((byte*)i_theVar + 132);
        ReleaseWStringVector(ptrCollValue);
        *(int*)i_theVar = 6;
        // The collection at +132 has just been emptied, so it holds exactly one string after
        // PushBackWString, and MVToLng on tag 6 then returns 1.
        PushBackWString(ptrCollValue, i_ustrValue);
    }

    internal static unsafe void InitializeMVDT(clsSingleVar* i_theVar, clsDateTime* i_dtValue)
    {
        *(int*)i_theVar = 0;
        ReleaseWString((std.wstring*)((byte*)i_theVar + 60));
        *(int*)((byte*)i_theVar + 88) = 0;
        *(double*)((byte*)i_theVar + 96) = 0.0;
        ReleaseSingleVarVector((std.vector_clsSingleVar*)((byte*)i_theVar + 104));
        ReleaseWStringVector((std.vector_wstring*)((byte*)i_theVar + 132));
        *(int*)i_theVar = 7;
        // Tag 7 keeps a copy of the date-time at +156; MVToLng and MVToDbl later convert it
        // through GetDateTimeSeconds.
        AssignDateTime((clsDateTime*)((byte*)i_theVar + 156), i_dtValue);
    }

    internal static unsafe void InitializeSingleVar(clsSingleVar* i_theVar, [MarshalAs(UnmanagedType.U1)] bool i_bolClearName)
    {
        *(int*)i_theVar = 0;
        // Without i_bolClearName the strings at +4 and +32 survive the reset. The tag is left at 0
        // either way, so both MVTo* conversions return 0 until a new value is set.
        if (i_bolClearName)
        {
            ReleaseWString((std.wstring*)((byte*)i_theVar + 4));
            ReleaseWString((std.wstring*)((byte*)i_theVar + 32));
        }
        ReleaseWString((std.wstring*)((byte*)i_theVar + 60));
        *(int*)((byte*)i_theVar + 88) = 0;
        *(double*)((byte*)i_theVar + 96) = 0.0;
        ReleaseSingleVarVector((std.vector_clsSingleVar*)((byte*)i_theVar + 104));
        ReleaseWStringVector((std.vector_wstring*)((byte*)i_theVar + 132));
    }

    internal static unsafe Int32 MVToLng(clsSingleVar* i_theVar)
    {
        int lngResult = 0;
        // The tag minus 1 picks the case. Tag 0 after a reset, or any tag above 7, matches no case
        // and the result stays 0.
        switch ((*(int*)i_theVar) - 1)
        {
        case 0:
            // Tags 1 and 4 both parse the text at +60 with wcstol in base 0, which honours C
            // prefixes: "0x1A" gives 26, "017" gives 15 and "abc" gives 0.
            lngResult = wcstol(GetWStringText((std.wstring*)((byte*)i_theVar + 60)), 0, 0);
            break;
        case 1:
            lngResult = *(int*)((byte*)i_theVar + 88);
            break;
        case 2:
            lngResult = (Int32)(*(double*)((byte*)i_theVar + 96));
            break;
        case 3:
            lngResult = wcstol(GetWStringText((std.wstring*)((byte*)i_theVar + 60)), 0, 0);
            break;
        case 4:
            // Tag 5 returns the multi-var's count word (+104 + 24).
            lngResult = *(int*)((byte*)i_theVar + 128);
            break;
        case 5:
            // Tag 6 returns the number of strings in the collection at +132: (last at +148 minus
            // first at +144) / 28, so an 84-byte span gives 3.
            lngResult = (*(int*)((byte*)i_theVar + 132 + 16) - *(int*)((byte*)i_theVar + 132 + 12)) / 28;
            break;
        case 6:
            // The date-time's seconds are narrowed to Int32 by a truncating cast.
            lngResult = (Int32)GetDateTimeSeconds((clsDateTime*)((byte*)i_theVar + 156));
            break;
        }
        return lngResult;
    }

    internal static unsafe double MVToDbl(clsSingleVar* i_theVar)
    {
        double dblResult = 0;
        // The tag-to-slot mapping matches MVToLng, but numbers are kept as doubles and text is
        // parsed by wcstod, so "2.5" gives 2.5 here and 2 through MVToLng.
        switch ((*(int*)i_theVar) - 1)
        {
        case 0:
            dblResult = wcstod(GetWStringText((std.wstring*)((byte*)i_theVar + 60)), 0);
            break;
        case 1:
            dblResult = *(int*)((byte*)i_theVar + 88);
            break;
        case 2:
            dblResult = *(double*)((byte*)i_theVar + 96);
            break;
        case 3:
            dblResult = wcstod(GetWStringText((std.wstring*)((byte*)i_theVar + 60)), 0);
            break;
        case 4:
            // The count word is reinterpreted as unsigned before it is widened, so a stored -1
            // reads as 4294967295 here while MVToLng returns -1.
            dblResult = (uint)(*(int*)((byte*)i_theVar + 128));
            break;
        case 5:
            // The span is divided as signed ints and only the quotient is cast to uint.
            dblResult = (uint)((*(int*)((byte*)i_theVar + 132 + 16) - *(int*)((byte*)i_theVar + 132 + 12)) / 28);
            break;
        case 6:
            dblResult = GetDateTimeSeconds((clsDateTime*)((byte*)i_theVar + 156));
            break;
        }
        return dblResult;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IteratorNotEqual(std.vector_clsSingleVar.const_iterator* i_iterLHS, std.vector_clsSingleVar.const_iterator* i_iterRHS)
    {
        int ptrContainer = *(int*)i_iterLHS;
        // Both iterators must name the same non-null container in word 0, or
        // _invalid_parameter_noinfo is called before the positions at +4 are compared.
        if (ptrContainer == 0 || ptrContainer != *(int*)i_iterRHS)
        {
            _invalid_parameter_noinfo();
        }
        return *(int*)((byte*)i_iterLHS + 4) != *(int*)((byte*)i_iterRHS + 4);
    }

    /// <summary>
    /// A null _Ptr sets the flag before returning, so finally frees nothing. If CopyConstructSingleVar
    /// throws, the flag stays false and _Ptr goes back through delete before the exception leaves.
    /// </summary>
    internal static unsafe void ConstructSingleVar(std.allocator_clsSingleVar* i_ptrThis, clsSingleVar* _Ptr, clsSingleVar* _Val)
    {
        // The address is kept separately so the finally block can hand both values to delete if
        // CopyConstructSingleVar throws.
        void* ptrMemory = _Ptr;
        bool bolConstructed = false;
        try
        {
            if (_Ptr == null)
            {
                bolConstructed = true;
                return;
            }
            CopyConstructSingleVar(_Ptr, _Val);
            bolConstructed = true;
        }
        finally
        {
            if (!bolConstructed)
            {
                delete(_Ptr, ptrMemory);
            }
        }
    }

    internal static unsafe void InsertRange(std.vector_clsSingleVar* i_ptrThis, std.vector_clsSingleVar.const_iterator _Where, std.vector_clsSingleVar.const_iterator _First, std.vector_clsSingleVar.const_iterator _Last)
    {
        // The default forward_iterator_tag carries no data; it only selects the forward-range
        // overload of InsertForwardRange.
        InsertForwardRange(i_ptrThis, _Where, _First, _Last, default(std.forward_iterator_tag));
    }

    /// <summary>
    /// CloseDynamicWindow runs only when g_fudtFMProduct is at most 2 and the value at +388 of the version
    /// record is not 5. The window at +56 is deleted and zeroed on every path, so a second call deletes
    /// nothing.
    /// </summary>
    internal static unsafe void DemolishUserMenuForm(clsLADialog* i_ptrThis)
    {
        if (g_fudtFMProduct <= 2u)
        {
            // A null g_ustrPluginVersionStr also lets the close run; only a non-null record whose
            // word at +388 is 5 skips it.
            if (g_ustrPluginVersionStr == null || *(int*)((byte*)g_ustrPluginVersionStr + 388) != 5)
            {
                // When +56 is zero, MakeLADialogWindow runs first and the word is read again, so
                // CloseDynamicWindow acts on what MakeLADialogWindow left there.
                if (*(int*)((byte*)i_ptrThis + 56) == 0)
                {
                    MakeLADialogWindow(i_ptrThis);
                }
                uint dlgHandle = (uint)(*(int*)((byte*)i_ptrThis + 56));
                if (dlgHandle != 0u)
                {
                    CloseDynamicWindow(dlgHandle);
                }
            }
        }
        // The word at +56 is read again here, so a window that MakeLADialogWindow created above is
        // also demolished and freed before the slot is zeroed.
        uint ptrWindow = (uint)(*(int*)((byte*)i_ptrThis + 56));
        if (ptrWindow != 0u)
        {
            clsDynamicWindow* ptrChild = (clsDynamicWindow*)ptrWindow;
            DemolishDynamicWindow(ptrChild);
            delete(ptrChild);
        }
        *(int*)((byte*)i_ptrThis + 56) = 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool LessThanOrEqual(clsDateTime* i_dtThisDate, clsDateTime* i_dtCompare)
    {
        // The result is false only when the compare date is strictly earlier: 100 against 100
        // gives true, and 100 against a compare value of 99 gives false.
        return !(GetDateTimeSeconds(i_dtCompare) < GetDateTimeSeconds(i_dtThisDate));
    }

    internal static unsafe std.vector_clsSingleVar.iterator* EraseMultiVarValue(clsMultiVar* i_ptrThis, std.vector_clsSingleVar.iterator* __that, std.vector_clsSingleVar.iterator i_iterVar)
    {
        // The multi-var is its vector at offset 0, so the erase goes straight to EraseSingleVar,
        // which fills __that; the same pointer is returned.
        EraseSingleVar((std.vector_clsSingleVar*)i_ptrThis, __that, i_iterVar);
        return __that;
    }

    internal static unsafe clsFMPScriptItem* operator_Assign(clsFMPScriptItem* i_ptrThis, clsFMPScriptItem* i_udtCopy)
    {
        // When both pointers are the same record, nothing is touched and the record is returned as
        // it is.
        if (i_udtCopy != i_ptrThis)
        {
            *(int*)i_ptrThis = *(int*)i_udtCopy;
            *(int*)((byte*)i_ptrThis + 4) = *(int*)((byte*)i_udtCopy + 4);
            AssignWString((std.wstring*)((byte*)i_ptrThis + 8), (std.wstring*)((byte*)i_udtCopy + 8));
            AssignWString((std.wstring*)((byte*)i_ptrThis + 36), (std.wstring*)((byte*)i_udtCopy + 36));
            AssignWString((std.wstring*)((byte*)i_ptrThis + 64), (std.wstring*)((byte*)i_udtCopy + 64));
            AssignWString((std.wstring*)((byte*)i_ptrThis + 92), (std.wstring*)((byte*)i_udtCopy + 92));
            *(int*)((byte*)i_ptrThis + 124) = *(int*)((byte*)i_udtCopy + 124);
            *((byte*)i_ptrThis + 128) = *((byte*)i_udtCopy + 128);
            *((byte*)i_ptrThis + 129) = *((byte*)i_udtCopy + 129);
            *(int*)((byte*)i_ptrThis + 132) = *(int*)((byte*)i_udtCopy + 132);
            *((byte*)i_ptrThis + 136) = *((byte*)i_udtCopy + 136);
            *((byte*)i_ptrThis + 137) = *((byte*)i_udtCopy + 137);
            // The date-time at +120 is assigned after the scalar fields at +124 to +137. The item
            // spans 140 bytes, the stride used by DestroyScriptItems and CopyScriptItems.
            AssignDateTime((clsDateTime*)((byte*)i_ptrThis + 120), (clsDateTime*)((byte*)i_udtCopy + 120));
        }
        return i_ptrThis;
    }

    internal static unsafe void DestroyAt(std.auto_ptr* i_ptrThis)
    {
        // The object pointed to by word 0 is deleted; the auto_ptr record itself stays with the
        // caller.
        delete((void*)(*(int*)i_ptrThis));
    }

    /// <summary>
    /// Elements are 140 bytes apart, and each goes through DemolishScriptItem before the block is freed. +12,
    /// +16 and +20 are zeroed whether or not a block was held, so a second call does nothing.
    /// </summary>
    internal static unsafe void DestroyScriptItems(std.vector_clsFMPScriptItem* i_ptrThis)
    {
        uint ptrFirst = (uint)(*(int*)((byte*)i_ptrThis + 12));
        if (ptrFirst != 0u)
        {
            clsFMPScriptItem* ptrLast = (clsFMPScriptItem*)(*(int*)((byte*)i_ptrThis + 16));
            clsFMPScriptItem* ptrCurEl = (clsFMPScriptItem*)ptrFirst;
            // An empty range, with first equal to last, skips the loop, but the block at +12 is
            // still freed.
            if (ptrCurEl != ptrLast)
            {
                do
                {
                    DemolishScriptItem(ptrCurEl);
                    ptrCurEl = (clsFMPScriptItem*)((byte*)ptrCurEl + 140);
                } while (ptrCurEl != ptrLast);
            }
            // The block address is read again from +12 and is the same value as ptrFirst.
            delete((void*)(*(int*)((byte*)i_ptrThis + 12)));
        }
        *(int*)((byte*)i_ptrThis + 12) = 0;
        *(int*)((byte*)i_ptrThis + 16) = 0;
        *(int*)((byte*)i_ptrThis + 20) = 0;
    }

    internal static unsafe void InsertRange(std.vector_wstring* i_ptrThis, std.vector_wstring.const_iterator _Where, std.vector_wstring.iterator _First, std.vector_wstring.iterator _Last)
    {
        // As in the clsSingleVar overload, the tag only chooses the forward-range insertion.
        InsertForwardRange(i_ptrThis, _Where, _First, _Last, default(std.forward_iterator_tag));
    }

    internal static unsafe clsFMPScriptItem* CopyScriptItems(clsFMPScriptItem* _First, clsFMPScriptItem* _Last, clsFMPScriptItem* _Dest)
    {
        // The returned end comes from the element count, not from the loop: a 280-byte source
        // range is 2 items, so the result is _Dest + 280 even when the range is empty (0 bytes
        // gives _Dest).
        clsFMPScriptItem* ptrDestEnd = (clsFMPScriptItem*)(((byte*)_Last - (byte*)_First) / 140 * 140 + (byte*)_Dest);
        clsFMPScriptItem* ptrCurEl = _First;
        if (_First != _Last)
        {
            // One byte offset maps every source item to its destination. operator_Assign assigns
            // into existing items, so each destination item must already be constructed.
            long lngOffset = (byte*)_Dest - (byte*)_First;
            do
            {
                operator_Assign((clsFMPScriptItem*)((byte*)ptrCurEl + lngOffset), ptrCurEl);
                ptrCurEl = (clsFMPScriptItem*)((byte*)ptrCurEl + 140);
            } while (ptrCurEl != _Last);
        }
        return ptrDestEnd;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsWSpace([MarshalAs(UnmanagedType.U2)] char i_uchrTest)
    {
        // Tab, line feed, vertical tab, form feed and carriage return (U+0009 to U+000D) are
        // accepted first.
        if (i_uchrTest >= '\u0009' && i_uchrTest <= '\u000D')
        {
            return true;
        }
        // Space, next line U+0085, no-break space U+00A0, U+1680 and U+180E.
        switch (i_uchrTest)
        {
            case ' ':
            case '\u0085':
            case '\u00A0':
            case '\u1680':
            case '\u180E':
                return true;
        }
        // The run U+2000 to U+200A; U+200B falls outside it and reaches the final switch.
        if (i_uchrTest >= '\u2000' && i_uchrTest <= '\u200A')
        {
            return true;
        }
        // U+200C, the line and paragraph separators U+2028 and U+2029, U+202F, U+205F and U+3000;
        // anything else, such as 'a', returns false.
        switch (i_uchrTest)
        {
            case '\u200C':
            case '\u2028':
            case '\u2029':
            case '\u202F':
            case '\u205F':
            case '\u3000':
                return true;
        }
        return false;
    }

    internal static unsafe void ReleaseRowVectAutoPtr(fmx.RowVectAutoPtr* i_ptrThis)
    {
        // A zero word means nothing is owned. Otherwise DeleteRowVect frees the row vector, and
        // the word is left as it was.
        uint ptrRowVect = (uint)(*(int*)i_ptrThis);
        if (ptrRowVect != 0u)
        {
            DeleteRowVect(ptrRowVect);
        }
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool RunningUnderFM_11_0_Plus()
    {
        // An API version of 52 or more returns true, and 51 returns false.
        return g_fshtFMAPIVersion >= 52;
    }

    internal static unsafe void ReleaseRowVect(std.auto_ptr_RowVect* i_ptrThis)
    {
        // This is the same release as ReleaseRowVectAutoPtr, for the std.auto_ptr_RowVect record.
        uint ptrRowVect = (uint)(*(int*)i_ptrThis);
        if (ptrRowVect != 0u)
        {
            DeleteRowVect(ptrRowVect);
        }
    }

    internal static unsafe fmx.RowVect* GetRowVect(std.auto_ptr_RowVect* i_ptrThis)
    {
        // Both getters return the owned pointer without giving up ownership, so ReleaseRowVect
        // still deletes it.
        return (fmx.RowVect*)(*(int*)i_ptrThis);
    }

    internal static unsafe fmx.RowVect* GetConstRowVect(std.auto_ptr_RowVect* i_ptrThis)
    {
        return (fmx.RowVect*)(*(int*)i_ptrThis);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool GreaterThanOrEqual(clsDateTime* i_dtThisDate, clsDateTime* i_dtCompare)
    {
        // The result is false only when this date is strictly earlier: 100 against 100 gives true,
        // and 99 against 100 gives false.
        return !(GetDateTimeSeconds(i_dtThisDate) < GetDateTimeSeconds(i_dtCompare));
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool GetLayoutObjectState(clsDWLayoutObject* i_ptrThis)
    {
        // Any nonzero byte at +244 reads as true.
        return *((byte*)i_ptrThis + 244) != 0;
    }

    /// <summary>
    /// Bits are ORed into the word at +104 and never cleared here: adding 0x4 and then 0x1 leaves
    /// 0x5.
    /// </summary>
    internal static unsafe void AddLayoutObjectFlags(clsDWLayoutObject* i_ptrThis, int i_intNew)
    {
        *(int*)((byte*)i_ptrThis + 104) = *(int*)((byte*)i_ptrThis + 104) | i_intNew;
    }

    internal static unsafe void SetDynamicWindowFlag(clsDynamicWindow* i_ptrThis, [MarshalAs(UnmanagedType.U1)] bool i_bolNew)
    {
        *(bool*)((byte*)i_ptrThis + 34) = i_bolNew;
    }

    internal static unsafe void SetUTF8Text(clsUnicodeStr_UTF8* i_ptrThis, std.wstring* i_ustrNew)
    {
        // The new text is copied into the wide string at +468.
        AssignWString((std.wstring*)((byte*)i_ptrThis + 468), i_ustrNew);
    }

    internal static unsafe void clsUnicodeStr_UCS2_OnUCS2Update(XTimer* i_udtTimer)
    {
        if (i_udtTimer != null)
        {
            // A null timer, or a zero owner word at +8, makes the callback do nothing; otherwise
            // the owner's dialog item is updated.
            clsUnicodeStr_UCS2* ptrOwner = (clsUnicodeStr_UCS2*)(*(int*)((byte*)i_udtTimer + 8));
            if (ptrOwner != null)
            {
                NotifyUCS2Window(ptrOwner);
            }
        }
    }

    internal static unsafe void CopyPluginVersionInfo(clsUnicodeStr_Base* i_ptrThis)
    {
        // The copy is skipped when this object is the global version record itself or when no
        // global record exists. Otherwise three strings, two ints, two date-times and one byte are
        // copied from the same offsets.
        if (g_ustrPluginVersionStr != i_ptrThis && g_ustrPluginVersionStr != null)
        {
            AssignWString((std.wstring*)((byte*)i_ptrThis + 304), (std.wstring*)((byte*)g_ustrPluginVersionStr + 304));
            AssignWString((std.wstring*)((byte*)i_ptrThis + 332), (std.wstring*)((byte*)g_ustrPluginVersionStr + 332));
            AssignWString((std.wstring*)((byte*)i_ptrThis + 360), (std.wstring*)((byte*)g_ustrPluginVersionStr + 360));
            *(int*)((byte*)i_ptrThis + 388) = *(int*)((byte*)g_ustrPluginVersionStr + 388);
            *(int*)((byte*)i_ptrThis + 392) = *(int*)((byte*)g_ustrPluginVersionStr + 392);
            AssignDateTime((clsDateTime*)((byte*)i_ptrThis + 396), (clsDateTime*)((byte*)g_ustrPluginVersionStr + 396));
            AssignDateTime((clsDateTime*)((byte*)i_ptrThis + 400), (clsDateTime*)((byte*)g_ustrPluginVersionStr + 400));
            *((byte*)i_ptrThis + 404) = *((byte*)g_ustrPluginVersionStr + 404);
        }
    }

    internal static unsafe void NotifyUCS2Window(clsUnicodeStr_UCS2* i_ptrThis)
    {
        uint dlgHandle = (uint)(*(int*)((byte*)i_ptrThis + 64));
        if (dlgHandle != 0u)
        {
            // Item 107 is updated only when a window handle is stored at +64.
            UpdateWindowItem(dlgHandle, 107);
        }
    }

    internal static unsafe void* DemolishXTimer(XTimer* i_ptrThis, uint i_lngDeleteFlag)
    {
        *((sbyte*)i_ptrThis + 12) = 0;
        StopXTimer(i_ptrThis);
        StopXTimer(i_ptrThis);
        // A zero word 0 means no queue timer exists, so DeleteTimerQueueTimer is skipped.
        int hTimer = *(int*)i_ptrThis;
        if (hTimer != 0)
        {
            // A completion event of -1 makes DeleteTimerQueueTimer wait for a callback already
            // running, so the object is not freed under it.
            DeleteTimerQueueTimer(g_timerQueue, hTimer, -1);
        }
        // As in DemolishXFileSpec, bit 0 decides whether the storage is freed, and the same
        // pointer comes back either way.
        if ((i_lngDeleteFlag & 1u) != 0u)
        {
            delete(i_ptrThis);
        }
        return i_ptrThis;
    }

    /// <summary>
    /// Items 113 and 112 go to InvalidateWindowItem both first and last, and 100 and 101 are skipped when
    /// byte +882 is nonzero. RefreshMacRomanDialogItems runs the same sequence through RefreshWindowItem.
    /// </summary>
    internal static unsafe void UpdateMacRomanDialogItems(clsUnicodeStr_MacRoman* i_ptrThis)
    {
        uint dlgHandle = (uint)(*(int*)((byte*)i_ptrThis + 848));
        if (dlgHandle != 0u)
        {
            InvalidateWindowItem(dlgHandle, 113);
            InvalidateWindowItem(*(int*)((byte*)i_ptrThis + 848), 112);
            // A nonzero byte at +882 drops only items 100 and 101; items 103 to 106 and the final
            // 113 and 112 still run.
            if (*((byte*)i_ptrThis + 882) == 0)
            {
                InvalidateWindowItem(*(int*)((byte*)i_ptrThis + 848), 100);
                InvalidateWindowItem(*(int*)((byte*)i_ptrThis + 848), 101);
            }
            InvalidateWindowItem(*(int*)((byte*)i_ptrThis + 848), 103);
            InvalidateWindowItem(*(int*)((byte*)i_ptrThis + 848), 104);
            InvalidateWindowItem(*(int*)((byte*)i_ptrThis + 848), 105);
            InvalidateWindowItem(*(int*)((byte*)i_ptrThis + 848), 106);
            InvalidateWindowItem(*(int*)((byte*)i_ptrThis + 848), 113);
            InvalidateWindowItem(*(int*)((byte*)i_ptrThis + 848), 112);
        }
    }

    internal static unsafe void RefreshMacRomanDialogItems(clsUnicodeStr_MacRoman* i_ptrThis)
    {
        uint dlgHandle = (uint)(*(int*)((byte*)i_ptrThis + 848));
        if (dlgHandle != 0u)
        {
            RefreshWindowItem(dlgHandle, 113);
            RefreshWindowItem(*(int*)((byte*)i_ptrThis + 848), 112);
            if (*((byte*)i_ptrThis + 882) == 0)
            {
                RefreshWindowItem(*(int*)((byte*)i_ptrThis + 848), 100);
                RefreshWindowItem(*(int*)((byte*)i_ptrThis + 848), 101);
            }
            RefreshWindowItem(*(int*)((byte*)i_ptrThis + 848), 103);
            RefreshWindowItem(*(int*)((byte*)i_ptrThis + 848), 104);
            RefreshWindowItem(*(int*)((byte*)i_ptrThis + 848), 105);
            RefreshWindowItem(*(int*)((byte*)i_ptrThis + 848), 106);
            RefreshWindowItem(*(int*)((byte*)i_ptrThis + 848), 113);
            RefreshWindowItem(*(int*)((byte*)i_ptrThis + 848), 112);
        }
    }

    internal static unsafe void CloseMacRomanDialog(clsUnicodeStr_MacRoman* i_ptrThis)
    {
        *((sbyte*)i_ptrThis + 881) = 0;
        // Byte +881 is cleared on every call, but the window is closed only when g_fudtFMProduct
        // is at most 2; above that, +848 keeps its window.
        if (g_fudtFMProduct <= 2u)
        {
            // As in DemolishUserMenuForm, MakeMacRomanWindow runs first when +848 is zero, and the word is read
            // again afterwards.
            if (*(int*)((byte*)i_ptrThis + 848) == 0)
            {
                MakeMacRomanWindow(i_ptrThis);
            }
            uint dlgHandle = (uint)(*(int*)((byte*)i_ptrThis + 848));
            if (dlgHandle != 0u)
            {
                // After the close, the window is demolished, freed and the word zeroed, so a later
                // call builds a fresh window through MakeMacRomanWindow before closing it.
                CloseDynamicWindow(dlgHandle);
                clsDynamicWindow* ptrWindow = (clsDynamicWindow*)(*(int*)((byte*)i_ptrThis + 848));
                if (ptrWindow != null)
                {
                    DemolishDynamicWindow(ptrWindow);
                    delete(ptrWindow);
                }
                *(int*)((byte*)i_ptrThis + 848) = 0;
            }
        }
    }

    /// <summary>
    /// Once byte +468 is set, later data is added to +440, kept in the transcript and followed by
    /// FlushPendingData. Before that, data for which IsStringEmpty returns true only sets the byte and stays
    /// out of the transcript. Other data leaves the transcript flag as the caller set it.
    /// </summary>
    internal static unsafe void OnMacRomanDataReceived(clsUnicodeStr_MacRoman* i_ptrThis, std.@string* i_strRemoteAddress, std.@string* i_strNewData, bool* io_bolIncludeInTranscript)
    {
        if (*((byte*)i_ptrThis + 468) != 0)
        {
            // FlushPendingData then sends whatever is held at +88 of this same object, read
            // through its clsGenericProtocol view.
            AppendString((std.@string*)((byte*)i_ptrThis + 440), i_strNewData);
            *io_bolIncludeInTranscript = true;
            FlushPendingData((clsGenericProtocol*)i_ptrThis);
        }
        else if (IsStringEmpty(i_strNewData))
        {
            *((byte*)i_ptrThis + 468) = 1;
            *io_bolIncludeInTranscript = false;
        }
    }

    internal static unsafe void ReleaseParameterExtractor(clsParameterExtractor* i_ptrThis)
    {
        // Word 0 holds an array buffer that goes to DeleteArray only when it is nonzero; the word
        // is not reset.
        uint ptrBuffer = (uint)(*(int*)i_ptrThis);
        if (ptrBuffer != 0u)
        {
            DeleteArray(ptrBuffer);
        }
    }

    /// <summary>
    /// Only the four strings from +80 to +164 (28 bytes apart) are released. Unlike
    /// InitializeXFileSpec, the vector at 0 and the strings at +24 and +52 are kept.
    /// </summary>
    internal static unsafe void InitializeXFileSpecPaths(XFileSpec* i_ptrThis)
    {
        ReleaseWString((std.wstring*)((byte*)i_ptrThis + 80));
        ReleaseWString((std.wstring*)((byte*)i_ptrThis + 108));
        ReleaseWString((std.wstring*)((byte*)i_ptrThis + 136));
        ReleaseWString((std.wstring*)((byte*)i_ptrThis + 164));
    }

    internal static unsafe void InitializeXFileSpec(XFileSpec* i_ptrThis)
    {
        // This releases the string vector at offset 0 and all six strings from +24 to +164.
        ReleaseWStringVector((std.vector_wstring*)i_ptrThis);
        ReleaseWString((std.wstring*)((byte*)i_ptrThis + 24));
        ReleaseWString((std.wstring*)((byte*)i_ptrThis + 52));
        ReleaseWString((std.wstring*)((byte*)i_ptrThis + 80));
        ReleaseWString((std.wstring*)((byte*)i_ptrThis + 108));
        ReleaseWString((std.wstring*)((byte*)i_ptrThis + 136));
        ReleaseWString((std.wstring*)((byte*)i_ptrThis + 164));
    }

    internal static unsafe void AppendPathSeparator(std.wstring* io_ustrPath, enumPathStyle i_intPathStyle)
    {
        // A null path is ignored.
        if (io_ustrPath == null)
        {
            return;
        }
        // Any style other than the four listed leaves the path unchanged.
        switch (i_intPathStyle)
        {
            case enumPathStyle.PathStyle_FileMaker:
            case enumPathStyle.PathStyle_Posix:
            case enumPathStyle.PathStyle_URL:
                // IsWStringEmpty is tested first, so the last character is read only when IsWStringEmpty
                // returns false.
                if (IsWStringEmpty(io_ustrPath) || *GetWStringCharAt(io_ustrPath, GetWStringLength(io_ustrPath) - 1u) != '/')
                {
                    // "dir" becomes "dir/", "dir/" is left alone, and an empty path becomes "/".
                    AppendWStringChar(io_ustrPath, '/');
                }
                break;
            case enumPathStyle.PathStyle_Windows:
                if (IsWStringEmpty(io_ustrPath) || *GetWStringCharAt(io_ustrPath, GetWStringLength(io_ustrPath) - 1u) != '\\')
                {
                    // "C:\dir" becomes "C:\dir\", and a path already ending in a backslash is left
                    // alone.
                    AppendWStringChar(io_ustrPath, '\\');
                }
                break;
        }
    }

    internal static unsafe std.wstring* ElementAt(std.vector_wstring* i_ptrThis, uint _Pos)
    {
        // The vector keeps first at +12 and last at +16; an index at or beyond (last - first) / 28
        // calls _invalid_parameter_noinfo.
        if (_Pos >= (uint)((*(int*)((byte*)i_ptrThis + 16) - *(int*)((byte*)i_ptrThis + 12)) / 28))
        {
            _invalid_parameter_noinfo();
        }
        // The element address is first + _Pos * 28, so _Pos 2 lies 56 bytes past first.
        return (std.wstring*)((int)(_Pos * 28u) + *(int*)((byte*)i_ptrThis + 12));
    }

    [DebuggerStepThrough]
    internal static unsafe gcroot_FileSystemInfoArray* AssignHandleTarget(gcroot_FileSystemInfoArray* i_ptrThis, FileSystemInfo[] i_arrTarget)
    {
        // This retargets the handle in the same way as the gcroot_ValueType overload, here to the
        // array.
        IntPtr handlePtr = new IntPtr(*(int*)i_ptrThis);
        GCHandle handle = (GCHandle)handlePtr;
        handle.Target = i_arrTarget;
        return i_ptrThis;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsAtEndOfStream(XStream* i_ptrThis)
    {
        // The stream is at its end when the 64-bit position at +16 has reached the 64-bit length
        // at +8 or gone past it.
        return *(long*)((byte*)i_ptrThis + 16) >= *(long*)((byte*)i_ptrThis + 8);
    }

    internal static unsafe void FlushFileStream(XFileStream* i_ptrThis)
    {
        // Nothing is written unless byte +328 and the word at +336 are both nonzero and the handle
        // at +332 is set.
        if (*((byte*)i_ptrThis + 328) != 0 && *(int*)((byte*)i_ptrThis + 336) != 0)
        {
            uint hFile = (uint)(*(int*)((byte*)i_ptrThis + 332));
            if (hFile != 0u)
            {
                int intMode = *(int*)((byte*)i_ptrThis + 324);
                // Mode 1 writes the count at +340 and zeroes it. Mode 2 writes the count at +344
                // only while byte +329 is set, then clears that byte. Any other mode writes
                // nothing.
                if (intMode == 1)
                {
                    int lngPending = *(int*)((byte*)i_ptrThis + 340);
                    if (lngPending != 0)
                    {
                        WriteFileStreamBuffer(i_ptrThis, hFile, lngPending);
                        *(int*)((byte*)i_ptrThis + 340) = 0;
                    }
                }
                else if (intMode == 2 && *((byte*)i_ptrThis + 329) != 0)
                {
                    WriteFileStreamBuffer(i_ptrThis, hFile, *(int*)((byte*)i_ptrThis + 344));
                    *((sbyte*)i_ptrThis + 329) = 0;
                }
            }
        }
    }

    [DebuggerStepThrough]
    internal static unsafe void FreeHandle(gcroot_FileStream* i_ptrThis)
    {
        IntPtr handlePtr = new IntPtr(*(int*)i_ptrThis);
        GCHandle handle = (GCHandle)handlePtr;
        // The word is zeroed after Free. Converting a zero value back to a GCHandle throws
        // InvalidOperationException, so this must be the last use of the record's handle.
        handle.Free();
        *(int*)i_ptrThis = 0;
    }

    [DebuggerStepThrough]
    internal static unsafe gcroot_FileStream* AssignHandleTarget(gcroot_FileStream* i_ptrThis, FileStream i_objTarget)
    {
        IntPtr handlePtr = new IntPtr(*(int*)i_ptrThis);
        GCHandle handle = (GCHandle)handlePtr;
        handle.Target = i_objTarget;
        return i_ptrThis;
    }

    internal static unsafe FileStream GetFileStream(gcroot_FileStream* i_ptrThis)
    {
        IntPtr handlePtr = new IntPtr(*(int*)i_ptrThis);
        GCHandle handle = (GCHandle)handlePtr;
        // The target is cast to FileStream, and a null target comes back as null.
        return (FileStream)handle.Target;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool SeekStream(XStream* i_ptrThis, long i_lngPos, int i_intDir)
    {
        // The fields at +24 and +52 go through ReleaseWString on every call, whatever the direction.
        ReleaseWString((std.wstring*)((byte*)i_ptrThis + 24));
        ReleaseWString((std.wstring*)((byte*)i_ptrThis + 52));
        long lngLength;
        long lngNewPos;
        // Direction 0 counts from the start, 1 from the end and 2 from the current position. Any
        // other value moves nothing, yet the method still returns true.
        switch (i_intDir)
        {
            case 0:
                lngLength = *(long*)((byte*)i_ptrThis + 8);
                // With length 100, a request for 150 stops at 100.
                if (i_lngPos < lngLength)
                {
                    *(long*)((byte*)i_ptrThis + 16) = i_lngPos;
                }
                else
                {
                    *(long*)((byte*)i_ptrThis + 16) = lngLength;
                }
                break;
            case 1:
                // The sign is forced negative, so 30 and -30 both mean 30 bytes before the end:
                // with length 100 the position becomes 70, and a distance of 100 or more gives 0.
                if (i_lngPos > 0L)
                {
                    i_lngPos = -i_lngPos;
                }
                lngLength = *(long*)((byte*)i_ptrThis + 8);
                if (Math.Abs(i_lngPos) < lngLength)
                {
                    *(long*)((byte*)i_ptrThis + 16) = lngLength + i_lngPos;
                }
                else
                {
                    *(long*)((byte*)i_ptrThis + 16) = 0L;
                }
                break;
            case 2:
                // With the position at 20 and length 100, +50 gives 70, +90 stops at 100 and -50
                // stops at 0.
                lngNewPos = *(long*)((byte*)i_ptrThis + 16) + i_lngPos;
                if (i_lngPos >= 0L)
                {
                    lngLength = *(long*)((byte*)i_ptrThis + 8);
                    if (lngNewPos < lngLength)
                    {
                        *(long*)((byte*)i_ptrThis + 16) = lngNewPos;
                    }
                    else
                    {
                        *(long*)((byte*)i_ptrThis + 16) = lngLength;
                    }
                }
                else if (lngNewPos > 0L)
                {
                    *(long*)((byte*)i_ptrThis + 16) = lngNewPos;
                }
                else
                {
                    *(long*)((byte*)i_ptrThis + 16) = 0L;
                }
                break;
        }
        return true;
    }

    /// <summary>
    /// The data is neither stored nor sent, and *io_bolIncludeInTranscript keeps the value the
    /// caller set.
    /// </summary>
    internal static unsafe void OnGenericDataReceived(clsGenericProtocol* i_ptrThis, std.@string* i_strRemoteAddress, std.@string* i_strNewData, bool* io_bolIncludeInTranscript)
    {
    }

    internal static unsafe TcpClient GetProtocolTcpClient(clsGenericProtocol* i_ptrThis)
    {
        // Words +336, +340 and +344 hold the handles for the TCP client, the UDP client and the
        // SSL stream. Each getter casts the target, which throws InvalidCastException if the
        // handle holds another type.
        IntPtr handlePtr = new IntPtr(*(int*)((byte*)i_ptrThis + 336));
        GCHandle handle = (GCHandle)handlePtr;
        return (TcpClient)handle.Target;
    }

    internal static unsafe UdpClient GetProtocolUdpClient(clsGenericProtocol* i_ptrThis)
    {
        IntPtr handlePtr = new IntPtr(*(int*)((byte*)i_ptrThis + 340));
        GCHandle handle = (GCHandle)handlePtr;
        return (UdpClient)handle.Target;
    }

    internal static unsafe SslStream GetProtocolSslStream(clsGenericProtocol* i_ptrThis)
    {
        IntPtr handlePtr = new IntPtr(*(int*)((byte*)i_ptrThis + 344));
        GCHandle handle = (GCHandle)handlePtr;
        return (SslStream)handle.Target;
    }

    /// <summary>
    /// The text at +88 reaches SendProtocolData only when byte +304 is set and IsStringEmpty returns false.
    /// Byte +312 is 1 only while SendProtocolData runs.
    /// </summary>
    internal static unsafe void FlushPendingData(clsGenericProtocol* i_ptrThis)
    {
        if (*((byte*)i_ptrThis + 304) != 0)
        {
            std.@string* ptrPending = (std.@string*)((byte*)i_ptrThis + 88);
            if (!IsStringEmpty(ptrPending))
            {
                *((sbyte*)i_ptrThis + 312) = 1;
                SendProtocolData(i_ptrThis, ptrPending, false, true, false);
                *((sbyte*)i_ptrThis + 312) = 0;
            }
        }
    }

    internal static unsafe std.vector_string* AssignStringVector(std.vector_string* i_ptrThis, std.vector_string* _Right)
    {
        // Assigning a vector to itself returns it unchanged.
        if (i_ptrThis != _Right)
        {
            int ptrRightLast = *(int*)((byte*)_Right + 16);
            int ptrRightFirst = *(int*)((byte*)_Right + 12);
            // Counts come from (last - first) / 28, the string stride, so an 84-byte source span
            // is 3 strings.
            int lngNewSize = (ptrRightLast - ptrRightFirst) / 28;
            // An empty source goes to ClearStringVector instead of to any copy path.
            if (lngNewSize == 0)
            {
                ClearStringVector(i_ptrThis);
            }
            else
            {
                int ptrMyLast = *(int*)((byte*)i_ptrThis + 16);
                int ptrMyFirst = *(int*)((byte*)i_ptrThis + 12);
                int lngOldSize = (ptrMyLast - ptrMyFirst) / 28;
                // Same or smaller size: CopyStrings overwrites the first lngNewSize elements, ReleaseString
                // runs on each surplus element, and last moves to first + lngNewSize * 28.
                if ((uint)lngNewSize <= (uint)lngOldSize)
                {
                    std.@string* ptrNewLast = (std.@string*)CopyStrings(ptrRightFirst, ptrRightLast, ptrMyFirst);
                    std.@string* ptrOldLast = (std.@string*)(*(int*)((byte*)i_ptrThis + 16));
                    for (std.@string* ptrItem = ptrNewLast; ptrItem != ptrOldLast; ptrItem = (std.@string*)((byte*)ptrItem + 28))
                    {
                        ReleaseString(ptrItem);
                    }
                    *(int*)((byte*)i_ptrThis + 16) = (*(int*)((byte*)_Right + 16) - *(int*)((byte*)_Right + 12)) / 28 * 28 + *(int*)((byte*)i_ptrThis + 12);
                }
                else
                {
                    int lngCapacity;
                    if (ptrMyFirst == 0)
                    {
                        lngCapacity = 0;
                    }
                    else
                    {
                        // Capacity is (end of storage at +20 - first) / 28. A vector with no block
                        // (first is 0) counts as capacity 0, which sends any non-empty source to
                        // the reallocation path.
                        lngCapacity = (*(int*)((byte*)i_ptrThis + 20) - ptrMyFirst) / 28;
                    }
                    // Example: 2 elements held, room for 4, source holds 3. The first 2 are overwritten in
                    // place and UninitializedCopyStrings adds the third after them, with no new block.
                    if ((uint)lngNewSize <= (uint)lngCapacity)
                    {
                        int ptrSourceFirst = *(int*)((byte*)_Right + 12);
                        // ptrSourceMid splits the source at the old size. The first lngOldSize
                        // strings are assigned over live elements, and the rest are constructed in
                        // raw storage starting at the old last.
                        int ptrSourceMid = lngOldSize * 28 + ptrSourceFirst;
                        CopyStrings(ptrSourceFirst, ptrSourceMid, ptrMyFirst);
                        *(int*)((byte*)i_ptrThis + 16) = UninitializedCopyStrings(i_ptrThis, ptrSourceMid, *(int*)((byte*)_Right + 16), *(int*)((byte*)i_ptrThis + 16));
                    }
                    else
                    {
                        // Too little capacity: every held element goes through ReleaseString and the block is
                        // freed before AllocateStringVector is asked for lngCount elements. The copy happens
                        // only if AllocateStringVector returns true.
                        if (ptrMyFirst != 0)
                        {
                            std.@string* ptrEnd = (std.@string*)ptrMyLast;
                            for (std.@string* ptrItem = (std.@string*)ptrMyFirst; ptrItem != ptrEnd; ptrItem = (std.@string*)((byte*)ptrItem + 28))
                            {
                                ReleaseString(ptrItem);
                            }
                            delete((void*)(*(int*)((byte*)i_ptrThis + 12)));
                        }
                        uint lngCount = (uint)((*(int*)((byte*)_Right + 16) - *(int*)((byte*)_Right + 12)) / 28);
                        if (AllocateStringVector(i_ptrThis, lngCount))
                        {
                            *(int*)((byte*)i_ptrThis + 16) = UninitializedCopyStrings(i_ptrThis, *(int*)((byte*)_Right + 12), *(int*)((byte*)_Right + 16), *(int*)((byte*)i_ptrThis + 12));
                        }
                    }
                }
            }
        }
        return i_ptrThis;
    }

    [DebuggerStepThrough]
    internal static unsafe void FreeHandle(gcroot_TcpClient* i_ptrThis)
    {
        IntPtr handlePtr = new IntPtr(*(int*)i_ptrThis);
        GCHandle handle = (GCHandle)handlePtr;
        // As in the FileStream overload, the word is zeroed after Free, and any later conversion
        // of the record's handle throws.
        handle.Free();
        *(int*)i_ptrThis = 0;
    }

    [DebuggerStepThrough]
    internal static unsafe gcroot_TcpClient* AssignHandleTarget(gcroot_TcpClient* i_ptrThis, TcpClient i_objTarget)
    {
        IntPtr handlePtr = new IntPtr(*(int*)i_ptrThis);
        GCHandle handle = (GCHandle)handlePtr;
        handle.Target = i_objTarget;
        return i_ptrThis;
    }

    internal static unsafe TcpClient GetTcpClient(gcroot_TcpClient* i_ptrThis)
    {
        IntPtr handlePtr = new IntPtr(*(int*)i_ptrThis);
        GCHandle handle = (GCHandle)handlePtr;
        // The handle word must still be allocated here; the target is cast to TcpClient, and a
        // null target comes back as null.
        return (TcpClient)handle.Target;
    }
}
