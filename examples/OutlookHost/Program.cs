using System;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using MelroLor;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook.StandIn;

namespace OutlookHost
{
    /// <summary>
    /// Does Outlook's part, with the stand-in of stubs/Office: loads the add-in as the VSTO runtime
    /// does, loads both ribbons and prints what the ribbon callbacks answer for each control. It
    /// starts signed out; given "user:password" of a user of the server replacement, it then signs
    /// in as the login page would (a WPF page, which does not run here) and starts Outlook again.
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            UserSettingsProvider.Clear();
            RunOutlook("signed out", () => { });
            if (args.Length > 0)
            {
                string[] credentials = args[0].Split(new[] { ':' }, 2);
                RunOutlook("signed in", () => SignIn(credentials[0], credentials[1]));
            }
        }

        private static void RunOutlook(string title, Action beforeStartup)
        {
            Console.WriteLine($"== Outlook starts, {title} ==");
            var addIn = new ThisAddIn(new OutlookApplication(Environment.UserName));
            IRibbonExtensibility ribbon = addIn.RequestRibbonExtensibility();
            beforeStartup();
            // The add-in installs a UI context for Outlook's UI thread, whose message loop runs it;
            // this program runs no loop, so its own calls (the blocking sign-in) go on without it.
            addIn.RaiseStartup();
            SynchronizationContext.SetSynchronizationContext(null);

            foreach (string ribbonId in new[] { "Microsoft.Outlook.Explorer", "Microsoft.Outlook.Appointment" })
            {
                Console.WriteLine(ribbonId);
                XElement customUI = XDocument.Parse(ribbon.GetCustomUI(ribbonId)).Root;
                Call(ribbon, customUI.Attribute("onLoad").Value, new RibbonUI());
                foreach (XElement control in customUI.Descendants().Where(e => e.Attribute("id") != null))
                {
                    var ribbonControl = new RibbonControl(control.Attribute("id").Value);
                    object Answer(string callback) =>
                        control.Attribute(callback) == null ? null : Call(ribbon, control.Attribute(callback).Value, ribbonControl);
                    Console.WriteLine($"  {control.Name.LocalName} {ribbonControl.Id}: label \"{Answer("getLabel")}\", " +
                        $"visible {Answer("getVisible") ?? true}, image {(Answer("getImage") != null ? "yes" : "no")}");
                }
            }
            addIn.RaiseShutdown();
        }

        private static object Call(object target, string callback, params object[] args)
        {
            return target.GetType().GetMethod(callback).Invoke(target, args);
        }

        private static void SignIn(string user, string password)
        {
            var client = new DalnoTixWebClient();
            var auth = client.SignIn(new AuthInfo { username = user, password = password }).GetAwaiter().GetResult();
            if (auth.error != null)
            {
                Console.WriteLine("Sign-in failed: " + auth.error.message);
                return;
            }
            UserSettings settings = UserSettingsProvider.GetSettings();
            settings.Server = client.GetServer();
            settings.UserName = user;
            settings.AccessToken = auth.obj.access_token;
            settings.RefreshToken = auth.obj.refresh_token;
            settings.SetTokenExpirationDate(auth.obj.expires_in);
            settings.StayLogged = true;
            settings.Save();
        }
    }
}
