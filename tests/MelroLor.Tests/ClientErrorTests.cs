/*
 * Checks how the client reports failures without any server. Each test makes a client over an
 * HttpClient whose handler answers every request with one fixed status and body, or throws as an
 * unreachable server does. The error the client returns is expected to take its code and message
 * from that failure.
 */
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace MelroLor.Tests
{
    /// <summary>
    /// The client's answers when the server can't be reached or answers what it can't use.
    /// </summary>
    public class ClientErrorTests
    {
        /// <summary>
        /// Answers every request with one reply, or fails it as an unreachable server does.
        /// </summary>
        private sealed class Reply : HttpMessageHandler
        {
            private readonly HttpStatusCode status;
            private readonly string body;

            public Reply(HttpStatusCode status, string body)
            {
                this.status = status;
                this.body = body;
            }

            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                // A null body means no connection, and the status is then never used.
                if (body == null)
                {
                    throw new HttpRequestException("No connection could be made");
                }
                return Task.FromResult(new HttpResponseMessage(status) { Content = new StringContent(body) });
            }
        }

        private static DalnoTixWebClient Client(HttpStatusCode status, string body)
        {
            UserSettingsProvider.Clear();
            new Host();
            var http = new HttpClient(new Reply(status, body));
            return new DalnoTixWebClient(ref http);
        }

        [Fact]
        public async Task NoConnectionGivesAnErrorWithTheReason()
        {
            // The exception's text is kept in the message, under code 500, although no reply came.
            var result = await Client(HttpStatusCode.OK, null).GetConferenceList();
            Assert.Null(result.obj);
            Assert.Equal(500, result.error.code);
            Assert.Contains("No connection could be made", result.error.message);
        }

        [Fact]
        public async Task ErrorBodyBecomesTheErrorWithItsMessageTranslated()
        {
            // The server's own message is replaced by the translated resource text, while the
            // reason and location of each detail can still be checked.
            var client = Client(HttpStatusCode.BadRequest,
                "{\"error\":{\"code\":400,\"message\":\"Bad request\",\"errors\":[{\"reason\":\"fieldHasInvalidValue\",\"location\":\"topic\"}]}}");
            var result = await client.GetConference("1");
            Assert.Equal(Properties.Errors.BadRequest, result.error.message);
            Assert.True(result.error.ContainsErrorReason("fieldHasInvalidValue", "topic"));
        }

        [Fact]
        public async Task ErrorBodyWithoutTheErrorNodeGivesTheStatus()
        {
            // With no error node in the body, both code and message come from the HTTP status 400.
            // The handler answers every path alike, so the delete at the end fails the same way.
            var client = Client(HttpStatusCode.BadRequest, "{\"detail\":\"no error node\"}");
            var result = await client.GetConference("1");
            Assert.Null(result.obj);
            Assert.Equal(400, result.error.code);
            Assert.Equal(Properties.Errors.BadRequest, result.error.message);
            Assert.Equal(400, (await client.DeleteConference("1")).error.code);
        }

        [Fact]
        public async Task BodyThatIsNotJsonGivesAParseError()
        {
            // A 200 status is not enough: a body that is not JSON becomes a parse error.
            var result = await Client(HttpStatusCode.OK, "<html>maintenance</html>").GetSelfInfo();
            Assert.Null(result.obj);
            Assert.StartsWith("Failed to parse json", result.error.message);
        }
    }
}
