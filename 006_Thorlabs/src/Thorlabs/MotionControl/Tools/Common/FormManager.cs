/*
 * Shows dialogs owned by a native window handle that RegisterParent stores once and every later
 * call shares.
 */
using System;
using System.Windows.Forms;

namespace Thorlabs.MotionControl.Tools.Common
{
    public static class FormManager
    {
        static IntPtr _parent = IntPtr.Zero;

        public static IntPtr Parent { get { return _parent; } }

        public static void RegisterParent(IntPtr parent)
        {
            _parent = parent;
        }

        /// <summary>
        /// Form and CommonDialog already have an instance ShowDialog(), which C# prefers over this
        /// extension, so it must be called as FormManager.ShowDialog(form).
        /// </summary>
        public static DialogResult ShowDialog(this Form form)
        {
            NativeWindow parent = new NativeWindow();
            parent.AssignHandle(_parent);
            DialogResult result = form.ShowDialog(parent);
            parent.ReleaseHandle();
            return result;
        }

        public static DialogResult ShowDialog(this CommonDialog form)
		{
			NativeWindow parent = new NativeWindow();
            parent.AssignHandle(_parent);
            DialogResult result = form.ShowDialog(parent);
            // Unlike the Form overload, this one disposes the dialog, so it cannot be shown again.
            form.Dispose();
            parent.ReleaseHandle();
            return result;
        }
    }
}
