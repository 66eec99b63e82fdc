using Microsoft.Extensions.Options;
using Microsoft.Web.WebView2.Core;
using TalsaZa.Interfaces;
using TalsaZa.Options;
using TalsaZa.Shared;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace TalsaZa
{
    public partial class FrmMain : Form
    {
        private readonly SystemSettingOptions config;
        private readonly IWebViewMJHostApi hostApi;
        private readonly IMjPipe pipe;
        private readonly FrmGlobalSettings settings;

        private Microsoft.Web.WebView2.WinForms.WebView2 SecondScreenWebView { get; set; }

        /// <summary>
        /// This chains to the parameterless constructor first, so designer controls and the tray
        /// icon exist before these fields are set.
        /// </summary>
        public FrmMain(IWebViewMJHostApi hostApi, IMjPipe pipe, IOptions<SystemSettingOptions> config, FrmGlobalSettings settings) : this()
        {
            this.config = config.Value;
            this.hostApi = hostApi;
            this.pipe = pipe;
            this.settings = settings;
        }

        public FrmMain()
        {
            this.StartPosition = FormStartPosition.CenterScreen;
            this.InitializeComponent();
            this.FormBorderStyle = FormBorderStyle.None;
            // The window starts borderless and sized to the splash image; onPageLoaded restores
            // the border and maximizes it.
            this.ClientSize = new Size(picSplash.Image.Width, picSplash.Image.Height);
            this.picSplash.Size = this.ClientSize;
            CreateTrayMenu();
        }

        /// <summary>
        /// When called off the UI thread, for example from the pipe callback, this re-invokes
        /// itself on the UI thread.
        /// </summary>
        void ShowMe()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new Action(ShowMe));
                return;
            }
            // A hidden window is only shown; restoring from minimized and activation happen on a
            // later call.
            if (this.Visible == false)  { this.Show(); return; }
            if (this.WindowState == FormWindowState.Minimized) { this.WindowState = FormWindowState.Maximized; }
            this.Activate();
        }

        void CreateTrayMenu()
        {
            var trayIcon = new NotifyIcon();
            trayIcon.Icon = GetIcon();
            trayIcon.Text = ConstData.MyAppName;

            // 托盘菜单项
            var menu = new ContextMenuStrip();
            // The lambda reads the settings field at click time, so it is already set by the DI
            // constructor.
            menu.Items.Add("系统设置", null, (o, s) => settings.ShowDialog());
            menu.Items.Add("退出", null, (o, s) =>
            {
                // 退出按钮的逻辑
                trayIcon.Visible = false;
                // The tray icon is hidden before exit so it does not linger in the tray.
                Application.Exit();
            });
            // 成为右键菜单
            trayIcon.MouseClick += delegate (object? o, MouseEventArgs e)
            {
                if (e.Button == MouseButtons.Left) ShowMe();
            };
            trayIcon.ContextMenuStrip = menu;
            trayIcon.Visible = true;
            
        }

        /// <summary>
        /// NavigationCompleted fires on every navigation; this flag makes registration and the
        /// layout switch run once.
        /// </summary>
        bool pageLoadedFlag = false;
        private async Task onPageLoaded()
        {
            if (pageLoadedFlag) { return; }
            pageLoadedFlag = true;

            try
            {
                webMain.CoreWebView2.AddHostObjectToScript("MJHostApi", hostApi);
                webMain.CoreWebView2.DocumentTitleChanged += webMain_DocumentTitleChanged;
                await Task.Delay(1000);
                await UpdateTitleAndIcon();

                var oemID = ConstData.OemID;
                // Long OEM ids keep the packaged icon; short ones use the page favicon in
                // UpdateTitleAndIcon.
                if (oemID.Length > 5)
                {
                    this.Icon = GetIcon();
                }
            }
            catch (Exception ex)
            {
                // Errors are shown, not rethrown, so the layout below still leaves splash mode.
                MessageBox.Show(ex.Message);
            }
            this.MinimumSize = new Size(1024, 768);
            this.picSplash.Visible = false;
            this.FormBorderStyle = FormBorderStyle.Sizable;
            this.WindowState = FormWindowState.Maximized;
            this.ShowIcon = true;
        }

        private Icon? icon;
        Icon GetIcon()
        {
            // The icon is loaded once from the form resources and shared by the tray and the
            // window.
            if (icon != null) { return icon; }
            var resources = new ComponentResourceManager(typeof(FrmMain));
            icon = (System.Drawing.Icon)resources.GetObject("icon")!;
            return icon;
        }
        async Task UpdateTitleAndIcon()
        {
            var core = webMain.CoreWebView2;
            if (core == null) { return; }
            // Titles starting with 加载中 are not copied, and the previous text stays.
            if (!core.DocumentTitle.StartsWith("加载中"))
            {
                this.Text = core.DocumentTitle;
            }

            var oemID = ConstData.OemID;
            if (oemID.Length < 5)
            {
                var stream = await core.GetFaviconAsync(Microsoft.Web.WebView2.Core.CoreWebView2FaviconImageFormat.Png);
                // A missing favicon, or one under 200 bytes, falls back to the packaged icon, but
                // only while the window icon is still hidden.
                if (stream == null || stream.Length < 200)
                {
                    if (!this.ShowIcon) { this.Icon = GetIcon(); }
                    return;
                }
                using var bitmap = new Bitmap(stream!);
                if (bitmap != null) { this.Icon = Icon.FromHandle(bitmap.GetHicon()); }
            }
        }

        private async void webMain_DocumentTitleChanged(object? sender, object e)
        {
            await UpdateTitleAndIcon();
        }

        private async void FrmMain_Load(object sender, EventArgs e)
        {
            this.Text = ConstData.MyAppName;
            this.BackColor = Color.White;
            try //此类错误有可能是卸载掉WebView2导致的,严重错误可导致进程无法运行.
            {
                await webMain.EnsureCoreWebView2Async(null, null);
            }
            catch (Exception ex)
            {
                // After a failure, the navigation below is still attempted.
                MessageBox.Show("初始化WebView2失败" + ex.Message);
            }

            // SiteRoot always ends with '/', so this gives SiteRoot + "?t=" + ticks, which differs
            // on each start.
            string url = $"{config.SiteRoot}?t={DateTime.Now.Ticks}";
            webMain.Source = new Uri(url);

            // All three conditions must hold; otherwise no second window exists and hostApi's
            // second-screen properties stay unset.
            if (!string.IsNullOrEmpty(config.SecondaryScreenUrl) && config.ShowSecondaryScreen)
            {
                var second = Screen.AllScreens.FirstOrDefault(s => !s.Primary);
                if (second != null)
                {
                    // The form is only built here and handed to hostApi; it is not shown.
                    var fullWindown = new Form();
                    //全屏窗口
                    fullWindown.StartPosition = FormStartPosition.Manual;
                    // The form is placed on the second screen before WindowState is set, so it
                    // maximizes there.
                    fullWindown.Location = second.WorkingArea.Location;
                    fullWindown.WindowState = FormWindowState.Maximized;
                    fullWindown.MinimizeBox = false;
                    fullWindown.MaximizeBox = false;
                    fullWindown.ShowInTaskbar = false;  //设置任务栏中显示窗口图标
                    fullWindown.FormBorderStyle = FormBorderStyle.None;
                    fullWindown.TopMost = true;
                    this.SecondScreenWebView = new Microsoft.Web.WebView2.WinForms.WebView2();
                    this.SecondScreenWebView.CreationProperties = new Microsoft.Web.WebView2.WinForms.CoreWebView2CreationProperties();
                    this.SecondScreenWebView.Parent = fullWindown;
                    this.SecondScreenWebView.Dock = DockStyle.Fill;
                    hostApi.SecondScreenForm = fullWindown;
                    hostApi.SecondScreenWebView = this.SecondScreenWebView;
                }
            }

            //pipe start
            pipe.RegOnOpen(this.ShowMe);
        }

        private void webMain_WebMessageReceived(object sender, Microsoft.Web.WebView2.Core.CoreWebView2WebMessageReceivedEventArgs e)
        {
            
        }

        private async void webMain_NavigationCompleted(object sender, Microsoft.Web.WebView2.Core.CoreWebView2NavigationCompletedEventArgs e)
        {
            await onPageLoaded();
        }

        /// <summary>
        /// Only user closes become a hide; Application.Exit from the tray reports
        /// ApplicationExitCall and really closes the form.
        /// </summary>
        private void FrmMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing)
            {
                this.Hide();
                e.Cancel = true;
            }
        }
    }
}
