/*
 * Code-behind for several WPF CustomControl forms, three of which only load their XAML.
 * ConferenceSettingsForm gives its ConferenceSettingsViewModel the add-in's settings, version,
 * license, config and server info. When the view model raises OnRequestToScroll, the form searches
 * its visual tree for the first element with a validation error, then scrolls to it and focuses
 * it. ConnectionForm fills a server combo box from the default address and the saved user setting.
 * On Finish or Enter it validates the text, calls the reset handler if the server changed, then
 * asks the web client for server info and either stores it and reports success or shows a
 * connection error.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MelroLor.WPFControls
{
    public partial class ConferenceSettingsGuestSettings : CustomControl
    {
        public ConferenceSettingsGuestSettings()
        {
            InitializeComponent();
        }
    }
}

namespace MelroLor.WPFControls
{
    public partial class ConferenceSettingsOtherSettings : CustomControl
    {
        public ConferenceSettingsOtherSettings()
        {
            InitializeComponent();
        }
    }
}

namespace MelroLor.WPFControls
{
    public partial class ConferenceSettingsScheduleSelector_V550 : CustomControl
    {
        public ConferenceSettingsScheduleSelector_V550()
        {
            InitializeComponent();
        }
    }
}

namespace MelroLor.WPFControls
{
    using Models;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using MelroLor.WPFControls.Model.ConferenceSettings;
    using MelroLor.WPFControls.ViewModel;

    public partial class ConferenceSettingsForm : CustomControl
    {
        /// <summary>
        /// Assumes the XAML sets a ConferenceSettingsViewModel as DataContext during
        /// InitializeComponent; otherwise the as-cast yields null and the subscription throws.
        /// </summary>
        public ConferenceSettingsForm()
        {
            this.InitializeComponent();
            (this.DataContext as ConferenceSettingsViewModel).OnRequestToScroll += ScrollToFirstError;
        }

        public ConferenceSettingsForm(Conference conference, AppointmentScheduleData appointmentData, bool isUpdate = false)
        {
            ConferenceConfig config = Globals.ThisAddIn.GetConferenceConfig();
            ServerInfo serverInfo = Globals.ThisAddIn.GetServerInfo();
            License license = Globals.ThisAddIn.GetLicense();

            this.InitializeComponent();

            // The view model's onFinish callback forwards to onSuccess, and onCancel closes the
            // form with a null event argument; the conference is passed on by reference.
            this.DataContext = new ConferenceSettingsViewModel(Globals.ThisAddIn.GetServerSettings (), Globals.ThisAddIn.GetServerVersion(), license, config, serverInfo, ref conference, appointmentData, isUpdate, onFinish: () =>
            {
                onSuccess?.Invoke();
            },
            onCancel: () =>
            {
                CloseForm(this, null);
            });
            (this.DataContext as ConferenceSettingsViewModel).OnRequestToScroll += ScrollToFirstError;
        }

        public void ScrollToFirstError()
        {
            // Searches from this control downward, so the first error in child order wins.
            var errorElement = FindFirstErrorElement(this);
            if (errorElement != null)
            {
                errorElement.BringIntoView();
                (errorElement as IInputElement)?.Focus();
            }
        }

        /// <summary>
        /// Depth-first, pre-order search: each child is tested before its own children are
        /// searched, and the parent passed in is never tested itself. Returns null when no
        /// descendant has an error.
        /// </summary>
        private FrameworkElement FindFirstErrorElement(DependencyObject parent)
        {
            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);

                if (Validation.GetHasError(child))
                {
                    return child as FrameworkElement;
                }

                var result = FindFirstErrorElement(child);
                if (result != null)
                    return result;
            }
            return null;
        }
    }
}

namespace MelroLor.WPFControls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;

    public partial class ConnectionForm : CustomControl
    {
        private readonly string defaultServer;
        private readonly Auth auth;
        private readonly DalnoTixWebClient apiClient;
        /// <summary>
        /// Stays null until SetResetHandler is called, in which case a server change triggers
        /// nothing.
        /// </summary>
        private Action resetHandler;

        public ConnectionForm(ref Auth authObject, ref DalnoTixWebClient client)
        {
            this.defaultServer = Globals.ThisAddIn.GetDefaultServerAddress();
            this.auth = authObject;
            this.apiClient = client;

            InitializeComponent();
            InitializeUI();
        }

        /// <summary>
        /// The handler runs when the user submits a server other than the current one.
        /// </summary>
        public void SetResetHandler(Action handler)
        {
            this.resetHandler = handler;
        }

        private void InitializeUI()
        {
            // An empty default address adds no entry; a non-empty one becomes the first item and
            // is selected.
            if (this.defaultServer.Length > 0)
            {
                var index = this.cbCF_ServerList.Items.Add(this.defaultServer);
                this.cbCF_ServerList.SelectedIndex = index;
            }

            var settings = UserSettingsProvider.GetSettings();
            // The saved server is added only if it is non-empty and differs from the default,
            // which avoids a duplicate entry; it is not selected.
            if (settings.Server.Length > 0 && settings.Server != this.defaultServer)
            {
                this.cbCF_ServerList.Items.Add(settings.Server);
            }
            if (this.cbCF_ServerList.Items.Count == 0)
            {
                // The template must be applied before Template.FindName can locate the dropdown
                // toggle, which is disabled while the list is empty.
                this.cbCF_ServerList.ApplyTemplate();
                var toggleButton = (ToggleButton)this.cbCF_ServerList.Template.FindName("toggleButton", this.cbCF_ServerList);
                if (toggleButton != null)
                {
                    toggleButton.IsEnabled = false;
                }
            }

            // No selection means no default address was available, so the user is directed to type
            // one.
            if (this.cbCF_ServerList.SelectedIndex == -1)
            {
                this.cbCF_ServerList.Focus();
            }
        }
        protected override void OnButtonFinish(object sender, RoutedEventArgs e)
        {
            ProcessInput();
        }

        protected void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                this.ProcessInput();
            }
        }

        private async void ProcessInput()
        {
            try
            {
                // Pushes the combo box text to its binding source so validation runs before
                // GetHasError is checked.
                this.Validate();
                if (Validation.GetHasError(this.cbCF_ServerList))
                {
                    this.GlobalErrorPanel.Visibility = Visibility.Visible;
                    this.GlobalErrorText.Text = Validation.GetErrors(this.cbCF_ServerList)[0].ErrorContent as string;
                    return;
                }

                // Keeps the button disabled while the request runs so the user cannot start a
                // second submit.
                this.connectionFormNextButton.IsEnabled = false;
                string server = this.cbCF_ServerList.Text.Trim();
                // The trimmed text is compared before it is assigned, so the reset handler runs
                // only on a real change; for example, " a " becomes "a", which matches "a" and
                // does not trigger a reset.
                if (server != this.auth.server)
                {
                    this.resetHandler?.Invoke();
                }
                this.auth.server = server;

                this.apiClient.SetServer(this.auth.server);
                var response = await this.apiClient.GetServerInfo();
                if (response.obj != null)
                {
                    Globals.ThisAddIn.SetServerInfo(response.obj);
                    this.onSuccess?.Invoke();
                }
                else
                {
                    this.GlobalErrorPanel.Visibility = Visibility.Visible;
                    this.GlobalErrorText.Text = Properties.Errors.NoConnectionError;
                    // Clears the client's server after a failed lookup, so it does not keep
                    // pointing at the unreachable address.
                    apiClient.SetServer("");
                }
                this.connectionFormNextButton.IsEnabled = true;
            }
            catch (Exception ex)
            {
                // Because the method is async void, exceptions are logged here instead of being
                // raised to the caller.
                ThisAddIn.logger?.Error(ex);
            }
        }

        private void Validate()
        {
            this.GlobalErrorText.Text = "";
            this.GlobalErrorPanel.Visibility = Visibility.Collapsed;
            // A disabled combo box skips the source update, so its current bound value is used
            // as-is.
            if (this.cbCF_ServerList.IsEnabled)
            {
                var chbindingExpr = this.cbCF_ServerList.GetBindingExpression(ComboBox.TextProperty);
                chbindingExpr.UpdateSource();
            }
        }
    }
}
