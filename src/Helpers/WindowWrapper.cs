/*
 * Wraps a raw native window handle as an IWin32Window, so it can be passed as the owner when
 * showing WinForms dialogs.
 */
using System.Windows.Forms;

namespace QuaveVex.Revit.XRAY.Helpers
{
    public class WindowWrapper : IWin32Window
    {
        private nint _hwnd;

        public WindowWrapper(nint handle)
        {
            this._hwnd = handle;
        }

        public nint Handle
        {
            get
            {
                return this._hwnd;
            }
        }
    }
}
