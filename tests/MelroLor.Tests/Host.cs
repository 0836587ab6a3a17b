using Microsoft.Office.Interop.Outlook.StandIn;

namespace MelroLor.Tests
{
    /// <summary>
    /// Does Outlook's part for a test: the stand-in application and the add-in loaded into it.
    /// </summary>
    public sealed class Host
    {
        public const string OutlookUser = "alice@localhost";

        public readonly OutlookApplication Outlook = new OutlookApplication(OutlookUser);
        public readonly ThisAddIn AddIn;
        public readonly DalnoTixRibbon Ribbon;

        public Host()
        {
            AddIn = new ThisAddIn(Outlook);
            Ribbon = (DalnoTixRibbon)AddIn.RequestRibbonExtensibility();
            AddIn.RaiseStartup();
        }
    }
}
