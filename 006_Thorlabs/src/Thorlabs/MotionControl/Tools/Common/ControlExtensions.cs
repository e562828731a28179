/*
 * Runs a delegate on a control's UI thread. From another thread the call goes through Invoke or
 * BeginInvoke; otherwise the code runs directly on the caller's thread.
 */
using System.Windows.Forms;

namespace Thorlabs.MotionControl.Tools.Common
{
    public static class ControlExtensions
    {
        /// <summary>
        /// From a worker thread this queues the code and returns at once; on the UI thread the code
        /// runs synchronously before this returns.
        /// </summary>
        public static void BeginInvokeToUI(this Control control, System.Action code)
        {
            if (control.InvokeRequired)
            {
                control.BeginInvoke(code);
            }
            else
            {
                code();
            }
        }

        public static T InvokeToUIReturn<T>(this Control control, System.Func<T> code)
        {
            if (control != null && control.InvokeRequired)
            {
                return (T) control.Invoke(code);
            }
            else
            {
                return code();
            }
        }

        public static void InvokeToUI(this Control control, System.Action code)
        {
            if (control.InvokeRequired)
            {
                control.Invoke(code);
            }
            else
            {
                code();
            }
        }
    }
}
