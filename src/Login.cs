/*
 * Request and response bodies for obtaining tokens. AuthInfo, RefreshTokenInfo and SocialAuthInfo
 * each fix a grant_type and fill client_id from Globals.ThisAddIn in their constructors.
 * ClientCredentialsAuthInfo instead carries a fixed client_id and a call_id/k pair, the same pair
 * RedirectInfo holds with a url and display name. Auth holds the token fields: access and refresh
 * tokens, their lifetime, type, scope and server.
 */
namespace MelroLor
{
    public class AuthInfo
    {
        /// <summary>
        /// client_id is set here, not in an initializer, so every new instance calls
        /// Globals.ThisAddIn. A value the caller assigns afterwards replaces it.
        /// </summary>
        public AuthInfo()
        {
            this.client_id = Globals.ThisAddIn.GetOriginClientId();
        }
        public string grant_type { get; set; } = "password";
        public string client_id { get; set; }
        public string username { get; set; }
        public string password { get; set; }
    }

    public class RefreshTokenInfo
    {
        public RefreshTokenInfo()
        {
            this.client_id = Globals.ThisAddIn.GetOriginClientId();
        }

        public string grant_type { get; set; } = "refresh_token";
        public string client_id { get; set; }
        public string refresh_token { get; set; }
    }

    public class SocialAuthInfo
    {
        public SocialAuthInfo()
        {
            this.client_id = Globals.ThisAddIn.GetOriginClientId();
        }
        public string grant_type { get; set; } = "trusted_password";
        public string client_id { get; set; }
        public string username { get; set; }
        public string password { get; set; }
    }

    public class ClientCredentialsAuthInfo
	{
        public string grant_type { get; set; } = "client_secretkey";
        public string client_id { get; set; } = "dalnotix_client_secret_key";
        public string call_id { get; set; }
        public string k { get; set; }
    }

    public class RedirectInfo
    {
        public string call_id { get; set; }
        public string k { get; set; }
        public string url { get; set; }
        public string display_name { get; set; }
    }


    public class Auth
    {
        public string access_token { get; set; }
        public long expires_in { get; set; }
        public string token_type { get; set; }
        public string scope { get; set; }
        public string refresh_token { get; set; }
        public string server { get; set; }
    }
}
