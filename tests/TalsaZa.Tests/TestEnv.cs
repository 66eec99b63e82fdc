/*
 * Shared test setup. Parallel runs are disabled because Services changes the process's current
 * directory, and the UI thread, console and stub server are shared. The TalsaZa collection's
 * Shutdown fixture kills the stub server after its tests. Services builds program services in a
 * fresh directory, Site starts the server once on a free port, and Ui runs a message loop that
 * tests marshal their form work onto.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TalsaZa.Tests;

[CollectionDefinition("TalsaZa")]
public class TalsaZaCollection : ICollectionFixture<Shutdown>
{
}

/// <summary>全部测试之后停止网站替身</summary>
public sealed class Shutdown : IDisposable
{
    public void Dispose() => TestEnv.StopSite();
}

/// <summary>程序的服务按 Program 的方式建立, 工作目录是一个新目录, 其中 Config 是给出的配置</summary>
internal static class TestEnv
{
    /// <summary>
    /// Lazy starts the server only when a test first reads Site.
    /// </summary>
    private static readonly Lazy<SaasSite> site = new(() => new SaasSite());

    /// <summary>测试的输出目录 (测试在测试宿主的应用程序域里运行)</summary>
    public static readonly string Output = Path.GetDirectoryName(typeof(TestEnv).Assembly.Location)!;

    public static SaasSite Site => site.Value;

    public static void StopSite()
    {
        // The kill happens only if the server was started, so stopping never launches it.
        if (site.IsValueCreated) { site.Value.Process.Kill(); }
    }

    public static ServiceProvider Services(string systemSettings, string printOptions = "{}")
    {
        // A new GUID directory per call keeps config and log rows from earlier tests out. The
        // directory is not deleted afterwards.
        var dir = Path.Combine(Path.GetTempPath(), "TalsaZa.Tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(dir, "Config"));
        File.Copy(Path.Combine(Output, "Config", "Logging.json"), Path.Combine(dir, "Config", "Logging.json"));
        File.WriteAllText(Path.Combine(dir, "Config", "SystemSettingOptions.json"), systemSettings);
        File.WriteAllText(Path.Combine(dir, "Config", "LocalPrintOptions.json"), printOptions);
        // The services built next, and LogRows, work relative to this directory.
        Directory.SetCurrentDirectory(dir);
        var services = new ServiceCollection();
        Program.ConfigureServices(services);
        return services.BuildServiceProvider();
    }

    public static void WaitFor(Func<bool> condition, int seconds = 30)
    {
        // Polls every 100 ms and fails with "超时" once the deadline passes. The condition is
        // checked before the deadline check, so a condition that comes true late still passes.
        var end = DateTime.Now.AddSeconds(seconds);
        while (!condition())
        {
            Assert.True(DateTime.Now < end, "超时");
            Thread.Sleep(100);
        }
    }

    /// <summary>cups-pdf 队列打出的 PDF 数 (stubs/printers.sh)</summary>
    public static int Receipts() => Directory.GetFiles("/var/spool/cups-pdf/receipts", "*.pdf").Length;

    /// <summary>工作目录里 Logging.json 指定的日志库</summary>
    public static List<string> LogRows()
    {
        // Reads the log in the current directory, which is the one from the latest Services call.
        // Rows come out as Level|Category|Message|Exception, with an empty last field when there
        // is no exception.
        using var connection = new SqliteConnection("Data Source=" + Path.GetFullPath("TalsaZa.Log.db"));
        connection.Open();
        using var command = connection.CreateCommand();
        command.CommandText = "SELECT Level || '|' || Category || '|' || Message || '|' || IFNULL(Exception, '') FROM Logs";
        using var reader = command.ExecuteReader();
        var rows = new List<string>();
        while (reader.Read()) { rows.Add(reader.GetString(0)); }
        return rows;
    }
}

/// <summary>网站替身 stubs/SaasServer, 在空闲端口上; Lines 是它每个请求写的一行</summary>
internal sealed class SaasSite
{
    private readonly List<string> lines = new();

    public SaasSite()
    {
        // Port 0 lets the system pick a free port, which is released before the server binds it.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Url = $"http://127.0.0.1:{port}/";
        Process = Process.Start(new ProcessStartInfo("mono", $"SaasServer.exe 127.0.0.1 {port}")
        {
            WorkingDirectory = TestEnv.Output,
            RedirectStandardOutput = true,
            UseShellExecute = false
        })!;
        // Output lines arrive on a reader thread. The list is locked here and in Lines, which
        // returns a copy.
        Process.OutputDataReceived += (s, e) => { lock (lines) { if (e.Data != null) { lines.Add(e.Data); } } };
        Process.BeginOutputReadLine();
        // The server prints its first line after its listener starts, so requests made after this
        // wait find it ready.
        TestEnv.WaitFor(() => Lines.Length > 0);
    }

    public string Url { get; }

    public Process Process { get; }

    public string[] Lines { get { lock (lines) { return lines.ToArray(); } } }
}

/// <summary>窗体所在的UI线程, 和程序一样运行消息循环</summary>
internal static class Ui
{
    private static readonly Control invoker = Start();

    /// <summary>
    /// Starts a background STA thread that creates a Control, forces its handle so Invoke can
    /// marshal to that thread, and then runs a message loop with no form. The ready event blocks
    /// static initialization until the handle exists.
    /// </summary>
    private static Control Start()
    {
        Control? control = null;
        using var ready = new ManualResetEventSlim();
        var thread = new Thread(() =>
        {
            control = new Control();
            _ = control.Handle;
            ready.Set();
            Application.Run();
        }) { IsBackground = true };
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        ready.Wait();
        return control!;
    }

    /// <summary>
    /// Invoke runs the delegate on the UI thread and waits for it. An exception thrown there
    /// reaches the caller.
    /// </summary>
    public static T Run<T>(Func<T> func) => (T)invoker.Invoke(func);

    public static void Run(Action action) => invoker.Invoke(action);
}
