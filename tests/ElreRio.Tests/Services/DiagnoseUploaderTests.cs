/*
 * Sends a signed-out Get Help report to a local HttpListener and checks what arrives: the path,
 * the absence of an Authorization header, and an install_id form field equal to the app's install
 * id. The base URL is swapped in through the environment variable and restored afterwards.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using SelvoNor.Helpers;
using SelvoNor.Services;

namespace ElreRio.Tests.Services;

/// <summary>
/// Get Help's send (DiagnoseUploader.SendAsync) posts to CCDP_API_BASE + /api/diagnose; a loopback
/// listener stands there and keeps the form it was sent. Shares CCDP_API_BASE with the tickets tests.
/// </summary>
[Collection("CCDP_API_BASE")]
public sealed class DiagnoseUploaderTests
{
    [Fact]
    public async Task FeedbackSentSignedOut_CarriesTheInstallIdMyTicketsListsBy()
    {
        // A TcpListener on port 0 claims a free port and is then stopped, so the HttpListener can
        // bind that same port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        using var http = new HttpListener();
        http.Prefixes.Add($"http://127.0.0.1:{port}/");
        http.Start();
        // The server runs as its own task. It replies with a ticket id so the send can finish as
        // Success, and returns the path, header and body it received.
        var received = Task.Run(async () =>
        {
            var context = await http.GetContextAsync();
            using var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8);
            var form = (context.Request.Url!.AbsolutePath, context.Request.Headers["Authorization"], await reader.ReadToEndAsync());
            var reply = Encoding.UTF8.GetBytes("{\"ticket_id\":\"T-1\"}");
            await context.Response.OutputStream.WriteAsync(reply);
            context.Response.Close();
            return form;
        });
        var saved = Environment.GetEnvironmentVariable("CCDP_API_BASE");
        Environment.SetEnvironmentVariable("CCDP_API_BASE", $"http://127.0.0.1:{port}/");
        try
        {
            // With no token provider, the request goes out signed out.
            var uploader = new DiagnoseUploader(accessTokenProvider: null);
            await uploader.SendAsync(
                new DiagnoseUploader.Inputs("picture freezes", "capture", null, null, null, new Dictionary<string, string>()),
                Encoding.UTF8.GetBytes("log"));

            var (path, authorization, body) = await received.WaitAsync(TimeSpan.FromSeconds(30));
            Assert.Equal(DiagnoseUploader.StateKind.Success, uploader.State);
            Assert.Equal("/api/diagnose", path);
            Assert.Null(authorization);
            // Pulls the install_id part from the multipart body: the name line, any further header
            // lines, a blank line, then the value line.
            var installId = Regex.Match(body, "name=\"?install_id\"?\r\n(?:[^\r\n]+\r\n)*\r\n(?<v>[^\r\n]*)\r\n").Groups["v"].Value;
            Assert.Equal(AppSettings.Instance.GetOrCreateInstallId(), installId);
        }
        finally
        {
            // Restores the saved value, even when it was null, so other tests in the collection
            // see the original base.
            Environment.SetEnvironmentVariable("CCDP_API_BASE", saved);
        }
    }
}
