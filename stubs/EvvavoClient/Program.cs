// Stand-in for the Evvavo client application (an engine-built program, not rebuilt): it joins the launcher's pipe,
// reads one launch command, prints its arguments and what it got, stays up a short while as a running client would,
// and exits.
using System.IO.Pipes;
using Evvavo;
using Newtonsoft.Json;

Console.WriteLine($"Arguments: {string.Join(" ", args)}");

using var pipe = new NamedPipeClientStream(".", args[Array.IndexOf(args, "-pipeName") + 1], PipeDirection.InOut);
pipe.Connect(10000);
var command = new JsonSerializer().Deserialize<PipeCommand>(new JsonTextReader(new StreamReader(pipe)))!;
var launch = command.LaunchParams;

Console.WriteLine($"Command: {command.Command}");
Console.WriteLine($"Launch: workspace {launch.WorkspaceId}, project {launch.ProjectId}, scene {launch.SceneId}, " +
                  $"configuration {launch.ProjectConfigurationId}, mode {launch.LaunchMode}, " +
                  $"platform {launch.PlatformMode}, lang {launch.Lang}, api {launch.ApiBaseUrl}");
Console.WriteLine($"Tokens: access {Presence(launch.AccessToken)}, refresh {Presence(launch.RefreshToken)}");
Thread.Sleep(1000);

static string Presence(string token) => string.IsNullOrEmpty(token) ? "absent" : "present";
