/*
 * Downloads the files listed in the local manifest.xml into update\new under the application
 * folder, reporting percentage progress. The constructor copies version data from the shared
 * UpdateData into bindable properties and starts Handle without awaiting it. Handle builds the
 * file list and total size on the calling thread. On a worker thread it then empties the target
 * folder and downloads each entry's .deploy file from beside the remote manifest, rejecting paths
 * that resolve outside the target folder. On success the window shows the done page; any
 * exception, including one rethrown from the worker, shows the failure page with its message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Xml.Linq;
using Serilog;
using WpfAppUpdaterTest1.Helpers;
using WpfAppUpdaterTest1.Models;
using WpfAppUpdaterTest1.Views;

namespace WpfAppUpdaterTest1.ViewModels
{
    public class DownloadVM : NotifyBase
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

        private string latestVersion;
        public string LatestVersion
        {
            get { return latestVersion; }
            set
            {
                if (value != latestVersion)
                {
                    latestVersion = value;
                    NotifyPropertyChanged();
                }
            }
        }

        private string description;

        public string Description
        {
            get { return description; }
            set
            {
                if (value != description)
                {
                    description = value;
                    NotifyPropertyChanged();
                }
            }
        }

        private int progress;

        /// <summary>
        /// Percentage from 0 to 100 of the declared bytes received so far. It is assigned on the
        /// worker thread after each file.
        /// </summary>
        public int Progress
        {
            get { return progress; }
            set 
            {
                if (value != progress)
                {
                    progress = value;
                    NotifyPropertyChanged();
                }
            }
        }
        #endregion

        public DownloadVM()
        {
            CurrentVersion = UpdateData.GetInstance().CurrentVersion;
            LatestVersion = UpdateData.GetInstance().LatestVersion;
            Description = UpdateData.GetInstance().Description;
            Progress = 0;
            // Not awaited; Handle catches its own exceptions and reports them by switching the
            // page.
            Handle();
        }


        public async Task Handle()
        {
            try
            {
                //拿到新版本路径
                string oemName = UpdateData.GetInstance().OemName;
                string fileAddress = UpdateData.GetInstance().DownloadUrl + oemName + "/office/Word/" +
                                     UpdateData.GetInstance().ManifestAdd;

                // Cuts the manifest address at its last backslash to get the folder the .deploy
                // files come from. For example, a ManifestAdd of "v1\App.manifest" gives a base
                // ending in "/office/Word/v1".
                string otherFilePath = fileAddress.Substring(0, fileAddress.LastIndexOf("\\"));

                //加载新文件列表
                IEnumerable <XElement> manifest = XDocument.Load(AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "manifest.xml").Descendants();
                List<DownloadFileInfo> files = new List<DownloadFileInfo>();
                int totalSize = 0;
                // Collects two kinds of entries: dependentAssembly elements with dependencyType
                // install (named by codebase) and any element whose name contains "file" (named by
                // name). An element matching both tests is added twice. Each size is added into
                // totalSize.
                foreach (XElement element in manifest)
                {
                    if (element.Name.ToString().Contains("dependentAssembly") && element.Attribute("dependencyType").Value == "install")
                    {
                        DownloadFileInfo fileInfo = new DownloadFileInfo();
                        fileInfo.Name = element.Attribute("codebase").Value;
                        fileInfo.Size = int.Parse(element.Attribute("size").Value);
                        totalSize += fileInfo.Size;
                        files.Add(fileInfo);
                    }
                    if(element.Name.ToString().Contains("file"))
                    {
                        DownloadFileInfo fileInfo = new DownloadFileInfo();
                        fileInfo.Name = element.Attribute("name").Value;
                        fileInfo.Size = int.Parse(element.Attribute("size").Value);
                        totalSize += fileInfo.Size;
                        files.Add(fileInfo);
                    }
                }

                //下载到update\new目录下
                String downloadPath = Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase,
                    "update\\new");

                // Bytes counted after each completed file; only the worker updates it.
                int downloadSize = 0;


                //下载新文件
                await Task.Run(() =>
                {
                    Serilog.Log.Information($"开始删除文件{downloadPath}");
                    // Clears anything left from an earlier download, or creates update\new when it
                    // is missing.
                    FileHelper.DeleteFilesandFolders(downloadPath);
                    Serilog.Log.Information("删除文件完成");
                    Serilog.Log.Information("开始下载文件");
                    foreach (DownloadFileInfo fileInfo in files)
                    {
                        // Remote files carry an extra .deploy suffix that the saved copy drops.
                        // For example, name "bin\a.dll" fetches base + "\bin\a.dll.deploy" and
                        // saves to update\new\bin\a.dll.
                        string deployPath = otherFilePath + "\\" + fileInfo.Name + ".deploy";
                        string savePath = downloadPath + "\\" + fileInfo.Name; 
                        // A name with .. segments or a rooted path can resolve outside update\new.
                        // Any such entry aborts the whole download with InvalidDataException.
                        if (!IsUnderFolder(downloadPath, savePath))
                        {
                            throw new InvalidDataException($"文件路径无效{fileInfo.Name}");
                        }
                        // Manifest names may contain subfolders, so the parent folder of each file
                        // is created first.
                        string path = savePath.Substring(0, savePath.LastIndexOf("\\"));
                        if (!Directory.Exists(path))
                        {
                            Serilog.Log.Information($"创建文件路径{path}");
                            Directory.CreateDirectory(path);
                        }

                        Uri deployLink = new Uri(deployPath);
                        WebClient wc = new WebClient();
                        try
                        {
                            Serilog.Log.Information("文件下载链接"+deployLink);
                            Serilog.Log.Information("文件保存地址" + savePath);
                            wc.DownloadFile(deployLink, savePath);
                        }
                        catch (Exception e)
                        {
                            Serilog.Log.Information("文件下载异常"+ e.Message);
                            throw;//在后台线程不能创建界面，交给外层catch显示失败页面
                        }
                        finally
                        {
                            wc.Dispose();//释放资源
                        }
                        downloadSize += fileInfo.Size;
                        // Float division keeps fractions: after 300 of 1200 bytes, per is 0.25 and
                        // Progress becomes 25.
                        float per = (float)downloadSize / totalSize;

                        Progress = (int)(per * 100);
                    }
                });
                UpdateData.GetInstance().MainWindow.MainContent.Content = new UpdateDone();
            }
            catch (Exception e)
            {
                // Every failure in Handle, including download and path errors rethrown from the
                // worker, ends here with its message appended.
                UpdateData.GetInstance().ErrorInfo = "处理异常程序异常" + e.Message;
                UpdateData.GetInstance().MainWindow.MainContent.Content = new UpdateFailed();
            }
        }

        /// <summary>
        /// Normalizes both paths and gives the base exactly one trailing separator, so a sibling
        /// such as update\newer is not accepted as being inside update\new. The comparison ignores
        /// case.
        /// </summary>
        private static bool IsUnderFolder(string baseFolder, string filePath)
        {
            string baseFull = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
                              + Path.DirectorySeparatorChar;
            string fileFull = Path.GetFullPath(filePath);
            return fileFull.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        }
    }
}
