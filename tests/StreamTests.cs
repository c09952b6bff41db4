/*
 * Tests stream seeking and end checks, buffered file flushing, sending of pending protocol data,
 * release of native blocks, and simple flag setters on layout objects and windows. Each test
 * builds a native object with New, writes fields at fixed byte offsets, calls one Module1 routine
 * and reads the offsets back. SeekTo is the shared helper: it sets a stream's position, seeks, and
 * returns the new position.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Boomer;
using Xunit;
using static Native;

public unsafe class StreamTests
{
    /// <summary>
    /// Writes i_lngStart into the position word at offset 16, requires SeekStream to report
    /// success, and returns the position it left there.
    /// </summary>
    private static long SeekTo(XStream* i_ptrStream, long i_lngStart, long i_lngOffset, int i_intDir)
    {
        *(long*)((byte*)i_ptrStream + 16) = i_lngStart;
        Assert.True(Module1.SeekStream(i_ptrStream, i_lngOffset, i_intDir));
        return *(long*)((byte*)i_ptrStream + 16);
    }

    [Fact]
    public void SeekStreamStaysWithinTheLength()
    {
        XStream* ptrStream = New<XStream>();
        *(long*)((byte*)ptrStream + 8) = 100;
        // The length word at offset 8 is 100, and a name is cached in the string at offset 24 so
        // the test can check that seeking empties it.
        Module1.AssignWString((std.wstring*)((byte*)ptrStream + 24), Wide("cached name"));
        // The expected values trace clamping to the range 0..100. Direction 0 counts from the
        // start (40, and 140 clamps to 100). Direction 1 counts back from the length, ignoring the
        // offset's sign (100-30 gives 70 for both 30 and -30, and 100 gives 0). Direction 2 counts
        // from the current position (90+20 clamps to 100, 10-20 clamps to 0, 50-20 gives 30). The
        // unknown direction 9 leaves the start of 50.
        Assert.Equal(new long[] { 40, 100, 70, 70, 0, 100, 0, 30, 50 }, new[] {
            SeekTo(ptrStream, 0, 40, 0), SeekTo(ptrStream, 0, 140, 0),
            SeekTo(ptrStream, 0, 30, 1), SeekTo(ptrStream, 0, -30, 1), SeekTo(ptrStream, 0, 100, 1),
            SeekTo(ptrStream, 90, 20, 2), SeekTo(ptrStream, 10, -20, 2), SeekTo(ptrStream, 50, -20, 2),
            SeekTo(ptrStream, 50, 10, 9) });
        // Seeking must have emptied the cached name.
        Assert.Equal("", Text(ptrStream, 24));
        // The last seek left the position at 50, which is not the end, while seeking 0 back from
        // the length reaches 100, which IsAtEndOfStream reports as the end.
        Assert.False(Module1.IsAtEndOfStream(ptrStream));
        SeekTo(ptrStream, 0, 0, 1);
        Assert.True(Module1.IsAtEndOfStream(ptrStream));
    }

    [Fact]
    public void FlushFileStreamWritesTheBufferOnce()
    {
        string strPath = Path.GetTempFileName();
        using (FileStream objFile = new FileStream(strPath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
        {
            // The block gets a flag byte of 1 at 328, the FileStream handle at 332, the word at
            // 324 set to 1 and a count of 3 at 340, but no buffer pointer yet at 336.
            XFileStream* ptrStream = New<XFileStream>();
            byte* ptrBuffer = (byte*)Module1.@new(16);
            System.Runtime.InteropServices.Marshal.Copy(Encoding.ASCII.GetBytes("abcdef"), 0, (IntPtr)ptrBuffer, 6);
            *((byte*)ptrStream + 328) = 1;
            *(int*)((byte*)ptrStream + 332) = Handle(objFile);
            *(int*)((byte*)ptrStream + 324) = 1;
            *(int*)((byte*)ptrStream + 340) = 3;
            // With no buffer pointer set, neither flush writes anything.
            Module1.FlushFileStream(ptrStream);
            Module1.FlushFileStream(ptrStream);
            Assert.Equal("", File.ReadAllText(strPath));
            *(int*)((byte*)ptrStream + 336) = (int)ptrBuffer;
            // Once offset 336 points at "abcdef", the two flushes together write only the first 3
            // bytes, the count at 340, so the file reads "abc".
            Module1.FlushFileStream(ptrStream);
            Module1.FlushFileStream(ptrStream);
            Assert.Equal("abc", File.ReadAllText(strPath));

            *(int*)((byte*)ptrStream + 324) = 2;
            *(int*)((byte*)ptrStream + 344) = 6;
            *((byte*)ptrStream + 329) = 1;
            // With 324 set to 2, a count of 6 at 344 and the byte at 329 set to 1, the two flushes
            // append all six bytes just once, giving "abcabcdef", and the byte at 329 is expected
            // back at 0.
            Module1.FlushFileStream(ptrStream);
            Module1.FlushFileStream(ptrStream);
            Assert.Equal("abcabcdef", File.ReadAllText(strPath));
            Assert.Equal(0, *((byte*)ptrStream + 329));
        }
        File.Delete(strPath);
    }

    [Fact]
    public void ProtocolSendsPendingDataOnce()
    {
        // A loopback listener on a port the system chooses gives a connected client and server
        // pair, so whatever the protocol's client sends can be read on the server side.
        TcpListener objListener = new TcpListener(IPAddress.Loopback, 0);
        objListener.Start();
        using (TcpClient objClient = new TcpClient())
        {
            objClient.Connect(IPAddress.Loopback, ((IPEndPoint)objListener.LocalEndpoint).Port);
            using (TcpClient objServer = objListener.AcceptTcpClient())
            {
                // The client's handle goes in at offset 336, and the byte at 304 is set to 1
                // before any data arrives.
                clsUnicodeStr_MacRoman* ptrProtocol = New<clsUnicodeStr_MacRoman>();
                *(int*)((byte*)ptrProtocol + 336) = Handle(objClient);
                *((byte*)ptrProtocol + 304) = 1;
                bool* bolInTranscript = New<bool>();
                *bolInTranscript = true;
                // A non-empty chunk leaves the byte at 468 at 0 and the transcript flag true,
                // while an empty chunk sets 468 to 1 and clears the flag.
                Module1.OnMacRomanDataReceived(ptrProtocol, Narrow("peer"), Narrow("ignored"), bolInTranscript);
                Assert.Equal(0, *((byte*)ptrProtocol + 468));
                Assert.True(*bolInTranscript);
                Module1.OnMacRomanDataReceived(ptrProtocol, Narrow("peer"), Narrow(""), bolInTranscript);
                Assert.Equal(1, *((byte*)ptrProtocol + 468));
                Assert.False(*bolInTranscript);

                // Text queued in the string at offset 88 is what FlushPendingData sends, while
                // received chunks are appended into the string at offset 440, building "more
                // data".
                std.@string* strPending = (std.@string*)((byte*)ptrProtocol + 88);
                Module1.AppendString(strPending, Narrow("pending text"));
                Module1.OnMacRomanDataReceived(ptrProtocol, Narrow("peer"), Narrow("more "), bolInTranscript);
                Module1.OnMacRomanDataReceived(ptrProtocol, Narrow("peer"), Narrow("data"), bolInTranscript);
                // After the flush, the transcript flag must be true again and the byte at 312 must
                // be 0.
                Module1.FlushPendingData((clsGenericProtocol*)ptrProtocol);
                Assert.True(*bolInTranscript);
                Assert.Equal("more data", Text((std.@string*)((byte*)ptrProtocol + 440)));
                Assert.Equal(0, *((byte*)ptrProtocol + 312));
                // Closing the client ends the server's stream so ReadToEnd returns, and the server
                // must have received the pending text exactly once.
                objClient.Close();
                Assert.Equal("pending text", new StreamReader(objServer.GetStream()).ReadToEnd());
            }
        }
        objListener.Stop();
    }

    [Fact]
    public void NativeBlocksAreGivenBack()
    {
        // ReleaseParameterExtractor must free the block held in the extractor's first word, and
        // must also accept an extractor whose first word was never set.
        clsParameterExtractor* ptrExtractor = New<clsParameterExtractor>();
        void* ptrBlock = Module1.@new(64);
        *(int*)ptrExtractor = (int)ptrBlock;
        Module1.ReleaseParameterExtractor(ptrExtractor);
        Assert.False(IsLive(ptrBlock));
        Module1.ReleaseParameterExtractor(New<clsParameterExtractor>());

        // Both row-vector holders keep their block pointer in the first word, each release must
        // free that block, and releasing holders that were never filled must not throw.
        fmx.RowVectAutoPtr* ptrAuto = New<fmx.RowVectAutoPtr>();
        std.auto_ptr_RowVect* ptrHolder = New<std.auto_ptr_RowVect>();
        void* ptrRows = Module1.@new(32);
        *(int*)ptrHolder = (int)ptrRows;
        Module1.ReleaseRowVect(ptrHolder);
        Assert.False(IsLive(ptrRows));
        *(int*)ptrAuto = (int)Module1.@new(32);
        Module1.ReleaseRowVectAutoPtr(ptrAuto);
        Assert.False(IsLive((void*)*(int*)ptrAuto));
        Module1.ReleaseRowVectAutoPtr(New<fmx.RowVectAutoPtr>());
        Module1.ReleaseRowVect(New<std.auto_ptr_RowVect>());

        // The threshold lies between API versions 51 and 52: 52 counts as version 11.0 or later
        // and 51 does not.
        Module1.g_fshtFMAPIVersion = 51;
        Assert.False(Module1.RunningUnderFM_11_0_Plus());
        Module1.g_fshtFMAPIVersion = 52;
        Assert.True(Module1.RunningUnderFM_11_0_Plus());
    }

    [Fact]
    public void LayoutObjectsAndWindowFlags()
    {
        clsDWLayoutObject* ptrObject = New<clsDWLayoutObject>();
        // AddLayoutObjectFlags ORs into the word at offset 104, so 0x5 then 0x12 gives 0x17.
        Module1.AddLayoutObjectFlags(ptrObject, 0x5);
        Module1.AddLayoutObjectFlags(ptrObject, 0x12);
        Assert.Equal(0x17, *(int*)((byte*)ptrObject + 104));
        // GetLayoutObjectState reads the byte at offset 244, where 0 gives false and 2 gives true.
        Assert.False(Module1.GetLayoutObjectState(ptrObject));
        *((byte*)ptrObject + 244) = 2;
        Assert.True(Module1.GetLayoutObjectState(ptrObject));

        clsDynamicWindow* ptrWindow = New<clsDynamicWindow>();
        // SetDynamicWindowFlag stores its bool as the byte at offset 34.
        Module1.SetDynamicWindowFlag(ptrWindow, true);
        Assert.Equal(1, *((byte*)ptrWindow + 34));
        Module1.SetDynamicWindowFlag(ptrWindow, false);
        Assert.Equal(0, *((byte*)ptrWindow + 34));
    }
}
