/*
 * Hosts the download page, creating a new DownloadVM every time it is constructed.
 */
using System.Windows.Controls;
using WpfAppUpdaterTest1.ViewModels;

namespace WpfAppUpdaterTest1.Views
{
    public partial class Download : UserControl
    {
        public Download()
        {
            InitializeComponent();
            DataContext = new DownloadVM();
        }
    }
}
