/*
 * Backs the failure page. It shows the installed version and the message left in
 * UpdateData.ErrorInfo by whichever step failed, and its retry command puts the CheckVersion page
 * back in the main window.
 */
using System.Windows;
using WpfAppUpdaterTest1.Helpers;
using WpfAppUpdaterTest1.Models;
using WpfAppUpdaterTest1.Views;

namespace WpfAppUpdaterTest1.ViewModels
{
    public class UpdateFailedVM : NotifyBase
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

        private string errorInfo;

        public string ErrorInfo
        {
            get { return errorInfo; }
            set
            {
                if (value != errorInfo)
                {
                    errorInfo = value;
                    NotifyPropertyChanged();
                }
            }
        }

        #endregion
        public UpdateFailedVM()
        {
            CurrentVersion = UpdateData.GetInstance().CurrentVersion;
            // Read once at construction, so ErrorInfo must be set before this page is created, as
            // each failing step in this code does.
            ErrorInfo = UpdateData.GetInstance().ErrorInfo;
            ReTryCmd = new SimpleCommand(ReTry);
        }
        public SimpleCommand ReTryCmd
        {
            get; set;
        }
        public void ReTry()
        {
            // Blocks the calling thread for one second before switching pages.
            System.Threading.Tasks.Task.Delay(1000).Wait();
            UpdateData.GetInstance().MainWindow.MainContent.Content = new CheckVersion();
        }
    }
}
