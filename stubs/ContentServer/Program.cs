// Stand-in for the content and sign-in server (api.showplayer.example): the routes ApiService calls, on Kestrel at 127.0.0.1.
// Run: dotnet run --project stubs/ContentServer -- --urls http://127.0.0.1:5080 [--AccessTokenSeconds 300]
using System.Text;
using System.Text.Json;
using ContentServer;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.StaticFiles;

var builder = WebApplication.CreateBuilder(args);
if (string.IsNullOrEmpty(builder.Configuration["urls"])) builder.WebHost.UseUrls("http://127.0.0.1:5080");
builder.Logging.SetMinimumLevel(LogLevel.Warning);
builder.WebHost.ConfigureKestrel(k => k.Limits.MaxRequestBodySize = null);
builder.Services.Configure<FormOptions>(f => f.MultipartBodyLengthLimit = long.MaxValue);
var app = builder.Build();

var json = new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower, PropertyNameCaseInsensitive = true };
var store = new Store(Path.Combine(AppContext.BaseDirectory, "users.json"), json);
var tokens = new Tokens(Encoding.UTF8.GetBytes(app.Configuration["JwtKey"] ?? "content-server-stand-in-signing-key"),
    TimeSpan.FromSeconds(app.Configuration.GetValue("AccessTokenSeconds", 300)), TimeSpan.FromDays(1));
var thumbnailPng = Placeholders.BlankPng();
const int PageSize = 10;

// Seed: the second teacher owns one public video, so the library shows an item that is not editable.
var seedTeacher = store.Users.FirstOrDefault(u => u.Role == "teacher" && u.Id != 1);
if (seedTeacher != null)
    store.AddVideo(seedTeacher.Id, "Rondleiding operatiekamer", "public", "rondleiding.mp4", p => File.WriteAllBytes(p, Placeholders.TinyMp4()));

app.Lifetime.ApplicationStarted.Register(() =>
    Console.WriteLine($"ContentServer listening on {string.Join(", ", app.Urls)} (files in {store.Root})"));
app.Lifetime.ApplicationStopped.Register(() => { try { Directory.Delete(store.Root, true); } catch (IOException) { } });

IResult Detail(int status, string detail) => Results.Json(new { detail }, statusCode: status);
IResult NotFound() => Detail(404, "Not found.");
IResult Forbidden() => Detail(403, "You do not have permission to perform this action.");
UserRec Me(HttpContext c) => (UserRec)c.Items["user"];
string Base(HttpRequest r) => $"{r.Scheme}://{r.Host}";
async Task<T> Body<T>(HttpRequest r) where T : class
{
    try { return await JsonSerializer.DeserializeAsync<T>(r.Body, json); }
    catch (JsonException) { return null; }
}

IResult Page<T>(HttpRequest r, IEnumerable<T> items)
{
    var list = items.ToList();
    var pageCount = Math.Max(1, (list.Count + PageSize - 1) / PageSize);
    var q = r.Query["page"].ToString();
    var page = 1;
    if ((q != "" && !int.TryParse(q, out page)) || page < 1 || page > pageCount) return Detail(404, "Invalid page.");
    return Results.Json(new { count = list.Count, page_count = pageCount, current_page = page, page_size = PageSize,
        results = list.Skip((page - 1) * PageSize).Take(PageSize) });
}

bool CanSeeVideo(VideoRec v, UserRec u) => v.OwnerId == u.Id || v.Visibility == "public";
bool CanSeeLesson(LessonRec l, UserRec u) => l.OwnerId == u.Id || l.Visibility == "public";
object VideoJson(VideoRec v, UserRec u, HttpRequest r) => new
{
    id = v.Id, title = v.Title, video = $"{Base(r)}/media/videos/{Path.GetFileName(v.FilePath)}",
    thumbnail = $"{Base(r)}/media/thumbnail.png", visibility = v.Visibility,
    copy_of = v.CopyOfId is { } c ? new { id = c, title = v.CopyOfTitle } : null,
    can_edit = v.OwnerId == u.Id, can_delete = v.OwnerId == u.Id,
};
object LessonJson(LessonRec l, UserRec u, HttpRequest r) => new
{
    id = l.Id, title = l.Title, video_files = l.VideoFiles, thumbnail = $"{Base(r)}/media/thumbnail.png",
    visibility = l.OwnerId != u.Id ? "public" : l.SharingCode != null ? "shared" : l.Visibility,
    can_edit = l.OwnerId == u.Id, can_delete = l.OwnerId == u.Id,
};
object LessonDetailsJson(LessonRec l) => new { id = l.Id, title = l.Title, video_files = l.VideoFiles, sharing_code = l.SharingCode };
object UserJson(UserRec u) => new { id = u.Id, email = u.Email, first_name = u.FirstName, last_name = u.LastName, full_name = u.FullName };

