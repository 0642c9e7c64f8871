/*
 * Sets up file logging under the application's base folder, reads the add-in's registry settings
 * into the shared UpdateData singleton, and only then opens the main window. The order matters:
 * the settings are stored before MainWindow is constructed, because constructing it already builds
 * the first page and its view model.
 */
using System;
using System.IO;
using System.Windows;
using Microsoft.Win32;
using Serilog;
using WpfAppUpdaterTest1.Helpers;
using WpfAppUpdaterTest1.Views;

namespace WpfAppUpdaterTest1
{
    public partial class App : Application
    {
        public App()
        {
            //在加载Serilog之前挂上嵌入程序集的解析，这里不能用到Serilog的类型
            Costura.AssemblyLoader.Attach();
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // The log path is built from the application base folder rather than the working
            // directory, so it stays next to the program however it is launched.
            string baseDir = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
            Log.Logger = new LoggerConfiguration()
                .WriteTo.File(Path.Combine(baseDir, "logs\\updater.log"))
                .CreateLogger();

            //读取插件写入的注册表信息
            string addInPath = "SOFTWARE\\mine\\WordAddInTest1";
            UpdateData data = UpdateData.GetInstance();
            // A missing key or value reads back as an empty string rather than null, as
            // RegistHelperTests shows, so these properties are never null after startup.
            data.CurrentVersion = RegistHelper.GetRegistData(Registry.CurrentUser, addInPath, nameof(data.CurrentVersion));
            data.OemName = RegistHelper.GetRegistData(Registry.CurrentUser, addInPath, nameof(data.OemName));
            data.DownloadUrl = RegistHelper.GetRegistData(Registry.CurrentUser, addInPath, nameof(data.DownloadUrl));
            data.CurrentBranch = RegistHelper.GetRegistData(Registry.CurrentUser, addInPath, nameof(data.CurrentBranch));

            new MainWindow().Show();
        }
    }
}
