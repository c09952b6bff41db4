/*
 * Test helpers that build and read native objects through Module1's own heap, so every block lies
 * below 2 GB and its address fits the 32-bit words the code stores. Wide and Narrow lay out
 * strings that Text reads back through Module1's own accessors. IsLive checks whether delete has
 * given a block back, and Handle and Iterator build the handle and iterator words that Module1's
 * members take.
 */
using System;
using System.Runtime.InteropServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Native objects for the tests, made with Module1's own heap.
internal static unsafe class Native
{
    [DllImport("libc")]
    private static extern int msync(IntPtr addr, UIntPtr length, int flags);

    internal static T* New<T>() where T : unmanaged
    {
        // @new maps fresh anonymous pages, so the struct starts with every field 0.
        return (T*)Module1.@new((uint)sizeof(T));
    }

    internal static std.wstring* Wide(string i_strText)
    {
        std.wstring* ustrResult = New<std.wstring>();
        foreach (char chrNext in i_strText)
        {
            Module1.AppendWStringChar(ustrResult, chrNext);
        }
        return ustrResult;
    }

    internal static string Text(std.wstring* i_ustrThis)
    {
        return new string(Module1.GetWStringText(i_ustrThis));
    }

    internal static string Text(void* i_ptrObject, int i_intOffset)
    {
        return Text((std.wstring*)((byte*)i_ptrObject + i_intOffset));
    }

    internal static std.@string* Narrow(string i_strText)
    {
        std.@string* strResult = New<std.@string>();
        byte* ptrText = (byte*)strResult + 4;
        // Texts over 15 bytes get their own buffer, whose address goes at +4 and whose length goes
        // at +24; shorter ones stay inline at +4.
        if (i_strText.Length > 15)
        {
            // The extra byte is the trailing zero, already there from @new's zero fill.
            ptrText = (byte*)Module1.@new((uint)i_strText.Length + 1);
            *(int*)((byte*)strResult + 4) = (int)ptrText;
            *(int*)((byte*)strResult + 24) = i_strText.Length;
        }
        for (int i = 0; i < i_strText.Length; i++)
        {
            // The cast keeps only each char's low 8 bits.
            ptrText[i] = (byte)i_strText[i];
        }
        *(int*)((byte*)strResult + 20) = i_strText.Length;
        return strResult;
    }

    internal static string Text(std.@string* i_strThis)
    {
        return new string(Module1.GetStringText(i_strThis), 0, (int)Module1.GetStringLength(i_strThis));
    }

    /// <summary>
    /// Whether a block from @new is still mapped, that is, not given back.
    /// </summary>
    internal static bool IsLive(void* i_ptrBlock)
    {
        // msync on the 16-byte header succeeds only while its page is mapped, so it fails once
        // delete has unmapped the block.
        return msync((IntPtr)((byte*)i_ptrBlock - 16), (UIntPtr)16u, 4) == 0;
    }

    internal static int Handle(object i_objTarget)
    {
        // The GCHandle keeps the target alive until whatever takes the int frees it, as
        // CloseHandle does.
        return (int)GCHandle.ToIntPtr(GCHandle.Alloc(i_objTarget));
    }

    /// <summary>
    /// An iterator of the vector at i_ptrVector: +0 the vector, +4 the element.
    /// </summary>
    internal static T Iterator<T>(void* i_ptrVector, int i_ptrElement) where T : unmanaged
    {
        // These are the same two words AssignMultiVar writes into its iterators.
        T iterResult = default(T);
        *(int*)&iterResult = (int)i_ptrVector;
        *((int*)&iterResult + 1) = i_ptrElement;
        return iterResult;
    }
}