// Every route but the sign-in ones and the stored files needs a valid access token.
string[] open = ["", "/login", "/token/refresh", "/authorize"];
app.Use(async (ctx, next) =>
{
    var path = ctx.Request.Path.Value?.TrimEnd('/') ?? "";
    if (open.Contains(path) || path.StartsWith("/media/")) { await next(); return; }
    var header = ctx.Request.Headers.Authorization.ToString();
    var userId = header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? tokens.Validate(header[7..].Trim(), "access") : null;
    var user = userId is { } id ? store.Users.FirstOrDefault(u => u.Id == id) : null;
    if (user == null)
    {
        ctx.Response.StatusCode = 401;
        await ctx.Response.WriteAsJsonAsync(new { detail = header == "" ? "Authentication credentials were not provided." : "Given token not valid for any token type" });
        return;
    }
    ctx.Items["user"] = user;
    await next();
});

app.MapGet("/", () => "Content server stand-in");

// ---- sign-in ----
app.MapPost("/login", async (HttpRequest r) =>
{
    var body = await Body<LoginIn>(r);
    var user = store.Users.FirstOrDefault(u => string.Equals(u.Email, body?.Email, StringComparison.OrdinalIgnoreCase) && u.Password == body?.Password);
    return user == null ? Detail(401, "No active account found with the given credentials")
        : Results.Json(new { access = tokens.Access(user.Id), refresh = tokens.Refresh(user.Id) });
});
app.MapPost("/token/refresh/", async (HttpRequest r) =>
{
    var body = await Body<RefreshIn>(r);
    var userId = tokens.Validate(body?.Refresh, "refresh");
    return userId is { } id && store.Users.Any(u => u.Id == id) ? Results.Json(new { access = tokens.Access(id) })
        : Detail(401, "Token is invalid or expired");
});
app.MapGet("/authorize/", (string next, string email) =>
{
    if (!Uri.TryCreate(next, UriKind.Absolute, out _)) return Detail(400, "next must be an absolute URL.");
    var user = store.Users.FirstOrDefault(u => string.Equals(u.Email, email ?? "viewer@showplayer.example", StringComparison.OrdinalIgnoreCase));
    if (user == null) return Detail(401, "No active account found with the given credentials");
    var sep = next.Contains('?') ? "&" : "?";
    return Results.Redirect($"{next}{sep}access={Uri.EscapeDataString(tokens.Access(user.Id))}&refresh={Uri.EscapeDataString(tokens.Refresh(user.Id))}");
});

// ---- users ----
app.MapGet("/users/me/", (HttpContext c) => Results.Json(UserJson(Me(c))));
app.MapGet("/users/", (HttpRequest r, string search) =>
{
    var term = search?.Trim() ?? "";
    return Page(r, store.Users.Where(u => u.Role == "student" && (u.FullName.Contains(term, StringComparison.OrdinalIgnoreCase)
        || u.Email.Contains(term, StringComparison.OrdinalIgnoreCase))).OrderBy(u => u.LastName).Select(UserJson));
});

