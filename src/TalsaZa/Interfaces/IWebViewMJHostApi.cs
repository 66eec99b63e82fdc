using Microsoft.Web.WebView2.WinForms;

namespace TalsaZa.Interfaces;

/// <summary>
/// Most members return plain strings that callers must parse; only ShowSecondScreen,
/// SavePrintConfig and GetOemCustomDisplay are asynchronous.
/// </summary>
public interface IWebViewMJHostApi
{
    WebView2 SecondScreenWebView { get; set; }
    System.Windows.Forms.Form SecondScreenForm { get; set; }
    /// <summary>
    /// 设置会话
    /// </summary>
    /// <param name="sessionId"></param>
    /// <param name="token"></param>
    /// <param name="appVer"></param>
    /// <returns></returns>
    string SetSession(string sessionId, string token,string appVer);
    /// <param name="typeId">1:订单</param>
    /// <param name="isRepeat">true补打</param>
    /// <param name="keys"></param>
    /// <returns></returns>
    string Print(int typeId, bool isRepeat, string keys);
    string PrintHtml(string html,int position);
    /// <summary>
    /// 副屏显示内容
    /// </summary>
    /// <param name="html"></param>
    /// <returns></returns>
    Task ShowSecondScreen(string html);
    /// <summary>
    /// 获取本地打印机
    /// </summary>
    /// <returns></returns>
    string[] GetInstalledPrinters();
    string GetLocalPrintPositions();
    /// <summary>
    /// Callers must await this before relying on the saved printer settings.
    /// </summary>
    Task<string> SavePrintConfig(int pos,string printerName,bool enable,int space);
    string GetServiceEnvironment();
    Task<string> GetOemCustomDisplay();
}
