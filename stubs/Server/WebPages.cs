// Stand-in for the ordering server and the support-chat service: the /app/ web pages (order flow, history, news, read pages) and the chat page.
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;

namespace StandIn.Server;

public class OrderIn { public string Udid { get; set; } public List<OrderSetIn> SetData { get; set; } }
public class OrderSetIn { public int Order { get; set; } public int Size { get; set; } public int Luster { get; set; } public List<OrderContentIn> SetContents { get; set; } }
public class OrderContentIn { public int Order { get; set; } public OrderCardIn Front { get; set; } public OrderCardIn Back { get; set; } }
public class OrderCardIn
{
    public int CardDirection { get; set; }
    public int FrameImageID { get; set; }
    public int DesignImageID { get; set; }
    public string BackgroundPictureCode { get; set; }
    public List<OrderItemIn> Items { get; set; }
}
public class OrderItemIn
{
    public int Type { get; set; }
    public string Text { get; set; }
    public string ImageCode { get; set; }
    public string QRCodeUrl { get; set; }
    public int StampId { get; set; }
    public int ShapeId { get; set; }
    public int ShapeColorId { get; set; }
}

/// <summary>An order checked against the catalogue and the uploads: one row per set, its price, and any errors.</summary>
public record SetView(int No, int Quantity, int Cards, string Size, string Luster, int Price, List<string> Designs);
public record CheckedOrder(OrderIn Order, List<SetView> Sets, int TotalSets, int TotalPrice, List<string> Codes, List<string> Errors);

public partial class Service
{
    static readonly JsonSerializerOptions OrderJsonOptions = new() { PropertyNameCaseInsensitive = true, NumberHandling = JsonNumberHandling.AllowReadingFromString };
    static readonly string[] CustomerKeys = { "name", "kana", "mail", "tel", "zip", "address" };
    static readonly string[] ShippingKeys = { "ship_name", "ship_zip", "ship_address", "ship_tel" };
    static readonly Dictionary<string, string> Labels = new()
    {
        ["name"] = "お名前", ["kana"] = "フリガナ", ["mail"] = "メールアドレス", ["tel"] = "電話番号", ["zip"] = "郵便番号", ["address"] = "住所",
        ["ship_name"] = "お届け先のお名前", ["ship_zip"] = "お届け先の郵便番号", ["ship_address"] = "お届け先の住所", ["ship_tel"] = "お届け先の電話番号",
    };
    const string OrderPath = "/app/order/index.php";

    static string H(object s) => WebUtility.HtmlEncode(s?.ToString() ?? "");
    static string Yen(int v) => v.ToString("N0", CultureInfo.InvariantCulture) + "円";

    static IResult Page(string title, string body, string script = "") => Results.Content(
        "<!DOCTYPE html>\n<html lang=\"ja\"><head><meta charset=\"utf-8\"><meta name=\"viewport\" content=\"width=device-width,initial-scale=1\">"
        + $"<title>{H(title)}</title><style>body{{font-family:sans-serif;margin:16px;color:#4A4A4A}}table{{border-collapse:collapse}}td,th{{border:1px solid #ccc;padding:4px}}"
        + ".error{color:#F91F1D}.button,button{display:inline-block;background:#7FD8C9;color:#fff;border:0;padding:10px 16px;margin:8px 0;text-decoration:none;font-size:16px}"
        + $"label{{display:block;margin:8px 0}}input[type=text],input[type=email],input[type=tel]{{width:100%;box-sizing:border-box;padding:6px}}</style></head>\n<body>\n<h1>{H(title)}</h1>\n{body}\n"
        + (script.Length > 0 ? $"<script>\n{script}\n</script>\n" : "") + "</body></html>", "text/html; charset=utf-8");

    static IResult ErrorPage(IEnumerable<string> errors) => Page("エラー",
        "<ul class=\"error\">" + string.Concat(errors.Select(e => $"<li>{H(e)}</li>")) + "</ul><p><a class=\"button\" href=\"close://\">閉じる</a></p>");

