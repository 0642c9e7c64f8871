/*
 * Backs the update-finished page; its command applies the downloaded update. RebootOffice closes
 * the running host processes, recording in UpdateData which were running, backs the application
 * folder up to update\old, and copies update\new over the application folder. It then writes the
 * new version to the per-user registry, restarts only the hosts that had been running, and shuts
 * this application down. OfficeKiller and OfficeStarter share state only through the
 * RebootMSOffice and RebootWPS flags, so the kill calls must run before the start calls.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Win32;
using WpfAppUpdaterTest1.Helpers;
using WpfAppUpdaterTest1.Models;

namespace WpfAppUpdaterTest1.ViewModels
{
    public class UpdateDoneVM : NotifyBase
    {
        #region 属性信息

        private string currentVersion;

        public string CurrentVersion
        {
            get { return currentVersion; }
            set
            {
                if (value != currentVersion)
                {
                    currentVersion = value;
                    NotifyPropertyChanged();
                }
            }
        }
        #endregion

        public UpdateDoneVM()
        {
            CurrentVersion = UpdateData.GetInstance().CurrentVersion;
            // When executed, the command runs RebootOffice synchronously.
            RebootOfficeCmd = new SimpleCommand(RebootOffice);
        }
        public SimpleCommand RebootOfficeCmd
        {
            get; set;
        }
        public void RebootOffice()
        {
            // The kill methods set the flags that decide which hosts StartWPS and StartMSOffice
            // relaunch later.
            OfficeKiller killer = new OfficeKiller();
            killer.KillWordProcess();
            killer.KillWPSProcess();
            
            //备份现有word/wps
            Serilog.Log.Information("开始备份现有文件");
            string currentFilePath = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
            Serilog.Log.Information($"当前文件路径{currentFilePath}");
            string backupPath = Path.Combine(currentFilePath,"update\\old");
            // CopyDirectory skips the update and logs folders, so the backup never copies
            // update\old into itself or includes earlier downloads.
            FileHelper.CopyDirectory(currentFilePath, backupPath);
            Serilog.Log.Information("结束备份现有文件");
            // Blocks the calling thread for three seconds between the backup and the overwrite.
            Task.Delay(3000).Wait();
            //更新update目录的文件到当前文件夹
            Serilog.Log.Information("开始更新新文件");
            currentFilePath = Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, "update\\new");
            backupPath = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
            // Overwrites application files with the contents of update\new. Any file whose path
            // ends with the running executable's name is skipped by CopyDirectory.
            FileHelper.CopyDirectory(currentFilePath, backupPath);
            Serilog.Log.Information("结束更新新文件");
            // Stored as value CurrentVersion under HKCU\SOFTWARE\mine\WordAddInTest1.
            RegistHelper.WriteCURegedit("CurrentVersion", UpdateData.GetInstance().LatestVersion);
            Serilog.Log.Information("结束更新注册表");
            OfficeStarter starter = new OfficeStarter();
            starter.StartWPS();
            starter.StartMSOffice();
            //退出现有进程
            Serilog.Log.Information("重新启动宿主程序");
            // Called last, after both start methods have returned.
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Terminates processes by name. Each Kill is followed by WaitForExit, so these methods
        /// return only after the processes have ended.
        /// </summary>
        public class OfficeKiller
        {
            public void KillWordProcess()
            {
                var processes = Process.GetProcessesByName("WINWORD");
                foreach (var process in processes)
                {
                    // Set inside the loop, so the flag becomes true only when at least one
                    // matching process exists; nothing here clears it.
                    UpdateData.GetInstance().RebootMSOffice = true;
                    Serilog.Log.Information("关闭MSOffice宿主程序" + UpdateData.GetInstance().RebootMSOffice);
                    process.Kill();
                    process.WaitForExit();//等待Word.exe进程退出  
                }
            }

            /// <summary>
            /// Same kill pattern as the other methods, but it sets no flag.
            /// </summary>
            public void KillExcelProcess()
            {
                var processes = Process.GetProcessesByName("EXCEL");
                foreach (var process in processes)
                {
                    process.Kill();
                    process.WaitForExit();
                }
            }
            public void KillWPSProcess()
            {
                var processes = Process.GetProcessesByName("wps");
                foreach (var process in processes)
                {
                    UpdateData.GetInstance().RebootWPS = true;
                    // The HasExited check skips processes that ended between enumeration and this
                    // point.
                    if (!process.HasExited)
                    {
                        process.Kill();
                        process.WaitForExit();
                    }
                }
            }
        }

        /// <summary>
        /// Relaunches hosts from paths read from the registry, each only when OfficeKiller set its
        /// flag.
        /// </summary>
        public class OfficeStarter
        {
            public void StartWPS()
            {
                if (UpdateData.GetInstance().RebootWPS)
                {
                    // Checks the per-user uninstall entry first, then the machine-wide one in
                    // either registry view.
                    string pathName = RegistHelper.GetRegistData(Registry.CurrentUser,
                        "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\Kingsoft Office", "DisplayIcon");
                    if (string.IsNullOrWhiteSpace(pathName))
                    {
                        pathName = RegistHelper.GetAllRegistData(RegistryHive.LocalMachine,
                            "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\Kingsoft Office", "DisplayIcon");
                    }

                    if(!string.IsNullOrWhiteSpace(pathName))
                    {
                        // Keeps the path up to the last "WPS Office" and appends the launcher. For
                        // example, C:\Programs\WPS Office\x\office6\wps.exe becomes
                        // C:\Programs\WPS Office\ksolaunch.exe.
                        pathName = pathName.Substring(0, pathName.LastIndexOf("WPS Office")) + "WPS Office\\ksolaunch.exe";
                        Serilog.Log.Information("WPS启动路径：" + pathName);
                        Process.Start(pathName);
                    }

                }
            }

            public void StartMSOffice()
            {
                if (UpdateData.GetInstance().RebootMSOffice)
                {
                    Serilog.Log.Information("开始启动office");
                    //通过注册表获取到路径得到程序名 execl word

                    string pathName = RegistHelper.GetAllRegistData(RegistryHive.LocalMachine,
                        "SOFTWARE\\Microsoft\\Office\\16.0\\Word\\InstallRoot", "Path");//2016 2019 365
                    Serilog.Log.Information("检查2016/2019/365版本路径" + pathName);
                    if (string.IsNullOrWhiteSpace(pathName))
                    {
                        pathName = RegistHelper.GetAllRegistData(RegistryHive.LocalMachine,
                            "SOFTWARE\\Microsoft\\Office\\15.0\\Common\\InstallRoot", "Path");
                        Serilog.Log.Information("检查2013版本路径" + pathName);
                    }

                    if (string.IsNullOrWhiteSpace(pathName))
                    {
                        pathName = RegistHelper.GetAllRegistData(RegistryHive.LocalMachine,
                            "SOFTWARE\\Microsoft\\Office\\14.0\\Common\\InstallRoot", "Path");
                        Serilog.Log.Information("检查2010版本路径" + pathName);
                    }

                    if (string.IsNullOrWhiteSpace(pathName))
                    {
                        pathName = RegistHelper.GetAllRegistData(RegistryHive.LocalMachine,
                            "SOFTWARE\\Microsoft\\Office\\12.0\\Common\\InstallRoot", "Path");
                        Serilog.Log.Information("检查2007版本路径" + pathName);
                    }

                    if (!string.IsNullOrWhiteSpace(pathName))
                    {
                        pathName = pathName + "WINWORD.exe";
                        Serilog.Log.Information("MSOffice启动路径：" + pathName);
                        Process.Start(pathName);
                    }
                    else
                    {
                        Serilog.Log.Information("未能从注册表找到MS Office 安装路径" + pathName);
                    }
                }

            }

            
        }
    }
}