// ---- videos ----
app.MapGet("/content/video-file/", (HttpContext c) =>
{
    lock (store.Lock) return Page(c.Request, store.Videos.Where(v => CanSeeVideo(v, Me(c))).OrderByDescending(v => v.Id).Select(v => VideoJson(v, Me(c), c.Request)).ToList());
});
app.MapPost("/content/video-file/", async (HttpContext c) =>
{
    if (!c.Request.HasFormContentType) return Detail(400, "Expected multipart/form-data.");
    var form = await c.Request.ReadFormAsync();
    var file = form.Files["video"];
    string title = form["title"], visibility = form["visibility"].ToString() is "" ? "private" : form["visibility"].ToString();
    if (file == null || string.IsNullOrWhiteSpace(title) || visibility is not ("public" or "private"))
    {
        var errors = new Dictionary<string, string[]>();
        if (file == null) errors["video"] = ["No file was submitted."];
        if (string.IsNullOrWhiteSpace(title)) errors["title"] = ["This field is required."];
        if (visibility is not ("public" or "private")) errors["visibility"] = [$"\"{visibility}\" is not a valid choice."];
        return Results.Json(errors, statusCode: 400);
    }
    var temp = Path.Combine(store.Root, Guid.NewGuid().ToString("N"));
    await using (var s = File.Create(temp)) await file.CopyToAsync(s);
    lock (store.Lock)
    {
        var video = store.AddVideo(Me(c).Id, title, visibility, file.FileName, p => File.Move(temp, p));
        return Results.Json(VideoJson(video, Me(c), c.Request), statusCode: 201);
    }
});
app.MapGet("/content/video-file/{id:long}/", (HttpContext c, long id) =>
{
    lock (store.Lock)
    {
        var v = store.Videos.FirstOrDefault(v => v.Id == id);
        return v == null || !CanSeeVideo(v, Me(c)) ? NotFound() : Results.Json(VideoJson(v, Me(c), c.Request));
    }
});
app.MapPut("/content/video-file/{id:long}/", async (HttpContext c, long id) =>
{
    string title = null, visibility = null;
    if (c.Request.HasFormContentType) { var f = await c.Request.ReadFormAsync(); title = f["title"]; visibility = f["visibility"]; }
    else if (await Body<VideoIn>(c.Request) is { } b) (title, visibility) = (b.Title, b.Visibility);
    lock (store.Lock)
    {
        var v = store.Videos.FirstOrDefault(v => v.Id == id);
        if (v == null || !CanSeeVideo(v, Me(c))) return NotFound();
        if (v.OwnerId != Me(c).Id) return Forbidden();
        if (!string.IsNullOrEmpty(visibility) && visibility is not ("public" or "private"))
            return Results.Json(new { visibility = new[] { $"\"{visibility}\" is not a valid choice." } }, statusCode: 400);
        if (!string.IsNullOrWhiteSpace(title)) v.Title = title;
        if (!string.IsNullOrEmpty(visibility)) v.Visibility = visibility;
        return Results.Json(VideoJson(v, Me(c), c.Request));
    }
});
app.MapDelete("/content/video-file/{id:long}/", (HttpContext c, long id) =>
{
    lock (store.Lock)
    {
        var v = store.Videos.FirstOrDefault(v => v.Id == id);
        if (v == null || !CanSeeVideo(v, Me(c))) return NotFound();
        if (v.OwnerId != Me(c).Id) return Forbidden();
        store.Videos.Remove(v);
        File.Delete(v.FilePath);
        return Results.NoContent();
    }
});

// ---- lessons ----
LessonRec FindLesson(long id, UserRec u) => store.Lessons.FirstOrDefault(l => l.Id == id && CanSeeLesson(l, u));
IResult CheckLessonBody(LessonIn b, UserRec u) =>
    b == null || string.IsNullOrWhiteSpace(b.Title) ? Results.Json(new { title = new[] { "This field is required." } }, statusCode: 400)
    : (b.VideoFiles ?? []).FirstOrDefault(id => !store.Videos.Any(v => v.Id == id && CanSeeVideo(v, u))) is var bad && bad != 0
        ? Results.Json(new { video_files = new[] { $"Invalid pk \"{bad}\" - object does not exist." } }, statusCode: 400) : null;

