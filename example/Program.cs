/*
 * Reads a number text and a path from the command line, or uses defaults, builds native objects on
 * the stub heap, fills them through Module1's helpers and prints what the conversion, path and
 * stream helpers return.
 */
using System;
using Boomer;

// Runs a few of Module1's helpers on native objects made with @new and prints what they return.
// Usage: mono Example.exe [number text] [Windows path]
internal static class Program
{
    private static unsafe std.wstring* MakeWideString(string i_strText)
    {
        // The block from @new is zero-filled, so it is already an empty wide string with length 0
        // and inline storage. Each appended char may move the text to a heap block.
        std.wstring* ustrResult = (std.wstring*)Module1.@new((uint)sizeof(std.wstring));
        foreach (char chrNext in i_strText)
        {
            Module1.AppendWStringChar(ustrResult, chrNext);
        }
        return ustrResult;
    }

    private static unsafe int Main(string[] args)
    {
        string strNumber = args.Length > 0 ? args[0] : "0x1A";
        string strPath = args.Length > 1 ? args[1] : @"C:\data";

        // The variable gets 1 in its first word and the number text in its wide-string slot at +60
        // before it is passed to MVToLng and MVToDbl.
        clsSingleVar* varText = (clsSingleVar*)Module1.@new((uint)sizeof(clsSingleVar));
        *(int*)varText = 1;
        Module1.AssignWString((std.wstring*)((byte*)varText + 60), MakeWideString(strNumber));
        Console.WriteLine("MVToLng(\"{0}\") = {1}", strNumber, Module1.MVToLng(varText));
        Console.WriteLine("MVToDbl(\"{0}\") = {1}", strNumber, Module1.MVToDbl(varText));

        std.wstring* ustrPath = MakeWideString(strPath);
        Module1.AppendPathSeparator(ustrPath, enumPathStyle.PathStyle_Windows);
        Console.WriteLine("AppendPathSeparator(\"{0}\") = \"{1}\"", strPath, new string(Module1.GetWStringText(ustrPath)));

        // The zeroed stream gets the path length as its 64-bit value at +8 before SeekStream. The
        // 64-bit word at +16 is then printed as the result.
        XStream* ptrStream = (XStream*)Module1.@new((uint)sizeof(XStream));
        *(long*)((byte*)ptrStream + 8) = strPath.Length;
        Module1.SeekStream(ptrStream, 3, 1);
        Console.WriteLine("SeekStream(3 from the end of {0}) = {1}, at end: {2}", strPath.Length, *(long*)((byte*)ptrStream + 16), Module1.IsAtEndOfStream(ptrStream));
        return 0;
    }
}
