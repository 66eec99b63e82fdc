/*
 * Tests the host API object that page scripts call, resolved from the program's own service
 * registration. Each test gets a fresh temporary working directory holding its printer
 * configuration, with SiteRoot pointing at the stub SaaS server. Results are observed through side
 * effects that the tests poll for: the server's request log line, the count of PDFs in the
 * cups-pdf receipts folder, and rows in the SQLite log.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TalsaZa.Actions;
using TalsaZa.Interfaces;
using Xunit;

namespace TalsaZa.Tests;

/// <summary>MJHostApi 按 Program 的服务建立, 站点是网站替身, 打印机是 cups-pdf 队列</summary>
[Collection("TalsaZa")]
public class HostApiTests
{
    /// <summary>
    /// Positions 0 and 1 are enabled and position 2 is disabled. With two enabled positions, a
    /// Print call expects two new PDFs.
    /// </summary>
    private const string Printers = "{\"FontFamily\": \"WenQuanYi Micro Hei\", \"Printers\": ["
        + "{\"Position\": 0, \"PrinterName\": \"Receipt80\", \"Space\": -280, \"Enable\": true},"
        + "{\"Position\": 1, \"PrinterName\": \"Receipt58\", \"Space\": -200, \"Enable\": true},"
        + "{\"Position\": 2, \"PrinterName\": \"Receipt58\", \"Space\": -200, \"Enable\": false}]}";

    /// <summary>
    /// Each call builds a new provider in a new directory. Reading Site.Url starts the stub server
    /// the first time it is used.
    /// </summary>
    private static IWebViewMJHostApi HostApi(string printers = Printers) =>
        TestEnv.Services($"{{\"SiteRoot\": \"{TestEnv.Site.Url}\"}}", printers).GetRequiredService<IWebViewMJHostApi>();

    [Fact]
    public void SetSessionRefusesEmptySessionOrVersion()
    {
        var api = HostApi();
        // The empty sessionId is checked before the empty version.
        Assert.Equal("sessionId 不能为空", api.SetSession("", "t1", "1.0.0"));
        Assert.Equal("appVer 不能为空", api.SetSession("s1", "t1", ""));
        Assert.Equal("OK", api.SetSession("s1", "t1", "1.0.0"));
    }

    [Fact]
    public void PrintIsRefusedBeforeSetSessionOrWithoutEnabledPrinter()
    {
        // No SetSession has been called on this instance.
        Assert.Equal("请先初始化", HostApi().Print(1, false, "A001"));
        // The "{}" configuration has no printers at all.
        var none = HostApi("{}");
        none.SetSession("s1", "t1", "1.0.0");
        Assert.Equal("未启用打印机", none.Print(1, false, "A001"));
    }

    [Fact]
    public void PrintPostsTheQueuedRequestAndPrintsEachReceipt()
    {
        var api = HostApi();
        api.SetSession("s0", "t1", "0.9.0");
        // The second session replaces the first, since the server is expected to see s1 and
        // version 1.0.0.
        api.SetSession("s1", "t1", "1.0.0");
        var before = TestEnv.Receipts();
        // Keys separated by \r reach the server as the list A001,A002.
        Assert.Equal("OK", api.Print(1, false, "A001\rA002"));
        TestEnv.WaitFor(() => TestEnv.Site.Lines.Contains("POST /api/BizAppSvrLocalPrintGrain/GetPrintHtml Appversion=1.0.0 SessionID=s1 KeyIDs=A001,A002"));
        // Print returns OK before printing finishes, so the test waits for both PDFs.
        TestEnv.WaitFor(() => TestEnv.Receipts() == before + 2);
    }

    [Fact]
    public void ServerErrorIsLoggedAndPrintsNothing()
    {
        var api = HostApi();
        // A blank but non-empty session passes SetSession. The test then expects the site's
        // empty-session error in the log and no PDF.
        api.SetSession(" ", "t1", "1.0.0");
        var before = TestEnv.Receipts();
        Assert.Equal("OK", api.Print(1, false, "A001"));
        TestEnv.WaitFor(() => TestEnv.LogRows().Contains("Error|TalsaZa.Actions.WebViewMJHostApi|SessionID 不能为空|"));
        Assert.Equal(before, TestEnv.Receipts());
    }

    [Fact]
    public void PrintHtmlRefusesMissingOrDisabledPositionThenPrints()
    {
        var api = HostApi();
        // Position 5 is not configured and position 2 is disabled. PrintHtml needs no SetSession.
        Assert.Equal("未配置【5】打印机", api.PrintHtml("x", 5));
        Assert.Equal("未启用【2】打印机", api.PrintHtml("x", 2));
        var before = TestEnv.Receipts();
        Assert.Equal("OK", api.PrintHtml("<center>@@2测试</center>\r\n----------", 1));
        TestEnv.WaitFor(() => TestEnv.Receipts() == before + 1);
    }

    [Fact]
    public void PrintHtmlReturnsAndLogsAPrintFailure()
    {
        var api = HostApi("{\"Printers\": [{\"Position\": 3, \"PrinterName\": \"NoSuchPrinter\", \"Enable\": true}]}");
        var message = api.PrintHtml("x", 3);
        Assert.NotEqual("OK", message);
        // The returned message is the same text that is logged at Error level under the host API's
        // category.
        Assert.Contains(TestEnv.LogRows(), row => row.StartsWith($"Error|TalsaZa.Actions.WebViewMJHostApi|{message}|"));
    }

    [Fact]
    public async Task InstalledPrintersAndNoOemDisplay()
    {
        var api = HostApi();
        Assert.Contains("Receipt80", api.GetInstalledPrinters());
        Assert.Contains("Receipt58", api.GetInstalledPrinters());
        Assert.Equal("", await api.GetOemCustomDisplay());
    }

    [Fact]
    public async Task SavePrintConfigRefusesThenSavesAndRecomputesEnabledPositions()
    {
        var api = HostApi();
        // The checks run in this order: position range, then an empty printer name, then whether
        // the printer exists. Position 31 is accepted below.
        Assert.Equal("位置40不合法", await api.SavePrintConfig(40, "Receipt58", true, 0));
        Assert.Equal("请选择打印机", await api.SavePrintConfig(3, "", true, 0));
        Assert.Equal("找不到打印机NoSuchPrinter", await api.SavePrintConfig(3, "NoSuchPrinter", true, 0));
        Assert.Equal("OK", await api.SavePrintConfig(2, "Receipt58", true, -200));
        Assert.Equal("OK", await api.SavePrintConfig(31, "Receipt80", true, -280));
        var saved = JObject.Parse(File.ReadAllText("Config/LocalPrintOptions.json"))["Printers"]!.ToString(Formatting.None);
        Assert.Equal(saved, api.GetLocalPrintPositions());
        // Four positions are enabled: the original 0 and 1, position 2 re-enabled, and the new 31.
        // That is why Print expects four PDFs.
        Assert.Equal(4, JArray.Parse(saved).Count(p => (bool)p["Enable"]!));
        api.SetSession("s1", "t1", "1.0.0");
        var before = TestEnv.Receipts();
        Assert.Equal("OK", api.Print(1, true, "A003"));
        TestEnv.WaitFor(() => TestEnv.Receipts() == before + 4);
    }

    [Fact]
    public void LoggedErrorsGoToTheSqliteLogThatLoggingJsonNames()
    {
        // LogDebug must leave no row, so the Debug level is filtered out by the copied
        // Logging.json. Only the Error entry remains.
        var logger = TestEnv.Services("{}").GetRequiredService<ILogger<WebViewMJHostApi>>();
        logger.LogError(new InvalidOperationException("缺纸"), "打印失败");
        logger.LogDebug("调试");
        var row = Assert.Single(TestEnv.LogRows());
        Assert.StartsWith("Error|TalsaZa.Actions.WebViewMJHostApi|打印失败|System.InvalidOperationException: 缺纸", row);
    }
}
