/*
 * Hosts the setup shared by every "Models" test. It gives XDG_CONFIG_HOME a temp folder when none
 * is set, starts an HttpListener on a free loopback port, and runs a background loop that logs
 * each request and replies from answer. Reset, which each test class calls in its constructor,
 * rewrites line.json to point at that listener. It also empties every table and cached file, then
 * signs in one account with uid Uid. Tests read Calls, directly or through CallCount, to count or
 * inspect requests. Everything shares one database, one set of files and one log, so the
 * collection turns off parallel runs.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RalmeRo.Models;
using RalmeRo.Models.Api.Script;
using RalmeRo.Models.Data;
using RalmeRo.Models.Data.Context;
using RalmeRo.Models.Data.Entity;
using Xunit;

namespace RalmeRo.Tests.Models
{
    /// <summary>
    /// xUnit creates one ModelsFixture for all classes marked [Collection("Models")] and disposes
    /// it after their last test.
    /// </summary>
    [CollectionDefinition("Models", DisableParallelization = true)]
    public class ModelsCollection : ICollectionFixture<ModelsFixture> { }

    /// <summary>
    /// Data folder in a temp dir, line.json pointing at a loopback responder, an active signed-in account.
    /// </summary>
    public sealed class ModelsFixture : IDisposable
    {
        public const string Uid = "models-uid";
        /// <summary>
        /// A concurrent queue, because the listener loop adds entries on a worker thread while
        /// tests read them. Each entry pairs the trimmed URL path with the parsed JSON body.
        /// </summary>
        public readonly ConcurrentQueue<(string path, JObject body)> Calls = new();
        private readonly HttpListener _listener = new();
        private readonly string _url;

        public ModelsFixture()
        {
            // A value already set by the runner is kept; otherwise a new temp folder is used.
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("XDG_CONFIG_HOME")))
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateTempSubdirectory("ralmero-models").FullName);
            // Relative paths then resolve against the test output folder.
            Environment.CurrentDirectory = AppContext.BaseDirectory;

            int port;
            // Port 0 asks the OS for a free port, which is read back from the bound endpoint. The
            // probe stops when the using block ends, so the HttpListener can bind that port.
            using (var probe = new TcpListener(IPAddress.Loopback, 0)) { probe.Start(); port = ((IPEndPoint)probe.LocalEndpoint).Port; }
            _url = $"http://127.0.0.1:{port}/";
            _listener.Prefixes.Add(_url);
            _listener.Start();
            // Runs the serve loop in the background for as long as the listener is open.
            _ = Task.Run(serve);
        }

        /// <summary>Empties every table, the cached lists and the session; stores one active account.</summary>
        public void Reset()
        {
            // Written first, so every API call made after Reset reaches this fixture's listener.
            File.WriteAllText(Path.Combine(QiUtil.getAppRootPath(), "line.json"), JsonConvert.SerializeObject(new { webApiUrl = _url }));
            // Removes the cached JSON and language files, so helpers must fetch their lists again;
            // the CallCount checks in DataTests depend on this.
            foreach (var f in Directory.GetFiles(QiUtil.getUserJsonDir()).Concat(Directory.GetFiles(QiUtil.getUserLangDir()))) File.Delete(f);
            using (var c = new CurruserContext()) c.tbl_curruser.ExecuteDelete();
            using (var c = new ChatsetContext()) c.tbl_chatset.ExecuteDelete();
            using (var c = new ChatgroupContext()) c.tbl_chatgroup.ExecuteDelete();
            using (var c = new ChatLogContext()) c.tbl_chatlog.ExecuteDelete();
            using (var c = new ChatCacheContext()) c.tbl_chatcache.ExecuteDelete();
            using (var c = new FastMessageContext()) c.tbl_message.ExecuteDelete();
            using (var c = new CommentContext()) c.tbl_comment.ExecuteDelete();
            using (var c = new CommentTagContext()) c.tbl_tag.ExecuteDelete();
            using (var c = new MemberSetContext()) c.tbl_memberset.ExecuteDelete();
            using (var c = new ChatPageContext()) c.tbl_chatpage.ExecuteDelete();
            using (var c = new CurruserContext())
            {
                // The only account row is inserted after the deletes, active and expiring a day
                // later.
                c.Add(new CurruserEntity { curruser_id = new DbUtil().buildNewId(), curruser_uid = Uid, curruser_token = "tok", curruser_name = "models", curruser_isactive = true, curruser_expires = DateTime.Now.AddDays(1) });
                c.SaveChanges();
            }
            // Clears the log so that CallCount reflects only the current test's requests.
            Calls.Clear();
        }

        /// <summary>An .xlsx of two text columns in a temp file; a null value leaves its cell empty.</summary>
        public static string writeXlsx(params (string title, string? text)[] rows)
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");
            using var doc = SpreadsheetDocument.Create(path, SpreadsheetDocumentType.Workbook);
            var wb = doc.AddWorkbookPart();
            wb.Workbook = new Workbook();
            var strings = wb.AddNewPart<SharedStringTablePart>();
            strings.SharedStringTable = new SharedStringTable();
            var sheet = wb.AddNewPart<WorksheetPart>();
            var data = new SheetData();
            sheet.Worksheet = new Worksheet(data);
            // Readers find the worksheet through this sheet entry, which refers to the part by its
            // relationship id.
            wb.Workbook.AppendChild(new Sheets()).AppendChild(new Sheet { Id = wb.GetIdOfPart(sheet), SheetId = 1, Name = "s" });
            Cell cell(string? v)
            {
                // A null value gives a cell with no value, which is the empty text cell that
                // loadExcel stops at.
                if (v == null) return new Cell();
                strings.SharedStringTable.AppendChild(new SharedStringItem(new Text(v)));
                // A cell stores an index into the shared string table: after appending, Count() -
                // 1 is the new string's index, for example 0 for the first string and 1 for the
                // second.
                return new Cell { DataType = CellValues.SharedString, CellValue = new CellValue(strings.SharedStringTable.Count() - 1) };
            }
            // One row per tuple, with the title in the first cell and the text in the second; no
            // cell references are written.
            foreach (var (title, text) in rows) data.AppendChild(new Row(cell(title), cell(text)));
            return path;
        }

        public int CallCount(string path) => Calls.Count(c => c.path == path);

        /// <summary>The test's stand-in for the vendor API: answers computed from the request.</summary>
        private static object answer(string path, JObject b) => path switch
        {
            "platform/getmemberplatformlist" => new { success = true, items = new[] { new { accountid = "acc1", userid = Uid, platcode = "GOO", platform = "谷歌翻译" } } },
            "platform/getmemberplatformlanglist" => new { success = true, items = (string?)b["accountid"] == "acc2" ? new[] { new { code = "ja", text = "日语" } }
                : new[] { new { code = "1000", text = "自动" }, new { code = "en", text = "英语" }, new { code = "zh", text = "中文" } } },
            "trans/action" => new { success = true, targetText = $"<{b["targetLang"]}>{b["sourceTxt"]}" },
            "trans/batchaction" => new
            {
                success = true,
                targetTextList = b["sourceTxtList"]!.Select(i => new { inx = (int)i["inx"]!, sourceText = (string)i["sourceText"]!, targetText = $"<{b["targetLang"]}>{i["sourceText"]}" })
            },
            "script/getscript" => ScriptUtil.Encode("script of " + b["code"]),
            _ => new { success = true, message = "ok" }
        };

        private async Task serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                // GetContextAsync throws once Dispose closes the listener, and returning then ends
                // the loop.
                try { ctx = await _listener.GetContextAsync(); } catch { return; }
                // Trimming the slashes turns "/trans/action" into "trans/action", the form used as
                // keys in answer and in CallCount.
                string path = ctx.Request.Url!.AbsolutePath.Trim('/');
                string text = new StreamReader(ctx.Request.InputStream).ReadToEnd();
                // An empty body becomes an empty JObject, so answer and the tests can still index
                // it.
                JObject body = string.IsNullOrEmpty(text) ? new JObject() : JObject.Parse(text);
                // The request is logged before the reply is sent, so a caller that got its answer
                // will find its request in Calls.
                Calls.Enqueue((path, body));
                object result = answer(path, body);
                // A string result, such as the encoded script, is sent unchanged; any other result
                // is serialized to JSON.
                byte[] bytes = Encoding.UTF8.GetBytes(result as string ?? JsonConvert.SerializeObject(result));
                await ctx.Response.OutputStream.WriteAsync(bytes);
                ctx.Response.Close();
            }
        }

        public void Dispose() => _listener.Close();
    }
}
