/*
 * A stateful HTTP client for a conferencing server's REST API: it holds the server host, the
 * access and refresh tokens, the User-Agent text and an API version, and builds every endpoint URL
 * from them. Each public call sends through SendRequest, which turns transport exceptions into an
 * Error. Most calls then go through ParseResponse, which parses the body with ParseJson, turns any
 * status other than 200 into an Error read from the body, and otherwise pulls a named node out
 * with Deserialize. Many calls choose between a v4-era path and a path built from apiVersion by
 * asking Globals.ThisAddIn.IsApiV4Supported(). The sign-in methods never store the tokens they
 * receive, so authenticated calls use whatever SetAccessToken last stored.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;

namespace MelroLor
{
    /// <summary>
    /// One instance is one server session: the HttpClient may be shared, but server, tokens and
    /// apiVersion belong to this instance and are read by every URL builder below.
    /// </summary>
    public class DalnoTixWebClient
    {
        private string server;
        /// <summary>
        /// Sent as the access_token query parameter on most authenticated calls, and also as a
        /// Bearer header where a method passes it to SendRequest. While it is empty, IsLoggedIn
        /// returns false.
        /// </summary>
        private string accessToken;
        /// <summary>
        /// Read only by RefreshToken, which posts it to the token endpoint.
        /// </summary>
        private string refreshToken;
        /// <summary>
        /// Becomes the User-Agent header on every request made through SendRequest; GetImageFromUrl
        /// bypasses SendRequest and does not send it.
        /// </summary>
        private string requestHeader;

        /// <summary>
        /// Assigned only by the parameterless constructor; it stays null when an HttpClient is
        /// injected through the other constructor.
        /// </summary>
        private readonly HttpClientHandler clientHandler;
        private HttpClient httpClient;

        /// <summary>
        /// Turns server reason or error strings into localized text; callers treat a null from
        /// FindMessage as no match and keep the raw string.
        /// </summary>
        private ServerMessagesLocalization serverMessages;

        /**
        * API Version response set outside
        */
        private Version apiVersion;

        /// <summary>
        /// Restores every per-session value to its default. Both constructors and Reset call it,
        /// and it never touches httpClient or clientHandler.
        /// </summary>
        private void Init()
        {
            server = "localhost";
            accessToken = "";
            refreshToken = "";
            requestHeader = "DalnoTix Outlook Add-in";
            serverMessages = new ServerMessagesLocalization();
            apiVersion = new Version("3.7");
        }

        public DalnoTixWebClient()
        {
            // SslProtocols.None lets the operating system choose the TLS version instead of
            // pinning one here.
            clientHandler = new HttpClientHandler() {
                SslProtocols = SslProtocols.None,
                ServerCertificateCustomValidationCallback = (message, cert, chain, errors) => {
                    // The certificate is accepted only when the platform's chain and name checks
                    // report no policy errors.
                    return errors == SslPolicyErrors.None;
                }
            };
            httpClient = new HttpClient(clientHandler);

            Init();
        }

        /// <summary>
        /// The caller's client is used unchanged, so its own handler's TLS and certificate settings
        /// apply instead of the ones set up above.
        /// </summary>
        public DalnoTixWebClient(ref HttpClient client)
        {
            httpClient = client;
            Init();
        }

        //To allow adding multiple clients and reset web client
        public void Reset()
        {
            // The HttpClient survives the reset, so connections are reused while server, tokens,
            // header text, messages and API version go back to their defaults.
            Init();
        }

        public void SetRequestHeader(string header)
        {
            requestHeader = header;
        }

        /*
        * Sets API version. Used when api/server is checked to make sure api request will suit the app
        */
        public void SetAPIVersion(Version version)
        {
            apiVersion = version;
        }

        public bool IsLoggedIn()
        {
            // Token expiry is not checked: a stale token still counts as logged in until a request
            // such as TokenValidation fails.
            return !String.IsNullOrEmpty(accessToken) && !String.IsNullOrEmpty(server);
        }

        public string GetAccessToken() { return accessToken; }
        public void SetAccessToken(string token)
        {
            accessToken = token;
        }

        public string GetRefreshToken() { return refreshToken; }
        public void SetRefreshToken(string token)
        {
            refreshToken = token;
        }

        public string GetServer() { return server; }
        public void SetServer(string newServer)
        {
            if (newServer.Length > 0)
            {
                server = newServer;
            }
        }

        /// <summary>
        /// Reports only transport-level failure. Any HTTP status, 4xx and 5xx included, comes back
        /// as a successful Result holding the response, and each caller inspects StatusCode itself.
        /// The accessToken parameter hides the field, so no Authorization header is sent unless a
        /// caller passes the token explicitly.
        /// </summary>
        private async Task<Result<HttpResponseMessage>> SendRequest(HttpMethod requestType, string url, CancellationToken cancelToken = default(CancellationToken), string payload = "", string accessToken = "")
        {
            using (HttpRequestMessage request = new HttpRequestMessage(requestType, url))
            {
                try
                {
                    // The header goes on the request rather than on the client, so a shared
                    // HttpClient's default headers are left unchanged.
                    request.Headers.Add("User-Agent", requestHeader);
                    if (!string.IsNullOrEmpty(accessToken))
                    {
                        request.Headers.Add("Authorization", $"Bearer {accessToken}");
                    }
                    if (!string.IsNullOrEmpty(payload))
                    {
                        // Content is attached only for a non-empty payload, so the GET and DELETE
                        // calls go out without a body.
                        request.Content = new StringContent(payload, Encoding.UTF8, "application/json");
                    }

                    HttpResponseMessage response = await httpClient.SendAsync(request, cancelToken);
                    // The trace line is written after the send, and the payload is left out
                    // whenever it contains grant_type, which keeps credential bodies out of the
                    // log.
                    ThisAddIn.logger?.Trace($"Request:  { request.Method} { request.RequestUri?.GetLeftPart(UriPartial.Path)} { (payload.Contains("grant_type") ? null : payload) }");
                    return new Result<HttpResponseMessage>(response, null);
                }
                catch (Exception e)
                {
                    // Every exception ends here and is mapped to code 500, including DNS, socket
                    // and TLS errors and cancellation through cancelToken.
                    ThisAddIn.logger?.Trace($"Request:  { request.Method} { request.RequestUri?.GetLeftPart(UriPartial.Path)} { (payload.Contains("grant_type") ? null : payload) }");
                    ThisAddIn.logger?.Error(e);

                    // The inner message is appended after a newline and stays empty when there is
                    // no inner exception.
                    String innerMessage = "";
                    if (e.InnerException != null)
                    {
                        innerMessage = e.InnerException.Message;
                    }

                    var err = new Error
                    {
                        code = 500,
                        message = e.Message + " \n" + innerMessage
                    };
                    return new Result<HttpResponseMessage>(null, err);
                }
            }
        }

        /// <summary>
        /// Posts a new conference and returns the server's reply converted back into the client
        /// model; the returned object is null whenever parsing or the status check fails.
        /// </summary>
        public async Task<Result<Models.Conference>> CreateConference(Models.Conference conference, CancellationToken cancelToken = default(CancellationToken))
        {
            // Server-side shape of the conference; its sai block is pruned below before the object
            // is serialized.
            var conferenceServer = new Models.ConferenceServer().FillFrom(conference);

            // Because now we use only api v3 and this parameter is new and 4 version only
            string url;
            if (Globals.ThisAddIn.IsApiV4Supported())
            {
                // With v4 support, sai is sent only when a recognition language is set; on the
                // other path it is dropped unconditionally.
                if (string.IsNullOrEmpty(conference.sai?.recognition_language))
                {
                    conferenceServer.sai = null;
                }

                url = $"https://{server}/api/v3.11/conferences?access_token={accessToken}";
            }
            else
            {
                url = $"https://{server}/api/v{apiVersion}/conferences?access_token={accessToken}";

                conferenceServer.sai = null;
            }

            // WhenWritingNull leaves the nulled sai, and every other null property, out of the
            // JSON instead of sending explicit nulls.
            string payload = JsonSerializer.Serialize(conferenceServer, new JsonSerializerOptions() { DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull });

            var response = await SendRequest(HttpMethod.Post, url, cancelToken, payload, accessToken);
            // The conference is read from the conference node; ParseResponse counts only status
            // 200 as success.
            var res = await ParseResponse<Models.ConferenceServer>(response, "conference", "error", null);
            return new Result<Models.Conference>(res.obj?.ConvertToConference(), res.error);
        }

        public async Task<Result<Models.Conference>> GetConference(string conferenceID, CancellationToken cancelToken = default(CancellationToken))
        {
            string url;
            if (Globals.ThisAddIn.IsApiV4Supported())
            {
                // url_type=fixed is added only on this path; the apiVersion path omits it.
                url = $"https://{server}/api/v3.11/conferences/{conferenceID}?access_token={accessToken}&url_type=fixed";
            }
            else
            {
                url = $"https://{server}/api/v{apiVersion}/conferences/{conferenceID}?access_token={accessToken}";
            }

            var response = await SendRequest(HttpMethod.Get, url, cancelToken, "", accessToken);
            var res = await ParseResponse<Models.ConferenceServer>(response, "conference", "error", null);
            return new Result<Models.Conference>(res.obj?.ConvertToConference(), res.error);
        }

        /// <summary>
        /// Always uses the v4 configs path, whatever IsApiV4Supported returns, and deserializes the
        /// whole body as ConferenceConfig.
        /// </summary>
        public async Task<Result<ConferenceConfig>> GetConferenceEditSettings(CancellationToken cancelToken = default(CancellationToken))
        {
            string url = $"https://{server}/api/v4/configs/page/conference-edit?access_token=" + accessToken;
            var response = await SendRequest(HttpMethod.Get, url, cancelToken, "", accessToken);

            return await ParseResponse<ConferenceConfig>(response, null, "error", null);
        }

        public async Task<Result<List<Models.Conference>>> GetConferenceList(CancellationToken cancelToken = default(CancellationToken))
        {
            // Unlike the single-conference calls, the list always uses apiVersion and is
            // deserialized straight into Models.Conference, with no ConferenceServer conversion.
            string url = $"https://{server}/api/v{apiVersion}/conferences?access_token={accessToken}&url_type=fixed";
            var response = await SendRequest(HttpMethod.Get, url, cancelToken, "", accessToken);
            return await ParseResponse<List<Models.Conference>>(response, "conferences", "error", null);
        }

        public async Task<Result<Models.Conference>> UpdateConference(Models.Conference conference, CancellationToken cancelToken = default(CancellationToken))
        {
            // The id comes from the model itself and forms the last path segment, so it must be
            // set before calling.
            string confID = conference.id;
            var conferenceServer = new Models.ConferenceServer().FillFrom(conference);
            string url;

            if (Globals.ThisAddIn.IsApiV4Supported())
            {
                if (string.IsNullOrEmpty(conference.sai?.recognition_language))
                {
                    conferenceServer.sai = null;
                }

                url = $"https://{server}/api/v3.11/conferences/{confID}?access_token={accessToken}";
            }
            else
            {
                // On this path sai is dropped unconditionally, the same as in CreateConference.
                conferenceServer.sai = null;

                url = $"https://{server}/api/v{apiVersion}/conferences/{confID}?access_token={accessToken}";
            }

            string payload = JsonSerializer.Serialize(conferenceServer, new JsonSerializerOptions() { DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull });
            var response = await SendRequest(HttpMethod.Put, url, cancelToken, payload, accessToken);
            var res = await ParseResponse<Models.ConferenceServer>(response, "conference", "error", null);

            return new Result<Models.Conference>(res.obj?.ConvertToConference(), res.error);
        }

        /// <summary>
        /// Handles the status itself instead of using ParseResponse, because a success carries no
        /// value to extract. The body is still parsed first, so a body that is not valid JSON
        /// returns false with the parse error even when the status is 200.
        /// </summary>
        public async Task<Result<bool>> DeleteConference(string conferenceID, CancellationToken cancelToken = default(CancellationToken))
        {
            string url = $"https://{server}/api/v{apiVersion}/conferences/{conferenceID}?access_token={accessToken}";
            var response = await SendRequest(HttpMethod.Delete, url, cancelToken, "", accessToken);
            if (response.error != null)
                return new Result<bool>(false, response.error);
            var jsonRes = await ParseJson(response);
            if (jsonRes.error != null)
            {
                return new Result<bool>(false, jsonRes.error);
            }
            var json = jsonRes.obj;

            if (response.obj.StatusCode != System.Net.HttpStatusCode.OK)
            {
                // A deserialized error object wins over a deserialization failure here, and the
                // status code with its reason phrase is the last fallback when the body has no
                // error node.
                var errorRes = Deserialize<Error>(json, "error", null);
                return new Result<bool>(false, errorRes.obj ?? errorRes.error
                    ?? new Error { code = (int)response.obj.StatusCode, message = response.obj.ReasonPhrase });
            }

            return new Result<bool>(true, null);
        }

        /// <summary>
        /// Trades AuthInfo credentials for tokens, with no Bearer header. A successful body is
        /// either an Auth or a redirect carrying call_id; for a redirect, a second token request
        /// goes to the host named in it.
        /// </summary>
        public async Task<Result<Auth>> SignIn(AuthInfo auth, CancellationToken cancelToken = default(CancellationToken))
        {
            string url;
            if(Globals.ThisAddIn.IsApiV4Supported()) {
                url = $"https://{server}/api/v4/oauth2/token";
            } else {
                url = $"https://{server}/oauth2/v1/token";
            }

            string payload = JsonSerializer.Serialize(auth);
            Result<HttpResponseMessage> response = await SendRequest(HttpMethod.Post, url, cancelToken, payload);
            if (response.error != null)
            {
                return new Result<Auth>(null, response.error);
            }

            var jsonResponse = await ParseJson(response);

            if (jsonResponse.error != null)
            {
                return new Result<Auth>(null, jsonResponse.error);
            }

            JsonNode json = jsonResponse.obj;

            if (response.obj.StatusCode != System.Net.HttpStatusCode.OK)
            {
                ThisAddIn.logger?.Error($"Error during auth: {jsonResponse.obj}");

                // The reason is looked up first at the top level, then at error.errors[0].reason.
                // Any step of the wrong JSON type ends the search and leaves reason null.
                var reason = json["reason"];
                if (reason == null)
                {
                    var errorJson = json["error"] as JsonObject;
                    if (errorJson != null)
                    {
                        var errorArray = errorJson["errors"] as JsonArray;
                        if (errorArray != null && errorArray.Count > 0)
                        {
                            var errorObject = errorArray[0] as JsonObject;
                            if (errorObject != null)
                            {
                                reason = errorObject["reason"];
                            }
                        }
                    }
                }

                // With no reason, the generic localized authentication-failed text is used; a
                // reason with no localized match is shown exactly as the server sent it.
                string msg = Properties.Errors.AuthenticationFailed;
                if (reason != null)
                {
                    var reasonRep = reason.ToString();
                    msg = serverMessages.FindMessage(reasonRep) ?? reasonRep;
                }

                Error err = new Error
                {
                    code = (int)response.obj.StatusCode,
                    message = msg
                };
                return new Result<Auth>(null, err);
            }

            // This is a substring search over the whole serialized body, so call_id appearing as
            // any key or any string value selects the redirect branch.
            bool callIDExist = json.ToString().Contains("call_id");

            if (callIDExist)
            {
                var redirectInfoRes = Deserialize<RedirectInfo>(json, null, null);
                if (redirectInfoRes.error != null)
                {
                    return new Result<Auth>(null, redirectInfoRes.error);
                }
                var redirectInfo = redirectInfoRes.obj;

                string authUrlByCallID = redirectInfo.url + "/oauth2/v1/token";
                ClientCredentialsAuthInfo clientCredentialsAuth = new ClientCredentialsAuthInfo()
                {
                    call_id = redirectInfo.call_id,
                    k = redirectInfo.k
                };

                // The call_id and k from the redirect act as client credentials for the second
                // host.
                var authResult = await ClientCredentialsToken(clientCredentialsAuth, cancelToken, authUrlByCallID);
                if (authResult.error == null)
                {
                    authResult.obj.server = redirectInfo.url.Replace("https://", "");
                }

                return authResult;
            }
            else
            {
                // No redirect: Auth is read from the top level of the body, not from a named node.
                return Deserialize<Auth>(json, null, null);
            }
        }

        /// <summary>
        /// Posts the stored refreshToken to the same token endpoint SignIn would choose. On failure
        /// only a top-level reason is consulted, with a fixed English fallback message, and the new
        /// tokens are not stored here.
        /// </summary>
        public async Task<Result<Auth>> RefreshToken(CancellationToken cancelToken = default(CancellationToken))
        {
            string url;

            if (Globals.ThisAddIn.IsApiV4Supported())
            {
                url = $"https://{server}/api/v4/oauth2/token";
            }
            else
            {
                url = $"https://{server}/oauth2/v1/token";
            }

            var refreshTokenInfo = new RefreshTokenInfo
            {
                refresh_token = refreshToken
            };

            string payload = JsonSerializer.Serialize(refreshTokenInfo);
            Result<HttpResponseMessage> response = await SendRequest(HttpMethod.Post, url, cancelToken, payload);
            if (response.error != null)
            {
                return new Result<Auth>(null, response.error);
            }

            var jsonResponse = await ParseJson(response);

            if (jsonResponse.error != null)
            {
                return new Result<Auth>(null, jsonResponse.error);
            }

            JsonNode json = jsonResponse.obj;

            if (response.obj.StatusCode != System.Net.HttpStatusCode.OK)
            {
                ThisAddIn.logger?.Error($"Error during token refresh: {jsonResponse.obj}");

                var reason = json["reason"];
                string msg = "Error during Token refresh process";

                if (reason != null)
                {
                    var reasonRep = reason.ToString();
                    msg = serverMessages.FindMessage(reasonRep) ?? reasonRep;
                }

                Error err = new Error
                {
                    code = (int)response.obj.StatusCode,
                    message = msg
                };
                return new Result<Auth>(null, err);

            }

            return Deserialize<Auth>(json, null, null);
        }

        /// <summary>
        /// authUrl overrides the token URL; null or empty falls back to this server's oauth2/v1
        /// endpoint. SignIn and SocialSignIn pass the redirect host here, and failures are handled
        /// the same way as in RefreshToken.
        /// </summary>
        public async Task<Result<Auth>> ClientCredentialsToken(ClientCredentialsAuthInfo tokenInfo, CancellationToken cancelToken = default(CancellationToken), string authUrl = null)
        {
            string url = String.IsNullOrEmpty(authUrl) ? $"https://{server}/oauth2/v1/token" : authUrl;

            string payload = JsonSerializer.Serialize(tokenInfo);

            Result<HttpResponseMessage> response = await SendRequest(HttpMethod.Post, url, cancelToken, payload);
            if (response.error != null)
            {
                return new Result<Auth>(null, response.error);
            }

            var jsonResponse = await ParseJson(response);

            if (jsonResponse.error != null)
            {
                return new Result<Auth>(null, jsonResponse.error);
            }

            JsonNode json = jsonResponse.obj;
            if (response.obj.StatusCode != System.Net.HttpStatusCode.OK)
            {
                ThisAddIn.logger?.Error($"Error during token refresh: {jsonResponse.obj}");

                var reason = json["reason"];
                string msg = "Error during Token refresh process";

                if (reason != null)
                {
                    var reasonRep = reason.ToString();
                    msg = serverMessages.FindMessage(reasonRep) ?? reasonRep;
                }

                Error err = new Error
                {
                    code = (int)response.obj.StatusCode,
                    message = msg
                };
                return new Result<Auth>(null, err);
            }

            return Deserialize<Auth>(json, null, null);
        }

        /// <summary>
        /// Follows the SignIn flow, call_id redirect included, but it always posts to the oauth2/v1
        /// token path and reads only a top-level reason on failure.
        /// </summary>
        public async Task<Result<Auth>> SocialSignIn(SocialAuthInfo auth, CancellationToken cancelToken = default(CancellationToken))
        {
            var url = $"https://{server}/oauth2/v1/token";

            string payload = JsonSerializer.Serialize(auth);
            Result<HttpResponseMessage> response = await SendRequest(HttpMethod.Post, url, cancelToken, payload);
            if (response.error != null)
            {
                return new Result<Auth>(null, response.error);
            }

            var jsonResponse = await ParseJson(response);

            if (jsonResponse.error != null)
            {
                return new Result<Auth>(null, jsonResponse.error);
            }

            JsonNode json = jsonResponse.obj;

            if (response.obj.StatusCode != HttpStatusCode.OK)
            {
                ThisAddIn.logger?.Error($"Error during auth: {jsonResponse.obj}");

                var reason = json["reason"];
                // Without a reason, the localized authentication-failed text is the message.
                string msg = Properties.Errors.AuthenticationFailed;
                if (reason != null)
                {
                    var reasonRep = reason.ToString();
                    msg = serverMessages.FindMessage(reasonRep) ?? reasonRep;
                }

                Error err = new Error
                {
                    code = (int)response.obj.StatusCode,
                    message = msg
                };
                return new Result<Auth>(null, err);
            }

            bool callIDExist = json.ToString().Contains("call_id");

            if (callIDExist)
            {
                var redirectInfoRes = Deserialize<RedirectInfo>(json, null, null);
                if (redirectInfoRes.error != null)
                {
                    return new Result<Auth>(null, redirectInfoRes.error);
                }
                var redirectInfo = redirectInfoRes.obj;

                var authUrlByCallID = redirectInfo.url + "/oauth2/v1/token";
                ClientCredentialsAuthInfo ClientCredentialsAuth = new ClientCredentialsAuthInfo()
                {
                    call_id = redirectInfo.call_id,
                    k = redirectInfo.k
                };

                var authResult = await ClientCredentialsToken(ClientCredentialsAuth, cancelToken, authUrlByCallID);
                if (authResult.error == null)
                {
                    authResult.obj.server = redirectInfo.url.Replace("https://", "");
                }

                return authResult;
            }
            else
            {
                return Deserialize<Auth>(json, null, null);
            }
        }

        /// <summary>
        /// Uses httpClient directly, so no User-Agent, token or cancellation is applied. Only PNG
        /// data decodes: the decoder throws on any other format, and the catch below handles it.
        /// </summary>
        public async Task<Result<BitmapSource>> GetImageFromUrl(Uri uri)
        {
            try
            {
                var response = await httpClient.GetAsync(uri);
                if (response.IsSuccessStatusCode)
                {
                    var stream = await response.Content.ReadAsStreamAsync();
                    var bitmapDecoder = new PngBitmapDecoder(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
                    // Only the first frame is returned.
                    return new Result<BitmapSource>(bitmapDecoder.Frames[0], null);
                }
                else
                {
                    ThisAddIn.logger?.Error("Failed to load image");
                    // Any non-success status is reported as 404, whatever code the server actually
                    // sent.
                    var err = new Error()
                    {
                        code = 404,
                        message = "Failed to load Image"
                    };
                    return new Result<BitmapSource>(null, err);
                }
            }
            catch (Exception e)
            {
                // Network and decode failures are reported as 404 too, with the exception going
                // only to the log.
                ThisAddIn.logger?.Error("Failed to load image", e);
                var err = new Error()
                {
                    code = 404,
                    message = "Failed to load Image"
                };
                return new Result<BitmapSource>(null, err);
            }
        }

        /// <summary>
        /// Success depends only on status 200, and the body is never read. The stored tokens stay
        /// in place; clearing them is left to the caller.
        /// </summary>
        public async Task<Result<bool>> SignOut(CancellationToken cancelToken = default(CancellationToken))
        {
            string url = $"https://{server}/oauth2/v1/logout?access_token={accessToken}";
            var response = await SendRequest(HttpMethod.Get, url, cancelToken, "", accessToken);
            if (response.error != null)
            {
                return new Result<bool>(false, response.error);
            }
            if (response.obj.StatusCode != HttpStatusCode.OK)
            {
                Error err = new Error
                {
                    code = Convert.ToInt32(response.obj.StatusCode),
                    message = $"Failed to logout"
                };
                return new Result<bool>(false, err);
            }
            return new Result<bool>(true, null);
        }

        /// <summary>
        /// Probes the token by listing conferences on the apiVersion path. Any status other than
        /// 200, not only 401, marks the token invalid, while transport failures pass through with
        /// their own error.
        /// </summary>
        public async Task<Result<bool>> TokenValidation(CancellationToken cancelToken = default(CancellationToken))
        {
            string url = $"https://{server}/api/v{apiVersion}/conferences?access_token={accessToken}";
            var response = await SendRequest(HttpMethod.Get, url, cancelToken, "", accessToken);
            if (response.error != null)
            {
                return new Result<bool>(false, response.error);
            }

            if (response.obj.StatusCode != System.Net.HttpStatusCode.OK)
            {
                Error err = new Error
                {
                    code = Convert.ToInt32(response.obj.StatusCode),
                    message = $"Token isn't valid."
                };
                return new Result<bool>(false, err);
            }

            return new Result<bool>(true, null);
        }

        public async Task<Result<ServerInfo>> GetServerInfo(CancellationToken cancelToken = default(CancellationToken))
        {
            //First try API V4
            string url = $"https://{server}/api/v4/server";
            var response = await SendRequest(HttpMethod.Get, url, cancelToken);
            if (response.error == null && response.obj.IsSuccessStatusCode) //We dont return error if response is unsuccessful because we can try with API V3
            {
                // ParseResponse needs exactly 200, so any other 2xx passes the check above, fails
                // here, and falls through to the older endpoint.
                Result<ServerInfoV4> parseResult = await ParseResponse<ServerInfoV4>(response, null, "error", null);
                if (parseResult.error == null)
                {
                    // A v4 answer is accepted only when product.version is non-empty; anything
                    // else falls back to the apiVersion endpoint below.
                    if (parseResult.obj?.product != null && !String.IsNullOrEmpty(parseResult.obj.product.version))
                    {
                        ServerInfo serverInfo = new ServerInfo();
                        serverInfo.FillFromV4(parseResult.obj);
                        // The extra settings step receives this client, so it runs against the
                        // same server, tokens and API version.
                        await serverInfo.FillConferenceRecordingSettings(this, cancelToken);
                        return new Result<ServerInfo>(serverInfo, null);
                    }
                }
            }

            // Fallback path: the apiVersion server endpoint, whose whole body deserializes
            // straight into ServerInfo.
            url = $"https://{server}/api/v{apiVersion}/server";
            response = await SendRequest(HttpMethod.Get, url, cancelToken);
            if (response.error != null)
            {
                return new Result<ServerInfo>(null, response.error);
            }
            return await ParseResponse<ServerInfo>(response, null, "error", null);
        }

        public async Task<Result<License>> GetServerLicense(CancellationToken cancelToken = default(CancellationToken))
        {
            if (!Globals.ThisAddIn.IsApiV4Supported())
            {
                string licenseUrl = $"https://{server}/api/v{apiVersion}/server/license?access_token={accessToken}";
                var serverLicenseResponse = await SendRequest(HttpMethod.Get, licenseUrl, cancelToken, accessToken: accessToken);    //by api v3
                return await ParseResponse<License>(serverLicenseResponse, "license", "error", null);
            }
            else
            {
                // The v4 license request carries no token, neither in the query nor as a header.
                string serverLicenseUrl = $"https://{server}/api/v4/license";
                var serverLicenseResponse = await SendRequest(HttpMethod.Get, serverLicenseUrl, cancelToken); //by api v4
                var clientLicenseResponse = await ParseResponse<LicenseV4>(serverLicenseResponse, "license", "error", null);
                // If the license node is missing, obj is null with no error, so the returned
                // Result then has neither a value nor an error.
                if (clientLicenseResponse.obj == null || clientLicenseResponse.error != null)
                {
                    return new Result<License>(null, clientLicenseResponse.error);
                }

                // A second request fetches the per-mode conference limits that are merged with the
                // license below.
                string calculateConferencesUrl = $"https://{server}/api/v4/calculate/conferences?access_token={accessToken}";
                var calculateConferencesResponse = await SendRequest(HttpMethod.Get, calculateConferencesUrl, cancelToken, accessToken:accessToken);    //by api v4
                var conferencesRestrictionsResponse = await ParseResponse<ConferencesV4>(calculateConferencesResponse, null, "error", null);

                if (conferencesRestrictionsResponse.obj == null || conferencesRestrictionsResponse.error != null)
                {
                    return new Result<License>(null, conferencesRestrictionsResponse.error);
                }

                // Both maxima start at 0 and stay 0 when role_based is present but empty.
                int max_podiums = 0;
                int max_participants = 0;
                List<int> participantsNodeCount = new List<int>();

                List<string> availableFeatures = new List<string>();
                if (conferencesRestrictionsResponse.obj.symmetric != null)
                {
                    availableFeatures.Add("symmetric");
                }
                if (conferencesRestrictionsResponse.obj.asymmetric != null)
                {
                    availableFeatures.Add("asymmetric");
                }
                if (conferencesRestrictionsResponse.obj.role_based != null)
                {
                    availableFeatures.Add("rolebased");
                    // Example: roles (podiums 2, participants 10) and (podiums 5, participants 4)
                    // give max_podiums 5, max_participants 10 and schema [10, 4]. The schema keeps
                    // role order.
                    foreach (var role in conferencesRestrictionsResponse.obj.role_based)
                    {
                        if (role.podiums > max_podiums)
                        {
                            max_podiums = role.podiums;
                        }
                        if (role.participants > max_participants)
                        {
                            max_participants = role.participants;
                        }

                        participantsNodeCount.Add(role.participants);
                    }
                }

                // The anonymous object's property names become the JSON keys exactly as written.
                // When the server sent no role_based section, rolebased is written as an explicit
                // null.
                var combined = new
                {
                    from_calculate = availableFeatures.ToArray(),
                    symmetric = conferencesRestrictionsResponse.obj.symmetric,
                    asymmetric = conferencesRestrictionsResponse.obj.asymmetric,
                    rolebased = conferencesRestrictionsResponse.obj.role_based != null ?
                    new {
                        max_podiums = max_podiums,
                        max_participants = max_participants,
                        schema = participantsNodeCount.ToArray()
                    } : null
                };

                // Serializing and then reparsing turns the typed limits into a JSON tree that
                // License.conferences can hold.
                var combinedRes = JsonSerializer.Serialize(combined);
                // 0 when the server returned no symmetric section.
                int max_participants_symm = conferencesRestrictionsResponse.obj.symmetric?.max_participants ?? 0;

                int max_guests = clientLicenseResponse.obj.restrictions.max_guests;
                // Webinars count as enabled only when the extension value is exactly 1.
                bool enabled_webinar = clientLicenseResponse.obj.extensions.ENABLE_WEBINARS == 1;
                var root = JsonDocument.Parse(combinedRes);

                if (root == null)
                {
                    return new Result<License>(null, new Error { message = "Failed to parse JsonDocument", code = 400 });
                }

                // JsonObject.Create wraps the root element, which is always an object because it
                // comes from the anonymous object above.
                return new Result<License>(new License {
                    max_symmetric_participants = max_participants_symm,
                    max_guests = max_guests,
                    enabled_webinar = enabled_webinar,
                    conferences = JsonObject.Create(root.RootElement)
                }, null);
            }
        }

        /// <summary>
        /// Plugin configuration from the v4 configurations endpoint, requested without any token;
        /// the value sits in the config node.
        /// </summary>
        public async Task<Result<Settings>> GetServerSettings(CancellationToken cancelToken = default(CancellationToken))
        {
            string url = $"https://{server}/api/v4/configurations/mail-plugins?plugin_id=plugin_outlook_desktop";
            var response = await SendRequest(HttpMethod.Get, url, cancelToken);
            return await ParseResponse<Settings>(response, "config", "error", null);
        }

        /// <summary>
        /// Public settings file that needs no token. The whole body is Settings, and a non-200
        /// status still goes through the error-node handling.
        /// </summary>
        public async Task<Result<Settings>> GetPublicServerSettings(CancellationToken cancelToken = default(CancellationToken))
        {
            string url = $"http://{server}/public/plugins/outlook-desktop/config.json";
            var response = await SendRequest(HttpMethod.Get, url, cancelToken);
            return await ParseResponse<Settings>(response, null, "error", null);
        }

        public async Task<Result<List<User>>> GetUsers(CancellationToken cancelToken = default(CancellationToken))
        {
            string url = $"https://{server}/api/v{apiVersion}/users?access_token={accessToken}";
            var response = await SendRequest(HttpMethod.Get, url, cancelToken, "", accessToken);
            // The list sits in the users node; no paging parameters are sent.
            return await ParseResponse<List<User>>(response, "users", "error", null);
        }

        public async Task<Result<List<User>>> GetUserContacts(string userID, CancellationToken cancelToken = default(CancellationToken))
        {
            string url = $"https://{server}/api/v{apiVersion}/users/{userID}/addressbook?access_token={accessToken}";
            var response = await SendRequest(HttpMethod.Get, url, cancelToken, "", accessToken);
            // The address book of userID is read from the contacts node.
            return await ParseResponse<List<User>>(response, "contacts", "error", null);
        }

        /// <summary>
        /// msg_type and msg_id form the last two path segments; the defaults select the SMTP
        /// invitation template. The whole body is the template.
        /// </summary>
        public async Task<Result<InvitationTemplate>> GetConferenceInvitationTemplate(CancellationToken cancelToken = default(CancellationToken), string msg_type = "smtp", string msg_id = "conf_invite_outlook")
        {
            string url = $"https://{server}/api/v4/templates/messages/{msg_type}/{msg_id}?access_token=" + accessToken;
            var response = await SendRequest(HttpMethod.Get, url, cancelToken, "", accessToken);

            return await ParseResponse<InvitationTemplate>(response, null, "error", null);
        }

        public async Task<Result<User>> GetUserInfo(string userID, CancellationToken cancelToken = default(CancellationToken))
        {
            // A null or empty id is rejected locally with code 400, and no request is sent.
            if (!String.IsNullOrEmpty(userID))
            {
                string url = $"https://{server}/api/v{apiVersion}/users/{userID}?access_token={accessToken}";
                var response = await SendRequest(HttpMethod.Get, url, cancelToken, "", accessToken);
                return await ParseResponse<User>(response, "user", "error", null);
            }
            else
            {
                var err = new Error
                {
                    message = "UserID is empty",
                    code = 400
                };
                return new Result<User>(null, err);
            }
        }

        //Because user info from /users/{user_id} doesn't show all fields exist in /me
        public async Task<Result<User>> GetSelfInfo(CancellationToken cancelToken = default(CancellationToken))
        {
            // Both paths end in /me/ with a trailing slash, and both read the user node.
            string url;

            //ver 4
            if (Globals.ThisAddIn.IsApiV4Supported())
            {
                url = $"https://{server}/api/v4/me/?access_token={accessToken}";
            }
            else
            {
                url = $"https://{server}/api/v{apiVersion}/me/?access_token={accessToken}";
            }

            var response = await SendRequest(HttpMethod.Get, url, cancelToken, "", accessToken);
            return await ParseResponse<User>(response, "user", "error", null);
        }

        /// <summary>
        /// The version and os query values are fixed, and no token is sent, so no stored token is
        /// needed.
        /// </summary>
        public async Task<Result<SocialManifest>> GetSocialManifest(CancellationToken cancelToken = default(CancellationToken))
        {
            string version = "1.0.0";
            string os = "plugin_outlook_desktop";
            string url = $"https://{server}/api/v4/auth/manifest?version={version}&os={os}";
            var response = await SendRequest(HttpMethod.Get, url, cancelToken);
            return await ParseResponse<SocialManifest>(response, null, "error", null);
        }

        /// <summary>
        /// Reads response.obj without a null check, so callers test response.error first, as every
        /// caller here does. The raw body is trace-logged unless it contains access_token, and any
        /// read or parse failure becomes code 500.
        /// </summary>
        private async Task<Result<JsonNode>> ParseJson(Result<HttpResponseMessage> response)
        {
            JsonNode json = null;
            try
            {
                var resp = await response.obj.Content.ReadAsStringAsync();
                ThisAddIn.logger?.Trace($"Response:  {(resp.Contains("access_token") ? null : resp)}");
                json = JsonNode.Parse(resp);

                return new Result<JsonNode>(json, null);
            }
            catch (Exception e)
            {
                var err = new Error
                {
                    code = 500,
                    message = $"Failed to parse json, error: {e.Message}"
                };
                return new Result<JsonNode>(null, err);
            }
        }

        /// <summary>
        /// With a key, only that child node is deserialized. A missing key reads as JSON null,
        /// which gives a null value with no error for reference types. Any exception, such as
        /// indexing a root that is not an object, returns errorValue with code 500.
        /// </summary>
        private Result<T> Deserialize<T>(JsonNode json, string key, T errorValue)
        {
            try
            {
                if (String.IsNullOrEmpty(key))
                {
                    return new Result<T>(JsonSerializer.Deserialize<T>(json), null);
                }
                return new Result<T>(JsonSerializer.Deserialize<T>(json[key]), null);
            }
            catch (Exception e)
            {
                var err = new Error
                {
                    code = 500,
                    message = $"Failed to deserialize error: {e.Message}"
                };
                return new Result<T>(errorValue, err);
            }
        }

        /// <summary>
        /// Shared pipeline: transport error, then JSON parse, then status check, then value
        /// extraction. Each stage that fails returns errorValue with that stage's error, and only
        /// status 200 counts as success.
        /// </summary>
        private async Task<Result<T>> ParseResponse<T>(Result<HttpResponseMessage> response, string valueNode, string errorNode, T errorValue)
        {
            if (response.error != null)
            {
                return new Result<T>(errorValue, response.error);
            }

            var jsonResponse = await ParseJson(response);

            if(jsonResponse.error != null)
            {
                ThisAddIn.logger?.Error(jsonResponse.error.ToFormatedString());
                return new Result<T>(errorValue, jsonResponse.error);
            }

            JsonNode json = jsonResponse.obj;

            if (response.obj.StatusCode != System.Net.HttpStatusCode.OK)
            {
                ThisAddIn.logger?.Error($"Server responded with error: {jsonResponse.obj}");

                // The error object is read from errorNode; a missing node yields null here rather
                // than a failure.
                var errorResponse = Deserialize<Error>(json, errorNode, null);
                // A body without the error node still gives an error: the status and its phrase.
                var error = errorResponse.error ?? errorResponse.obj
                    ?? new Error { code = (int)response.obj.StatusCode, message = response.obj.ReasonPhrase };
                // The server's message is replaced by its localized form when one exists;
                // otherwise it stays as the server sent it.
                var errorMessge = serverMessages.FindMessage(error.message);
                if (errorMessge != null)
                {
                    error.message = errorMessge;
                }
                return new Result<T>(errorValue, error);
            }

            // An empty valueNode means the whole body is the value, as with the settings and
            // template calls.
            if (String.IsNullOrEmpty(valueNode))
            {
                return Deserialize<T>(json, null, errorValue);
            }
            return  Deserialize<T>(json, valueNode, errorValue);
        }
    }
}
