using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;

namespace MelroLor.Support
{
    /// <summary>
    /// Modal browser for a social sign-in. It opens the provider's login url; the sign-in ends in a
    /// navigation whose query carries "username" and "password" (the trusted password the server
    /// issued). That navigation is not loaded: its values become the result and the dialog closes
    /// with OK. Closing the window before that gives Cancel.
    /// </summary>
    public class SocialWebView : Form
    {
        private readonly WebView2 webView;
        private SocialAuthInfo result;

        public SocialWebView(ref string url)
        {
            webView = new WebView2
            {
                Dock = DockStyle.Fill,
                // The default data folder is next to the host's executable, which is not writable
                // for Outlook, so the browser data goes to the user's local application data.
                CreationProperties = new CoreWebView2CreationProperties
                {
                    UserDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MelroLor", "WebView2")
                }
            };
            webView.NavigationStarting += OnNavigationStarting;

            ClientSize = new System.Drawing.Size(600, 700);
            StartPosition = FormStartPosition.CenterParent;
            ShowIcon = false;
            ShowInTaskbar = false;
            Controls.Add(webView);

            webView.Source = new Uri(url);
        }

        /// <summary>
        /// Null unless the dialog ended with OK.
        /// </summary>
        public SocialAuthInfo GetResult()
        {
            return result;
        }

        private void OnNavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            Dictionary<string, string> query = ParseQuery(new Uri(e.Uri).Query);
            if (query.TryGetValue("username", out string username) && query.TryGetValue("password", out string password))
            {
                e.Cancel = true;
                result = new SocialAuthInfo
                {
                    username = username,
                    password = password
                };
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
        }

        /// <summary>
        /// "?a=1&amp;b=x%20y" gives a = "1" and b = "x y"; a name given twice keeps its last value.
        /// </summary>
        private static Dictionary<string, string> ParseQuery(string query)
        {
            var values = new Dictionary<string, string>();
            foreach (string pair in query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = pair.Split(new[] { '=' }, 2);
                string value = parts.Length > 1 ? parts[1] : "";
                values[Uri.UnescapeDataString(parts[0].Replace('+', ' '))] = Uri.UnescapeDataString(value.Replace('+', ' '));
            }
            return values;
        }
    }
}
