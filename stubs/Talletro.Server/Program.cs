// Stand-in for the Talletro ERP back end, which can't be had: the identity server (sign in, sign out,
// change password) and the GraphQL server "biz" (apps, userPages). Users, apps and pages come from data.json;
// sessions and changed passwords live in memory until the program stops.
using System.Collections.Concurrent;
using System.Text.Json;
using GraphQL;

var builder = WebApplication.CreateBuilder(args);
var data = JsonSerializer.Deserialize<Data>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")), JsonSerializerOptions.Web)!;
var sessions = new ConcurrentDictionary<string, User>();
builder.Services.AddSingleton(data);
builder.Services.AddCors(options => options.AddDefaultPolicy(policy =>
    policy.WithOrigins(builder.Configuration["AppOrigin"] ?? "http://localhost:5000").AllowAnyHeader().AllowAnyMethod()));
builder.Services.AddGraphQL(graphQL => graphQL.AddAutoSchema<Query>().AddSystemTextJson());

var app = builder.Build();
app.UseCors();

string Token(HttpContext context) => context.Request.Headers.Authorization.ToString().Replace("Bearer ", "");
User? SessionUser(HttpContext context) => sessions.GetValueOrDefault(Token(context));

app.MapPost("/api/identity/signin", (SignIn body) =>
{
    var user = data.Users.FirstOrDefault(u => u.UserId == body.UserId && u.Password == body.Password);
    if (user == null)
        return Results.Text("아이디 또는 비밀번호가 올바르지 않습니다.", statusCode: 401);
    var token = Guid.NewGuid().ToString("N");
    sessions[token] = user;
    return Results.Json(new { token, name = user.Name });
});
app.MapPost("/api/identity/signout", (HttpContext context) => sessions.TryRemove(Token(context), out _) ? Results.Ok() : Results.Unauthorized());
app.MapPost("/api/identity/changepassword", (PasswordChange body, HttpContext context) =>
{
    var user = SessionUser(context);
    if (user == null)
        return Results.Text("로그인이 필요합니다.", statusCode: 401);
    if (user.Password != body.CurrentPassword)
        return Results.Text("현재 비밀번호가 올바르지 않습니다.", statusCode: 400);
    user.Password = body.NewPassword;
    return Results.Ok();
});
app.UseWhen(context => context.Request.Path.StartsWithSegments("/graphql"), graphQL => graphQL.Use(async (context, next) =>
{
    if (SessionUser(context) == null)
        context.Response.StatusCode = StatusCodes.Status401Unauthorized;
    else
        await next();
}));
app.UseGraphQL("/graphql");
app.Run();

record SignIn(string UserId, string Password);
record PasswordChange(string CurrentPassword, string NewPassword);
record Data(List<User> Users, List<AppDefinition> Apps, List<Page> Pages);
record AppDefinition(string AppId, string Name, string? Icon, bool IsVisible, string AssemblyName);
record Page(string AppId, string PageId, string? ParentPageId, string Title, string? WebIcon, bool IsFolder, int SortOrder, string NavigationPath);

class User
{
    public string UserId { get; set; } = "";
    public string Password { get; set; } = "";
    public string Name { get; set; } = "";
}

class Query
{
    public static IEnumerable<AppDefinition> Apps([FromServices] Data data) => data.Apps;

    public static IEnumerable<Page> UserPages([FromServices] Data data, string appId) => data.Pages.Where(p => p.AppId == appId);
}

public partial class Program;
