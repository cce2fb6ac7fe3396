/*
 * Minimal HTTP server for the tests. The constructor picks a free port, starts an HttpListener on
 * it, and runs a background loop that answers each request from the route table. Dispose closes
 * the listener, which makes the pending GetContextAsync throw and ends the loop.
 */
using System.Net;
using System.Net.Sockets;

namespace GarvoLor.Tests;

/// <summary>
/// A tiny HTTP server on 127.0.0.1 (a free port) that serves fixed bodies by path; any other path
/// gets 404.
/// </summary>
public sealed class TestServer : IDisposable
{
    private readonly HttpListener _listener = new();

    public string BaseUrl { get; }

    public TestServer(Dictionary<string, byte[]> routes)
    {
        // Binding to port 0 lets the OS choose a free port, which is released at once so
        // HttpListener can take it.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        BaseUrl = $"http://127.0.0.1:{port}";
        _listener.Prefixes.Add(BaseUrl + "/");
        _listener.Start();
        _ = Task.Run(async () =>
        {
            while (true)
            {
                HttpListenerContext ctx;
                try { ctx = await _listener.GetContextAsync(); } catch { return; }
                if (routes.TryGetValue(ctx.Request.Url!.AbsolutePath, out var body))
                {
                    // The explicit length gives clients a known total for their progress reports.
                    ctx.Response.ContentLength64 = body.Length;
                    await ctx.Response.OutputStream.WriteAsync(body);
                }
                else ctx.Response.StatusCode = 404;
                ctx.Response.Close();
            }
        });
    }

    public void Dispose() => _listener.Close();
}
