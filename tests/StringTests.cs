/*
 * Tests wide and narrow string routines on native string and vector layouts. They cover file-spec
 * path reset and teardown, path separators, concatenation expression records, vector insert,
 * assign and element access, wide whitespace checks, and copying of plug-in version text. The
 * helpers build vectors by pushing strings. They walk a vector with the first and last pointers at
 * offsets 12 and 16, in steps of 28 bytes, the size each string takes in these layouts.
 */
using System;
using Boomer;
using Xunit;
using static Native;

public unsafe class StringTests
{
    /// <summary>
    /// Builds an XFileSpec whose leading vector holds "volume" and whose six wide strings at
    /// offsets 24, 52, 80, 108, 136 and 164, each 28 bytes apart, hold different path texts.
    /// </summary>
    private static XFileSpec* MakeFileSpec()
    {
        XFileSpec* ptrSpec = New<XFileSpec>();
        Module1.PushBackWString((std.vector_wstring*)ptrSpec, Wide("volume"));
        for (int intOffset = 24; intOffset <= 164; intOffset += 28)
        {
            Module1.AssignWString((std.wstring*)((byte*)ptrSpec + intOffset), Wide("path number " + intOffset));
        }
        return ptrSpec;
    }

    [Fact]
    public void FileSpecsResetPathsOrAllAndDemolish()
    {
        XFileSpec* ptrSpec = MakeFileSpec();
        // InitializeXFileSpecPaths must keep the volume vector and the first two path strings but
        // empty the four strings from offset 80 on.
        Module1.InitializeXFileSpecPaths(ptrSpec);
        Assert.Equal("volume", Text(Module1.ElementAt((std.vector_wstring*)ptrSpec, 0)));
        Assert.Equal("path number 24", Text(ptrSpec, 24));
        Assert.Equal("path number 52", Text(ptrSpec, 52));
        Assert.Equal("", Text(ptrSpec, 80) + Text(ptrSpec, 108) + Text(ptrSpec, 136) + Text(ptrSpec, 164));

        // With argument 0, DemolishXFileSpec returns the same pointer and leaves the block live,
        // but with an empty vector (first equals last) and empty strings; with argument 1 it also
        // frees the block.
        Assert.True(Module1.DemolishXFileSpec(ptrSpec, 0) == ptrSpec);
        Assert.True(IsLive(ptrSpec));
        Assert.Equal(0, *(int*)((byte*)ptrSpec + 16) - *(int*)((byte*)ptrSpec + 12));
        Assert.Equal("", Text(ptrSpec, 24) + Text(ptrSpec, 52));

        XFileSpec* ptrOther = MakeFileSpec();
        Module1.DemolishXFileSpec(ptrOther, 1);
        Assert.False(IsLive(ptrOther));
    }

