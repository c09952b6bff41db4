/*
 * Tests the tagged value clsSingleVar and the value list clsMultiVar. The tests cover parsing text
 * tags into long and double, the conversions for each tag, list copy, insert, erase and teardown,
 * iterator comparison, date comparison, and copying of script items. Values sit 160 bytes apart in
 * arrays, with the tag in the first word; lists are vectors whose first pointer is at offset 12.
 * Raw fields are written at fixed offsets and read back after each Module1 call.
 */
using System;
using Boomer;
using Xunit;
using static Native;

public unsafe class VariableTests
{
    /// <summary>
    /// Makes a value with tag i_intTag and puts i_strText in the wide string at offset 60.
    /// </summary>
    private static clsSingleVar* TextVar(int i_intTag, string i_strText)
    {
        clsSingleVar* varResult = New<clsSingleVar>();
        *(int*)varResult = i_intTag;
        Module1.AssignWString((std.wstring*)((byte*)varResult + 60), Wide(i_strText));
        return varResult;
    }

    /// <summary>
    /// The long parse honours 0x and leading-0 prefixes, while the double parse reads only decimal.
    /// So "0x1A" gives 26 and 0.0, and "010" gives 8 and 10.0. Leading blanks are skipped and
    /// parsing stops at the first character it cannot use: "-12.5e1x" gives -12 and -125.0. A
    /// too-large long clamps to int.MaxValue, text without digits gives 0, and tag 9 gives 0 for
    /// both.
    /// </summary>
    [Theory]
    [InlineData(1, "0x1A", 26, 0.0)]
    [InlineData(1, "010", 8, 10.0)]
    [InlineData(4, " \t-12.5e1x", -12, -125.0)]
    [InlineData(4, "+0XfF", 255, 0.0)]
    [InlineData(1, "99999999999", int.MaxValue, 99999999999.0)]
    [InlineData(1, "abc", 0, 0.0)]
    [InlineData(9, "12", 0, 0.0)]
    public void TextTagsParseByCRules(int i_intTag, string i_strText, int i_lngExpected, double i_dblExpected)
    {
        clsSingleVar* varText = TextVar(i_intTag, i_strText);
        Assert.Equal(i_lngExpected, Module1.MVToLng(varText));
        Assert.Equal(i_dblExpected, Module1.MVToDbl(varText));
    }

