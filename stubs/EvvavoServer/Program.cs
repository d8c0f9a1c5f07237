// Stand-in for the Evvavo API's sign-in, not a rebuild of the API: POST /query answers the loginAsApp mutation.
// The app tokens it accepts come from its command line:
//   dotnet out/EvvavoServer/EvvavoServer.dll --urls http://127.0.0.1:5000 --appTokens TOKEN[,TOKEN...]
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

var app = WebApplication.CreateBuilder(args).Build();
var appTokens = (app.Configuration["appTokens"] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries);

app.MapPost("/query", async (HttpRequest request) =>
{
    var query = (string?)(await JsonNode.ParseAsync(request.Body))?["query"] ?? "";
    var appToken = Regex.Match(query, @"loginAsApp\s*\(\s*input:\s*\{[^}]*appToken:\s*""([^""]*)""").Groups[1].Value;

    if (!appTokens.Contains(appToken))
    {
        return Results.Json(new { errors = new[] { new { message = $"The app token \"{appToken}\" is refused." } } });
    }

    return Results.Json(new
    {
        data = new { loginAsApp = new { accessToken = Guid.NewGuid().ToString("N"), refreshToken = Guid.NewGuid().ToString("N") } }
    });
});

app.Run();
