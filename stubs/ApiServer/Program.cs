// Stand-in for the vendor's web API server (ApiUrl.API_WEB_URL, reached through CurrLine.getWebApiUrl()).
// It answers the endpoints the program calls (member, platform, trans, script, chatset) from its own data
// file, with the JSON shapes of the request/response classes under src/Models/Api/.
// Start: dotnet run --project stubs/ApiServer -- --urls http://127.0.0.1:5080
// Data: the seed data.json beside the binary is copied once to the working file (APISERVER_DATA, or
// data.run.json beside the binary), which change-password and sign-in update; the seed stays as it is.
// Translation is a plain stand-in: the target text is the source text marked with the target language.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();

string baseDir = AppContext.BaseDirectory;
string dataPath = Environment.GetEnvironmentVariable("APISERVER_DATA") ?? Path.Combine(baseDir, "data.run.json");
string countLogPath = Environment.GetEnvironmentVariable("APISERVER_COUNTLOG") ?? Path.Combine(Path.GetDirectoryName(Path.GetFullPath(dataPath))!, "chatset-count.log");
if (!File.Exists(dataPath)) File.Copy(Path.Combine(baseDir, "data.json"), dataPath);

var jsonOptions = new JsonSerializerOptions { WriteIndented = true, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
var store = new Store(dataPath, jsonOptions);

app.MapPost("/member/login", (LoginRequest req) => store.Use(data =>
{
    var m = data.members.FirstOrDefault(x => x.username == req.username);
    if (m == null || m.password != req.password)
        return (object)new { success = false, message = "账号或密码错误!" };
    data.sessions.RemoveAll(s => s.expires < DateTime.Now);
    var session = new Session { uid = m.uid, token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant(), expires = DateTime.Now.AddHours(data.sessionHours) };
    data.sessions.Add(session);
    store.Save();
    return new { success = true, message = "登录成功", m.uid, session.token, m.name, m.issub, session.expires };
}));

app.MapPost("/member/changepassword", (ChangePasswordRequest req) => store.Use(data =>
{
    var m = data.members.FirstOrDefault(x => x.uid == req.uid);
    if (m == null || !data.sessions.Any(s => s.uid == req.uid && s.token == req.token && s.expires >= DateTime.Now))
        return new { success = false, message = "登录已失效,请重新登录!" };
    if (m.password != req.oldpassword)
        return new { success = false, message = "原密码错误!" };
    if (string.IsNullOrWhiteSpace(req.newpassword))
        return new { success = false, message = "新密码不能为空!" };
    m.password = req.newpassword;
    store.Save();
    return new { success = true, message = "密码修改成功" };
}));

app.MapPost("/member/getaccountinfo", (AccountInfoRequest req) => store.Use(data =>
{
    var acc = data.findAccount(req.userid, req.accountid);
    if (acc == null)
        return (object)new { success = false, message = "翻译账号不存在!" };
    return new { success = true, message = "ok", info = new { acc.platform, acc.platcode, acc.accountid } };
}));

app.MapPost("/platform/getmemberplatformlist", (PlatformListRequest req) => store.Use(data =>
{
    var m = data.members.FirstOrDefault(x => x.uid == req.userid);
    if (m == null)
        return (object)new { success = false, message = "会员不存在!" };
    return new { success = true, message = "ok", items = m.accounts.Select(a => new { a.accountid, userid = m.uid, a.platcode, a.platform }) };
}));

// The language list of a translation account; with a source language, the targets it can go to.
app.MapPost("/platform/getmemberplatformlanglist", (PlatformLangRequest req) => store.Use(data =>
{
    var acc = data.findAccount(null, req.accountid);
    if (acc == null)
        return (object)new { success = false, message = "翻译账号不存在!" };
    var codes = string.IsNullOrEmpty(req.sourceLang) ? acc.langs : acc.langs.Where(c => c != "1000" && c != req.sourceLang).ToList();
    return new { success = true, message = "ok", items = codes.Select(c => new { code = c, text = data.languages.GetValueOrDefault(c, c) }) };
}));

app.MapPost("/trans/action", (TransRequest req) => store.Use(data =>
{
    var acc = data.findAccount(req.userId, req.accountId);
    string? refused = Translator.check(data, acc, req.sourceLang, req.targetLang);
    if (refused != null)
        return (object)new { success = false, message = refused };
    string sourceLang = Translator.sourceOf(req.sourceLang, req.sourceTxt);
    return new { success = true, message = "ok", targetText = Translator.translate(req.sourceTxt, sourceLang, req.targetLang), sourceLang, req.targetLang, remark = acc!.platcode };
}));

app.MapPost("/trans/batchaction", (BatchTransRequest req) => store.Use(data =>
{
    var acc = data.findAccount(req.userId, req.accountId);
    string? refused = Translator.check(data, acc, req.sourceLang, req.targetLang);
    if (refused != null)
        return (object)new { success = false, message = refused };
    var list = req.sourceTxtList.Select(i => new { i.inx, i.sourceText, targetText = Translator.translate(i.sourceText, Translator.sourceOf(req.sourceLang, i.sourceText), req.targetLang) });
    return new { success = true, message = "ok", targetTextList = list.ToList(), req.sourceLang, req.targetLang, remark = acc!.platcode };
}));

// The script of a code, DES-encoded as ScriptUtil.Decode reads it (base64 text body).
app.MapPost("/script/getscript", (ScriptRequest req) =>
{
    string file = Path.Combine(baseDir, "scripts", Path.GetFileName(req.code ?? "") + ".js");
    if (string.IsNullOrEmpty(req.code) || !File.Exists(file))
        return Results.NotFound("脚本不存在: " + req.code);
    var (key, iv) = store.Use(d => (d.scriptKey, d.scriptIv));
    return Results.Text(Translator.desEncode(File.ReadAllText(file), key, iv), "text/plain", Encoding.UTF8);
});

// The chat statistics post: recorded one line per post.
app.MapPost("/chatset/countchatset", async (HttpRequest request) =>
{
    string body = await new StreamReader(request.Body, Encoding.UTF8).ReadToEndAsync();
    try { JsonNode.Parse(body); }
    catch (JsonException) { return Results.BadRequest(new { success = false, message = "数据格式错误!" }); }
    lock (store) File.AppendAllText(countLogPath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + body.ReplaceLineEndings(" ") + Environment.NewLine);
    return Results.Ok(new { success = true, message = "ok" });
});

app.Run();

class Store(string path, JsonSerializerOptions options)
{
    private Data _data = JsonSerializer.Deserialize<Data>(File.ReadAllText(path))!;

    public T Use<T>(Func<Data, T> work)
    {
        lock (this) return work(_data);
    }

    // Called inside Use: writes the whole data file through a temporary file.
    public void Save()
    {
        File.WriteAllText(path + ".tmp", JsonSerializer.Serialize(_data, options));
        File.Move(path + ".tmp", path, true);
    }
}

static class Translator
{
    public static string? check(Data data, Account? acc, string sourceLang, string targetLang)
    {
        if (acc == null) return "翻译账号不存在!";
        if (string.IsNullOrEmpty(targetLang) || targetLang == "1000" || !acc.langs.Contains(targetLang)) return "不支持的目标语言: " + targetLang;
        if (!string.IsNullOrEmpty(sourceLang) && !acc.langs.Contains(sourceLang)) return "不支持的源语言: " + sourceLang;
        return null;
    }

    // "1000" (or none) is auto: a rough guess from the script of the text.
    public static string sourceOf(string sourceLang, string text)
    {
        if (!string.IsNullOrEmpty(sourceLang) && sourceLang != "1000") return sourceLang;
        if (text.Any(c => c >= '\u3040' && c <= '\u30ff')) return "ja"; // kana anywhere: Japanese, even when it opens with kanji
        foreach (char c in text)
        {
            if (c >= '\u3040' && c <= '\u30ff') return "ja";
            if (c >= '\uac00' && c <= '\ud7af') return "ko";
            if (c >= '\u4e00' && c <= '\u9fff') return "zh";
            if (c >= '\u0400' && c <= '\u04ff') return "ru";
            if (c >= '\u0600' && c <= '\u06ff') return "ar";
            if (c >= '\u0e00' && c <= '\u0e7f') return "th";
        }
        return "en";
    }

    public static string translate(string text, string sourceLang, string targetLang) =>
        sourceLang == targetLang ? text : "[" + targetLang + "] " + text;

    public static string desEncode(string text, string key, string iv)
    {
        using var des = DES.Create();
        using var ms = new MemoryStream();
        using (var cs = new CryptoStream(ms, des.CreateEncryptor(Encoding.ASCII.GetBytes(key), Encoding.ASCII.GetBytes(iv)), CryptoStreamMode.Write))
        using (var sw = new StreamWriter(cs))
            sw.Write(text);
        return Convert.ToBase64String(ms.ToArray());
    }
}

class Data
{
    public int sessionHours { get; set; } = 24;
    public string scriptKey { get; set; } = "";
    public string scriptIv { get; set; } = "";
    public Dictionary<string, string> languages { get; set; } = new();
    public List<Member> members { get; set; } = new();
    public List<Session> sessions { get; set; } = new();

    // With a user id the account must be that member's.
    public Account? findAccount(string? userid, string accountid) =>
        members.Where(m => userid == null || m.uid == userid).SelectMany(m => m.accounts).FirstOrDefault(a => a.accountid == accountid);
}

class Member
{
    public string uid { get; set; } = "";
    public string username { get; set; } = "";
    public string password { get; set; } = "";
    public string name { get; set; } = "";
    public bool issub { get; set; }
    public List<Account> accounts { get; set; } = new();
}

class Account
{
    public string accountid { get; set; } = "";
    public string platform { get; set; } = "";
    public string platcode { get; set; } = "";
    public List<string> langs { get; set; } = new();
}

class Session
{
    public string uid { get; set; } = "";
    public string token { get; set; } = "";
    public DateTime expires { get; set; }
}

record LoginRequest(string username, string password);
record ChangePasswordRequest(string uid, string token, string oldpassword, string newpassword);
record AccountInfoRequest(string userid, string accountid);
record PlatformListRequest(string userid);
record PlatformLangRequest(string accountid, string? sourceLang);
record TransRequest(string userId, string accountId, string platform, string sourceTxt, string sourceLang, string targetLang);
record BatchItem(int inx, string sendtype, string sourceText);
record BatchTransRequest(string userId, string accountId, string platform, List<BatchItem> sourceTxtList, string sourceLang, string targetLang);
record ScriptRequest(string ver, string code);
