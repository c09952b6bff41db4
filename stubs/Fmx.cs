// Stand-in for the host application's plug-in API types (fmx) and its row-vector release.
using System.Runtime.InteropServices;

namespace fmx
{
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct RowVect { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct RowVectAutoPtr { }
}

internal partial class Module1
{
    /// <summary>
    /// The host's release of a row vector: the block goes back to the heap.
    /// </summary>
    internal static unsafe void DeleteRowVect(uint i_ptrRowVect)
    {
        delete((void*)i_ptrRowVect);
    }
}
