// Stand-in for the C runtime that the plug-in links against: the heap (operator new and delete),
// wcstol, wcstod and the invalid-parameter handler; strlen is libc's own. Blocks lie below 2 GB
// because the code keeps addresses in 32-bit words.
using System;
using System.Globalization;
using System.Runtime.InteropServices;

internal partial class Module1
{
    [DllImport("libc", SetLastError = true)]
    private static extern IntPtr mmap(IntPtr addr, UIntPtr length, int prot, int flags, int fd, IntPtr offset);

    [DllImport("libc")]
    private static extern int munmap(IntPtr addr, UIntPtr length);

    [DllImport("libc")]
    internal static extern unsafe uint strlen(sbyte* i_cptrText);

    private const int PROT_READ_WRITE = 3;
    private const int MAP_PRIVATE_ANONYMOUS = 0x22;
    private const long HEAP_LIMIT = 0x80000000L;
    private const int HEADER_SIZE = 16;
    private static long s_lngNextHint = 0x10000000L;
    private static readonly object s_objHeapLock = new object();

    /// <summary>
    /// A zero-filled block of i_lngSize bytes below 0x80000000. The mapped size sits in a header
    /// before the block, for delete.
    /// </summary>
    internal static unsafe void* @new(uint i_lngSize)
    {
        long lngMapped = (i_lngSize + HEADER_SIZE + 4095L) & ~4095L;
        lock (s_objHeapLock)
        {
            for (int intTry = 0; intTry < 4096; intTry++)
            {
                if (s_lngNextHint + lngMapped > HEAP_LIMIT)
                {
                    s_lngNextHint = 0x10000000L;
                }
                IntPtr ptrHint = new IntPtr(s_lngNextHint);
                IntPtr ptrBlock = mmap(ptrHint, new UIntPtr((ulong)lngMapped), PROT_READ_WRITE, MAP_PRIVATE_ANONYMOUS, -1, IntPtr.Zero);
                if (ptrBlock == new IntPtr(-1))
                {
                    throw new OutOfMemoryException("mmap failed: " + Marshal.GetLastWin32Error());
                }
                long lngAddress = ptrBlock.ToInt64();
                if (lngAddress + lngMapped <= HEAP_LIMIT)
                {
                    s_lngNextHint = lngAddress + lngMapped;
                    *(long*)lngAddress = lngMapped;
                    return (byte*)lngAddress + HEADER_SIZE;
                }
                munmap(ptrBlock, new UIntPtr((ulong)lngMapped));
                s_lngNextHint += 0x1000000L;
            }
        }
        throw new OutOfMemoryException("no address below 2 GB");
    }

    internal static unsafe void delete(void* i_ptrBlock)
    {
        if (i_ptrBlock != null)
        {
            byte* ptrStart = (byte*)i_ptrBlock - HEADER_SIZE;
            munmap((IntPtr)ptrStart, new UIntPtr((ulong)*(long*)ptrStart));
        }
    }

    /// <summary>
    /// Placement delete: the memory belongs to the caller.
    /// </summary>
    internal static unsafe void delete(void* i_ptrBlock, void* i_ptrPlace)
    {
    }

    private static int DigitValue(char i_chrDigit)
    {
        if (i_chrDigit >= '0' && i_chrDigit <= '9') return i_chrDigit - '0';
        if (i_chrDigit >= 'a' && i_chrDigit <= 'z') return i_chrDigit - 'a' + 10;
        if (i_chrDigit >= 'A' && i_chrDigit <= 'Z') return i_chrDigit - 'A' + 10;
        return 99;
    }

    /// <summary>
    /// C rules: leading white space, a sign, then for radix 0 "0x" hex, a leading 0 octal, else
    /// decimal. Stops at the first non-digit; no digits gives 0 and overflow clamps.
    /// </summary>
    internal static unsafe int wcstol(char* i_uchrText, int i_ptrEnd, int i_intRadix)
    {
        char* ptrChar = i_uchrText;
        while (*ptrChar == ' ' || (*ptrChar >= '\t' && *ptrChar <= '\r'))
        {
            ptrChar++;
        }
        bool bolNegative = *ptrChar == '-';
        if (*ptrChar == '-' || *ptrChar == '+')
        {
            ptrChar++;
        }
        if ((i_intRadix == 0 || i_intRadix == 16) && ptrChar[0] == '0' && (ptrChar[1] == 'x' || ptrChar[1] == 'X') && DigitValue(ptrChar[2]) < 16)
        {
            ptrChar += 2;
            i_intRadix = 16;
        }
        else if (i_intRadix == 0)
        {
            i_intRadix = ptrChar[0] == '0' ? 8 : 10;
        }
        long lngValue = 0;
        for (; DigitValue(*ptrChar) < i_intRadix; ptrChar++)
        {
            lngValue = Math.Min(lngValue * i_intRadix + DigitValue(*ptrChar), 1L + int.MaxValue);
        }
        if (bolNegative)
        {
            lngValue = -lngValue;
        }
        return (int)Math.Max(int.MinValue, Math.Min(int.MaxValue, lngValue));
    }

    /// <summary>
    /// The value of the longest leading decimal number (after white space), else 0.
    /// </summary>
    internal static unsafe double wcstod(char* i_uchrText, int i_ptrEnd)
    {
        string strText = new string(i_uchrText).TrimStart(' ', '\t', '\n', '\v', '\f', '\r');
        int intPos = 0;
        if (intPos < strText.Length && (strText[intPos] == '+' || strText[intPos] == '-')) intPos++;
        int intDigits = 0;
        for (; intPos < strText.Length && strText[intPos] >= '0' && strText[intPos] <= '9'; intPos++) intDigits++;
        if (intPos < strText.Length && strText[intPos] == '.')
        {
            for (intPos++; intPos < strText.Length && strText[intPos] >= '0' && strText[intPos] <= '9'; intPos++) intDigits++;
        }
        if (intDigits == 0)
        {
            return 0.0;
        }
        int intEnd = intPos;
        if (intPos < strText.Length && (strText[intPos] == 'e' || strText[intPos] == 'E'))
        {
            intPos++;
            if (intPos < strText.Length && (strText[intPos] == '+' || strText[intPos] == '-')) intPos++;
            int intExpStart = intPos;
            for (; intPos < strText.Length && strText[intPos] >= '0' && strText[intPos] <= '9'; intPos++) { }
            if (intPos > intExpStart) intEnd = intPos;
        }
        return double.Parse(strText.Substring(0, intEnd), NumberStyles.Float, CultureInfo.InvariantCulture);
    }

    internal static void _invalid_parameter_noinfo()
    {
        throw new InvalidOperationException("invalid parameter");
    }
}