    /// <summary>Checks an Order JSON: known device, sizes, gloss, 40 cards a set, design/frame/stamp/shape ids, uploaded image codes, the order limit.</summary>
    CheckedOrder Check(string json)
    {
        var errors = new List<string>();
        OrderIn o = null;
        try { o = JsonSerializer.Deserialize<OrderIn>(json ?? "", OrderJsonOptions); } catch (JsonException) { }
        if (o == null) return new CheckedOrder(null, new(), 0, 0, new(), new() { "注文データが正しくありません。" });
        var s = Cat.Settings;
        var (known, uploads) = State.Read(st => (st.Devices.ContainsKey(o.Udid ?? ""), new Dictionary<string, UploadRecord>(st.Uploads)));
        if (!known) errors.Add("端末が登録されていません。");
        if (o.SetData == null || o.SetData.Count == 0) errors.Add("カートに商品がありません。");
        var codes = new List<string>();
        void Code(string code, string where)
        {
            if (string.IsNullOrEmpty(code)) return;
            if (!uploads.TryGetValue(code, out var u) || !File.Exists(u.StoredPath)) errors.Add($"{where}: 画像（{code}）が見つかりません。");
            else if (u.Expire < DateTime.Now) errors.Add($"{where}: 画像（{code}）の有効期限が切れています。もう一度送信してください。");
            else codes.Add(code);
        }
        string Card(OrderCardIn c, string where)
        {
            if (c == null) { errors.Add($"{where}: データがありません。"); return "なし"; }
            if (c.CardDirection is not (1 or 2)) errors.Add($"{where}: カードの向きが正しくありません。");
            if (c.DesignImageID != 0 && Cat.BaseDesign(c.DesignImageID) == null) errors.Add($"{where}: 背景デザイン（{c.DesignImageID}）がありません。");
            if (c.FrameImageID != 0 && Cat.FrameDesign(c.FrameImageID) == null) errors.Add($"{where}: 枠デザイン（{c.FrameImageID}）がありません。");
            Code(c.BackgroundPictureCode, where + "の背景");
            var items = c.Items ?? new();
            foreach (var i in items)
            {
                if (i.Type is < 1 or > 5) errors.Add($"{where}: 項目の種類（{i.Type}）が正しくありません。");
                if (i.Type == 5) { if (string.IsNullOrEmpty(i.ImageCode)) errors.Add($"{where}: 画像コードがありません。"); else Code(i.ImageCode, where + "の画像"); }
                if (i.Type == 4 && !Cat.AllStamps.Any(x => x.StampId == i.StampId)) errors.Add($"{where}: スタンプ（{i.StampId}）がありません。");
                if (i.Type == 3 && !Cat.AllShapes.Any(x => x.ShapeId == i.ShapeId && x.Colors.Contains(i.ShapeColorId))) errors.Add($"{where}: 図形（{i.ShapeId}・色{i.ShapeColorId}）がありません。");
            }
            return $"{(c.CardDirection == 2 ? "縦" : "横")}・文字{items.Count(i => i.Type == 1)}・画像{items.Count(i => i.Type == 5) + (string.IsNullOrEmpty(c.BackgroundPictureCode) ? 0 : 1)}";
        }
        var sets = new List<SetView>();
        int n = 0;
        foreach (var set in o.SetData ?? new())
        {
            n++;
            if (set.Order < 1) errors.Add($"セット{n}: 数量が正しくありません。");
            if (!s.Sizes.TryGetValue(set.Size, out var size)) errors.Add($"セット{n}: サイズ（{set.Size}）が正しくありません。");
            if (!s.Lusters.TryGetValue(set.Luster, out var luster)) errors.Add($"セット{n}: 用紙（{set.Luster}）が正しくありません。");
            var contents = set.SetContents ?? new();
            if (contents.Count == 0) errors.Add($"セット{n}: 名刺がありません。");
            int cards = contents.Sum(c => c.Order), k = 0;
            if (contents.Count > 0 && cards != s.CardsPerSet) errors.Add($"セット{n}: 枚数の合計が{cards}枚です（{s.CardsPerSet}枚で1セットです）。");
            var designs = contents.Select(c =>
            {
                k++;
                if (c.Order < 1) errors.Add($"セット{n}のデザイン{k}: 枚数が正しくありません。");
                return $"デザイン{k}: {c.Order}枚　表（{Card(c.Front, $"セット{n}のデザイン{k}の表面")}）　裏（{Card(c.Back, $"セット{n}のデザイン{k}の裏面")}）";
            }).ToList();
            sets.Add(new SetView(n, set.Order, cards, size, luster, s.PricePerSet * set.Order, designs));
        }
        int total = sets.Sum(x => x.Quantity);
        if (total > s.OrderMaxNum) errors.Add($"一度に注文できるのは{s.OrderMaxNum}セットまでです（{total}セット）。");
        return new CheckedOrder(o, sets, total, sets.Sum(x => x.Price), codes.Distinct().ToList(), errors);
    }

