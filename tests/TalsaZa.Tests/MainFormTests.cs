/*
 * Builds the main window once for all tests in the class, the way the program does, with a
 * secondary screen configured. Page calls are fed in through standard input, and everything
 * written to the console is captured in Output. Every form access goes through Ui.Run on the
 * message-loop thread. The tests share the one form, and the ones that hide or close it leave it
 * alive for the others.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using TalsaZa.Interfaces;
using TalsaZa.Options;
using Xunit;

namespace TalsaZa.Tests;

/// <summary>FrmMain 按 Program 的服务建立并显示, 页面由网站替身提供; 页面的调用从标准输入来</summary>
public sealed class MainFormFixture
{
    public MainFormFixture()
    {
        var site = TestEnv.Site.Url;
        var provider = TestEnv.Services($"{{\"SiteRoot\": \"{site}\", \"SecondaryScreenUrl\": \"{site}SecondaryScreen.html\", \"ShowSecondaryScreen\": true}}");
        // A single line of page script call input. The start test waits for its console answer to
        // contain "WebView2".
        Console.SetIn(new StringReader("MJHostApi.GetServiceEnvironment()\n"));
        // Synchronized because the program writes from other threads while tests read the text.
        Console.SetOut(TextWriter.Synchronized(Output));
        HostApi = provider.GetRequiredService<IWebViewMJHostApi>();
        // The form is created and shown on the Ui thread, because WinForms controls must be used
        // from the thread that made them.
        Form = Ui.Run(() =>
        {
            var form = provider.GetRequiredService<FrmMain>();
            form.Show();
            return form;
        });
        // Setup waits until the form's only PictureBox is hidden.
        TestEnv.WaitFor(() => Ui.Run(() => !Form.Controls.OfType<PictureBox>().Single().Visible));
    }

    public StringWriter Output { get; } = new();
    public FrmMain Form { get; }
    public IWebViewMJHostApi HostApi { get; }
}

[Collection("TalsaZa")]
public class MainFormTests : IClassFixture<MainFormFixture>
{
    private readonly MainFormFixture main;

    public MainFormTests(MainFormFixture main) => this.main = main;

    [Fact]
    public void StartLoadsTheSiteThenClosingHidesTheWindow()
    {
        // The site logged the start page request with a t query.
        Assert.Contains(TestEnv.Site.Lines, line => line.StartsWith("GET /?t="));
        // Mono 的 WindowState 总是 Normal: 看窗口管理器是否把窗口放大到整个屏幕
        TestEnv.WaitFor(() => Ui.Run(() => main.Form.Bounds.Contains(Screen.FromControl(main.Form).WorkingArea)));
        Ui.Run(() =>
        {
            Assert.Equal("示例收银台", main.Form.Text);
            Assert.Equal(FormBorderStyle.Sizable, main.Form.FormBorderStyle);
            Assert.Equal(new Size(1024, 768), main.Form.MinimumSize);
            Assert.True(main.Form.ShowIcon);
        });
        TestEnv.WaitFor(() => main.Output.ToString().Contains("\"WebView2\""));
        Ui.Run(() =>
        {
            // Closing only hides the window and does not dispose it, so later tests can still use
            // the same form.
            main.Form.Close();
            Assert.False(main.Form.Visible);
            Assert.False(main.Form.IsDisposed);
        });
    }

    [Fact]
    public void SendPipeFromASecondStartShowsTheWindow()
    {
        Ui.Run(() => main.Form.Hide());
        // A second service provider sends over the pipe, as a second program start would. This
        // must bring the hidden first window back.
        TestEnv.Services("{}").GetRequiredService<IMjPipe>().SendPipe();
        TestEnv.WaitFor(() => Ui.Run(() => main.Form.Visible));
    }

    [Fact]
    public async Task ShowSecondScreenOpensTheDisplayThenHandsTextToShowHtml()
    {
        // Plain text sent before the display exists is only written to the console.
        await Ui.Run(() => main.HostApi.ShowSecondScreen("欢迎"));
        Assert.Contains("欢迎" + Environment.NewLine, main.Output.ToString());
        await Ui.Run(() => main.HostApi.ShowSecondScreen(TestEnv.Site.Url + "SecondaryScreen.html"));
        TestEnv.WaitFor(() => Ui.Run(() => main.HostApi.SecondScreenForm.Visible));
        // Once the display page is open, text is handed to the page's showHtml function as a
        // script call.
        await Ui.Run(() => main.HostApi.ShowSecondScreen("<b>合计 74.00</b>"));
        Assert.Contains("script: javascript:showHtml(\"<b>合计 74.00</b>\")", main.Output.ToString());
    }

    [Fact]
    public void SettingsCheckBoxSavesShowSecondaryScreenForTheNextStart()
    {
        // Services switches the current directory to a new one, so the settings saved here are the
        // ones the next ConfigureServices reads.
        var provider = TestEnv.Services("{\"ShowSecondaryScreen\": true}");
        Ui.Run(() =>
        {
            var box = provider.GetRequiredService<FrmGlobalSettings>().Controls.OfType<CheckBox>().Single();
            Assert.True(box.Checked);
            box.Checked = false;
        });
        var next = new ServiceCollection();
        Program.ConfigureServices(next);
        Assert.False(next.BuildServiceProvider().GetRequiredService<IOptions<SystemSettingOptions>>().Value.ShowSecondaryScreen);
    }
}