    /// <summary>
    /// A separator is appended only when the path does not already end with one. Windows adds a
    /// backslash, even to an empty path, and Posix adds a slash. URL leaves a path that already
    /// ends in a slash alone, PathStyle_FileMaker turns an empty path into "/", and the unknown
    /// style 7 leaves the path unchanged.
    /// </summary>
    [Theory]
    [InlineData(@"C:\data", (int)enumPathStyle.PathStyle_Windows, @"C:\data\")]
    [InlineData(@"C:\data\", (int)enumPathStyle.PathStyle_Windows, @"C:\data\")]
    [InlineData("a/b", (int)enumPathStyle.PathStyle_Posix, "a/b/")]
    [InlineData("a/b/", (int)enumPathStyle.PathStyle_URL, "a/b/")]
    [InlineData("", (int)enumPathStyle.PathStyle_FileMaker, "/")]
    [InlineData("", (int)enumPathStyle.PathStyle_Windows, @"\")]
    [InlineData("a/b", 7, "a/b")]
    public void AppendPathSeparatorEndsThePath(string i_strPath, int i_intStyle, string i_strExpected)
    {
        std.wstring* ustrPath = Wide(i_strPath);
        Module1.AppendPathSeparator(ustrPath, (enumPathStyle)i_intStyle);
        Assert.Equal(i_strExpected, Text(ustrPath));
        // A null path must be ignored without throwing.
        Module1.AppendPathSeparator(null, (enumPathStyle)i_intStyle);
    }

    /// <summary>
    /// Picks words 0, 1, 3, 4 and 5 of a StrCatExpr record for comparison, skipping word 2.
    /// </summary>
    private static int[] Words(StrCatExpr* i_ptrResult)
    {
        int* ptrWords = (int*)i_ptrResult;
        return new[] { ptrWords[0], ptrWords[1], ptrWords[3], ptrWords[4], ptrWords[5] };
    }

    [Fact]
    public void CategorizedBinaryOpRecordsEachForm()
    {
        std.@string* strRight = Narrow("a longer right-hand side");
        StrCatExpr* ptrFirst = New<StrCatExpr>();
        // Against an empty seed, the first record is 0, 0, then kind 2 with length 24 (the length
        // of "a longer right-hand side") and the right string's text pointer.
        Module1.CategorizedBinaryOp(ptrFirst, New<StrCatSeed>(), strRight);
        Assert.Equal(new[] { 0, 0, 2, 24, (int)Module1.GetStringText(strRight) }, Words(ptrFirst));
        StrCatExpr* ptrChar = New<StrCatExpr>();
        // Chained records start with 3 and a pointer to the previous record. A char is stored as
        // kind 1 with the char itself and 0, while a string and a C string are both kind 2 with
        // their length (3, then 4) and their text pointer.
        Module1.CategorizedBinaryOp(ptrChar, ptrFirst, (sbyte)'x');
        Assert.Equal(new[] { 3, (int)ptrFirst, 1, 'x', 0 }, Words(ptrChar));
        std.@string* strAbc = Narrow("abc");
        StrCatExpr* ptrString = New<StrCatExpr>();
        Module1.CategorizedBinaryOp(ptrString, ptrChar, strAbc);
        Assert.Equal(new[] { 3, (int)ptrChar, 2, 3, (int)Module1.GetStringText(strAbc) }, Words(ptrString));
        sbyte* cptrText = Module1.GetStringText(Narrow("four"));
        StrCatExpr* ptrText = New<StrCatExpr>();
        Module1.CategorizedBinaryOp(ptrText, ptrString, cptrText);
        Assert.Equal(new[] { 3, (int)ptrString, 2, 4, (int)cptrText }, Words(ptrText));
    }

    /// <summary>
    /// Builds a wide-string vector by pushing each text in order.
    /// </summary>
    private static std.vector_wstring* WideVector(params string[] i_arrTexts)
    {
        std.vector_wstring* ptrVector = New<std.vector_wstring>();
        foreach (string strText in i_arrTexts)
        {
            Module1.PushBackWString(ptrVector, Wide(strText));
        }
        return ptrVector;
    }

    /// <summary>
    /// Joins a vector's strings, each followed by ";", by stepping a raw pointer from the first
    /// element to the last in 28-byte steps; i_bolWide chooses wide or narrow reading.
    /// </summary>
    private static string Join(void* i_ptrVector, bool i_bolWide = false)
    {
        string strResult = "";
        for (int ptrItem = *(int*)((byte*)i_ptrVector + 12); ptrItem != *(int*)((byte*)i_ptrVector + 16); ptrItem += 28)
        {
            strResult += (i_bolWide ? Text((std.wstring*)ptrItem) : Text((std.@string*)ptrItem)) + ";";
        }
        return strResult;
    }

    [Fact]
    public void InsertRangeAndElementAtOnWideStringVectors()
    {
        std.vector_wstring* ptrVector = WideVector("first", "last");
        std.vector_wstring* ptrSource = WideVector("a string longer than the inline room", "b");
        int ptrSourceFirst = *(int*)((byte*)ptrSource + 12);
        // Inserts both source elements before the target's second element; the source range ends
        // at first + 56, two 28-byte elements on.
        Module1.InsertRange(ptrVector, Iterator<std.vector_wstring.const_iterator>(ptrVector, *(int*)((byte*)ptrVector + 12) + 28), Iterator<std.vector_wstring.iterator>(ptrSource, ptrSourceFirst), Iterator<std.vector_wstring.iterator>(ptrSource, ptrSourceFirst + 56));
        Assert.Equal("first;a string longer than the inline room;b;last;", Join(ptrVector, true));
        Assert.Equal("last", Text(Module1.ElementAt(ptrVector, 3)));
        // Index 4 is one past the last of four elements and must throw.
        Assert.Throws<InvalidOperationException>(() => Module1.ElementAt(ptrVector, 4));
        // After the source vector is released, element 1 still reads the long text, so the insert
        // gave the target its own copy.
        Module1.ReleaseWStringVector(ptrSource);
        Assert.Equal("a string longer than the inline room", Text(Module1.ElementAt(ptrVector, 1)));
    }

    /// <summary>
    /// Allocates room for i_intCapacity strings and copies each text in with
    /// UninitializedCopyStrings, storing the returned end as the new last pointer at offset 16; a
    /// capacity of 0 leaves the vector unallocated.
    /// </summary>
    private static std.vector_string* NarrowVector(int i_intCapacity, params string[] i_arrTexts)
    {
        std.vector_string* ptrVector = New<std.vector_string>();
        if (i_intCapacity > 0)
        {
            Module1.AllocateStringVector(ptrVector, (uint)i_intCapacity);
            foreach (string strText in i_arrTexts)
            {
                int ptrText = (int)Narrow(strText);
                *(int*)((byte*)ptrVector + 16) = Module1.UninitializedCopyStrings(ptrVector, ptrText, ptrText + 28, *(int*)((byte*)ptrVector + 16));
            }
        }
        return ptrVector;
    }

    [Fact]
    public void AssignStringVectorTakesEachPath()
    {
        // Assigning three strings into four keeps the same block at offset 12, shrinking in place.
        std.vector_string* ptrThree = NarrowVector(3, "one", "two", "a third string past the inline room");
        std.vector_string* ptrShrunk = NarrowVector(4, "w", "x", "y", "z");
        int ptrBlock = *(int*)((byte*)ptrShrunk + 12);
        Module1.AssignStringVector(ptrShrunk, ptrThree);
        Assert.Equal("one;two;a third string past the inline room;", Join(ptrShrunk));
        Assert.Equal(ptrBlock, *(int*)((byte*)ptrShrunk + 12));

        // Two strings with room for four: growing within the capacity also keeps the block.
        std.vector_string* ptrGrown = NarrowVector(4, "w", "x");
        ptrBlock = *(int*)((byte*)ptrGrown + 12);
        Module1.AssignStringVector(ptrGrown, ptrThree);
        Assert.Equal("one;two;a third string past the inline room;", Join(ptrGrown));
        Assert.Equal(ptrBlock, *(int*)((byte*)ptrGrown + 12));

        // Room for only one forces a new block, and an unallocated vector also takes the full
        // copy.
        std.vector_string* ptrSmall = NarrowVector(1, "w");
        Module1.AssignStringVector(ptrSmall, ptrThree);
        Assert.Equal("one;two;a third string past the inline room;", Join(ptrSmall));
        std.vector_string* ptrNone = New<std.vector_string>();
        Module1.AssignStringVector(ptrNone, ptrThree);
        Assert.Equal(Join(ptrThree), Join(ptrNone));

        // Self-assignment returns the target with its contents unchanged, and assigning an empty
        // vector empties it.
        Assert.True(Module1.AssignStringVector(ptrThree, ptrThree) == ptrThree);
        Assert.Equal("one;two;a third string past the inline room;", Join(ptrThree));
        Module1.AssignStringVector(ptrThree, New<std.vector_string>());
        Assert.Equal("", Join(ptrThree));
    }

    [Fact]
    public void IsWSpaceKnowsEachRange()
    {
        // These must count as wide whitespace, including lone code points and both ends of ranges
        // such as U+2000 to U+200A and U+2028 to U+2029.
        foreach (char chrSpace in "\t\r \u0085\u00A0\u1680\u180E\u2000\u200A\u200C\u2028\u2029\u202F\u205F\u3000")
        {
            Assert.True(Module1.IsWSpace(chrSpace), ((int)chrSpace).ToString("X4"));
        }
        // Neighbours just outside those ranges, a letter and U+FEFF must not count; the code in
        // hex is the failure message.
        foreach (char chrOther in "\u0008\u000Ea\u200B\u200D\u2030\uFEFF")
        {
            Assert.False(Module1.IsWSpace(chrOther), ((int)chrOther).ToString("X4"));
        }
    }

    [Fact]
    public void TextObjectsTakeTextAndVersionInfo()
    {
        clsUnicodeStr_UTF8* ptrText = New<clsUnicodeStr_UTF8>();
        // SetUTF8Text must keep non-ASCII text intact in the wide string at offset 468.
        Module1.SetUTF8Text(ptrText, Wide("héllo"));
        Assert.Equal("héllo", Text(ptrText, 468));

        // The version source holds three strings at offsets 304, 332 and 360, four words from 388,
        // and a byte at 404.
        clsUnicodeStr_Base* ptrVersion = New<clsUnicodeStr_Base>();
        Module1.AssignWString((std.wstring*)((byte*)ptrVersion + 304), Wide("Plug-in"));
        Module1.AssignWString((std.wstring*)((byte*)ptrVersion + 332), Wide("1.2"));
        Module1.AssignWString((std.wstring*)((byte*)ptrVersion + 360), Wide("build"));
        int[] arrWords = { 5, 7, 1000, 2000 };
        for (int i = 0; i < 4; i++)
        {
            *(int*)((byte*)ptrVersion + 388 + 4 * i) = arrWords[i];
        }
        *((byte*)ptrVersion + 404) = 1;
        clsUnicodeStr_Base* ptrCopy = New<clsUnicodeStr_Base>();
        // With g_ustrPluginVersionStr null the copy stays empty, and copying the source onto
        // itself must keep its text. After that, every field of the source reaches the copy.
        Module1.g_ustrPluginVersionStr = null;
        Module1.CopyPluginVersionInfo(ptrCopy);
        Assert.Equal("", Text(ptrCopy, 304));
        Module1.g_ustrPluginVersionStr = ptrVersion;
        Module1.CopyPluginVersionInfo(ptrVersion);
        Module1.CopyPluginVersionInfo(ptrCopy);
        Module1.g_ustrPluginVersionStr = null;
        Assert.Equal("Plug-in|1.2|build", Text(ptrCopy, 304) + "|" + Text(ptrCopy, 332) + "|" + Text(ptrCopy, 360));
        Assert.Equal("Plug-in", Text(ptrVersion, 304));
        for (int i = 0; i < 4; i++)
        {
            Assert.Equal(arrWords[i], *(int*)((byte*)ptrCopy + 388 + 4 * i));
        }
        Assert.Equal(1, *((byte*)ptrCopy + 404));
    }
}