    static string OrderTable(CheckedOrder c) =>
        "<table><tr><th>セット</th><th>数量</th><th>枚数</th><th>サイズ</th><th>用紙</th><th>金額</th></tr>"
        + string.Concat(c.Sets.Select(s => $"<tr><td>セット{s.No}</td><td>{s.Quantity}セット</td><td>{s.Cards}枚</td><td>{H(s.Size)}</td><td>{H(s.Luster)}</td><td>{Yen(s.Price)}</td></tr>"
            + $"<tr><td colspan=\"6\">{string.Join("<br>", s.Designs.Select(H))}</td></tr>"))
        + $"<tr><th colspan=\"5\">合計（{c.TotalSets}セット・税込）</th><th>{Yen(c.TotalPrice)}</th></tr></table>";

    static string Fields(Dictionary<string, string> d, IEnumerable<string> keys) =>
        "<table>" + string.Concat(keys.Select(k => $"<tr><th>{H(Labels[k])}</th><td>{H(d?.GetValueOrDefault(k))}</td></tr>")) + "</table>";

    static string Input(string key, Dictionary<string, string> values, string type = "text", bool required = true) =>
        $"<label>{H(Labels[key])}<input type=\"{type}\" id=\"{key}\" name=\"{key}\" value=\"{H(values?.GetValueOrDefault(key))}\"{(required ? " required" : "")}></label>";

    static string Hidden(string sid) => $"<input type=\"hidden\" name=\"sid\" value=\"{H(sid)}\">";

    static List<string> Validate(Dictionary<string, string> d, string prefix)
    {
        var errors = new List<string>();
        foreach (var k in new[] { "name", "zip", "address", "tel" }.Concat(prefix == "" ? new[] { "mail" } : Array.Empty<string>()))
            if (string.IsNullOrWhiteSpace(d.GetValueOrDefault(prefix + k))) errors.Add($"{Labels[prefix + k]}を入力してください。");
        bool Bad(string k, string re) => !string.IsNullOrWhiteSpace(d.GetValueOrDefault(prefix + k)) && !Regex.IsMatch(d[prefix + k].Trim(), re);
        if (Bad("zip", @"^\d{3}-?\d{4}$")) errors.Add($"{Labels[prefix + "zip"]}は「123-4567」の形で入力してください。");
        if (Bad("tel", @"^[0-9-]{10,13}$")) errors.Add($"{Labels[prefix + "tel"]}は数字とハイフンで入力してください。");
        if (prefix == "" && Bad("mail", @"^[^@\s]+@[^@\s]+\.[^@\s]+$")) errors.Add("メールアドレスの形式が正しくありません。");
        return errors;
    }

    static Dictionary<string, string> Take(IFormCollection f, IEnumerable<string> keys) => keys.ToDictionary(k => k, k => f[k].ToString().Trim());