    [Fact]
    public void EachTagConvertsToLongAndDouble()
    {
        // The string from GetRefToUString is not the text at offset 60. InitializeMVLng empties
        // offset 60, but that string still reads "the name" after InitializeSingleVar(false).
        clsSingleVar* varValue = TextVar(1, "text");
        Module1.AssignWString(Module1.GetRefToUString(varValue), Wide("the name"));
        Module1.InitializeMVLng(varValue, 7);
        // Tag 2 holds a long, so 7 reads back as 7 both ways.
        Assert.Equal(new[] { 2.0, 7, 7 }, new[] { *(int*)varValue, Module1.MVToLng(varValue), Module1.MVToDbl(varValue) });
        Assert.Equal("", Text(varValue, 60));
        // Tag 3 holds a double, and the long conversion truncates -2.9 toward zero, giving -2.
        Module1.InitializeMVDbl(varValue, -2.9);
        Assert.Equal(new[] { 3.0, -2, -2.9 }, new[] { *(int*)varValue, Module1.MVToLng(varValue), Module1.MVToDbl(varValue) });

        clsMultiVar* mvarTwo = New<clsMultiVar>();
        // Values are 160 bytes apart, so the range of two ends at the start plus 320.
        clsSingleVar* arrValues = (clsSingleVar*)Module1.@new(2 * 160);
        Module1.InitializeMVLng(arrValues, 1);
        Module1.InitializeMVUStr((clsSingleVar*)((byte*)arrValues + 160), Wide("two"));
        Module1.InsertRange((std.vector_clsSingleVar*)mvarTwo, Iterator<std.vector_clsSingleVar.const_iterator>(mvarTwo, 0), Iterator<std.vector_clsSingleVar.const_iterator>(null, (int)arrValues), Iterator<std.vector_clsSingleVar.const_iterator>(null, (int)arrValues + 320));
        Module1.InitializeMVMV(varValue, mvarTwo);
        // As tag 5 the value converts to 2, matching the two values inserted, and its list is not
        // empty.
        Assert.Equal(new[] { 5.0, 2, 2 }, new[] { *(int*)varValue, Module1.MVToLng(varValue), Module1.MVToDbl(varValue) });
        Assert.False(Module1.IsMultiVarEmpty(Module1.GetRefToMV(varValue)));

        Module1.InitializeMVUStr(varValue, Wide("only"));
        // Tag 6 from InitializeMVUStr converts to 1 rather than by parsing "only", and its list is
        // now empty.
        Assert.Equal(new[] { 6.0, 1, 1 }, new[] { *(int*)varValue, Module1.MVToLng(varValue), Module1.MVToDbl(varValue) });
        Assert.True(Module1.IsMultiVarEmpty(Module1.GetRefToMV(varValue)));

        clsDateTime* dtValue = New<clsDateTime>();
        *(int*)dtValue = 1000;
        Module1.InitializeMVDT(varValue, dtValue);
        // Tag 7 holds a date whose first word, 1000, both conversions return, and the words at
        // offsets 144 and 148 stay equal.
        Assert.Equal(new[] { 7.0, 1000, 1000 }, new[] { *(int*)varValue, Module1.MVToLng(varValue), Module1.MVToDbl(varValue) });
        Assert.Equal(0, *(int*)((byte*)varValue + 148) - *(int*)((byte*)varValue + 144));

        // InitializeSingleVar(false) resets the value to tag 0, which converts to 0, but keeps the
        // name; passing true also empties the name.
        Module1.InitializeSingleVar(varValue, false);
        Assert.Equal(new[] { 0.0, 0, 0 }, new[] { *(int*)varValue, Module1.MVToLng(varValue), Module1.MVToDbl(varValue) });
        Assert.Equal("the name", Text(Module1.GetRefToUString(varValue)));
        Module1.InitializeSingleVar(varValue, true);
        Assert.Equal("", Text(Module1.GetRefToUString(varValue)));
    }

    [Fact]
    public void MultiValueListsCopyInsertEraseAndEmpty()
    {
        // Three values of different tags are set up, one holding a text too long to fit inside the
        // string itself, and the source text is emptied after the insert to show that the list
        // keeps its own copy.
        clsSingleVar* arrValues = (clsSingleVar*)Module1.@new(3 * 160);
        Module1.InitializeMVLng(arrValues, 10);
        Module1.InitializeMVUStr((clsSingleVar*)((byte*)arrValues + 160), Wide("a text past the inline room"));
        Module1.InitializeMVDbl((clsSingleVar*)((byte*)arrValues + 320), 2.5);
        clsMultiVar* mvarList = New<clsMultiVar>();
        Assert.True(Module1.IsMultiVarEmpty(mvarList));
        Module1.InsertRange((std.vector_clsSingleVar*)mvarList, Iterator<std.vector_clsSingleVar.const_iterator>(mvarList, 0), Iterator<std.vector_clsSingleVar.const_iterator>(null, (int)arrValues), Iterator<std.vector_clsSingleVar.const_iterator>(null, (int)arrValues + 480));
        Module1.InitializeSingleVar((clsSingleVar*)((byte*)arrValues + 160), true);
        int ptrFirst = *(int*)((byte*)mvarList + 12);
        Assert.Equal(3, *(int*)((byte*)mvarList + 24));
        Assert.Equal("a text past the inline room", Text((std.wstring*)(*(int*)((byte*)ptrFirst + 160 + 132 + 12))));

        std.vector_clsSingleVar.iterator* iterNext = New<std.vector_clsSingleVar.iterator>();
        // Erasing the first element returns an iterator on the same list at the same address,
        // which now holds the former second value (tag 6), followed by the 2.5 double; the word at
        // offset 24 falls from 3 to 2.
        Module1.EraseMultiVarValue(mvarList, iterNext, Iterator<std.vector_clsSingleVar.iterator>(mvarList, ptrFirst));
        Assert.Equal(new[] { (int)mvarList, ptrFirst }, new[] { *(int*)iterNext, *((int*)iterNext + 1) });
        Assert.Equal(2, *(int*)((byte*)mvarList + 24));
        Assert.Equal(6, *(int*)ptrFirst);
        Assert.Equal(2.5, Module1.MVToDbl((clsSingleVar*)(ptrFirst + 160)));

        // varHolder takes a copy of the list, so demolishing mvarList empties it while varHolder
        // still converts to 2.
        clsSingleVar* varHolder = New<clsSingleVar>();
        Module1.InitializeMVMV(varHolder, mvarList);
        Module1.DemolishclsMultiVar(mvarList);
        Assert.True(Module1.IsMultiVarEmpty(mvarList));
        Assert.Equal(2, Module1.MVToLng(varHolder));

        clsSingleVar* varCopy = (clsSingleVar*)Module1.@new(160);
        // ConstructSingleVar copies varHolder into varCopy and accepts a null target. After
        // varHolder is reset, varCopy still converts to 2.
        Module1.ConstructSingleVar(null, varCopy, varHolder);
        Module1.ConstructSingleVar(null, null, varHolder);
        Module1.InitializeSingleVar(varHolder, true);
        Assert.Equal(2, Module1.MVToLng(varCopy));
    }

