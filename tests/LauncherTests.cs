using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

// Runs the real launcher under mono against the stand-ins in out/; the launches of this class never overlap.
public sealed class ServerFixture : IDisposable
{
    public static readonly string Out = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../out"));
    public readonly int Port = FreePort();
    private readonly Process _server;

    public ServerFixture()
    {
        _server = Process.Start("dotnet", $"{Out}/EvvavoServer/EvvavoServer.dll --urls http://127.0.0.1:{Port} --appTokens good-token");
        for (var tries = 0; ; tries++)
        {
            try
            {
                using var probe = new TcpClient("127.0.0.1", Port);
                return;
            }
            catch (SocketException) when (tries < 100)
            {
                Thread.Sleep(200);
            }
        }
    }

    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public void Dispose() => _server.Kill(true);
}

public class LauncherTests : IClassFixture<ServerFixture>
{
    private static readonly string Launcher = $"{ServerFixture.Out}/UrlSchemaLauncher/UrlSchemaLauncher.exe";
    private readonly int _port;

    public LauncherTests(ServerFixture server) => _port = server.Port;

    private static Process Start(string launcher, params string[] args)
    {
        var info = new ProcessStartInfo("mono") { RedirectStandardOutput = true, RedirectStandardError = true };
        info.ArgumentList.Add(launcher);
        foreach (var argument in args) info.ArgumentList.Add(argument);
        return Process.Start(info)!;
    }

    private static string Run(params string[] args)
    {
        using var launcher = Start(Launcher, args);
        var output = launcher.StandardOutput.ReadToEndAsync();
        Assert.True(launcher.WaitForExit(60000), "the launcher did not end");
        return output.Result;
    }

    private string Link(string query, int? port = null) => $"evvavo://127.0.0.1:{port ?? _port}/?{query}";

    [Fact]
    public void LaunchFromUrlHandsTheLinkToTheClient()
    {
        var output = Run(Link("workspaceId=1&projectId=2&sceneId=3&clientMode=edit&platformMode=vr&lang=en&appToken=good-token&quality=high"));

        Assert.Contains("Arguments: -quality high -pipeName vw-", output);
        Assert.Contains($"Launch: workspace 1, project 2, scene 3, configuration 0, mode Edit, platform Vr, lang en, api http://127.0.0.1:{_port}\n", output);
        Assert.Contains("Tokens: access present, refresh present", output);
    }
}