    OrderSession Session(HttpContext ctx, IFormCollection f)
    {
        var id = f["sid"].ToString();
        if (string.IsNullOrEmpty(id)) id = ctx.Request.Query["sid"].ToString();
        if (string.IsNullOrEmpty(id)) id = ctx.Request.Cookies["order_sid"] ?? "";
        return State.Read(s => s.Sessions.GetValueOrDefault(id));
    }

    static IResult NoSession() => ErrorPage(new[] { "ご注文の情報が見つかりません。アプリからもう一度ご注文ください。" });

    IResult CustomerPage(OrderSession ses, string error)
    {
        var body = (string.IsNullOrEmpty(error) ? "" : $"<p class=\"error\">{H(error)}</p>")
            + $"<form method=\"post\" action=\"{OrderPath}?action=input_shipping\">{Hidden(ses.Id)}"
            + Input("name", ses.Customer) + Input("kana", ses.Customer, required: false) + Input("mail", ses.Customer, "email")
            + Input("tel", ses.Customer, "tel") + Input("zip", ses.Customer) + Input("address", ses.Customer)
            + "<button type=\"submit\">お届け先の入力へ</button></form>";
        var script = "var customerKeys = " + JsonSerializer.Serialize(CustomerKeys) + ";\n"
            + "// Called by the app with the customer data it stored (a JSON string); fills the form.\n"
            + "function GetUserData(json) {\n  var d;\n  try { d = typeof json === 'string' ? (json ? JSON.parse(json) : {}) : (json || {}); } catch (e) { return 'invalid'; }\n"
            + "  customerKeys.forEach(function (k) { if (d[k] != null && d[k] !== '') document.getElementById(k).value = d[k]; });\n  return 'ok';\n}";
        return Page("お客様情報の入力", body, script);
    }

    IResult ShippingPage(OrderSession ses, List<string> errors)
    {
        var ship = ses.Shipping ?? new Dictionary<string, string>
        {
            ["ship_name"] = ses.Customer.GetValueOrDefault("name"), ["ship_zip"] = ses.Customer.GetValueOrDefault("zip"),
            ["ship_address"] = ses.Customer.GetValueOrDefault("address"), ["ship_tel"] = ses.Customer.GetValueOrDefault("tel"),
        };
        bool same = ses.Shipping == null || ship.GetValueOrDefault("same") == "1";
        var body = string.Concat((errors ?? new()).Select(e => $"<p class=\"error\">{H(e)}</p>"))
            + "<h2>ご注文者</h2>" + Fields(ses.Customer, CustomerKeys)
            + $"<form method=\"post\" action=\"{OrderPath}?action=confirm\">{Hidden(ses.Id)}"
            + $"<label><input type=\"checkbox\" id=\"same\" name=\"same\" value=\"1\"{(same ? " checked" : "")}> ご注文者と同じ住所に届ける</label>"
            + Input("ship_name", ship, required: false) + Input("ship_zip", ship, required: false) + Input("ship_address", ship, required: false)
            + Input("ship_tel", ship, "tel", false) + "<button type=\"submit\">確認画面へ</button></form>";
        var script = "var customer = " + JsonSerializer.Serialize(ses.Customer) + ";\n"
            + "// Called by the app: the customer data entered on the previous step.\n"
            + "function SendUserData() { return customer; }";
        return Page("お届け先の入力", body, script);
    }

