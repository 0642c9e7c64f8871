/*
 * Drives the version-check page. The constructor starts Handle, which downloads latest.xml into
 * the application folder, picks the Version, Description and Manifest values for the current
 * branch, and stores them in the shared UpdateData instance. It then downloads the manifest, takes
 * the product name from its first .ico entry, and finally replaces the main window content with
 * the update prompt or the up-to-date page. Download failures and a missing icon entry switch to
 * the failure page directly; any other exception faults the task and is handled by the
 * continuation set in the constructor.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Xml.Linq;
using Serilog;
using WpfAppUpdaterTest1.Helpers;
using WpfAppUpdaterTest1.Views;

namespace WpfAppUpdaterTest1.ViewModels
{
    public class CheckVersionVM : NotifyBase
    {
        #region 属性信息

        private string currentVersion;

        /// <summary>
        /// Bound copy of the installed version; the setter raises PropertyChanged only when the
        /// value changes.
        /// </summary>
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

        public CheckVersionVM()
        {
            //检查中任何异常都显示失败页面，不让界面停在检查页面
            Handle().ContinueWith(t =>
            {
                Serilog.Log.Error(t.Exception, "检查版本异常");
                UpdateData.GetInstance().ErrorInfo = "检查版本异常" + t.Exception.InnerException.Message;
                UpdateData.GetInstance().MainWindow.MainContent.Content = new UpdateFailed();
            }, CancellationToken.None, TaskContinuationOptions.OnlyOnFaulted, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Compares dotted versions numerically, part by part, for as many parts as the latest
        /// version has; missing current parts count as 0. Current 1.2 vs latest 1.2.1: 1=1, 2=2,
        /// then 1&gt;0 gives true. Current 1.10 vs latest 1.9: 9&lt;10 stops with false. Equal
        /// versions run out of parts and return false.
        /// </summary>
        private bool NeedUpdate()
        {
            string[] currentVersion = UpdateData.GetInstance().CurrentVersion.Split('.');
            string[] latestVersion = UpdateData.GetInstance().LatestVersion.Split('.');
            bool result = false;
            for (int i = 0; i < latestVersion.Length; i++)
            {
                int newVer = int.Parse(latestVersion[i]);
                int oldVer = i < currentVersion.Length ? int.Parse(currentVersion[i]) : 0;
                if (newVer > oldVer)
                {
                    result = true;
                    break;
                }
                else if(newVer < oldVer)
                {
                    break;
                }
            }
            return result;
        }
        
        /// <summary>
        /// WebClient.DownloadFile blocks, so everything up to the await runs synchronously on the
        /// thread that called Handle. The page switches after the delay resume on the captured
        /// context.
        /// </summary>
        public async Task Handle()
        {
            CurrentVersion = UpdateData.GetInstance().CurrentVersion;
            string oemName = UpdateData.GetInstance().OemName;
            // The URL is joined by plain concatenation, so DownloadUrl must end with a separator.
            // For example, OemName oem1 gives …/oem1/office/Word/latest.xml.
            string latestFilePath = UpdateData.GetInstance().DownloadUrl + oemName + "/office/Word/latest.xml";

            Serilog.Log.Information("开始下载最新版本文件");
            Serilog.Log.Information(latestFilePath);

            string baseDir = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
            Uri latestLink = new Uri(latestFilePath);
            WebClient wc = new WebClient();
            try
            {
                wc.DownloadFile(latestLink, baseDir + "latest.xml");
            }
            catch (Exception e)
            {
                UpdateData.GetInstance().ErrorInfo = "下载最新版本文件失败";
                UpdateData.GetInstance().MainWindow.MainContent.Content = new UpdateFailed();
                Serilog.Log.Error(e, "下载最新版本文件失败");
                return;
            }
            finally
            {
                wc.Dispose();//释放资源
            }

            //开始读取文件
            Serilog.Log.Information("开始加载latest文件");
            XDocument doc = XDocument.Load(baseDir + "latest.xml");
            // Selects the first Branch element whose Tag attribute equals CurrentBranch.
            XElement currentElement = doc.Descendants("Branch").FirstOrDefault(x =>
                x.Attribute("Tag").Value == UpdateData.GetInstance().CurrentBranch);
            Serilog.Log.Information("Branch {0} null", (currentElement == null) ? "=" : "!=");
            string version;
            string description;
            string codebase;
            if (currentElement != null)
            {
                version = currentElement.Descendants("Version").FirstOrDefault().Value;
                description = currentElement.Descendants("Description").FirstOrDefault().Value;
                codebase = currentElement.Descendants("Manifest").FirstOrDefault().Value;
            }
            else
            {
                // Without a matching branch, the first Version, Description and Manifest elements
                // in document order are used, wherever they appear.
                version = doc.Descendants("Version").FirstOrDefault().Value;
                description = doc.Descendants("Description").FirstOrDefault().Value;
                codebase = doc.Descendants("Manifest").FirstOrDefault().Value;
            }

            UpdateData.GetInstance().LatestVersion = version;
            UpdateData.GetInstance().Description = description;
            // ManifestAdd is read again by DownloadVM to build the remote folder the files are
            // fetched from.
            UpdateData.GetInstance().ManifestAdd = codebase;
            Serilog.Log.Information("version = {0}", version);
            Serilog.Log.Information("description = {0}", description);
            Serilog.Log.Information("codebase = {0}", codebase);

            //下载文件清单到本地
            string manifestFile = UpdateData.GetInstance().DownloadUrl + oemName + "/office/Word/" +
                                  UpdateData.GetInstance().ManifestAdd;
            Serilog.Log.Information("文件清单 = {0}", manifestFile);
            Uri manifestLink = new Uri(manifestFile);
            WebClient wc2 = new WebClient();
            try
            {
                wc2.DownloadFile(manifestLink, baseDir + "manifest.xml");
            }
            catch (Exception e)
            {
                UpdateData.GetInstance().ErrorInfo = "下载文件清单失败";
                UpdateData.GetInstance().MainWindow.MainContent.Content = new UpdateFailed();
                Serilog.Log.Error(e, "下载文件清单失败");
                return;
            }
            finally
            {
                wc2.Dispose();//释放资源

            }

            XDocument doc2 = XDocument.Load(baseDir + "manifest.xml");

            // Takes the first element whose name contains "file" and whose name attribute contains
            // ".ico".
            XElement icoElement = doc2.Descendants().FirstOrDefault(e => e.Name.ToString().Contains("file") && e.Attribute("name").Value.Contains(".ico"));
            if (icoElement != null)
            {
                string ico = icoElement.Attribute("name").Value;
                // Extracts the text between the first backslash and the first dot:
                // "res\Writer.ico" gives start 4 and length 10-3-1=6, which is "Writer". With no
                // backslash, IndexOf returns -1, so "Writer.ico" also gives "Writer".
                string productName = ico.Substring(ico.IndexOf("\\") + 1, (ico.IndexOf(".") - ico.IndexOf("\\") - 1));

                UpdateData.GetInstance().ProductName = productName;
            }
            else
            {
                UpdateData.GetInstance().ErrorInfo = "获取产品名称失败";
                UpdateData.GetInstance().MainWindow.MainContent.Content = new UpdateFailed();
                Serilog.Log.Error("获取产品名称失败");
                return;
            }

            //跳转到升级确认页面或者已是最新版本
            await Task.Delay(1000);
            if (NeedUpdate())
            {   
                UpdateData.GetInstance().MainWindow.MainContent.Content = new BeforeUpdate();
            }
            else
            {
                UpdateData.GetInstance().MainWindow.MainContent.Content = new AlreadyUptoDate();
            }
        }
    }
}
