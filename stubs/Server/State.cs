// Stand-in for the ordering server and the support-chat service: what it remembers, kept in a state folder.
using System.Text.Json;
using System.Text.Json.Nodes;

namespace StandIn.Server;

public class DeviceRecord
{
    public string Udid { get; set; }
    public string Token { get; set; }
    public string AppVersion { get; set; }
    public int Platform { get; set; }
    public DateTime Registered { get; set; }
    public DateTime Updated { get; set; }
    public List<int> ReadTopicIds { get; set; } = new();
}

public class UploadRecord
{
    public string ImageCode { get; set; }
    public string FileName { get; set; }
    public string StoredPath { get; set; }
    public bool TemplateFlag { get; set; }
    public DateTime Expire { get; set; }
}

public class OrderSession
{
    public string Id { get; set; }
    public string OrderJson { get; set; }
    public Dictionary<string, string> Customer { get; set; }
    public Dictionary<string, string> Shipping { get; set; }
}

public class OrderRecord
{
    public string OrderNo { get; set; }
    public string Udid { get; set; }
    public DateTime Ordered { get; set; }
    public List<string> SetLines { get; set; }
    public int TotalSets { get; set; }
    public int TotalPrice { get; set; }
    public List<string> ImageCodes { get; set; }
    public Dictionary<string, string> Customer { get; set; }
    public Dictionary<string, string> Shipping { get; set; }
    public string OrderJson { get; set; }
}

public class ChatUser
{
    public string UserId { get; set; }
    public string UserName { get; set; }
    public string DeviceToken { get; set; }
    public bool DisablePushNotification { get; set; }
    public JsonNode DeviceInfo { get; set; }
    public DateTime Updated { get; set; }
}

public class ChatMessage { public string Text { get; set; } public DateTime Sent { get; set; } }

public class StateData
{
    public Dictionary<string, DeviceRecord> Devices { get; set; } = new();
    public Dictionary<string, UploadRecord> Uploads { get; set; } = new();
    public Dictionary<string, OrderSession> Sessions { get; set; } = new();
    public List<OrderRecord> Orders { get; set; } = new();
    public Dictionary<string, ChatUser> ChatUsers { get; set; } = new();
    public Dictionary<string, List<ChatMessage>> ChatMessages { get; set; } = new();
}

/// <summary>
/// The state folder holds state.json (devices, read news, upload index, order sessions, orders, chat users and
/// messages), uploads/ (file.php files and uploads/&lt;Udid&gt;/ for error_file_upload.php) and generated/ (rendered PNGs).
/// Every change goes through Change(), which saves state.json under one lock.
/// </summary>
public class State
{
    public string Dir { get; }
    public string GeneratedDir => Path.Combine(Dir, "generated");
    public string UploadsDir => Path.Combine(Dir, "uploads");
    readonly string file;
    readonly object gate = new();
    readonly StateData data;
    static readonly JsonSerializerOptions Options = new() { WriteIndented = true, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    public State(string dir)
    {
        Dir = Path.GetFullPath(dir);
        Directory.CreateDirectory(GeneratedDir);
        Directory.CreateDirectory(UploadsDir);
        file = Path.Combine(Dir, "state.json");
        data = File.Exists(file) ? JsonSerializer.Deserialize<StateData>(File.ReadAllText(file), Options) : new StateData();
    }

    public T Read<T>(Func<StateData, T> f) { lock (gate) return f(data); }

    public T Change<T>(Func<StateData, T> f)
    {
        lock (gate)
        {
            var r = f(data);
            var tmp = file + ".tmp";
            File.WriteAllText(tmp, JsonSerializer.Serialize(data, Options));
            File.Move(tmp, file, true);
            return r;
        }
    }
}
