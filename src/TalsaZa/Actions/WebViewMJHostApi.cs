/*
 * Exposes a COM-visible host object that page script calls to set up a backend session, queue
 * server-rendered print jobs, print HTML to printers assigned to numbered positions, drive a
 * second-screen WebView and edit the printer configuration. SetSession must run first, because it
 * builds the request header data and the RestClient that Print, print and GetOemCustomDisplay
 * depend on. Print only enqueues a request and starts a one-second timer. On each tick,
 * Timer_Elapsed takes one job and posts it through print, which hands every returned HTML block to
 * PrintHtml by its position. PositionFlag is a bitmask of usable positions that is computed lazily
 * and rebuilt by SavePrintConfig, which also writes the settings to a JSON file.
 */
using System.Collections.Concurrent;
using System.Drawing.Printing;
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Web.WebView2.WinForms;
using RALRAREX.Libs.LocalPrint;
using TalsaZa.Interfaces;
using TalsaZa.Options;
using TalsaZa.Shared;
using TalsaZa.VO.Request;
using TalsaZa.VO.Respond;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;

namespace TalsaZa.Actions;


/// <summary>
/// 自定义对象必须使用[ComVisible(true)]修饰
/// [ClassInterface(ClassInterfaceType.AutoDual)]  避免获取JS返回值异常
/// 经实测，ClassInterfaceType.None 时允许js无参数调用，但会将参数替换为NULL值，ClassInterfaceType.AutoDual 时允许js获取带参数的方法的返回值。
/// </summary>
[ClassInterface(ClassInterfaceType.AutoDual)]
[ComVisible(true)]
public class WebViewMJHostApi : IWebViewMJHostApi
{
    /// <summary>
    /// Null until the host assigns it, and ShowSecondScreen does nothing while it is null.
    /// </summary>
    public WebView2 SecondScreenWebView
    {
        get;
        set;
    } = default!;
    /// <summary>副屏窗口</summary>
    public System.Windows.Forms.Form SecondScreenForm
    {
        get;
        set;
    }=default!;

    /// <summary>
    /// SavePrintConfig edits this object's Printers list in place, so PrintHtml, Print and
    /// GetLocalPrintPositions see saved changes without reloading the options.
    /// </summary>
    private readonly LocalPrintOptions printeSetting;
    private readonly SystemSettingOptions sysSettings;
    private readonly ILogger<WebViewMJHostApi> logger;
    public WebViewMJHostApi(IOptions<LocalPrintOptions> options, ILogger<WebViewMJHostApi> logger, IOptions<SystemSettingOptions> sysSettings) 
    {
        printeSetting = options.Value;
        this.sysSettings = sysSettings.Value;
        this.logger = logger;
        queue = new();
    }

    /// <summary>打印任务队列</summary>
    private  ConcurrentQueue<RequestBizAppSvrGetPrintHtmlDTO> queue;
   
    /// <summary>后端请求用的基础数据</summary>
    private RequestDataBase requestHead=default!;

    /// <summary>此时间没到请求数据返回不会再打印</summary>
    private System.Timers.Timer timer;

    /// <summary>
    /// Created by the first successful SetSession. Print refuses to queue work while it is still
    /// null.
    /// </summary>
    private RestClient httpClient = default!;

    /// <summary>
    /// 设置会话
    /// </summary>
    /// <param name="sessionId"></param>
    /// <param name="token"></param>
    /// <param name="appVer">本地当前版本</param>
    /// <returns></returns>
    public string SetSession(string sessionId, string token, string appVer)
    {
        // Failures come back to script as message text rather than exceptions. "OK" means success.
        if (string.IsNullOrEmpty(sessionId))
        {
            return "sessionId 不能为空";
        }
        if (string.IsNullOrEmpty(appVer))
        {
            return "appVer 不能为空";
        }
        requestHead = new RequestDataBase
        {
            SessionID = sessionId.Trim(),
            Token = token.Trim(),
            AppID = sysSettings.AppID
        };
        // The Appversion header is added once, when the client is created, and replaced on later
        // calls, so calling SetSession again updates the version without duplicating the header.
        // BaseUrl and the 5-second timeout keep the values from the first call.
        var header = new HeaderParameter("Appversion", appVer);
        if (httpClient is null)
        {
            httpClient = new RestClient(new RestClientOptions
            {
                BaseUrl = new(sysSettings.SiteRoot),
                Timeout = TimeSpan.FromSeconds(5)
            });
            httpClient.DefaultParameters.AddParameter(header);
        }
        else
        {
            httpClient.DefaultParameters.ReplaceParameter(header);
        }
        return "OK";
    }
    /// <summary>
    /// -1 means "not computed yet", and 0 means no position has an enabled printer with a name.
    /// </summary>
    private int PositionFlag = -1;

