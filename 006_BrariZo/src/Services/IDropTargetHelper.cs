/*
 * Binds the shell's drop target helper COM interface: ComImport with this IID and the IUnknown
 * layout lets the runtime cast a native object to it and call its methods.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace BrariZo.Services
{
    /// <summary>
    /// Provides native IDragDropHelper handling
    /// </summary>
    [ComImport]
    [ComVisible(true)]
    [Guid("4657278B-411B-11D2-839A-00C04FD918D0")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDropTargetHelper
    {
        /// <summary>
        /// The method order must match the native vtable. The point is passed by reference as a
        /// Win32Point, and effect carries the drop effect flags.
        /// </summary>
        void DragEnter([In] nint hwndTarget, [In, MarshalAs(UnmanagedType.Interface)] IDataObject dataObject, [In] ref Win32Point pt, [In] int effect);

        void DragLeave();

        void DragOver([In] ref Win32Point pt, [In] int effect);

        void Drop([In, MarshalAs(UnmanagedType.Interface)] IDataObject dataObject, [In] ref Win32Point pt, [In] int effect);

        void Show([In] bool show);
    }
}