    [Fact]
    public void IteratorsCompareOnlyWithinOneVector()
    {
        // Each iterator carries its owning list and a position. Iterators of the same list compare
        // by position, while different owners or a null owner throw InvalidOperationException.
        clsMultiVar* mvarOne = New<clsMultiVar>();
        clsMultiVar* mvarTwo = New<clsMultiVar>();
        std.vector_clsSingleVar.const_iterator* iterA = New<std.vector_clsSingleVar.const_iterator>();
        std.vector_clsSingleVar.const_iterator* iterB = New<std.vector_clsSingleVar.const_iterator>();
        *iterA = Iterator<std.vector_clsSingleVar.const_iterator>(mvarOne, 100);
        *iterB = Iterator<std.vector_clsSingleVar.const_iterator>(mvarOne, 260);
        Assert.True(Module1.IteratorNotEqual(iterA, iterB));
        Assert.False(Module1.IteratorNotEqual(iterA, iterA));
        *iterB = Iterator<std.vector_clsSingleVar.const_iterator>(mvarTwo, 100);
        Assert.Throws<InvalidOperationException>(() => Module1.IteratorNotEqual(iterA, iterB));
        *iterA = Iterator<std.vector_clsSingleVar.const_iterator>(null, 100);
        Assert.Throws<InvalidOperationException>(() => Module1.IteratorNotEqual(iterA, iterA));
    }

    [Fact]
    public void DatesCompareBothWays()
    {
        clsDateTime* dtEarly = New<clsDateTime>();
        clsDateTime* dtLate = New<clsDateTime>();
        *(int*)dtEarly = 100;
        *(int*)dtLate = 200;
        // Both comparisons use each date's first word and hold for equal dates.
        Assert.True(Module1.LessThanOrEqual(dtEarly, dtLate));
        Assert.False(Module1.LessThanOrEqual(dtLate, dtEarly));
        Assert.True(Module1.LessThanOrEqual(dtEarly, dtEarly));
        Assert.True(Module1.GreaterThanOrEqual(dtLate, dtEarly));
        Assert.False(Module1.GreaterThanOrEqual(dtEarly, dtLate));
        Assert.True(Module1.GreaterThanOrEqual(dtLate, dtLate));
    }

    private static clsFMPScriptItem* ScriptItem(int i_intSeed)
    {
        clsFMPScriptItem* ptrItem = New<clsFMPScriptItem>();
        FillScriptItem(ptrItem, i_intSeed);
        return ptrItem;
    }