    private string OemCustomDisplay = string.Empty;
    /// <summary>
    /// Sets bit Position for each enabled printer that has a name, but only while the cache is -1.
    /// Example: enabled printers at positions 0 and 2 give 1 | 4 = 5.
    /// </summary>
    private void initPositionFlag(List<PrintPositionItem> Printers)
    {
        if (PositionFlag == -1)
        {
            int flag = 0;
            foreach (var m in Printers.Where(p => p.Enable && !string.IsNullOrEmpty(p.PrinterName)))
            {
                flag |= 1 << m.Position;
            }
            PositionFlag=flag;
        }
    }


    /// <param name="typeId">1:订单</param>
    /// <param name="isRepeat">true补打</param>
    /// <param name="keys"></param>
    /// <returns></returns>
    public string Print(int typeId, bool isRepeat, string keys)
    {
        // requestHead starts as null too, so both checks catch a missing SetSession call.
        if (httpClient is null || requestHead is null)
        {
            return "请先初始化";
        }
        initPositionFlag(printeSetting.Printers);
        if (PositionFlag == 0)
        {
            return "未启用打印机";
        }
     
        // Keys are separated by carriage returns. "A\rB" becomes ["A","B"], and an empty string
        // becomes one empty key. The current bitmask travels with the job so the server knows
        // which positions can print.
        queue.Enqueue(new RequestBizAppSvrGetPrintHtmlDTO
        {
            BizTypeID = typeId,
            KeyIDs = keys.Split('\r').ToList(),
            PositionFlag = PositionFlag,
            IsRepeat = isRepeat,
        });
       
        // The timer is created once and reused. Start resumes ticking if a previous tick stopped
        // it. Elapsed fires on a thread-pool thread.
        if (timer == null)
        {
            timer = new(1000);
            timer.Elapsed += Timer_Elapsed;
        }
        timer.Start();
        

        return "OK";
    }

    private void print(RequestBizAppSvrGetPrintHtmlDTO requestData)
    {
        // Runs synchronously on the timer thread, so the 5-second client timeout caps how long one
        // job can hold the queue.
        RestRequest restRequest = new("api/BizAppSvrLocalPrintGrain/GetPrintHtml", Method.Post);
        restRequest.AddJsonBody(new RequestData<RequestBizAppSvrGetPrintHtmlDTO>(requestHead) { Data = requestData });
        var response = httpClient.Execute(restRequest);


        if (response.IsSuccessStatusCode)
        {
            // A failed job is logged and dropped, never re-queued. The timer is restarted here,
            // and again by Timer_Elapsed's finally block.
            if (string.IsNullOrEmpty(response.Content))
            {
                logger.LogError("服务端无数据返回");
                timer.Start();
                return;
            }
            logger.LogDebug($"{response.Request.Resource}\r\n请求{JObject.FromObject(requestData)}\r\n响应:{response.Content}");


            var respData = JsonConvert.DeserializeObject<RespondData<RespondSharedAppSvrGetPrintHtmlDTO>>(response.Content);
            if (respData == null)
            {
                logger.LogError("服务端无数据返回2");
                return;
            }
            // A nonzero ErrorCode marks a server-side failure even when the HTTP status was
            // successful.
            if (respData.ErrorCode != 0)
            {
                logger.LogError(respData.ErrorMessage);
                return;
            }
            if (respData.Data == null)
            {
                logger.LogError("服务端无数据返回3");
                return;
            }

            // Each returned block names its own target position through Index, so one job can
            // print on several printers.
            foreach (var data in respData.Data.Datas)
            {
                PrintHtml(data.Html, data.Index);
            }
        }
        else
        {
            logger.LogError($"响应{response.StatusCode}");
            return;
        }
    }

    

