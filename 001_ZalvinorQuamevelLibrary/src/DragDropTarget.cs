using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Zalvinor.Quamevel.Library
{
    /// <summary>
    /// Sequential layout keeps x then y as two 32-bit ints, matching the native POINTL passed by
    /// value.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct POINTL
    {
        public int x;
        public int y;
    }

    /// <summary>
    /// OLE IDropTarget
    /// </summary>
    [ComImport, Guid("00000122-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IOleDropTarget
    {
        /// <summary>
        /// The method order must match the native IDropTarget vtable. PreserveSig returns the int
        /// as the HRESULT, where 0 is S_OK.
        /// </summary>
        [PreserveSig]
        int OleDragEnter([In, MarshalAs(UnmanagedType.Interface)] object pDataObj, [In] int grfKeyState, [In] POINTL pt, [In, Out] ref int pdwEffect);

        [PreserveSig]
        int OleDragOver([In] int grfKeyState, [In] POINTL pt, [In, Out] ref int pdwEffect);

        [PreserveSig]
        int OleDragLeave();

        [PreserveSig]
        int OleDrop([In, MarshalAs(UnmanagedType.Interface)] object pDataObj, [In] int grfKeyState, [In] POINTL pt, [In, Out] ref int pdwEffect);
    }

    /// <summary>
    /// 원격 창에 떨어뜨린 파일을 소유 화면의 DragDrop 처리로 넘긴다. 원격 창 핸들은 소유 화면의 ownerHandle 로 기록한다.
    /// </summary>
    public class DragDropTarget : IOleDropTarget
    {
        private const int DROPEFFECT_COPY = 1;
        private readonly Form owner;
        private readonly IntPtr remoteHandle;

        public DragDropTarget(Form owner, IntPtr remoteHandle)
        {
            this.owner = owner;
            this.remoteHandle = remoteHandle;
        }

        public int OleDragEnter(object pDataObj, int grfKeyState, POINTL pt, ref int pdwEffect)
        {
            // Copy is offered whatever the key state, so a drop never turns into a move.
            pdwEffect = DROPEFFECT_COPY;
            return 0;
        }

        public int OleDragOver(int grfKeyState, POINTL pt, ref int pdwEffect)
        {
            pdwEffect = DROPEFFECT_COPY;
            return 0;
        }

        public int OleDragLeave()
        {
            return 0;
        }

        public int OleDrop(object pDataObj, int grfKeyState, POINTL pt, ref int pdwEffect)
        {
            pdwEffect = DROPEFFECT_COPY;
            // A raw COM data object is wrapped so WinForms handlers can read it through
            // IDataObject.
            Drop(pDataObj as IDataObject ?? new DataObject(pDataObj), grfKeyState, pt.x, pt.y);
            return 0;
        }

        /// <summary>
        /// 소유 화면의 ownerHandle 을 원격 창 핸들로 두고 DragDrop 이벤트를 발생시킨다.
        /// </summary>
        public void Drop(IDataObject data, int keyState, int x, int y)
        {
            Type type = owner.GetType();
            // ToInt32 needs the handle to fit in 32 bits, and ownerHandle receives its decimal
            // text.
            string handle = remoteHandle.ToInt32().ToString();
            PropertyInfo property = type.GetProperty("ownerHandle", BindingFlags.Public | BindingFlags.Static);
            // Looks for a public static property first, then a field. If the owner type has
            // neither, nothing is recorded and the event is still raised.
            if (property != null)
                property.SetValue(null, handle);
            else
                type.GetField("ownerHandle", BindingFlags.Public | BindingFlags.Static)?.SetValue(null, handle);

            DragEventArgs e = new DragEventArgs(data, keyState, x, y, DragDropEffects.Copy, DragDropEffects.Copy);
            MethodInfo onDragDrop = typeof(Control).GetMethod("OnDragDrop", BindingFlags.Instance | BindingFlags.NonPublic);
            // Invoke runs on the UI thread and blocks until the DragDrop handlers return.
            // ownerHandle is set beforehand so the handlers can read it. OnDragDrop is reached
            // through reflection because it is protected.
            owner.Invoke(new Action(() => onDragDrop.Invoke(owner, new object[] { e })));
        }
    }
}
