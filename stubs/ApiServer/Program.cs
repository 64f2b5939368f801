// Stand-in for the monitoring platform's web API and its OAuth sign-in, which cannot be had on this machine.
// It serves the endpoints the extension's DatadogClient and AuthenticationClient call, answering from the JSON data
// file named on the command line, each answer filtered by the request. Start it with
//   dotnet ApiServer.dll --urls http://127.0.0.1:5080 data.json
// and set the extension's DefaultURL to http://127.0.0.1:5080. Each area registers its endpoints in its own file.
using ApiServer;

var dataFile = DataFileArgument(args) ?? Path.Combine(AppContext.BaseDirectory, "data.json");
var data = new ApiData(dataFile);
var tokens = new TokenStore();

var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();

// Everything but the sign-in pages needs a bearer token that this server issued and that is still valid.
app.Use(async (context, next) =>
{
    var path = context.Request.Path;
    var header = context.Request.Headers.Authorization.ToString();
    var token = header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? header.Substring(7).Trim() : null;

    if (!path.StartsWithSegments("/oauth2") && !path.StartsWithSegments("/account") && !tokens.IsValidAccessToken(token))
    {
        context.Response.StatusCode = StatusCodes.Status401Unauthorized;
        await context.Response.WriteAsJsonAsync(new { errors = new[] { "Unauthorized" } });
        return;
    }

    await next();
});

OAuthEndpoints.Map(app, tokens, data);
CatalogEndpoints.Map(app, data);
ProfileEndpoints.Map(app, data);
CodeInsightEndpoints.Map(app, data);
LogEndpoints.Map(app, data);
StaticAnalysisEndpoints.Map(app, data);

app.Run();

// The data file is the one argument that is neither an option nor an option's value.
static string DataFileArgument(string[] args)
{
    for (var i = 0; i < args.Length; i++)
    {
        if (args[i].StartsWith("-"))
        {
            i += args[i].Contains('=') ? 0 : 1;
            continue;
        }

        return args[i];
    }

    return null;
}
