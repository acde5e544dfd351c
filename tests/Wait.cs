using System.Net;
using Xunit;

/// <summary>
/// Helpers the tests share: waiting for a condition, and a free local port.
/// </summary>
internal static class Wait
{
    public static async Task For(Func<bool> condition, int seconds)
    {
        for (var i = 0; i < seconds * 10 && !condition(); i++)
        {
            await Task.Delay(100);
        }

        Assert.True(condition(), "timed out");
    }

    public static int FreePort()
    {
        var listener = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}
