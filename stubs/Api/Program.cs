// Stand-in for the blog's web API, on loopback: dotnet run --project stubs/Api -- --urls http://127.0.0.1:5080 (app's base: http://127.0.0.1:5080/api/).
using System.Text.Json.Nodes;
using LandeVel.Api;

var app = WebApplication.CreateBuilder(args).Build();
var catalog = Catalog.Load(Path.Combine(AppContext.BaseDirectory, app.Configuration["seed"] ?? "seed.json"));

// What the app posts, kept in memory: users by identifier, actions and lists by their Identifier, devices by DeviceId.
var users = new Dictionary<string, JsonObject>();
var actions = new Dictionary<string, JsonObject>();
var lists = new Dictionary<string, JsonObject>();
var devices = new Dictionary<string, JsonObject>();
var gate = new object();

string Base(HttpRequest r) => $"{r.Scheme}://{r.Host}";
int Number(HttpRequest r, string name, int fallback) => int.TryParse(r.Query[name], out var v) ? v : fallback;
IResult Posts(HttpRequest r, IEnumerable<Entry> posts) => Results.Json(posts.Select(p => p.ToJson(Base(r), false)));
IResult One(HttpRequest r, Entry post) => post == null ? Results.NotFound() : Results.Json(post.ToJson(Base(r)));

// Every non-empty "blogs" value (repeated, or comma separated); none means all blogs.
IEnumerable<Entry> ByBlogs(HttpRequest r)
{
    var ids = r.Query["blogs"].SelectMany(v => (v ?? "").Split(',')).Select(v => int.TryParse(v, out var id) ? id : 0).Where(id => id > 0).ToHashSet();
    return catalog.Posts.Where(p => ids.Count == 0 || ids.Contains(p.Blog.Id));
}

IEnumerable<Entry> Page(HttpRequest r, IEnumerable<Entry> posts, int limit)
{
    limit = Math.Max(1, Number(r, "limit", limit));
    return posts.Skip(Math.Max(0, Number(r, "page", 0)) * limit).Take(limit);
}

string Field(JsonNode node, string name) =>
    (node as JsonObject)?.FirstOrDefault(p => string.Equals(p.Key, name, StringComparison.OrdinalIgnoreCase)).Value?.ToString() ?? "";

string[] UserIds(JsonObject user) => new[] { "IdentIdentifier", "GoogleIdentifier", "LinkedinIdentifier", "AppleIdentifier" }.Select(n => Field(user, n)).ToArray();

IResult Save(Dictionary<string, JsonObject> store, IEnumerable<JsonNode> items, Func<JsonObject, string> key)
{
    lock (gate)
        foreach (var item in items.OfType<JsonObject>())
            store[key(item)] = (JsonObject)item.DeepClone();
    return Results.Ok();
}

IResult Owned(Dictionary<string, JsonObject> store, string identifier)
{
    lock (gate)
        return Results.Json(store.Values.Where(v => Field(v, "UserIdentifier") == identifier).ToList());
}

app.MapGet("/api/post", (HttpRequest r) => Posts(r, Page(r, ByBlogs(r), 15)));
app.MapGet("/api/post/getByHash/{hash}", (HttpRequest r, string hash) => One(r, catalog.Posts.FirstOrDefault(p => p.Hash == hash)));
app.MapGet("/api/post/getBySlug/{slug}", (HttpRequest r, string slug) => One(r, catalog.Posts.FirstOrDefault(p => p.Slug == slug.Trim('/'))));
app.MapGet("/api/post/getByDate", (HttpRequest r) =>
{
    // Posts of that day (in their own time zone) and later, newest first; no date gives all.
    var since = DateTime.TryParse(r.Query["date"], out var d) ? d.Date : DateTime.MinValue;
    return Posts(r, catalog.Posts.Where(p => p.Date.Date >= since));
});
app.MapGet("/api/post/search", (HttpRequest r) => Posts(r, Page(r, ByBlogs(r).Where(p => Catalog.Matches(p, r.Query["text"])), 10)));
app.MapGet("/api/post/getByHashes/{hashes}", (HttpRequest r, string hashes) =>
    Posts(r, hashes.Split(':', ',', ';').Distinct().Select(h => catalog.Posts.FirstOrDefault(p => p.Hash == h)).Where(p => p != null)));
app.MapGet("/api/highlight", (HttpRequest r) => Results.Json(catalog.Highlights
    .Select(h => (h, post: catalog.Posts.FirstOrDefault(p => p.Hash == h.Post)))
    .Where(x => x.post != null)
    .Select(x => new
    {
        Post = x.post.ToJson(Base(r)),
        x.h.Header,
        Content = x.post.Excerpt,
        x.post.Link,
        ImageUrl = (string)null,
        IsActive = true,
        Registration = x.post.Date,
        LastModified = x.post.Date
    })));

app.MapPost("/api/user/save", (JsonObject user) => Save(users, new[] { user }, u => UserIds(u).FirstOrDefault(id => id.Trim() != "") ?? ""));
app.MapGet("/api/user/getUser", (string identifier) =>
{
    lock (gate)
    {
        var user = users.GetValueOrDefault(identifier ?? "") ?? users.Values.FirstOrDefault(u => UserIds(u).Contains(identifier));
        return user == null ? Results.NotFound() : Results.Json(user);
    }
});
app.MapPost("/api/user/saveActions", (JsonArray items) => Save(actions, items, a => Field(a, "Identifier")));
app.MapGet("/api/user/getActions/{identifier}", (string identifier) => Owned(actions, identifier));
app.MapPost("/api/user/saveDeviceData", (JsonObject device) => Save(devices, new[] { device }, d => Field(d, "DeviceId") is var id && id != "" ? id : Field(d, "FCMToken")));
app.MapGet("/api/mylist/getMyList/{identifier}", (string identifier) => Owned(lists, identifier));
app.MapPost("/api/mylist/saveMyList", (JsonArray items) => Save(lists, items, l => Field(l, "Identifier")));

app.MapGet("/images/{name}.png", (string name) => Results.File(Media.Png(name), "image/png"));
app.MapGet("/media/{hash}.wav", (string hash) => catalog.Posts.FirstOrDefault(p => p.Hash == hash && p.Seconds.HasValue) is { } post
    ? Results.File(Media.Wav(hash, post.Seconds.Value), "audio/wav", enableRangeProcessing: true)
    : Results.NotFound());

// For tests: what the app has sent so far.
app.MapGet("/_state", () =>
{
    lock (gate)
        return Results.Json(new { users = users.Values.ToList(), actions = actions.Values.ToList(), lists = lists.Values.ToList(), devices = devices.Values.ToList() });
});

app.Run();
