/*
 * Gives native objects WinForms dialog windows. MakeDynamicWindow builds and shows a Form with one
 * label per item number, pins it with a GCHandle stored in a fresh clsDynamicWindow block, and
 * returns that block's address as an int. The Make*Window methods create the window only while
 * their slot is zero, so later calls reuse it. The item methods find the Form again through the
 * handle. DemolishDynamicWindow disposes the Form if needed, then frees the handle and zeroes the
 * slot.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Boomer;

// The plug-in's dialog windows. A clsDynamicWindow keeps the GCHandle of its Form at +0, and an
// item is a child control whose Name is its number.
internal partial class Module1
{
    private static readonly int[] s_arrMacRomanItems = { 100, 101, 103, 104, 105, 106, 112, 113 };

    private static unsafe int MakeDynamicWindow(int[] i_arrItems)
    {
        Form objForm = new Form();
        foreach (int intItem in i_arrItems)
        {
            // Top is taken from the count before the label is added, so labels stack 24 pixels
            // apart and the third item sits at 48.
            objForm.Controls.Add(new Label { Name = intItem.ToString(), Text = intItem.ToString(), Top = objForm.Controls.Count * 24 });
        }
        clsDynamicWindow* ptrWindow = (clsDynamicWindow*)@new((uint)sizeof(clsDynamicWindow));
        *(int*)ptrWindow = (int)GCHandle.ToIntPtr(GCHandle.Alloc(objForm));
        objForm.Show();
        return (int)ptrWindow;
    }

    private static unsafe Form GetWindowForm(long i_ptrWindow)
    {
        return (Form)GCHandle.FromIntPtr((IntPtr)(*(int*)i_ptrWindow)).Target;
    }

    private static Control GetWindowItem(long i_ptrWindow, int i_intItem)
    {
        // ControlCollection's string indexer gives null when no control has that key, so the three
        // item methods throw NullReferenceException for an unknown number.
        return GetWindowForm(i_ptrWindow).Controls[i_intItem.ToString()];
    }

    internal static unsafe void MakeLADialogWindow(clsLADialog* i_ptrThis)
    {
        if (*(int*)((byte*)i_ptrThis + 56) == 0)
        {
            *(int*)((byte*)i_ptrThis + 56) = MakeDynamicWindow(new int[0]);
        }
    }

    internal static unsafe void MakeMacRomanWindow(clsUnicodeStr_MacRoman* i_ptrThis)
    {
        if (*(int*)((byte*)i_ptrThis + 848) == 0)
        {
            *(int*)((byte*)i_ptrThis + 848) = MakeDynamicWindow(s_arrMacRomanItems);
        }
    }

    internal static void CloseDynamicWindow(uint i_ptrWindow)
    {
        GetWindowForm(i_ptrWindow).Close();
    }

    internal static unsafe void DemolishDynamicWindow(clsDynamicWindow* i_ptrThis)
    {
        GCHandle handle = GCHandle.FromIntPtr((IntPtr)(*(int*)i_ptrThis));
        Form objForm = (Form)handle.Target;
        // A shown Form that was closed through CloseDynamicWindow is already disposed, hence the
        // check before Dispose.
        if (!objForm.IsDisposed)
        {
            objForm.Dispose();
        }
        handle.Free();
        *(int*)i_ptrThis = 0;
    }

    internal static void InvalidateWindowItem(long i_ptrWindow, int i_intItem)
    {
        GetWindowItem(i_ptrWindow, i_intItem).Invalidate();
    }

    internal static void RefreshWindowItem(long i_ptrWindow, int i_intItem)
    {
        GetWindowItem(i_ptrWindow, i_intItem).Refresh();
    }

    internal static void UpdateWindowItem(uint i_ptrWindow, int i_intItem)
    {
        GetWindowItem(i_ptrWindow, i_intItem).Update();
    }
}