    /// <summary>
    /// Fills five words at 0, 4, 120, 124 and 132, four bytes at 128, 129, 136 and 137, and four
    /// wide strings 28 bytes apart from offset 8, all derived from i_intSeed, so items built from
    /// different seeds differ in every field.
    /// </summary>
    private static void FillScriptItem(clsFMPScriptItem* i_ptrItem, int i_intSeed)
    {
        foreach (int intOffset in new[] { 0, 4, 120, 124, 132 })
        {
            *(int*)((byte*)i_ptrItem + intOffset) = i_intSeed + intOffset;
        }
        foreach (int intOffset in new[] { 128, 129, 136, 137 })
        {
            *((byte*)i_ptrItem + intOffset) = (byte)(i_intSeed + intOffset);
        }
        foreach (int intOffset in new[] { 8, 36, 64, 92 })
        {
            Module1.AssignWString((std.wstring*)((byte*)i_ptrItem + intOffset), Wide("script item text " + (i_intSeed + intOffset)));
        }
    }

    /// <summary>
    /// Renders every field that FillScriptItem sets into one string for comparison.
    /// </summary>
    private static string Describe(clsFMPScriptItem* i_ptrItem)
    {
        string strResult = "";
        foreach (int intOffset in new[] { 0, 4, 120, 124, 132 })
        {
            strResult += *(int*)((byte*)i_ptrItem + intOffset) + ",";
        }
        foreach (int intOffset in new[] { 128, 129, 136, 137 })
        {
            strResult += *((byte*)i_ptrItem + intOffset) + ",";
        }
        return strResult + Text(i_ptrItem, 8) + Text(i_ptrItem, 36) + Text(i_ptrItem, 64) + Text(i_ptrItem, 92);
    }

    [Fact]
    public void ScriptItemListsCopyAndDestroy()
    {
        clsFMPScriptItem* ptrSource = ScriptItem(1);
        clsFMPScriptItem* ptrTarget = ScriptItem(500);
        // operator_Assign returns the target and copies every field, and self-assignment leaves
        // the source equal to the target.
        Assert.True(Module1.operator_Assign(ptrTarget, ptrSource) == ptrTarget);
        Assert.Equal(Describe(ptrSource), Describe(ptrTarget));
        Module1.operator_Assign(ptrSource, ptrSource);
        Assert.Equal(Describe(ptrTarget), Describe(ptrSource));

        std.vector_clsFMPScriptItem* ptrList = New<std.vector_clsFMPScriptItem>();
        // Items are 140 bytes apart, so three span 420 bytes.
        clsFMPScriptItem* arrItems = (clsFMPScriptItem*)Module1.@new(3 * 140);
        clsFMPScriptItem* arrCopies = (clsFMPScriptItem*)Module1.@new(3 * 140);
        for (int i = 0; i < 3; i++)
        {
            FillScriptItem((clsFMPScriptItem*)((byte*)arrItems + 140 * i), 10 * i);
        }
        // CopyScriptItems returns the end of the copied range, and an empty range copies nothing
        // and returns the destination.
        Assert.True(Module1.CopyScriptItems(arrItems, (clsFMPScriptItem*)((byte*)arrItems + 420), arrCopies) == (byte*)arrCopies + 420);
        Assert.True(Module1.CopyScriptItems(arrItems, arrItems, arrCopies) == arrCopies);
        Assert.Equal(Describe((clsFMPScriptItem*)((byte*)arrItems + 280)), Describe((clsFMPScriptItem*)((byte*)arrCopies + 280)));

        *(int*)((byte*)ptrList + 12) = (int)arrCopies;
        *(int*)((byte*)ptrList + 16) = (int)arrCopies + 420;
        *(int*)((byte*)ptrList + 20) = (int)arrCopies + 420;
        // DestroyScriptItems frees the block at the list's first pointer and zeroes the words at
        // 12, 16 and 20, and a second call on the zeroed list must not throw.
        Module1.DestroyScriptItems(ptrList);
        Assert.False(IsLive(arrCopies));
        Assert.Equal(new[] { 0, 0, 0 }, new[] { *(int*)((byte*)ptrList + 12), *(int*)((byte*)ptrList + 16), *(int*)((byte*)ptrList + 20) });
        Module1.DestroyScriptItems(ptrList);

        std.auto_ptr* ptrOwner = New<std.auto_ptr>();
        *(int*)ptrOwner = (int)arrItems;
        // DestroyAt frees the block whose pointer is in the owner's first word.
        Module1.DestroyAt(ptrOwner);
        Assert.False(IsLive(arrItems));
    }
}
