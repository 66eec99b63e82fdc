// 替身: 代替 Microsoft.Web.WebView2 (WebView2 浏览器控件), 只有 TalsaZa 调用的成员.
// 这里没有浏览器: 页面用 HTTP GET 取来, 以文本显示; 脚本不能执行, 写到标准输出.
// 页面对宿主对象的调用从标准输入读入, 每行一个 `名称.方法(JSON参数, …)`, 结果以 JSON 写到标准输出.
using System.ComponentModel;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Microsoft.Web.WebView2.WinForms
{
    public class CoreWebView2CreationProperties
    {
    }

    public class WebView2 : Control, ISupportInitialize
    {
        private readonly TextBox page = new() { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill };
        private Uri? source;

        public WebView2()
        {
            Controls.Add(page);
        }

        public bool AllowExternalDrop { get; set; }
        public CoreWebView2CreationProperties? CreationProperties { get; set; }
        public Color DefaultBackgroundColor { get; set; }
        public double ZoomFactor { get; set; } = 1;
        public CoreWebView2 CoreWebView2 { get; private set; } = default!;

        public event EventHandler<CoreWebView2NavigationCompletedEventArgs>? NavigationCompleted;
#pragma warning disable CS0067 // 没有页面脚本, 不会有消息
        public event EventHandler<CoreWebView2WebMessageReceivedEventArgs>? WebMessageReceived;
#pragma warning restore CS0067

        public Uri? Source
        {
            get => source;
            set
            {
                source = value;
                EnsureCoreWebView2Async();
                Navigate(value!);
            }
        }

        /// <summary>
        /// Both arguments are ignored and the core object is created at once, whereas WebView2
        /// starts a browser environment asynchronously from the given environment and options.
        /// </summary>
        public Task EnsureCoreWebView2Async(object? environment = null, object? controllerOptions = null)
        {
            CoreWebView2 ??= new CoreWebView2();
            return Task.CompletedTask;
        }

        /// <summary>取页面, 之后在UI线程的同步上下文里(控件可能还没有句柄)完成导航</summary>
        private async void Navigate(Uri uri)
        {
            string html;
            try
            {
                using var client = new WebClient { Encoding = Encoding.UTF8 };
                html = await client.DownloadStringTaskAsync(uri);
            }
            catch (Exception ex)
            {
                html = ex.Message;
            }
            page.Text = uri + Environment.NewLine + html;
            CoreWebView2.SetDocumentTitle(Regex.Match(html, "<title>(.*?)</title>", RegexOptions.IgnoreCase | RegexOptions.Singleline).Groups[1].Value);
            NavigationCompleted?.Invoke(this, new CoreWebView2NavigationCompletedEventArgs());
        }

        /// <summary>
        /// Unlike WebView2, which runs the script in the page and returns its result as JSON, this
        /// stub only echoes the script to standard output and the text box and always returns the
        /// string null.
        /// </summary>
        public Task<string> ExecuteScriptAsync(string script)
        {
            Console.WriteLine("script: " + script);
            page.AppendText(Environment.NewLine + "script: " + script);
            return Task.FromResult("null");
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }
}

namespace Microsoft.Web.WebView2.Core
{
    public enum CoreWebView2FaviconImageFormat
    {
        Png,
        Jpeg
    }

    /// <summary>
    /// Empty here, unlike WebView2, whose arguments carry IsSuccess and WebErrorStatus; the stub
    /// raises the event even when the download failed.
    /// </summary>
    public class CoreWebView2NavigationCompletedEventArgs : EventArgs
    {
    }

    public class CoreWebView2WebMessageReceivedEventArgs : EventArgs
    {
    }

    public class CoreWebView2
    {
        private static readonly Dictionary<string, object> hostObjects = new();
        private static SynchronizationContext? ui;

        public string DocumentTitle { get; private set; } = string.Empty;

        public event EventHandler<object>? DocumentTitleChanged;

        internal void SetDocumentTitle(string title)
        {
            DocumentTitle = title;
            DocumentTitleChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>没有网站图标</summary>
        public Task<Stream> GetFaviconAsync(CoreWebView2FaviconImageFormat format) => Task.FromResult<Stream>(null!);

        /// <summary>第一次加入对象时开始读标准输入, 读到的调用在UI线程执行</summary>
        public void AddHostObjectToScript(string name, object rawObject)
        {
            lock (hostObjects)
            {
                hostObjects[name] = rawObject;
                if (ui != null) { return; }
                ui = SynchronizationContext.Current;
            }
            new Thread(ReadConsole) { IsBackground = true }.Start();
        }

        private static void ReadConsole()
        {
            string? line;
            while ((line = Console.ReadLine()) != null)
            {
                if (string.IsNullOrWhiteSpace(line)) { continue; }
                Task<string>? result = null;
                ui!.Send(_ => result = CallAsync(line), null);
                Console.WriteLine(result!.Result);
            }
        }

        private static async Task<string> CallAsync(string line)
        {
            try
            {
                var call = Regex.Match(line, @"^\s*(\w+)\.(\w+)\((.*)\)\s*;?\s*$");
                if (!call.Success) { throw new FormatException("不能解析: " + line); }
                var target = hostObjects[call.Groups[1].Value];
                var args = JArray.Parse("[" + call.Groups[3].Value + "]");
                var method = target.GetType().GetMethods().First(m => m.Name == call.Groups[2].Value && m.GetParameters().Length == args.Count);
                var result = method.Invoke(target, method.GetParameters().Select(p => args[p.Position].ToObject(p.ParameterType)).ToArray());
                if (result is Task task)
                {
                    await task;
                    result = method.ReturnType.IsGenericType ? method.ReturnType.GetProperty("Result")!.GetValue(task) : null;
                }
                return JsonConvert.SerializeObject(result);
            }
            catch (Exception ex)
            {
                return "error: " + (ex is TargetInvocationException ? ex.InnerException! : ex).Message;
            }
        }
    }
}
