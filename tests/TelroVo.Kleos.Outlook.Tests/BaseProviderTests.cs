/*
 * Runs BaseProvider's HttpClient extensions against a one-shot HttpListener on the loopback
 * address and checks which exception each answer becomes. CallAgainst picks a free port, serves
 * one request with the given status and body, runs the call and returns what it threw, or null.
 * The tests cover status mapping for GET, upload mapping including HTML bodies and deletion of the
 * uploaded file, reuse of a client, and the size limit.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using TelroVo.Kleos.Outlook.Infrastractures.Exception;
using TelroVo.Kleos.Outlook.Infrastructures.Services.RestApi;
using Xunit;

namespace TelroVo.Kleos.Outlook.Tests
{
    /// <summary>BaseProvider's mapping of HTTP answers to exceptions, against a listener on 127.0.0.1.</summary>
    public class BaseProviderTests
    {
        private static async Task<Exception> CallAgainst(int status, string body, Func<HttpClient, string, Task> call)
        {
            // Binds a TcpListener to port 0 so the system picks a free port, reads that port and
            // releases it for the HttpListener.
            var port = ((Func<int>)(() => { var l = new TcpListener(IPAddress.Loopback, 0); l.Start(); var p = ((IPEndPoint)l.LocalEndpoint).Port; l.Stop(); return p; }))();
            var prefix = $"http://127.0.0.1:{port}/";
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(prefix);
                listener.Start();
                var serve = Task.Run(async () =>
                {
                    // Only one request is served; any further request to this prefix gets no
                    // answer from this listener.
                    var context = await listener.GetContextAsync();
                    // The request body is read to its end before the answer is written, so an
                    // upload is taken in whole.
                    using (var reader = new StreamReader(context.Request.InputStream)) reader.ReadToEnd();
                    var bytes = Encoding.UTF8.GetBytes(body);
                    context.Response.StatusCode = status;
                    context.Response.ContentType = "application/json";
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                });
                var error = await Record.ExceptionAsync(() => call(new HttpClient(), prefix + "API//X"));
                // Awaiting the serving task before the listener is disposed lets the answer go out
                // and surfaces any failure in serving.
                await serve;
                return error;
            }
        }

        [Fact]
        public async Task Status_codes_map_to_the_add_in_exceptions()
        {
            Func<HttpClient, string, Task> get = (c, u) => c.GetAsyncRequest<WKResponse<int>>(u, CancellationToken.None);
            // A 401 whose JSON carries ErrorMessage gives an AuthException with that text as its
            // message; a 403 gives AuthException with Forbidden; a 500 with a body that is not
            // JSON gives InfrastracturesException.
            var unauthorized = await CallAgainst(401, "{\"ErrorMessage\":\"expired\"}", get);
            var forbidden = await CallAgainst(403, "{}", get);
            var failed = await CallAgainst(500, "not json", get);

            Assert.Equal(ErrorCode.Unauthorized, Assert.IsType<AuthException>(unauthorized).ErrorCode);
            Assert.Equal("expired", unauthorized.Message);
            Assert.Equal(ErrorCode.Forbidden, Assert.IsType<AuthException>(forbidden).ErrorCode);
            Assert.IsType<InfrastracturesException>(failed);
        }

        [Fact]
        public async Task An_upload_maps_conflict_and_unsupported_html_and_deletes_its_file()
        {
            var file = Path.GetTempFileName();
            File.WriteAllText(file, "mail");
            var conflict = await CallAgainst(409, "{}", (c, u) => c.PostFileAsync<WKResponse<int>, object>(u, file, new { Name = "a" }, CancellationToken.None));
            Assert.IsType<ConflictException>(conflict);
            // The upload removes its file even when the server refuses it, so the file is written
            // again before each later call.
            Assert.False(File.Exists(file));

            File.WriteAllText(file, "<html/>");
            // A 401 whose body carries this ErrorCode maps to UnsupportedHTMLException, while a
            // 401 with an empty body stays an AuthException, and an HTML body on a 409 still gives
            // ConflictException.
            var html = await CallAgainst(401, "{\"ErrorCode\":92}", (c, u) => c.PostFileAsync<WKResponse<int>>(u, file, CancellationToken.None));
            Assert.IsType<UnsupportedHTMLException>(html);

            File.WriteAllText(file, "mail");
            var emptyUnauthorized = await CallAgainst(401, "", (c, u) => c.PostFileAsync<WKResponse<int>>(u, file, CancellationToken.None));
            Assert.Equal(ErrorCode.Unauthorized, Assert.IsType<AuthException>(emptyUnauthorized).ErrorCode);
            File.WriteAllText(file, "mail");
            var htmlConflict = await CallAgainst(409, "<html>Conflict</html>", (c, u) => c.PostFileAsync<WKResponse<int>>(u, file, CancellationToken.None));
            Assert.IsType<ConflictException>(htmlConflict);
        }

        [Fact]
        public async Task An_upload_through_a_client_that_has_sent_a_request_is_sent()
        {
            var file = Path.GetTempFileName();
            File.WriteAllText(file, "mail");
            var error = await CallAgainst(200, "{\"IsSuccess\":true}", async (c, u) =>
            {
                await c.GetAsyncRequest<WKResponse<int>>(u, CancellationToken.None);
                // After the GET got its 200, the same client posts to an address this test does
                // not serve; the connection failure must come back as InternetConnectionException.
                await c.PostFileAsync<WKResponse<int>>("http://127.0.0.1:9/", file, CancellationToken.None);
            });
            Assert.IsType<InternetConnectionException>(error);
        }

        [Fact]
        public async Task A_file_at_the_size_limit_is_refused_before_sending()
        {
            var file = Path.GetTempFileName();
            File.WriteAllText(file, "1234");
            // With a limit of 4 and a file of 4 bytes, the upload is refused with
            // StoreFailedException, since nothing in this test listens on the address.
            var error = await Record.ExceptionAsync(() => new HttpClient().PostFileAsync<WKResponse<int>>("http://127.0.0.1:9/", file, CancellationToken.None, 4));
            Assert.IsType<StoreFailedException>(error);
        }
    }
}