    /// <summary>
    /// 轮询打印队列
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Timer_Elapsed(object? sender, System.Timers.ElapsedEventArgs e)
    {
        // Takes one job per tick. The timer is stopped while that job's request runs so ticks do
        // not overlap, and the finally block restarts it even after an exception. The timer keeps
        // ticking when the queue is empty.
        if (queue.TryDequeue(out var requestData))
        {
            try
            {
                timer.Stop();
                print(requestData);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, ex.Message);
            }
            finally
            {
                timer.Start();
            }
        }

    }

    

    /// <summary>
    /// 获取当前环境WebView2或Miniblink 用于准确调用对应方法
    /// </summary>
    /// <returns></returns>
    public string GetServiceEnvironment()
    {
        // Fixed value that lets shared script choose the WebView2 code path.
        return "WebView2";

    }

    /// <summary>
    /// 打印小票
    /// </summary>
    /// <param name="html"></param>
    /// <param name="position">打印位置</param>
    public string PrintHtml(string html, int position)
    {
        // Uses the first entry for the position. A missing or blank printer name is checked before
        // Enable, so an unconfigured position reports "not configured" rather than "disabled".
        var currPrinter = printeSetting.Printers.FirstOrDefault(p => p.Position == position);
        if (currPrinter==null|| string.IsNullOrWhiteSpace(currPrinter.PrinterName))
        {
            return $"未配置【{position}】打印机";
        }
        if (!currPrinter!.Enable)
        {
            return $"未启用【{position}】打印机";
        }
        PrintHelper printHelper = new()
        {
            Text = html,
            Font58Size = printeSetting.Font58Size,
            Font80Size = printeSetting.Font80Size,
            FontFamily = printeSetting.FontFamily,
            PrintSpace= currPrinter.Space
        };
        // Print errors are logged and their message is returned to the caller as the result
        // string.
        try
        {
            printHelper.Print(currPrinter.PrinterName);
            return "OK";
        }
        catch (Exception e)
        {
            logger.LogError(e, e.Message);
            return e.Message;
        }
    }
    /// <summary>
    /// 副屏显示内容
    /// </summary>
    /// <param name="html"></param>
    /// <returns></returns>
    public async Task ShowSecondScreen(string html)
    {
        if (SecondScreenWebView is null)
        {
            return;
        }
        
        // A value starting with "http" is treated as a URL to navigate to. The form is shown only
        // after navigation completes, not immediately.
        if (html.StartsWith("http"))
        {
            SecondScreenWebView.Source = new(html);
            //跳转后再开窗口
            SecondScreenWebView.NavigationCompleted += (s, e) =>
            {
                SecondScreenForm.Show();
            };
            return;
        }

        if (SecondScreenForm.Visible)
        {
            // Serializing the string produces a quoted, escaped JavaScript literal, so quotes or
            // newlines in the markup cannot break the call to the page's showHtml.
            await SecondScreenWebView.ExecuteScriptAsync("javascript:showHtml(" + JsonConvert.SerializeObject(html) + ")");
        }
        else
        {
            // While the form is hidden, the content is only written to the console.
            Console.WriteLine(html);
        }
    }

    /// <summary>
    /// 获取本地打印机
    /// </summary>
    /// <returns>打印机名称</returns>
    public string[] GetInstalledPrinters()
    {
        var printers = new List<string>();

        // Virtual and fax printers are excluded by exact, case-sensitive name match.
        var excludePrinters = new HashSet<string>
        {
            "Microsoft XPS Document Writer",
            "Microsoft Print to PDF",
            "Fax",
            "OneNote (Desktop)",
            "发送至 OneNote 2013",
            "OneNote for Windows 10"
        };

        foreach (var name in PrinterSettings.InstalledPrinters)
        {
            var nameStr = name?.ToString();
            if (nameStr == null)
            {
                continue;
            }
            if (!excludePrinters.Contains(nameStr))
            {
                printers.Add(nameStr);
            }
        }

        return printers.ToArray();
    }

    /// <summary>
    /// 保存打印配置信息
    /// </summary>
    /// <param name="pos">位置</param>
    /// <param name="printerName"></param>
    /// <param name="enable"></param>
    /// <param name="space"></param>
    /// <returns></returns>
    public async Task<string> SavePrintConfig(int pos, string printerName, bool enable, int space)
    {
        // Limits positions to 0–31 so that 1 << pos fits in the int bitmask.
        if (pos<0 || pos > 31)
        {
            return $"位置{pos}不合法";
        }
        // A blank printer name is accepted only when the position is being disabled. Any non-blank
        // name must be one of the installed printers.
        if (string.IsNullOrWhiteSpace(printerName))
        {
            if (enable)
            {
                return "请选择打印机";
            }
        }
        else if (!GetInstalledPrinters().Contains(printerName))
        {
            return "找不到打印机" + printerName;
        }
        var arr = printeSetting.Printers;
        // Updates the existing entry for this position, or appends a new one to the shared list.
        var printer = arr.FirstOrDefault(p => p.Position == pos);
        if (printer == null)
        {
            printer = new PrintPositionItem {Position = pos, PrinterName = printerName, Enable = enable, Space=space };
            arr.Add(printer);
        }
        else
        {
            printer.PrinterName = printerName;
            printer.Enable = enable;
            printer.Space = space;
        }
        var json = JObject.FromObject(printeSetting).ToString(Formatting.Indented);

        //重新初始化一次标识
        PositionFlag = -1;
        initPositionFlag(arr);
        // The relative path is resolved against the process's current directory. The in-memory
        // settings are already updated even if this write fails.
        await Task.Run(() => File.WriteAllText(@"Config/LocalPrintOptions.json", json));

        return "OK";
    }

    public string GetLocalPrintPositions()
    {
        // Returns the configured position entries as a JSON array for script to display.
        return JsonConvert.SerializeObject(printeSetting.Printers);
    }

    public async Task<string> GetOemCustomDisplay()
    {
        // The first non-empty response is cached for the lifetime of this object.
        if (!string.IsNullOrEmpty(OemCustomDisplay))
        {
            return OemCustomDisplay;
        }
        var oemID = ConstData.OemID;
        // OEM IDs shorter than 5 characters skip the request and return an empty string.
        if (oemID.Length < 5)
        {
            return string.Empty;
        }
        RestRequest restRequest = new("api/SelfAppSvrOemQueryGrain/GetOemCustomDisplay", Method.Post);
        restRequest.AddJsonBody(new RequestData<RequestSelfAppSvrGetOemDisplayDTO>(requestHead) { Data = new RequestSelfAppSvrGetOemDisplayDTO { OemID = ConstData.OemID } });
        try
        {
            var response =await httpClient.ExecuteAsync(restRequest);
            OemCustomDisplay = response.Content;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, ex.Message);
            var defaultData=new RespondSelfAppSvrGetOemDisplayDTO
            {
                IsOem = true,
                LogoImgUrl = "",
                Mobile="",
                OemID = ConstData.OemID,
                OemName = "逸间云管理系统",
                PcPageTitle = "逸间云管理系统",
                ShPageTitle= "逸间云管理系统",
                SaasPrdID=1,
                PcLoginBackGroudImgUrl="",
                ShLoginBackGroudImgUrl=""
            };
            var json = new RespondData<RespondSelfAppSvrGetOemDisplayDTO>
            {
                Data = defaultData
            };

            // The fallback envelope is returned but not cached, so the next call tries the server
            // again.
            return JObject.FromObject(json).ToString();
        }
        return OemCustomDisplay;
    }
}
