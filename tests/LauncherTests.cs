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
        // Probes the port until the server accepts a connection, making up to 101 attempts 200 ms
        // apart, about 20 s. Once tries reaches 100 the filter fails, the SocketException escapes,
        // and the fixture fails along with every test that uses it.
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

    /// <summary>
    /// Binding to port 0 lets the system pick an unused port, which is read back and released for
    /// the caller. The error test also uses this to get a port that nothing listens on.
    /// </summary>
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

    /// <summary>
    /// ArgumentList passes each argument as one unsplit item, so a path containing a space, or
    /// "-logFile path", reaches the launcher as a single argument.
    /// </summary>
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
        // Reading starts before the wait, so output that fills the pipe buffer cannot stall the
        // launcher before it exits.
        var output = launcher.StandardOutput.ReadToEndAsync();
        Assert.True(launcher.WaitForExit(60000), "the launcher did not end");
        return output.Result;
    }

    private static string LogUntil(string launcher, string log, string message, params string[] args)
    {
        using var process = Start(launcher, args);
        // Checks every 100 ms for at most 600 rounds, about 60 s. If the message never shows, the
        // launcher is still killed and the log returned, which leaves the failure to the caller's
        // assertion.
        for (var waited = 0; waited < 60000 && !(File.Exists(log) && File.ReadAllText(log).Contains(message)); waited += 100)
        {
            Thread.Sleep(100);
        }

        process.Kill(true); // the error box waits for OK where there is a display, and throws where there is none
        process.WaitForExit();
        return File.ReadAllText(log);
    }

    private string Link(string query, int? port = null) => $"evvavo://127.0.0.1:{port ?? _port}/?{query}";

    [Fact]
    public void LaunchFromUrlHandsTheLinkToTheClient()
    {
        // The checks below expect quality to reach the client as -quality high, and the link's
        // pipeName to be replaced by a name starting with vw-.
        var output = Run(Link("workspaceId=1&projectId=2&sceneId=3&clientMode=edit&platformMode=vr&lang=en&appToken=good-token&quality=high&pipeName=chosen-by-link"));

        Assert.Contains("Arguments: -quality high -pipeName vw-", output);
        // No configurationId is given, so it arrives as 0. Edit and vr arrive as Edit and Vr, and
        // the trailing newline pins the API address exactly.
        Assert.Contains($"Launch: workspace 1, project 2, scene 3, configuration 0, mode Edit, platform Vr, lang en, api http://127.0.0.1:{_port}\n", output);
        Assert.Contains("Tokens: access present, refresh present", output);
        Assert.DoesNotContain("Exception", output);
    }

    [Fact]
    public void LogFileGetsArgumentsWithoutTokenMaskedCommandAndClientOutput()
    {
        // The logs subfolder does not exist yet, so the read below passes only if the launcher
        // creates it.
        var log = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "logs", "launch.log");

        // This run uses the -logFile=path form; the second run passes -logFile and the path as two
        // arguments.
        var output = Run(Link("workspaceId=4&projectId=5&appToken=good-token"), $"-logFile={log}");

        var text = File.ReadAllText(log);
        Assert.Contains("[INFO] Arguments: [workspaceId, 4],[projectId, 5],", text);
        Assert.DoesNotContain("good-token", text);
        Assert.Contains("Executables args: \"-pipeName\" \"vw-", text);
        Assert.Contains("\"AccessToken\":\"***\",\"RefreshToken\":\"***\"", text);
        Assert.Contains("Launch: workspace 4, project 5, scene 0, configuration 0, mode View, platform Desktop", text);
        // When a log file is given, the client's output goes to the log and not to standard
        // output.
        Assert.DoesNotContain("Launch:", output);

        var secondLog = Path.Combine(Path.GetDirectoryName(log)!, "second.log");
        Run(Link("workspaceId=6&projectId=7&appToken=good-token"), "-logFile", secondLog);
        Assert.Contains("Launch: workspace 6, project 7,", File.ReadAllText(secondLog));
    }

    [Fact]
    public void ErrorsAreLoggedAndTheLauncherGoesNoFurther()
    {
        var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "with space");
        var log = Path.Combine(folder, "errors.log");
        // A copy of the launcher, inside a folder whose name has a space, with no EvvavoClient
        // folder beside it, so the lookup of the client fails.
        var lonelyLauncher = Path.Combine(folder, "UrlSchemaLauncher", "UrlSchemaLauncher.exe");
        Directory.CreateDirectory(Path.GetDirectoryName(lonelyLauncher)!);
        foreach (var file in Directory.GetFiles(Path.GetDirectoryName(Launcher)!))
        {
            File.Copy(file, Path.Combine(Path.GetDirectoryName(lonelyLauncher)!, Path.GetFileName(file)));
        }

        // Each case deletes the log so the next poll cannot match earlier text. notAfter shows
        // that the launcher stopped before that later step.
        void Check(string launcher, string link, string message, string notAfter)
        {
            var text = LogUntil(launcher, log, message, link, $"-logFile {log}");
            Assert.Contains(message, text);
            Assert.DoesNotContain(notAfter, text);
            File.Delete(log);
        }

        Check(Launcher, Link("workspaceId=1&projectId=2&lang=ru"),
            "Some of required keys are not specified: appToken.", "Executables args");
        Check(Launcher, Link("workspaceId=1&projectId=2&appToken=bad-token"),
            "API Error(s): The app token \"bad-token\" is refused.", "Executables args");
        // A freshly freed port has no server behind it, so the sign-in request cannot connect.
        Check(Launcher, Link("workspaceId=1&projectId=2&appToken=good-token", ServerFixture.FreePort()),
            "Error(s): System.Exception: Check that you have configured Evvavo correctly.", "Executables args");
        Check(lonelyLauncher, Link("workspaceId=1&projectId=2&appToken=good-token"),
            $"{Path.GetDirectoryName(lonelyLauncher)}/../EvvavoClient not found.", "\"AccessToken\":\"***\"");
    }
}
