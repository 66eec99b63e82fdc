// 替身: 代替 SaaS 站点, 只在本机地址上 (命令行: 地址 端口).
// GET / 是收银页面, GET /SecondaryScreen.html 是客显页面,
// POST api/BizAppSvrLocalPrintGrain/GetPrintHtml 按请求为每个选中的打印位置排一张小票.
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

const string PosPage = "<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>示例收银台</title></head>"
    + "<body><h1>示例收银台</h1><p>页面脚本调用 chrome.webview.hostObjects.sync.MJHostApi</p></body></html>";
const string SecondaryScreenPage = "<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>客显</title>"
    + "<script>function showHtml(html) { document.getElementById('content').innerHTML = html; }</script>"
    + "</head><body><div id=\"content\">欢迎光临</div></body></html>";

var listener = new HttpListener();
listener.Prefixes.Add($"http://{args[0]}:{args[1]}/");
listener.Start();
Console.WriteLine($"SaasServer http://{args[0]}:{args[1]}/");
while (true)
{
    var context = listener.GetContext();
    var request = context.Request;
    string body, sessionId = "", keys = "";
    var contentType = "text/html";
    if (request.HttpMethod == "POST" && request.Url.AbsolutePath == "/api/BizAppSvrLocalPrintGrain/GetPrintHtml")
    {
        var json = JObject.Parse(new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd());
        var data = Field(json, "Data");
        var keyIds = Field(data, "KeyIDs")?.Values<string>().ToList() ?? new List<string?>();
        var flag = (int?)Field(data, "PositionFlag") ?? 0;
        sessionId = (string?)Field(json, "SessionID") ?? "";
        keys = string.Join(",", keyIds);
        var receipt = Receipt((int?)Field(data, "BizTypeID") ?? 0, (bool?)Field(data, "IsRepeat") ?? false, keyIds);
        object respond = sessionId.Length == 0
            ? new { ErrorCode = 1, ErrorMessage = "SessionID 不能为空" }
            : new
            {
                ErrorCode = 0,
                ErrorMessage = "",
                Data = new
                {
                    Datas = Enumerable.Range(0, 32).Where(i => (flag >> i & 1) == 1).Select(i => new { Html = receipt, Index = i })
                }
            };
        body = JsonConvert.SerializeObject(respond);
        contentType = "application/json";
    }
    else if (request.Url.AbsolutePath == "/SecondaryScreen.html")
    {
        body = SecondaryScreenPage;
    }
    else if (request.Url.AbsolutePath == "/")
    {
        body = PosPage;
    }
    else
    {
        body = "Not Found";
        context.Response.StatusCode = 404;
    }
    Console.WriteLine($"{request.HttpMethod} {request.Url.PathAndQuery} Appversion={request.Headers["Appversion"]} SessionID={sessionId} KeyIDs={keys}");
    var bytes = Encoding.UTF8.GetBytes(body);
    context.Response.ContentType = contentType + "; charset=utf-8";
    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
    context.Response.Close();
}

// RestSharp 发的是 camelCase, 名称不分大小写
static JToken? Field(JToken? obj, string name) => (obj as JObject)?.GetValue(name, StringComparison.OrdinalIgnoreCase);

// PrintHelper 的小票标记
static string Receipt(int bizTypeId, bool isRepeat, List<string?> keyIds)
{
    var rows = string.Concat(keyIds.Select((key, i) => $"<tr><td>{i + 1}</td><td>{key}</td></tr>"));
    return string.Join("\r\n",
        "<center>@@2示例收银台</center>",
        (bizTypeId == 1 ? "订单" : "业务" + bizTypeId) + (isRepeat ? " 补打" : ""),
        "----------",
        $"<table><tr><td>序号</td><td>单号</td></tr>{rows}</table>",
        "时间 " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
}