    async Task<IResult> OrderPost(HttpContext ctx)
    {
        var f = await Form(ctx);
        var action = ctx.Request.Query["action"].ToString();
        if (action == "")
        {
            var json = f["Order"].ToString();
            var c = Check(json);
            if (c.Errors.Count > 0) return ErrorPage(c.Errors);
            var ses = new OrderSession { Id = Guid.NewGuid().ToString("N"), OrderJson = json };
            State.Change(s => s.Sessions[ses.Id] = ses);
            ctx.Response.Cookies.Append("order_sid", ses.Id, new CookieOptions { Path = "/app/", HttpOnly = true, SameSite = SameSiteMode.Lax });
            ctx.Response.Cookies.Append("udid", c.Order.Udid, new CookieOptions { Path = "/", Expires = DateTimeOffset.Now.AddYears(1), SameSite = SameSiteMode.Lax });
            return Page("ご注文内容の確認", OrderTable(c)
                + $"<p><a class=\"button\" id=\"next\" href=\"{OrderPath}?action=input_customer&amp;sid={ses.Id}\">お客様情報の入力へ</a></p>");
        }
        var session = Session(ctx, f);
        if (session == null) return NoSession();
        switch (action)
        {
            case "input_shipping":
            {
                var customer = Take(f, CustomerKeys);
                var errors = Validate(customer, "");
                State.Change(s => session.Customer = customer);
                if (errors.Count > 0)
                    return Results.Redirect($"{OrderPath}?action=input_customer&sid={session.Id}&error={Uri.EscapeDataString(string.Join(" ", errors))}", false, false);
                return ShippingPage(session, null);
            }
            case "confirm":
            {
                if (session.Customer == null) return Results.Redirect($"{OrderPath}?action=input_customer&sid={session.Id}");
                var ship = Take(f, ShippingKeys);
                ship["same"] = f["same"] == "1" ? "1" : "0";
                if (ship["same"] == "1")
                {
                    ship["ship_name"] = session.Customer["name"]; ship["ship_zip"] = session.Customer["zip"];
                    ship["ship_address"] = session.Customer["address"]; ship["ship_tel"] = session.Customer["tel"];
                }
                State.Change(s => session.Shipping = ship);
                var errors = Validate(ship, "ship_");
                if (errors.Count > 0) return ShippingPage(session, errors);
                var c = Check(session.OrderJson);
                if (c.Errors.Count > 0) return ErrorPage(c.Errors);
                return Page("ご注文の確認", OrderTable(c) + "<h2>ご注文者</h2>" + Fields(session.Customer, CustomerKeys)
                    + "<h2>お届け先</h2>" + Fields(ship, ShippingKeys) + "<p>お支払い: 代金引換</p>"
                    + $"<form method=\"post\" action=\"{OrderPath}?action=complete\">{Hidden(session.Id)}<button type=\"submit\" id=\"complete\">注文を確定する</button></form>");
            }
            case "complete":
            {
                if (session.Customer == null || session.Shipping == null) return Results.Redirect($"{OrderPath}?action=input_customer&sid={session.Id}");
                var c = Check(session.OrderJson);
                if (c.Errors.Count > 0) return ErrorPage(c.Errors);
                var no = State.Change(s =>
                {
                    var now = DateTime.Now;
                    var no = $"{now:yyyyMMdd}-{s.Orders.Count(x => x.Ordered.Date == now.Date) + 1:D4}";
                    s.Orders.Add(new OrderRecord
                    {
                        OrderNo = no, Udid = c.Order.Udid, Ordered = now, TotalSets = c.TotalSets, TotalPrice = c.TotalPrice, ImageCodes = c.Codes,
                        SetLines = c.Sets.Select(x => $"セット{x.No}: {x.Quantity}セット（{x.Cards}枚・{x.Size}・{x.Luster}） {Yen(x.Price)}").ToList(),
                        Customer = session.Customer, Shipping = session.Shipping, OrderJson = session.OrderJson,
                    });
                    s.Sessions.Remove(session.Id);
                    return no;
                });
                return Results.Redirect($"{OrderPath}?action=end&order_no={no}", false, false);
            }
        }
        return ErrorPage(new[] { "ページが見つかりません。" });
    }

