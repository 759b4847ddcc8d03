// Stand-in for Google's OAuth token endpoint and Calendar API v3, so that MelroRa runs on this machine: it checks no
// signature, holds the calendars named on its command line and keeps their events in memory.
using System.Collections.Concurrent;
using System.Text.Json.Nodes;

var calendars = new Dictionary<string, ConcurrentDictionary<string, JsonObject>>();
for (int i = 0; i < args.Length; i++)
    if (args[i].StartsWith("--")) i += args[i].Contains('=') ? 0 : 1;
    else calendars[args[i]] = new();
var tokens = new ConcurrentDictionary<string, bool>();

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddRequestDecompression();
var app = builder.Build();
app.UseRequestDecompression();

// Errors in the Calendar API's shape, which Google.Apis reads into its GoogleApiException.
IResult Error(int code, string message, string reason) => Results.Json(
    new { error = new { code, message, errors = new[] { new { domain = "global", reason, message } } } }, statusCode: code);
IResult NotFound() => Error(404, "Not Found", "notFound");

app.MapPost("/token", () =>
{
    string token = Guid.NewGuid().ToString("N");
    tokens[token] = true;
    // Tokens are never checked for age and stay valid while the server runs, unlike Google's,
    // which expire after the stated hour.
    return Results.Json(new { access_token = token, token_type = "Bearer", expires_in = 3600 });
});
app.Use(async (context, next) =>
{
    string authorization = context.Request.Headers.Authorization.ToString();
    if (context.Request.Path.StartsWithSegments("/calendar/v3")
        && !(authorization.StartsWith("Bearer ") && tokens.ContainsKey(authorization.Substring(7))))
        await Error(401, "Invalid Credentials", "authError").ExecuteAsync(context);
    else
        await next(context);
});

const string calendar = "/calendar/v3/calendars/{calendarId}";
app.MapGet(calendar, (string calendarId) =>
    calendars.ContainsKey(calendarId) ? Results.Json(new { id = calendarId, summary = calendarId }) : NotFound());
app.MapGet(calendar + "/events/{eventId}", (string calendarId, string eventId) =>
    calendars.TryGetValue(calendarId, out var events) && events.TryGetValue(eventId, out var e) ? Results.Json(e) : NotFound());
app.MapPost(calendar + "/events", (string calendarId, JsonObject e) =>
{
    if (!calendars.TryGetValue(calendarId, out var events)) return NotFound();
    // Only an id is added and the posted body is echoed back, whereas Google also fills in fields
    // such as status and etag.
    e["id"] ??= Guid.NewGuid().ToString("N");
    return events.TryAdd((string)e["id"]!, e) ? Results.Json(e) : Error(409, "The requested identifier already exists.", "duplicate");
});
app.MapPut(calendar + "/events/{eventId}", (string calendarId, string eventId, JsonObject e) =>
{
    if (!calendars.TryGetValue(calendarId, out var events) || !events.ContainsKey(eventId)) return NotFound();
    e["id"] = eventId;
    events[eventId] = e;
    return Results.Json(e);
});

app.Run(app.Configuration["urls"] ?? "http://127.0.0.1:8085");
