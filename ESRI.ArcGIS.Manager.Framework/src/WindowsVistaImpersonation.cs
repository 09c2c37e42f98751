using System;

namespace ESRI.ArcGIS.Manager.Framework
{
    /// <summary>
    /// Runs the code between Impersonate and UndoImpersonation as the web application's own
    /// account (for the files and configurations it changes) rather than as the signed-in user.
    /// The Manager here runs in one process account (no per-request Windows impersonation), so
    /// that account is already in effect: both calls leave the thread's identity as it is.
    /// </summary>
    public class WindowsVistaImpersonation : IDisposable
    {
        public WindowsVistaImpersonation()
            : this(false)
        {
        }

        /// <param name="remoteMachine">The work reaches another machine (e.g. a remote services host).</param>
        public WindowsVistaImpersonation(bool remoteMachine)
        {
        }

        public void Impersonate()
        {
        }

        public void UndoImpersonation()
        {
        }

        public void Dispose()
        {
            UndoImpersonation();
        }
    }
}