    IResult OrderGet(HttpContext ctx)
    {
        var q = ctx.Request.Query;
        switch (q["action"].ToString())
        {
            case "input_customer":
            {
                var ses = Session(ctx, FormCollection.Empty);
                return ses == null ? NoSession() : CustomerPage(ses, q["error"]);
            }
            case "input_shipping":
            {
                var ses = Session(ctx, FormCollection.Empty);
                if (ses == null) return NoSession();
                return ses.Customer == null ? Results.Redirect($"{OrderPath}?action=input_customer&sid={ses.Id}") : ShippingPage(ses, null);
            }
            case "end":
            {
                var o = State.Read(s => s.Orders.FirstOrDefault(x => x.OrderNo == q["order_no"]));
                if (o == null) return ErrorPage(new[] { "ご注文が見つかりません。" });
                return Page("ご注文ありがとうございました", $"<p>ご注文番号: <span id=\"order_no\">{H(o.OrderNo)}</span></p>"
                    + "<ul>" + string.Concat(o.SetLines.Select(l => $"<li>{H(l)}</li>")) + "</ul>"
                    + $"<p>合計: {Yen(o.TotalPrice)}（税込）</p><p>{H(o.Shipping.GetValueOrDefault("ship_name"))} 様宛てに発送いたします。</p>"
                    + "<p><a class=\"button\" id=\"close\" href=\"close://\">アプリに戻る</a></p>");
            }
        }
        return ErrorPage(new[] { "ご注文の情報が見つかりません。アプリからもう一度ご注文ください。" });
    }

    /// <summary>The device is the `udid` query parameter, else the `udid` cookie (set when an order is posted, and by a query parameter).</summary>
    IResult History(HttpContext ctx)
    {
        var udid = ctx.Request.Query["udid"].ToString();
        if (udid != "") ctx.Response.Cookies.Append("udid", udid, new CookieOptions { Path = "/", Expires = DateTimeOffset.Now.AddYears(1), SameSite = SameSiteMode.Lax });
        else udid = ctx.Request.Cookies["udid"] ?? "";
        var orders = udid == "" ? new List<OrderRecord>() : State.Read(s => s.Orders.Where(o => o.Udid == udid).OrderByDescending(o => o.Ordered).ToList());
        if (orders.Count == 0) return Page("注文履歴", "<p>注文履歴はありません。</p>");
        return Page("注文履歴", string.Concat(orders.Select(o =>
            $"<div class=\"order\"><h2>{o.Ordered.ToString("yyyy/MM/dd HH:mm", CultureInfo.InvariantCulture)}　ご注文番号 {H(o.OrderNo)}</h2><ul>"
            + string.Concat(o.SetLines.Select(l => $"<li>{H(l)}</li>")) + $"</ul><p>合計 {Yen(o.TotalPrice)}（{o.TotalSets}セット）　お届け先: {H(o.Shipping?.GetValueOrDefault("ship_name"))} 様</p></div>")));
    }

    IResult NewsPage(HttpContext ctx)
    {
        var news = Cat.PublishedNews(DateTime.Now).ToList();
        if (news.Count == 0) return Page("お知らせ", "<p>お知らせはありません。</p>");
        return Page("お知らせ", string.Concat(news.Select(n =>
            $"<div class=\"news\" id=\"topic-{n.TopicId}\"><img src=\"{Base(ctx)}/images/news/{n.TopicId}.png\" alt=\"\" style=\"width:100%\">"
            + $"<p>{n.Begin.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture)}　{H(Cat.Settings.NewsCategories.GetValueOrDefault(n.CategoryId, "お知らせ"))}</p>"
            + $"<h2>{H(n.Title)}</h2><p>{H(n.Text)}</p></div>")));
    }

