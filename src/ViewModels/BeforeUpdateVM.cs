/*
 * View model for the page shown before an update. It copies the current and latest versions and
 * the description from UpdateData once, when it is built, so later changes to UpdateData do not
 * reach it. Its command replaces the main window's page with a new Download page.
 */
using WpfAppUpdaterTest1.Helpers;
using WpfAppUpdaterTest1.Models;
using WpfAppUpdaterTest1.Views;

namespace WpfAppUpdaterTest1.ViewModels
{
    public class BeforeUpdateVM : NotifyBase
    {
        #region 属性信息

        private string currentVersion;
        public string CurrentVersion
        {
            get { return currentVersion; }
            set
            {
                // String inequality compares by value, so PropertyChanged fires only on a real
                // change, and assigning the same text again raises nothing.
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
        #endregion

        public BeforeUpdateVM()
        {
            // A one-time snapshot: values written to UpdateData after this page is created are not
            // shown here.
            CurrentVersion = UpdateData.GetInstance().CurrentVersion;
            LatestVersion = UpdateData.GetInstance().LatestVersion;
            Description = UpdateData.GetInstance().Description;
            UpdateCmd = new SimpleCommand(Update);
        }
        public SimpleCommand UpdateCmd
        {
            get; set;
        }
        public void Update()
        {
            // Depends on MainWindow having registered itself in UpdateData; replacing Content
            // drops this page and builds a fresh DownloadVM.
            UpdateData.GetInstance().MainWindow.MainContent.Content = new Download();
        }
    }
}
