/*
 * Serves canned HTTP replies on a free loopback port and points the process-wide default
 * HttpClient proxy at it, so proxied requests land here. The constructor starts listening, swaps
 * the proxy in and starts a background accept loop. Dispose stops the listener, which ends that
 * loop through the caught exceptions, and restores the saved proxy.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

/// <summary>
/// A local ad server on 127.0.0.1 that the proxy setting points at while it lives: it answers a
/// request for ad.jpg with Image and any other with the link text.
/// </summary>
sealed class AdServer : IDisposable {
    public static readonly byte[] Image = { 0xFF, 0xD8, 0xFF, 0xD9 };

    private readonly TcpListener listener = new TcpListener (IPAddress.Loopback, 0);
    /// <summary>
    /// Captured at construction so that Dispose can put the earlier proxy back.
    /// </summary>
    private readonly IWebProxy proxy = HttpClient.DefaultProxy;

    public AdServer (string link) {
        listener.Start ();
        // Port 0 lets the system choose a free port, which can only be read back after Start.
        HttpClient.DefaultProxy = new WebProxy ("http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
        Task.Run (() => Serve (Encoding.UTF8.GetBytes (link)));
    }

    private async Task Serve (byte[] link) {
        try {
            while (true) {
                using (TcpClient client = await listener.AcceptTcpClientAsync ()) {
                    NetworkStream stream = client.GetStream ();
                    StreamReader reader = new StreamReader (stream);
                    // Only the request line picks the body, by a substring check, since a proxied
                    // request carries the full URL there.
                    byte[] body = reader.ReadLine ().Contains ("ad.jpg") ? Image : link;
                    while (!string.IsNullOrEmpty (reader.ReadLine ())) { }
                    await stream.WriteAsync (Encoding.ASCII.GetBytes ("HTTP/1.1 200 OK\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n"));
                    await stream.WriteAsync (body);
                }
            }
        } catch (ObjectDisposedException) {
        } catch (SocketException) {
        }
    }

    public void Dispose () {
        listener.Stop ();
        HttpClient.DefaultProxy = proxy;
    }
}