    const string ChatPage = """
<!DOCTYPE html>
<html lang="ja"><head><meta charset="utf-8"><meta name="viewport" content="width=device-width,initial-scale=1"><title>サポートチャット</title>
<style>body{font-family:sans-serif;margin:0;background:#BEEDE5}#info{padding:8px;font-size:12px}#log{list-style:none;padding:8px;margin:0}
#log li{background:#7FD8C9;margin:6px 0 6px 30%;padding:8px;border-radius:8px}#bar{position:fixed;bottom:0;left:0;right:0;display:flex;padding:8px;background:#7FD8C9}
#msg{flex:1;padding:6px}#error{color:#F91F1D;padding:8px}</style></head>
<body>
<h1 style="font-size:18px;padding:8px;margin:0">サポートチャット</h1>
<div id="info">接続中です…</div>
<div id="error"></div>
<ul id="log"></ul>
<form id="bar" onsubmit="sendMessage(); return false;"><input type="text" id="msg" name="msg" placeholder="メッセージを入力"><a id="photo" href="fileupload://">写真</a><button type="submit" id="send">送信</button></form>
<img id="photoPreview" alt="" style="max-width:50%;display:none;margin-left:30%">
<script>
var userId = null;
// Called by the app ("javascript:startChat('<json>')") once the page has asked for it with native://loadJavaScript.
function startChat(json) {
  var info = typeof json === 'string' ? JSON.parse(json) : json;
  var b = info.basicInfo || {}, d = b.deviceInfo || {};
  userId = b.userId;
  document.getElementById('info').textContent = 'ユーザーID: ' + b.userId + ' / ' + (['不明', 'iOS', 'Android'][d.platform] || '不明') + ' ' +
    (d.osVersion || '') + ' / ' + (d.deviceName || '') + ' / ' + (d.language || '') + ' / 空き容量 ' + (d.capacity || '');
  if (info.backgroundColorCode) document.body.style.background = info.backgroundColorCode;
  if (info.footerColorCode) document.getElementById('bar').style.background = info.footerColorCode;
  post('');
  return 'ok';
}
function show(r) {
  document.getElementById('error').textContent = r.status === 0 ? '' : r.message;
  if (r.status !== 0) { location.href = 'native://apierror'; return; }
  var log = document.getElementById('log');
  log.innerHTML = '';
  r.data.messageList.forEach(function (m) { var li = document.createElement('li'); li.textContent = m.text + '（' + m.sent + '）'; log.appendChild(li); });
}
function post(text) {
  fetch('/api/1/user/message.php', { method: 'POST', headers: { 'Content-Type': 'application/json' }, body: JSON.stringify({ userId: userId, text: text }) })
    .then(function (r) { return r.json(); }).then(show).catch(function () { location.href = 'native://connectionError'; });
}
function sendMessage() {
  var input = document.getElementById('msg');
  if (!userId) { document.getElementById('error').textContent = 'チャットを開始できません。'; return; }
  if (input.value.trim() === '') return;
  post(input.value); input.value = '';
}
// Called by the app with the photo picked after fileupload://.
function uploadFile(name, dataUrl) {
  var img = document.getElementById('photoPreview');
  img.src = dataUrl; img.style.display = 'block';
  post('写真: ' + name);
  return 'ok';
}
window.addEventListener('load', function () { setTimeout(function () { location.href = 'native://loadJavaScript'; }, 0); });
</script>
</body></html>
""";

    void MapPages(WebApplication app)
    {
        foreach (var path in new[] { "/app/order", "/app/order/index.php" })
        {
            app.MapPost(path, async ctx => await (await OrderPost(ctx)).ExecuteAsync(ctx));
            app.MapGet(path, async ctx => await OrderGet(ctx).ExecuteAsync(ctx));
        }
        app.MapGet("/app/history/index.php", async ctx => await History(ctx).ExecuteAsync(ctx));
        app.MapGet("/app/news/index.php", async ctx => await NewsPage(ctx).ExecuteAsync(ctx));
        app.MapGet("/app/read/{page}", (string page) =>
        {
            var file = Path.Combine(Cat.DataDir, "read", Path.GetFileName(page));
            return page.EndsWith(".html") && File.Exists(file) ? Results.File(file, "text/html; charset=utf-8") : Results.NotFound();
        });
        app.MapGet("/spa/1/user/index.html", () => Results.Content(ChatPage, "text/html; charset=utf-8"));
    }
}
