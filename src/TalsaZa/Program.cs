using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using TalsaZa.Actions;
using TalsaZa.Interfaces;
using TalsaZa.Options;
using System.Diagnostics;
using MJ.Logger.SqLite;


namespace TalsaZa
{
    internal static class Program
    {
        /// <summary>
        ///  The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            var services = new ServiceCollection();
            ConfigureServices(services);
            var provider = services.BuildServiceProvider();
            // Any other process with the same name counts as a running instance; this one signals
            // it through the pipe and quits without a UI.
            var currentProcess = Process.GetCurrentProcess();
            var currentProcessName = currentProcess.ProcessName;
            var sameNameProcesses = Process.GetProcessesByName(currentProcessName);
            foreach (var process in sameNameProcesses)
            {
                if (process.Id != currentProcess.Id)
                {
                    var pipe = provider.GetRequiredService<IMjPipe>();
                    pipe.SendPipe();
                    // No message loop runs yet, so it is the return that ends Main.
                    Application.Exit();
                    return;
                }
            }
            ApplicationConfiguration.Initialize();
            var form = provider.GetRequiredService<FrmMain>();
            Application.Run(form);
        }

        /// <summary>
        /// The file is optional and reloads on change; a missing file gives empty config, so option
        /// defaults apply. The base is the current directory, not the exe folder.
        /// </summary>
        static IConfiguration BuildConfig(string fileName)
        {
            return new ConfigurationBuilder()
            .SetBasePath(Path.Combine(Directory.GetCurrentDirectory(), "Config"))
            .AddJsonFile($"{fileName}.json", true, true)
            .Build();
        }

        /// <summary>
        /// 将Config目录下与T同名的json文件绑定到T对象,并通过IOptions&lt;T>拿至该对象.
        /// </summary>
        static IConfiguration ConfigureAppSetting<T>(this IServiceCollection service) where T : class
        {
            // The file name is the type name, e.g. LocalPrintOptions reads
            // Config/LocalPrintOptions.json.
            IConfiguration _config = BuildConfig(typeof(T).Name);
            service.Configure<T>(_config);
            return _config;
        }

        internal static void ConfigureServices(IServiceCollection service)
        {
            //options
            service.AddOptions();
            service.ConfigureAppSetting<SystemSettingOptions>();
            service.ConfigureAppSetting<LocalPrintOptions>();
            //Pipe
            service.AddSingleton<IMjPipe, MjPipe>();
            //self host object
            service.AddSingleton<IWebViewMJHostApi, WebViewMJHostApi>();
            // Singletons, so the tray menu reuses one settings dialog; ShowDialog hides it on
            // close rather than disposing it.
            service.AddSingleton<FrmMain>();
            service.AddSingleton<FrmGlobalSettings>();

            //logging
            service.AddLogging(logger =>
            {
                // Logger settings come from Config/Logging.json.
                var _config = BuildConfig("Logging");
                logger.AddSqLiteLogger(_config);
            });
        }

    }
}
