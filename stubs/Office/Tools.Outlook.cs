// Stand-in for host code (VSTO runtime, Microsoft.Office.Tools.Outlook), not the real library.
// The host (Outlook's stand-in or a test) constructs the add-in and raises its events.
using System;

namespace Microsoft.Office.Tools.Outlook
{
    public abstract class OutlookAddInBase
    {
        protected OutlookAddInBase(Microsoft.Office.Interop.Outlook.Application application)
        {
            Application = application;
        }

        /// <summary>The host application.</summary>
        public Microsoft.Office.Interop.Outlook.Application Application { get; }

        public event EventHandler Startup;
        public event EventHandler Shutdown;

        protected virtual Microsoft.Office.Core.IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            return null;
        }

        // Called by the host (the runtime's part).
        public void RaiseStartup() => Startup?.Invoke(this, EventArgs.Empty);

        public void RaiseShutdown() => Shutdown?.Invoke(this, EventArgs.Empty);

        public Microsoft.Office.Core.IRibbonExtensibility RequestRibbonExtensibility() => CreateRibbonExtensibilityObject();
    }
}
