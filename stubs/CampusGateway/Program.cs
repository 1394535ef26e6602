// Stand-in for the campus API gateway that FentaDex's Google Groups client talks to: NOT the real gateway.
// It holds the groups and their members in memory and serves only the calls that FentaDex makes: the token,
// the token registration, and the directory's groups and members. Start it alone with
//   dotnet run --project stubs/CampusGateway -- --urls http://127.0.0.1:5080 --consumerKey KEY --consumerSecret SECRET
using System.Security.Cryptography;
using System.Text;

var app = WebApplication.Create(args);
var consumerKey = app.Configuration["consumerKey"];
var consumerSecret = app.Configuration["consumerSecret"];
var issuedTokens = new HashSet<string>();
var registeredTokens = new HashSet<string>();
var groups = new Dictionary<string, Group>(StringComparer.OrdinalIgnoreCase);
var nextMemberId = 1;
var sync = new object();

// Every call but the token and the registration needs a registered bearer token.
app.Use(async (context, next) =>
{
    var isOpen = context.Request.Path == "/token" || (context.Request.Path == "/register" && HttpMethods.IsPost(context.Request.Method));
    var token = BearerToken(context.Request);
    lock (sync)
    {
        if (!isOpen && (token == null || !registeredTokens.Contains(token)))
        {
            context.Response.StatusCode = 401;
            return;
        }
    }
    await next(context);
});

app.MapPost("/token", (HttpRequest request) =>
{
    var expected = "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes($"{consumerKey}:{consumerSecret}"));
    if (request.Headers.Authorization.ToString() != expected || request.Form["grant_type"] != "client_credentials")
    {
        return Results.Unauthorized();
    }
    var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24));
    lock (sync)
    {
        issuedTokens.Add(token);
    }
    return Results.Json(new { access_token = token });
});

app.MapPost("/register", (HttpRequest request) =>
{
    var token = BearerToken(request);
    lock (sync)
    {
        if (token == null || !issuedTokens.Contains(token))
        {
            return Results.Unauthorized();
        }
        registeredTokens.Add(token);
    }
    return Results.Ok();
});

app.MapGet("/register", () =>
{
    lock (sync)
    {
        return Results.Json(groups.Keys.ToList());
    }
});

app.MapPost("/admin/directory/v1/groups", (Group group) =>
{
    lock (sync)
    {
        if (groups.ContainsKey(group.email))
        {
            return Results.Conflict(Error(409, "Entity already exists."));
        }
        group.members = new List<Member>();
        groups[group.email] = group;
        return Results.Json(group);
    }
});

app.MapGet("/admin/directory/v1/groups/{email}", (string email) =>
{
    lock (sync)
    {
        return groups.TryGetValue(email, out var group) ? Results.Json(group) : NotFound();
    }
});

app.MapDelete("/admin/directory/v1/groups/{email}", (string email) =>
{
    lock (sync)
    {
        return groups.Remove(email) ? Results.NoContent() : NotFound();
    }
});

app.MapPatch("/groups/v1/groups/{email}", (string email, Group update) =>
{
    lock (sync)
    {
        if (!groups.TryGetValue(email, out var group))
        {
            return NotFound();
        }
        group.name = update.name;
        group.description = update.description;
        group.whoCanPostMessage = update.whoCanPostMessage;
        return Results.Json(group);
    }
});

app.MapGet("/admin/directory/v1/groups/{email}/members", (string email) =>
{
    lock (sync)
    {
        return groups.TryGetValue(email, out var group) ? Results.Json(new { members = group.members }) : NotFound();
    }
});

app.MapPost("/admin/directory/v1/groups/{email}/members", (string email, Member member) =>
{
    lock (sync)
    {
        if (!groups.TryGetValue(email, out var group))
        {
            return NotFound();
        }
        if (group.members.Any(x => string.Equals(x.email, member.email, StringComparison.OrdinalIgnoreCase)))
        {
            return Results.Conflict(Error(409, "Member already exists."));
        }
        member.id = (nextMemberId++).ToString();
        group.members.Add(member);
        return Results.Json(member);
    }
});

app.MapPut("/admin/directory/v1/groups/{email}/members/{memberKey}", (string email, string memberKey, Member update) =>
{
    lock (sync)
    {
        var member = FindMember(email, memberKey);
        if (member == null)
        {
            return NotFound();
        }
        member.role = update.role;
        return Results.Json(member);
    }
});

app.MapDelete("/admin/directory/v1/groups/{email}/members/{memberKey}", (string email, string memberKey) =>
{
    lock (sync)
    {
        var member = FindMember(email, memberKey);
        if (member == null)
        {
            return NotFound();
        }
        groups[email].members.Remove(member);
        return Results.NoContent();
    }
});

app.Run();

Member FindMember(string email, string memberKey)
{
    return groups.TryGetValue(email, out var group)
        ? group.members.FirstOrDefault(x => x.id == memberKey || string.Equals(x.email, memberKey, StringComparison.OrdinalIgnoreCase))
        : null;
}

static string BearerToken(HttpRequest request)
{
    var authorization = request.Headers.Authorization.ToString();
    return authorization.StartsWith("Bearer ") ? authorization.Substring(7) : null;
}

static object Error(int code, string message)
{
    return new { error = new { code, message } };
}

static IResult NotFound()
{
    return Results.NotFound(Error(404, "Resource Not Found."));
}

/// <summary>
/// A group as the gateway holds it.
/// </summary>
public class Group
{
    /// <summary>The group's address, its key.</summary>
    public string email { get; set; }
    /// <summary>The group's description.</summary>
    public string description { get; set; }
    /// <summary>The group's name.</summary>
    public string name { get; set; }
    /// <summary>Who may post, such as ALL_MEMBERS_CAN_POST.</summary>
    public string whoCanPostMessage { get; set; }
    /// <summary>The group's members, not shown with the group.</summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public List<Member> members { get; set; }
}

/// <summary>
/// A member of a group.
/// </summary>
public class Member
{
    /// <summary>The member's id, given by the gateway.</summary>
    public string id { get; set; }
    /// <summary>The member's address.</summary>
    public string email { get; set; }
    /// <summary>MEMBER, MANAGER or OWNER.</summary>
    public string role { get; set; }
}
