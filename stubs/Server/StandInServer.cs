// Stand-in for the ordering server and the support-chat service: start-up, routes and the /api/1/*.php answers.
using System.Globalization;
using System.Net;
using System.Security.Cryptography;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using SkiaSharp;

namespace StandIn.Server;

public static class StandInServer
{
    /// <summary>
    /// Builds, starts and returns the server on <paramref name="url"/> (loopback only, e.g. http://127.0.0.1:5080;
    /// port 0 picks a free port, read it back with <see cref="Address"/>). State lives in <paramref name="stateDir"/>
    /// (null: a folder under the system temp dir); the catalogue is read from <paramref name="dataDir"/> (null: Data/
    /// beside the assembly). The caller disposes the app.
    /// </summary>
    public static WebApplication Start(string url, string stateDir, string dataDir = null)
    {
        var uri = new Uri(url);
        if (!uri.IsLoopback) throw new ArgumentException("the stand-in server only listens on a loopback address: " + url);
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions
        {
            ContentRootPath = AppContext.BaseDirectory,
            ApplicationName = typeof(StandInServer).Assembly.GetName().Name,
        });
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.WebHost.UseUrls(url);
        var service = new Service(
            new Catalogue(dataDir ?? Path.Combine(AppContext.BaseDirectory, "Data")),
            new State(stateDir ?? Path.Combine(Path.GetTempPath(), "standin-server-state")));
        builder.Services.AddSingleton(service);
        var app = builder.Build();
        service.Map(app);
        app.Start();
        return app;
    }

    public static string StateDirOf(WebApplication app) => app.Services.GetRequiredService<Service>().State.Dir;

    /// <summary>The address the app is listening on (with the real port when started on port 0).</summary>
    public static string Address(WebApplication app) => app.Urls.First();
}

public partial class Service
{
    public Catalogue Cat { get; }
    public State State { get; }
    public Imaging Img { get; }

    public Service(Catalogue cat, State state)
    {
        Cat = cat; State = state;
        Img = new Imaging(cat, state.GeneratedDir);
    }

