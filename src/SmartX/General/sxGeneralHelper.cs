using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace SmartX.General
{
    public static class sxGeneralHelper
    {
        /// <summary>
        /// The UI thread, recorded by the form that owns it.
        /// </summary>
        public static Thread MainSTAThread { get; set; }

        /// <summary>
        /// Off the UI thread, queues the calling method on the control with args and returns
        /// true. On the UI thread returns false, so the caller goes on itself.
        /// </summary>
        public static bool QueueSafeInvoke(Control control, object[] args)
        {
            if (!control.InvokeRequired)
                return false;

            MethodBase caller = new StackFrame(1).GetMethod();
            control.BeginInvoke(new MethodInvoker(() => caller.Invoke(control, args)));
            return true;
        }
    }
}
