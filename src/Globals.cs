using Boomer;

// Set by the plug-in's start-up, which is not part of this code.
internal partial class Module1
{
    internal static int g_intDebugLevel;
    internal static nint m_udtDebugLock;
    internal static uint g_fudtFMProduct;
    internal static unsafe clsUnicodeStr_Base* g_ustrPluginVersionStr;
    internal static short g_fshtFMAPIVersion;
    internal static nint g_timerQueue;
}
