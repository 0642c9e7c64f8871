/*
 * Hosts the version check page, creating a new CheckVersionVM as its data context.
 */
using System.Windows.Controls;
using WpfAppUpdaterTest1.ViewModels;

namespace WpfAppUpdaterTest1.Views
{
    public partial class CheckVersion : UserControl
    {
        public CheckVersion()
        {
            InitializeComponent();
            DataContext = new CheckVersionVM();
        }
    }
}
