/*
 * Drives a login panel that offers password sign-in, provider sign-in buttons, or a disabled
 * notice, depending on what the server reports. InitializeUI resets the panel and starts two
 * unawaited async loaders: one builds the provider buttons from the sign-in manifest, the other
 * applies server settings. Both sign-in paths end in SetUpAuthResult, which copies tokens into the
 * shared Auth object, stores or clears them in user settings, configures the API client and raises
 * onSuccess.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using MelroLor.Properties;
using MelroLor.Support;
using WebRequest = System.Net.WebRequest;

namespace MelroLor.WPFControls
{
    /// <summary>
    /// Interaction logic for LoginForm.xaml
    /// </summary>
	public partial class LoginForm : CustomControl
	{
		/// <summary>
		/// Shared with the caller: SetUpAuthResult writes new tokens into this same object instead
		/// of replacing it, so other holders see them.
		/// </summary>
		private readonly Auth auth;
		private readonly DalnoTixWebClient apiClient;
		private ValidationRule passLengthValidator;
		/// <summary>
		/// Maps each provider network id, also stored in its button's Tag, to that provider's login
		/// URL.
		/// </summary>
		private Dictionary<string, string> socialButtons;

		public LoginForm(ref Auth authObject, ref DalnoTixWebClient client)
		{
			auth = authObject;
			apiClient = client;
			InitializeComponent();
			InitializeValidators();
			socialButtons = new Dictionary<string, string>();
		}

		public override void InitializeUI()
		{
			ResetGlobalErrorState();
			// The dictionary and the button panel are cleared together because each call rebuilds
			// both, and Add would throw on an id already present.
			socialButtons.Clear();
			SimpleLogin.Visibility = Visibility.Visible;
			DisabledContentPanel.Visibility = Visibility.Collapsed;
			SocialLogin.Visibility = Visibility.Collapsed;
			SocialLoginTitle.Visibility = Visibility.Collapsed;
			SocialLogin.Children.Clear();
			// InitAuthMethods runs synchronously up to its first await, so the client points at
			// auth.server before InitServerSettings sends requests; the two then finish in either
			// order.
			InitAuthMethods();
			InitServerSettings();
			ServerAddress.Text = auth.server;
		}

		private async void InitServerSettings()
		{
			try
			{
				UserSettings settings = UserSettingsProvider.GetSettings();
				loginFormStayLoggedCheckBox.IsChecked = settings.StayLogged;

				ChangeServerButton.Visibility = Visibility.Visible;
				Result<Settings> result = await apiClient.GetPublicServerSettings();
				Settings publicSettings = null;
				// If the public settings request fails, the authenticated endpoint is tried; if
				// neither yields settings, the local preference and the visible server button
				// stay.
				if (result.error != null)
				{
					Result<Settings> privateResult = await apiClient.GetServerSettings();
					if (privateResult.obj != null)
					{
						publicSettings = privateResult.obj;
					}
				}
				else
				{
					publicSettings = result.obj;
				}
				
				if (publicSettings != null)
				{
					Globals.ThisAddIn.SetServerSettings(publicSettings);
					loginFormStayLoggedCheckBox.IsChecked = publicSettings.remember_me;
					if (!publicSettings.allow_server_change)
					{
						ChangeServerButton.Visibility = Visibility.Collapsed;
					}
				}

			}
			catch (Exception exception)
			{
				ThisAddIn.logger?.Error("Failed to load user settings", exception);
			}
		}

		private async void InitAuthMethods()
		{
			apiClient.SetServer(auth.server);
			Result<SocialManifest> result = await apiClient.GetSocialManifest();
			if (result.error == null)
			{
				// A manifest with password false hides the password form; after a failed manifest
				// request nothing changes.
				if (!result.obj.password)
				{
					SimpleLogin.Visibility = Visibility.Collapsed;
				}
				InitSocialAuthMethods(result.obj.networks);
			}
		}

		private async void InitSocialAuthMethods(List<SocialManifestNetwork> networks)
		{
			try
			{
				if (networks != null)
				{
					SocialLogin.Visibility = Visibility.Visible;
					foreach (SocialManifestNetwork network in networks)
					{
						Button button = new Button();
						button.Tag = network.id;
						button.ToolTip = network.name;

						// Visibility was just set to Visible, so this effectively tests for a
						// single provider, which gets a full-width text button instead of an icon.
						if (networks.Count == 1 && SocialLogin.Visibility != Visibility.Collapsed)
						{
							button.Style = (Style) FindResource("LoginButton");
							button.Content = Properties.Resources.loginFormLoginButton;
							button.Width = 308; 
							SocialLogin.Margin = new Thickness(46, 10, 46, 10);
							SocialLogin.HorizontalAlignment = HorizontalAlignment.Stretch;
						}
						else
						{
							
							// With several providers each icon is downloaded, falling back to a
							// bundled image; an invalid or null icon URL throws and is logged
							// below.
							Result<BitmapSource> icon = await apiClient.GetImageFromUrl(new Uri(network.icon));
							Image buttonImage = new Image();
							if (icon.obj != null)
							{
								buttonImage.Source = icon.obj;
								button.Content = buttonImage;
							}
							else
							{
								BitmapImage defaultImage = new BitmapImage();
								defaultImage.BeginInit();
								defaultImage.UriSource = new Uri("/MelroLor;component/Images/adfs.png", UriKind.Relative);
								defaultImage.EndInit();
								buttonImage.Source = defaultImage;
							}
							button.Content = buttonImage;
							
							button.Style = (Style) FindResource("SocialButton");
							// The provider title is shown only when the password form is also
							// visible.
							SocialLoginTitle.Visibility = SimpleLogin.Visibility;
							SocialLogin.Margin = new Thickness(60, 35, 60, 10);
							SocialLogin.HorizontalAlignment = HorizontalAlignment.Center;
							
						}
						
						// A duplicate network id makes Add throw, ending the loop at the catch
						// with earlier providers already added.
						socialButtons.Add(network.id, network.features.login);
						button.Click += OnSocialButtonClicked;
						SocialLogin.Children.Add(button);
					}
				}
			}
			catch (Exception exception)
			{
				ThisAddIn.logger?.Error("Failed to initialize SocialLoginPanel", exception);
			}

			// Also runs after a caught failure, so the disabled panel appears whenever neither
			// form ended up visible.
			if (SimpleLogin.Visibility != Visibility.Visible && SocialLogin.Visibility != Visibility.Visible)
			{
				DisabledContentPanel.Visibility = Visibility.Visible;
			}
		}

		private void OnSocialButtonClicked(object sender, RoutedEventArgs e)
		{
			Button button = (Button)sender;
			if (button != null)
			{
				string tag = button.Tag?.ToString();
				string value = null;
				if(socialButtons.TryGetValue(tag, out value))
				{
					OpenAuthUri(value);
				}
			}
		}

		private void OpenAuthUri(String url)
		{
			if (!String.IsNullOrEmpty(url))
			{
				using (SocialWebView browser = new SocialWebView(ref url))
				{
					// Disabled while the modal browser is open; on OK, SocialSingIn re-enables
					// after its awaits, otherwise it is re-enabled here.
					ToggleUIEnabledStatus();

					var dialogResult = browser.ShowDialog();
					if (dialogResult == System.Windows.Forms.DialogResult.OK)
					{
						// The result is read before disposal; SocialSingIn is not awaited, so the
						// browser is disposed while sign-in continues.
						SocialAuthInfo authInfo = browser.GetResult();
						apiClient.SetServer(auth.server);
						SocialSingIn(authInfo);
					}
					else
					{
						ToggleUIEnabledStatus();
					}
				}
			}
		}

        private async void SocialSingIn(SocialAuthInfo authInfo)
        {
            if (Globals.ThisAddIn.GetServerInfo() == null)
            {
                Result<ServerInfo> serverInfo = await apiClient.GetServerInfo();
                if (serverInfo.obj != null)
                {
                    Globals.ThisAddIn.SetServerInfo(serverInfo.obj);
                }
            }
            authInfo.client_id = Globals.ThisAddIn.GetOriginClientId();
            var result = await apiClient.SocialSignIn(authInfo);

            if (result.obj != null)
            {
                // Provider sign-ins are always saved as stay-logged; a failed request shows no
                // error and only re-enables the form.
                SetUpAuthResult(result.obj, authInfo.username, true);
            }

            ToggleUIEnabledStatus();
        }

		private void SetUpAuthResult(Auth serverAuth, string user, bool stayLogged = false)
		{

			// A response without an access token changes nothing and does not raise onSuccess.
			if (serverAuth != null && !String.IsNullOrEmpty(serverAuth.access_token))
			{
				auth.access_token = serverAuth.access_token;
				auth.expires_in = serverAuth.expires_in;
				auth.refresh_token = serverAuth.refresh_token;
				auth.scope = serverAuth.scope;
				auth.token_type = serverAuth.token_type;
				
				UserSettings settings = UserSettingsProvider.GetSettings();
				if (stayLogged)
				{
					settings.AccessToken = serverAuth.access_token;
					settings.RefreshToken = serverAuth.refresh_token;
					settings.SetTokenExpirationDate(serverAuth.expires_in);
					settings.StayLogged = true;
				}
				else
				{
					// Clears any tokens saved by an earlier stay-logged session.
					settings.AccessToken = "";
					settings.RefreshToken = "";
					settings.SetTokenExpirationDate(0);
					settings.StayLogged = false;
				}
				// A server named in the response wins over the form's current one, and the client
				// is pointed at that saved value.
				settings.Server = serverAuth.server ?? auth.server;
				settings.UserName = user;
				settings.Save();

				apiClient.SetAccessToken(serverAuth.access_token);
				apiClient.SetRefreshToken(serverAuth.refresh_token);
				apiClient.SetServer(settings.Server);
				
				onSuccess?.Invoke();
			}
		}

		private void InitializeValidators()
		{
			passLengthValidator = new NotEmptyValidationRule();
		}

		private void DisplayGlobalError(string error)
		{
			GlobalErrorPanel.Visibility = Visibility.Visible;
			GlobalErrorText.Text = error;
		}

		private void DisplayPasswordError(string error)
		{
			PasswordErrorPanel.Visibility = Visibility.Visible;
			PasswordErrorText.Text = error;
		}

		private void ResetGlobalErrorState()
		{
			GlobalErrorText.Text = "";
			GlobalErrorPanel.Visibility = Visibility.Collapsed;
			Validation.ClearInvalid(tbLF_Login.GetBindingExpression(TextBox.TextProperty));
			
			PasswordErrorText.Text = "";
			PasswordErrorPanel.Visibility = Visibility.Collapsed;
			loginFormLoginButton.IsEnabled = true;
		}

		private void ForceValidation()
		{
			// Pushing the text through its binding runs the validation rules now, so
			// Validation.GetHasError below reflects the current input even if the box was never
			// edited.
			tbLF_Login.GetBindingExpression(TextBox.TextProperty).UpdateSource();
			ValidatePass();
		}

		protected override void CloseForm(object sender, RoutedEventArgs e)
		{
			// The server is set again from auth.server by the next InitializeUI or sign-in.
			apiClient.SetServer("");
			onClose?.Invoke();
		}

		private async void OnLoginButtonClicked(object sender, RoutedEventArgs e)
		{
			ResetGlobalErrorState();
			ForceValidation();
			if (!Validation.GetHasError(tbLF_Login) && ValidatePass())
			{
				ToggleUIEnabledStatus();
				apiClient.SetServer(auth.server);

				if (Globals.ThisAddIn.GetServerInfo() == null)
				{
					Result<ServerInfo> serverInfo = await apiClient.GetServerInfo();
					if (serverInfo.obj != null)
					{
						Globals.ThisAddIn.SetServerInfo(serverInfo.obj);
					}
				}
				
				AuthInfo authInfo = new AuthInfo();
				authInfo.username = tbLF_Login.Text.Trim();
				authInfo.password = tbLF_Password.Password;

				var result = await apiClient.SignIn(authInfo);

				if (result.obj != null)
				{
					bool remember = loginFormStayLoggedCheckBox.IsChecked.Value;
					SetUpAuthResult(result.obj, authInfo.username, remember);
				}
				else
				{
					// Code 500 shows a localized connection message; other errors show the
					// server's own message.
					if (result.error.code == 500)
					{
						DisplayGlobalError(Properties.Errors.NoConnectionError);
					}
					else
					{
						DisplayGlobalError(result.error.message);
					}
				}
				ToggleUIEnabledStatus();
			}
		}

		private void ToggleUIEnabledStatus()
		{
			// Inverts rather than sets, so every disabling call needs exactly one re-enabling
			// call; two toggles with no result in between would re-enable the form mid-request.
			SimpleLogin.IsEnabled = !SimpleLogin.IsEnabled;
			SocialLogin.IsEnabled = !SocialLogin.IsEnabled;
			ChangeServerButton.IsEnabled = !ChangeServerButton.IsEnabled;
		}

		private bool ValidatePass()
		{
			// PasswordBox.Password is not a bindable property, so the rule is applied directly;
			// returns its verdict after showing or hiding the error.
			var passResult = passLengthValidator.Validate(tbLF_Password.Password, null);
			if (!passResult.IsValid)
			{
				DisplayPasswordError(passResult.ErrorContent.ToString());
			}
			else
			{
				PasswordErrorText.Text = "";
				PasswordErrorPanel.Visibility = Visibility.Collapsed;
			}

			return passResult.IsValid;
		}

		private void PasswordChanged(object sender, RoutedEventArgs e)
		{
			//Validation
			ShowPasswordButton.Visibility = string.IsNullOrEmpty(tbLF_Password.Password) ? Visibility.Collapsed : Visibility.Visible;

			ValidatePass();
		}

		private void OnShowPasswordToggled(object sender, RoutedEventArgs e)
		{
			bool isChecked = ShowPasswordButton.IsChecked ?? false;

			if (isChecked)
			{
				// Copying between the hidden and revealed boxes keeps both holding the same text,
				// with the caret at the end.
				tbLF_PasswordRevealed.Text = tbLF_Password.Password;
				tbLF_PasswordRevealed.CaretIndex = tbLF_PasswordRevealed.Text.Length;
				tbLF_PasswordRevealed.Focus();     
			}
			else
			{
				tbLF_Password.Password = tbLF_PasswordRevealed.Text;  
				tbLF_Password.Focus();
			}

			tbLF_Password.Visibility = isChecked ? Visibility.Collapsed : Visibility.Visible;
			tbLF_PasswordRevealed.Visibility = isChecked ? Visibility.Visible : Visibility.Collapsed;

			ShowPasswordButton.ToolTip = isChecked ? Properties.Resources.loginFormHidePasswordToolTip : Properties.Resources.loginFormShowPasswordToolTip;
		}

		private void OnRevealedPasswordChanged(object sender, TextChangedEventArgs e)
		{
			// Keeps the PasswordBox current while the plain-text box is shown, so sign-in, which
			// reads tbLF_Password, uses the edited value.
			tbLF_Password.Password = tbLF_PasswordRevealed.Text;
		}
	}
}