app.MapGet("/content/video360/", (HttpContext c) =>
{
    lock (store.Lock) return Page(c.Request, store.Lessons.Where(l => CanSeeLesson(l, Me(c))).OrderByDescending(l => l.Id).Select(l => LessonJson(l, Me(c), c.Request)).ToList());
});
app.MapPost("/content/video360/", async (HttpContext c) =>
{
    var body = await Body<LessonIn>(c.Request);
    lock (store.Lock)
    {
        if (CheckLessonBody(body, Me(c)) is { } error) return error;
        var lesson = new LessonRec { Id = store.NextId(), OwnerId = Me(c).Id, Title = body.Title, VideoFiles = body.VideoFiles ?? [] };
        store.Lessons.Add(lesson);
        return Results.Json(LessonJson(lesson, Me(c), c.Request), statusCode: 201);
    }
});
app.MapDelete("/content/video360/{id:long}/", (HttpContext c, long id) =>
{
    lock (store.Lock)
    {
        var l = FindLesson(id, Me(c));
        if (l == null) return NotFound();
        if (l.OwnerId != Me(c).Id) return Forbidden();
        store.Lessons.Remove(l);
        if (l.ZipPath != null) File.Delete(l.ZipPath);
        return Results.NoContent();
    }
});
app.MapPost("/content/video360/{id:long}/upload/", async (HttpContext c, long id) =>
{
    LessonRec l;
    lock (store.Lock) l = FindLesson(id, Me(c));
    if (l == null) return NotFound();
    if (l.OwnerId != Me(c).Id) return Forbidden();
    var file = c.Request.HasFormContentType ? (await c.Request.ReadFormAsync()).Files["files"] : null;
    if (file == null) return Results.Json(new { files = new[] { "No file was submitted." } }, statusCode: 400);
    var temp = Path.Combine(store.Root, Guid.NewGuid().ToString("N"));
    await using (var s = File.Create(temp)) await file.CopyToAsync(s);
    lock (store.Lock)
    {
        if (!store.Lessons.Contains(l)) { File.Delete(temp); return NotFound(); }
        File.Move(temp, l.ZipPath = store.LessonZipPath(l.Id), true);
        return Results.Json(LessonDetailsJson(l));
    }
});
IResult DownloadLesson(HttpContext c, long id)
{
    lock (store.Lock)
    {
        var l = FindLesson(id, Me(c));
        return l?.ZipPath == null ? NotFound() : Results.File(l.ZipPath, "application/zip", $"lesson_{l.Id}.zip", enableRangeProcessing: true);
    }
}
app.MapGet("/content/video360/{id:long}/download/", DownloadLesson);
app.MapGet("/content/{id:long}/download/", DownloadLesson);
app.MapGet("/content/{id:long}/", (HttpContext c, long id) =>
{
    lock (store.Lock) return FindLesson(id, Me(c)) is { } l ? Results.Json(LessonDetailsJson(l)) : NotFound();
});
app.MapPut("/content/{id:long}", async (HttpContext c, long id) =>
{
    var body = await Body<LessonIn>(c.Request);
    lock (store.Lock)
    {
        var l = FindLesson(id, Me(c));
        if (l == null) return NotFound();
        if (l.OwnerId != Me(c).Id) return Forbidden();
        if (CheckLessonBody(body, Me(c)) is { } error) return error;
        (l.Title, l.VideoFiles) = (body.Title, body.VideoFiles ?? []);
        return Results.Json(LessonJson(l, Me(c), c.Request));
    }
});
app.MapPost("/content/video360/{id:long}/share/", (HttpContext c, long id) =>
{
    lock (store.Lock)
    {
        var l = FindLesson(id, Me(c));
        if (l == null) return NotFound();
        if (l.OwnerId != Me(c).Id) return Forbidden();
        l.SharingCode ??= store.NewSharingCode();
        return Results.Json(new { sharing_code = l.SharingCode });
    }
});
app.MapDelete("/content/video360/{id:long}/share/", (HttpContext c, long id) =>
{
    lock (store.Lock)
    {
        var l = FindLesson(id, Me(c));
        if (l == null) return NotFound();
        if (l.OwnerId != Me(c).Id) return Forbidden();
        l.SharingCode = null;
        return Results.NoContent();
    }
});
// Copies the shared lesson, its zip and its videos into the caller's library; each video copy names its original in copy_of.
app.MapPost("/content/video360/library/{code}/", (HttpContext c, string code) =>
{
    lock (store.Lock)
    {
        var shared = store.Lessons.FirstOrDefault(l => l.SharingCode != null && string.Equals(l.SharingCode, code, StringComparison.OrdinalIgnoreCase));
        if (shared == null) return NotFound();
        var copies = new List<long>();
        foreach (var original in shared.VideoFiles.Select(id => store.Videos.FirstOrDefault(v => v.Id == id)).Where(v => v != null))
        {
            var copy = store.AddVideo(Me(c).Id, original.Title, "private", Path.GetFileName(original.FilePath)[(original.Id.ToString().Length + 1)..],
                p => File.Copy(original.FilePath, p));
            (copy.CopyOfId, copy.CopyOfTitle) = (original.Id, original.Title);
            copies.Add(copy.Id);
        }
        var lesson = new LessonRec { Id = store.NextId(), OwnerId = Me(c).Id, Title = shared.Title, VideoFiles = copies };
        if (shared.ZipPath != null) File.Copy(shared.ZipPath, lesson.ZipPath = store.LessonZipPath(lesson.Id));
        store.Lessons.Add(lesson);
        return Results.Json(new { id = lesson.Id, title = lesson.Title, video_files = lesson.VideoFiles }, statusCode: 201);
    }
});

// ---- stored files (like a storage bucket: no token needed) ----
var contentTypes = new FileExtensionContentTypeProvider();
app.MapGet("/media/thumbnail.png", () => Results.Bytes(thumbnailPng, "image/png"));
app.MapGet("/media/videos/{name}", (string name) =>
{
    var path = Path.Combine(store.Root, "videos", Path.GetFileName(name));
    if (!File.Exists(path)) return NotFound();
    return Results.File(path, contentTypes.TryGetContentType(path, out var type) ? type : "application/octet-stream", enableRangeProcessing: true);
});

app.Run();

record LoginIn(string Email, string Password);
record RefreshIn(string Refresh);
record LessonIn(string Title, List<long> VideoFiles);
record VideoIn(string Title, string Visibility);