    public static readonly JsonSerializerOptions Json = new() { PropertyNamingPolicy = null, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
    public const string DateFormat = "yyyy/MM/dd HH:mm:ss";

    static IResult Reply(int status, string message, object data = null) =>
        Results.Json(new { status, message = message ?? "", data = data ?? new { } }, Json);
    static IResult Ok(object data) => Reply(0, "", data);
    static IResult Invalid(string message) => Reply(3, message);
    static IResult NoDevice() => Reply(1, "端末が登録されていません。アプリを再起動してください。");

    /// <summary>scheme://host:port of the request, so every URL handed out works on whatever port the server runs.</summary>
    public static string Base(HttpContext ctx) => $"{ctx.Request.Scheme}://{ctx.Request.Host}";
    static string Abs(HttpContext ctx, string pathOrUrl) =>
        string.IsNullOrEmpty(pathOrUrl) ? "" : pathOrUrl.StartsWith("/") ? Base(ctx) + pathOrUrl : pathOrUrl;

    static async Task<IFormCollection> Form(HttpContext ctx) =>
        ctx.Request.HasFormContentType ? await ctx.Request.ReadFormAsync() : FormCollection.Empty;

    static bool TryInt(IFormCollection f, string key, out int v) =>
        int.TryParse(f[key].ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out v);
    static int IntOr(IFormCollection f, string key, int d) => TryInt(f, key, out var v) ? v : d;
    static double DoubleOr(IFormCollection f, string key, double d) =>
        double.TryParse(f[key].ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : d;

    DeviceRecord Device(IFormCollection f)
    {
        var udid = f["Udid"].ToString();
        return string.IsNullOrEmpty(udid) ? null : State.Read(s => s.Devices.GetValueOrDefault(udid));
    }

    void Api(WebApplication app, string name, Func<HttpContext, IFormCollection, IResult> handler) =>
        app.MapPost("/api/1/" + name, async ctx => await handler(ctx, await Form(ctx)).ExecuteAsync(ctx));

    public void Map(WebApplication app)
    {
        // ---- device, version, news, price, limit ----
        Api(app, "add_device.php", (ctx, f) =>
        {
            var udid = f["Udid"].ToString();
            string token = f["Token"], version = f["AppVersion"];
            int platform = IntOr(f, "Platform", 0);
            return State.Change(s =>
            {
                var now = DateTime.Now;
                if (string.IsNullOrEmpty(udid))
                {
                    // 32 ASCII alphanumerics: the app uses the id as an AES-256 key.
                    do udid = RandomNumberGenerator.GetString("ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789", 32);
                    while (s.Devices.ContainsKey(udid));
                    s.Devices[udid] = new DeviceRecord { Udid = udid, Token = token, AppVersion = version, Platform = platform, Registered = now, Updated = now };
                    return Ok(new { Udid = udid });
                }
                if (!s.Devices.TryGetValue(udid, out var d)) return NoDevice();
                if (!string.IsNullOrEmpty(token)) d.Token = token;
                if (!string.IsNullOrEmpty(version)) d.AppVersion = version;
                if (platform != 0) d.Platform = platform;
                d.Updated = now;
                return Ok(new { Udid = udid });
            });
        });

        Api(app, "app_version.php", (ctx, f) =>
        {
            string v = f["AppVersion"], latest = Cat.Settings.LatestAppVersion, min = Cat.Settings.MinimumAppVersion;
            var older = Catalogue.CompareVersions(v, latest);
            if (string.IsNullOrWhiteSpace(v) || older == null) return Invalid("アプリのバージョン情報が正しくありません。");
            bool exist = older < 0, required = Catalogue.CompareVersions(v, min) < 0;
            var message = required ? $"新しいバージョン（{latest}）が公開されています。ご利用のバージョン（{v}）はサポートを終了しました。ストアからアップデートしてください。"
                : exist ? $"新しいバージョン（{latest}）が公開されています。ストアからアップデートしてください。" : "";
            return Reply(0, message, new { ExistNewVersion = exist, IsRequired = required, Cat.Settings.AppStoreUrl, Cat.Settings.GooglePlayUrl });
        });

        Api(app, "information.php", (ctx, f) =>
        {
            var d = Device(f); if (d == null) return NoDevice();
            var read = State.Read(s => d.ReadTopicIds.ToHashSet());
            var unread = Cat.PublishedNews(DateTime.Now).Where(n => !read.Contains(n.TopicId)).Select(n => new
            {
                n.TopicId, n.Title, ImageUrl = Base(ctx) + $"/images/news/{n.TopicId}.png", LinkUrl = Abs(ctx, n.LinkUrl),
                n.Text, DateBegin = n.Begin.ToString(DateFormat, CultureInfo.InvariantCulture), n.CategoryId,
            }).ToList();
            return Ok(new { UnreadNews = unread });
        });

        Api(app, "information_read.php", (ctx, f) =>
        {
            var d = Device(f); if (d == null) return NoDevice();
            if (!TryInt(f, "TopicId", out var id) || !Cat.PublishedNews(DateTime.Now).Any(n => n.TopicId == id))
                return Invalid("お知らせが見つかりません。");
            State.Change(s => { if (!d.ReadTopicIds.Contains(id)) d.ReadTopicIds.Add(id); return 0; });
            return Ok(new { TopicId = id });
        });

        Api(app, "get_price.php", (ctx, f) => Device(f) == null ? NoDevice() : Ok(new { Price = Cat.Settings.PricePerSet }));
        Api(app, "check_order_max_num.php", (ctx, f) => Device(f) == null ? NoDevice() : Ok(new { OrderMaxNum = Cat.Settings.OrderMaxNum }));

        // ---- support chat ----
        app.MapPost("/api/1/user/basicinfo.php", async ctx =>
        {
            var body = await ReadJson(ctx);
            var userId = Str(body, "userId");
            IResult r;
            if (string.IsNullOrEmpty(userId)) r = Results.Json(new { status = 1, message = "userIdがありません", data = new { } }, Json);
            else
            {
                State.Change(s =>
                {
                    var u = s.ChatUsers.GetValueOrDefault(userId) ?? new ChatUser { UserId = userId };
                    u.UserName = Str(body, "userName");
                    u.DeviceToken = Str(body, "deviceToken");
                    u.DisablePushNotification = body["disablePushNotification"] is JsonValue b && b.TryGetValue<bool>(out var flag) && flag;
                    u.DeviceInfo = body["deviceInfo"]?.DeepClone();
                    u.Updated = DateTime.Now;
                    return s.ChatUsers[userId] = u;
                });
                r = Results.Json(new { status = 0, message = "", data = new { isOngoingTask = false, operatorThumbnailPath = "", taskTypeList = Array.Empty<object>() } }, Json);
            }
            await r.ExecuteAsync(ctx);
        });

        // Chat page's own endpoint: {userId, text} → appends text (when not empty) and returns the user's messages.
        app.MapPost("/api/1/user/message.php", async ctx =>
        {
            var body = await ReadJson(ctx);
            var userId = Str(body, "userId") ?? "";
            var text = (Str(body, "text") ?? "").Trim();
            var r = State.Change<IResult>(s =>
            {
                if (!s.ChatUsers.ContainsKey(userId)) return Results.Json(new { status = 1, message = "ユーザーが登録されていません", data = new { } }, Json);
                if (text.Length > 1000) return Results.Json(new { status = 1, message = "メッセージは1000文字以内で入力してください", data = new { } }, Json);
                var list = s.ChatMessages.GetValueOrDefault(userId) ?? (s.ChatMessages[userId] = new List<ChatMessage>());
                if (text.Length > 0) list.Add(new ChatMessage { Text = text, Sent = DateTime.Now });
                return Results.Json(new { status = 0, message = "", data = new { messageList = list.Select(m => new { text = m.Text, sent = m.Sent.ToString(DateFormat, CultureInfo.InvariantCulture) }) } }, Json);
            });
            await r.ExecuteAsync(ctx);
        });

        // ---- uploads ----
        Api(app, "error_file_upload.php", (ctx, f) =>
        {
            var d = Device(f); if (d == null) return NoDevice();
            var file = f.Files.GetFile("file");
            if (file == null) return Invalid("ファイルがありません。");
            var name = Path.GetFileName(file.FileName ?? "");
            if (string.IsNullOrEmpty(name) || name == "." || name == "..") name = "file";
            var dir = Path.Combine(State.UploadsDir, d.Udid);
            Directory.CreateDirectory(dir);
            using (var fs = File.Create(Path.Combine(dir, name))) file.CopyTo(fs);
            return Ok(new { FileName = name, Size = file.Length });
        });

        Api(app, "file.php", (ctx, f) =>
        {
            var file = f.Files.GetFile("file") ?? f.Files.FirstOrDefault();
            if (file == null) return Invalid("ファイルがありません。");
            using var ms = new MemoryStream();
            file.CopyTo(ms);
            ms.Position = 0;
            using (var codec = SKCodec.Create(new MemoryStream(ms.ToArray())))
                if (codec == null) return Invalid("画像ファイルを送信してください。");
            var code = Guid.NewGuid().ToString("N")[..20].ToUpperInvariant();
            var ext = Path.GetExtension(file.FileName ?? "");
            var dir = Path.Combine(State.UploadsDir, "files");
            Directory.CreateDirectory(dir);
            var path = Path.Combine(dir, code + (ext.Length is > 0 and <= 5 ? ext : ".png"));
            File.WriteAllBytes(path, ms.ToArray());
            var expire = DateTime.Now.AddHours(Cat.Settings.UploadExpireHours);
            State.Change(s => s.Uploads[code] = new UploadRecord
            {
                ImageCode = code, FileName = Path.GetFileName(file.FileName ?? ""), StoredPath = path, Expire = expire,
                TemplateFlag = ctx.Request.Query["templateFlag"] == "1",
            });
            return Ok(new { ImageCode = code, Expire = expire.ToString(DateFormat, CultureInfo.InvariantCulture) });
        });

        // ---- catalogue ----
        Api(app, "get_category_data.php", (ctx, f) => Ok(new
        {
            CategoryList = Cat.Cards.Categories.OrderBy(c => c.Priority).Select(c => new { c.ID, c.Name, c.Priority, c.IsPublic }),
        }));

        Api(app, "get_template_data.php", (ctx, f) =>
        {
            var update = File.GetLastWriteTime(Path.Combine(Cat.DataDir, "catalogue.json")).ToString(DateFormat, CultureInfo.InvariantCulture);
            object Side(TemplateData t, SideData s, string which) => s == null ? null : new
            {
                s.ID, TemplateId = t.Id, ThumbnailImage = Base(ctx) + $"/images/thumb/{t.Id}_{which}.png", s.Priority, s.CardDirection,
                s.BaseDesignId, BaseDesignImage = Cat.BaseDesign(s.BaseDesignId) == null ? "" : Base(ctx) + $"/images/design/{s.BaseDesignId}.png",
                s.FrameDesignId, FrameDesignImage = Cat.FrameDesign(s.FrameDesignId) == null ? "" : Base(ctx) + $"/images/frame/{s.FrameDesignId}.png",
                BackgroundOriginalPicture = "", BackgroundOriginalPictureX = 0.0, BackgroundOriginalPictureY = 0.0, BackgroundOriginalPictureScale = 0.0,
                BackgroundPicture = "", BackgroundPictureX = 0.0, BackgroundPictureY = 0.0, BackgroundPictureWidth = 0.0, BackgroundPictureHeight = 0.0,
                Update = update,
                TemplateItems = s.TemplateItems.Select(i => new
                {
                    i.ID, i.Type, Text = "", i.TextColorID, i.TextDecorationType, i.TextEdgeColorID, i.FontId, i.TextPositionID, i.FontSize,
                    i.TextRowType, TextAttribute = Cat.TextAttributeId(i.TextAttribute), QRCodeUrl = "", i.QRCodeSize, i.StampID, i.ShapeID,
                    i.ShapeColorID, ImageName = "", ImageMaterialOrgImgName = "", i.Angle, i.X, i.Y, i.IsLock, i.Width, i.Height, i.Scale, i.SnsFlag,
                }),
            };
            return Ok(new
            {
                TemplateList = Cat.Cards.Templates.OrderBy(t => t.CategoryId).ThenBy(t => t.Priority).Select(t => new
                {
                    t.Id, t.Name, t.CategoryId, t.Priority, Orientation = t.FrontTemplate?.CardDirection ?? 1, Limit = false, LimitDate = "",
                    t.IsPublic, Update = update, FrontTemplate = Side(t, t.FrontTemplate, "front"), BackTemplate = Side(t, t.BackTemplate, "back"),
                }),
            });
        });

        Api(app, "get_stamp_data.php", (ctx, f) => Ok(new
        {
            StampCategoryList = Cat.Materials.StampCategories.Select(c => new
            {
                c.CategoryId, c.Name, StampList = c.Stamps.Select(s => new { s.StampId, s.Name, File = Base(ctx) + $"/images/stamp/{s.StampId}.png" }),
            }),
        }));

        Api(app, "get_shape_data.php", (ctx, f) => Ok(new
        {
            ShapeCategoryList = Cat.Materials.ShapeCategories.Select(c => new
            {
                c.CategoryId, c.Name,
                ShapeList = c.Shapes.Select(s => new
                {
                    s.ShapeId, s.Name,
                    ImageList = s.Colors.Where(id => Cat.Color(id) != null).Select(id => new { ColorID = id, File = Base(ctx) + $"/images/shape/{s.ShapeId}_{id}.png" }),
                }),
            }),
        }));

        Api(app, "can_protrude_stamps.php", (ctx, f) => Ok(new { StampIdList = Cat.AllStamps.Where(s => s.CanProtrude).Select(s => s.StampId) }));
        Api(app, "get_base_design.php", (ctx, f) => Ok(new
        {
            BaseDesignList = Cat.Cards.BaseDesigns.Select(d => new { d.Id, File = Base(ctx) + $"/images/design/{d.Id}.png", d.Direction }),
        }));
        Api(app, "get_frame_design.php", (ctx, f) => Ok(new
        {
            BaseFrameList = Cat.Cards.FrameDesigns.Select(d => new { d.Id, File = Base(ctx) + $"/images/frame/{d.Id}.png", d.Direction }),
        }));

        Api(app, "create_object_image.php", (ctx, f) =>
        {
            string text = f["text"];
            if (string.IsNullOrEmpty(text)) return Invalid("テキストが入力されていません。");
            if (text.Length > 255) return Invalid("テキストは255文字以内で入力してください。");
            if (!TryInt(f, "cardDirection", out var dir) || dir is not (1 or 2)) return Invalid("カードの向きが正しくありません。");
            if (!TryInt(f, "textType", out var type) || type is not (1 or 2)) return Invalid("行の指定が正しくありません。");
            if (!TryInt(f, "positionId", out var pos) || pos is < 1 or > 6) return Invalid("文字の向き・揃えの指定が正しくありません。");
            if (type == 2 && pos >= 4) return Invalid("縦書きは1行のテキストのみ指定できます。");
            if (!TryInt(f, "fontSize", out var size) || !Cat.Settings.FontSizes.Contains(size)) return Invalid("フォントサイズが正しくありません。");
            if (!TryInt(f, "fontId", out var font) || Cat.Font(font) == null) return Invalid("フォントが正しくありません。");
            if (!TryInt(f, "fillColorId", out var fill) || Cat.Color(fill) == null) return Invalid("文字色が正しくありません。");
            int edge = IntOr(f, "relativeCharacter", 0), edgeColor = IntOr(f, "relativeCharacterColorId", 0);
            if (edge is not (0 or 1)) return Invalid("縁取りの指定が正しくありません。");
            if (edge == 1 && Cat.Color(edgeColor) == null) return Invalid("縁取りの色が正しくありません。");
            double w = DoubleOr(f, "width", 0), h = DoubleOr(f, "height", 0);
            if (w > 1000 || h > 1000) return Invalid("サイズが正しくありません。");
            var img = Img.RenderText(new TextRequest(w, h, dir, type, size, font, fill, pos, text, edge, edgeColor));
            return Ok(new { ImageUrl = Base(ctx) + "/generated/" + img.FileName, Width = img.WidthMm, Height = img.HeightMm, img.InRange });
        });

        Api(app, "create_qr_image.php", (ctx, f) =>
        {
            string url = f["url"];
            if (string.IsNullOrWhiteSpace(url)) return Invalid("QRコードにするURLが入力されていません。");
            if (url.Length > 1000) return Invalid("URLが長すぎます。");
            double size = DoubleOr(f, "size", Cat.Settings.QrDefaultSizeMm);
            if (size <= 0 || size > 91) return Invalid("QRコードのサイズが正しくありません。");
            return Ok(new { ImageUrl = Base(ctx) + "/generated/" + Img.RenderQr(url, size) });
        });

        // ---- images ----
        app.MapGet("/images/{kind}/{file}", (string kind, string file) =>
        {
            var png = file.EndsWith(".png") ? Img.Placeholder(kind, file[..^4]) : null;
            return png == null ? Results.NotFound() : Results.File(png, "image/png");
        });
        app.MapGet("/generated/{file}", (string file) =>
        {
            var path = Path.Combine(State.GeneratedDir, Path.GetFileName(file));
            return File.Exists(path) ? Results.File(path, "image/png") : Results.NotFound();
        });
        app.MapGet("/uploads/{code}", (string code) =>
        {
            var u = State.Read(s => s.Uploads.GetValueOrDefault(code));
            return u == null || !File.Exists(u.StoredPath) ? Results.NotFound() : Results.File(u.StoredPath, "image/png");
        });

        MapPages(app);
    }

    static async Task<JsonObject> ReadJson(HttpContext ctx)
    {
        try { return await JsonNode.ParseAsync(ctx.Request.Body) as JsonObject; }
        catch (JsonException) { return null; }
    }

    static string Str(JsonObject o, string key) => o?[key] is JsonValue v && v.TryGetValue<string>(out var s) ? s : null;
}
