/*
 * Declares the native object types as empty structs whose StructLayout Size is their only content,
 * so sizeof gives the byte count that @new allocates and pointers to them can be cast and offset
 * in Module1. The enum lists the path styles passed to AppendPathSeparator.
 */
using System.Runtime.InteropServices;

// The plug-in's native object types. Each is only its size: Module1 reaches the fields through byte offsets.

namespace Boomer
{
    // Handle slots: +0 holds the value of an allocated GCHandle.
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct gcroot_ValueType { }
    /// <summary>
    /// Each handle slot is 4 bytes, so a GCHandle value kept there is cut to 32 bits, as the int
    /// casts in Windows.cs and StopXTimer also do.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct gcroot_FileSystemInfoArray { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct gcroot_FileStream { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct gcroot_TcpClient { }

    [StructLayout(LayoutKind.Sequential, Size = 24)] internal struct StrCatExpr { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct StrCatSeed { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct clsDateTime { }
    [StructLayout(LayoutKind.Sequential, Size = 28)] internal struct clsMultiVar { }
    /// <summary>
    /// 160 bytes, equal to VARIABLE_SIZE, the stride used to walk vectors of variables.
    /// CopyConstructSingleVar's last slot, a 4-byte clsDateTime, starts at +156.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 160)] internal struct clsSingleVar { }
    [StructLayout(LayoutKind.Sequential, Size = 140)] internal struct clsFMPScriptItem { }
    [StructLayout(LayoutKind.Sequential, Size = 192)] internal struct XFileSpec { }
    [StructLayout(LayoutKind.Sequential, Size = 60)] internal struct clsLADialog { }
    [StructLayout(LayoutKind.Sequential, Size = 36)] internal struct clsDynamicWindow { }
    [StructLayout(LayoutKind.Sequential, Size = 248)] internal struct clsDWLayoutObject { }
    [StructLayout(LayoutKind.Sequential, Size = 408)] internal struct clsUnicodeStr_Base { }
    [StructLayout(LayoutKind.Sequential, Size = 496)] internal struct clsUnicodeStr_UTF8 { }
    [StructLayout(LayoutKind.Sequential, Size = 68)] internal struct clsUnicodeStr_UCS2 { }
    /// <summary>
    /// Its last three words, +336, +340 and +344, are the handles SendProtocolData tests to choose
    /// TCP, UDP or SSL.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 348)] internal struct clsGenericProtocol { }
    [StructLayout(LayoutKind.Sequential, Size = 884)] internal struct clsUnicodeStr_MacRoman { }
    [StructLayout(LayoutKind.Sequential, Size = 16)] internal struct XTimer { }
    [StructLayout(LayoutKind.Sequential, Size = 80)] internal struct XStream { }
    [StructLayout(LayoutKind.Sequential, Size = 348)] internal struct XFileStream { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct clsParameterExtractor { }

    /// <summary>
    /// No explicit values, so they number from 0 and PathStyle_Windows is 3.
    /// </summary>
    internal enum enumPathStyle
    {
        PathStyle_FileMaker,
        PathStyle_Posix,
        PathStyle_URL,
        PathStyle_Windows
    }
}
