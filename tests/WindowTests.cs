/*
 * Runs Module1 dialog and window routines against raw structs made with New, and reaches each
 * managed Form through a GCHandle value stored behind a window pointer inside the struct. Each
 * test writes struct fields at fixed byte offsets, calls the routines, then checks which controls
 * were invalidated, whether forms closed or were disposed, and whether the window field was
 * zeroed. Globals such as g_fudtFMProduct are set before the calls that read them, so the order of
 * those assignments matters.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Boomer;
using Xunit;
using static Native;

public unsafe class WindowTests
{
    /// <summary>
    /// Reads the first int behind the window pointer as a GCHandle value and returns the Form it
    /// targets, so the pointer must still be live.
    /// </summary>
    private static Form FormOf(int i_ptrWindow)
    {
        return (Form)GCHandle.FromIntPtr((System.IntPtr)(*(int*)i_ptrWindow)).Target;
    }

    /// <summary>
    /// Collects control names in the order their Invalidated events fire; only controls already on
    /// the form get a handler, so call this after the window is built.
    /// </summary>
    private static List<string> WatchItems(Form i_objForm)
    {
        List<string> lstReached = new List<string>();
        foreach (Control objItem in i_objForm.Controls)
        {
            objItem.Invalidated += (sender, e) => lstReached.Add(((Control)sender).Name);
        }
        return lstReached;
    }

    [Fact]
    public void MacRomanDialogItemsAreReachedInOrder()
    {
        clsUnicodeStr_MacRoman* ptrDialog = New<clsUnicodeStr_MacRoman>();
        Module1.UpdateMacRomanDialogItems(ptrDialog);
        Module1.MakeMacRomanWindow(ptrDialog);
        // The int at offset 848 holds the window pointer that MakeMacRomanWindow filled in.
        List<string> lstReached = WatchItems(FormOf(*(int*)((byte*)ptrDialog + 848)));
        Module1.UpdateMacRomanDialogItems(ptrDialog);
        Assert.Equal("113 112 100 101 103 104 105 106 113 112", string.Join(" ", lstReached));
        lstReached.Clear();
        *((byte*)ptrDialog + 882) = 1;
        Module1.RefreshMacRomanDialogItems(ptrDialog);
        Assert.Equal("113 112 103 104 105 106 113 112", string.Join(" ", lstReached));

        int ptrWindow = *(int*)((byte*)ptrDialog + 848);
        Form objForm = FormOf(ptrWindow);
        bool bolClosed = false;
        objForm.FormClosed += (sender, e) => bolClosed = true;
        *((byte*)ptrDialog + 881) = 1;
        // With product value 3, the close only clears byte 881 and keeps both the form and the
        // window field.
        Module1.g_fudtFMProduct = 3;
        Module1.CloseMacRomanDialog(ptrDialog);
        Assert.Equal(0, *((byte*)ptrDialog + 881));
        Assert.Equal(ptrWindow, *(int*)((byte*)ptrDialog + 848));
        Assert.False(bolClosed || objForm.IsDisposed);
        Module1.g_fudtFMProduct = 1;
        Module1.CloseMacRomanDialog(ptrDialog);
        Assert.True(bolClosed && objForm.IsDisposed);
        Assert.Equal(0, *(int*)((byte*)ptrDialog + 848));
        Assert.False(IsLive((void*)ptrWindow));
        int intOpenForms = Application.OpenForms.Count;
        // A third close, with the field already zero, must leave every open form alone.
        Module1.CloseMacRomanDialog(ptrDialog);
        Assert.Equal(0, *(int*)((byte*)ptrDialog + 848));
        Assert.Equal(intOpenForms, Application.OpenForms.Count);
    }

    [Fact]
    public void UserMenuFormIsClosedUnlessTheHostForbids()
    {
        clsLADialog* ptrDialog = New<clsLADialog>();
        Module1.g_fudtFMProduct = 1;
        Module1.g_ustrPluginVersionStr = New<clsUnicodeStr_Base>();
        // Version word 5 stops FormClosed from firing while 0 lets it fire; either way the form is
        // disposed and offset 56 is zeroed.
        foreach (int intVersionWord in new[] { 5, 0 })
        {
            *(int*)((byte*)Module1.g_ustrPluginVersionStr + 388) = intVersionWord;
            Module1.MakeLADialogWindow(ptrDialog);
            int ptrWindow = *(int*)((byte*)ptrDialog + 56);
            Form objForm = FormOf(ptrWindow);
            bool bolClosed = false;
            objForm.FormClosed += (sender, e) => bolClosed = true;
            Module1.DemolishUserMenuForm(ptrDialog);
            Assert.Equal(intVersionWord != 5, bolClosed);
            Assert.True(objForm.IsDisposed);
            Assert.Equal(0, *(int*)((byte*)ptrDialog + 56));
            Assert.False(IsLive((void*)ptrWindow));
        }
        // With no version string, demolishing an already cleared dialog must keep the field zero
        // and change no open form.
        Module1.g_ustrPluginVersionStr = null;
        int intOpenForms = Application.OpenForms.Count;
        Module1.DemolishUserMenuForm(ptrDialog);
        Assert.Equal(0, *(int*)((byte*)ptrDialog + 56));
        Assert.Equal(intOpenForms, Application.OpenForms.Count);
    }

    [Fact]
    public void UCS2TimerUpdatesItem107OfItsOwner()
    {
        Form objForm = new Form();
        Label objItem = new Label { Name = "107" };
        objForm.Controls.Add(objItem);
        objForm.Show();
        int intPainted = 0;
        objItem.Paint += (sender, e) => intPainted++;
        clsDynamicWindow* ptrWindow = New<clsDynamicWindow>();
        *(int*)ptrWindow = Handle(objForm);
        clsUnicodeStr_UCS2* ptrOwner = New<clsUnicodeStr_UCS2>();
        XTimer* ptrTimer = New<XTimer>();
        // A null timer, and then a timer with no owner, must each return without painting
        // anything.
        Module1.clsUnicodeStr_UCS2_OnUCS2Update(null);
        Module1.clsUnicodeStr_UCS2_OnUCS2Update(ptrTimer);
        *(int*)((byte*)ptrTimer + 8) = (int)ptrOwner;
        Module1.clsUnicodeStr_UCS2_OnUCS2Update(ptrTimer);
        *(int*)((byte*)ptrOwner + 64) = (int)ptrWindow;
        // Invalidate only queues a paint, so the count stays 0 until the update makes item 107
        // paint at once.
        objItem.Invalidate();
        Assert.Equal(0, intPainted);
        Module1.clsUnicodeStr_UCS2_OnUCS2Update(ptrTimer);
        Assert.Equal(1, intPainted);
        Module1.DemolishDynamicWindow(ptrWindow);
    }
}
