/*
 * Holds the update state that startup code, view models and views share, as one eagerly created
 * instance behind a private constructor. It raises no change notifications, so a binding reads
 * whatever value is present when it is evaluated.
 */
using WpfAppUpdaterTest1.Views;

namespace WpfAppUpdaterTest1.Helpers
{
    public class UpdateData
    {
        private static readonly UpdateData instance = new UpdateData();

        private UpdateData()
        {
        }

        public static UpdateData GetInstance()
        {
            return instance;
        }

        public string CurrentVersion { get; set; }
        public string LatestVersion { get; set; }
        public string OemName { get; set; }
        public string DownloadUrl { get; set; }
        public string CurrentBranch { get; set; }
        public string Description { get; set; }
        public string ManifestAdd { get; set; }
        public string ErrorInfo { get; set; }
        public string ProductName { get; set; }
        public bool RebootMSOffice { get; set; }
        public bool RebootWPS { get; set; }
        /// <summary>
        /// Set by the MainWindow constructor and used by view models to replace the window's page;
        /// it is null until then.
        /// </summary>
        public MainWindow MainWindow { get; set; }
    }
}
